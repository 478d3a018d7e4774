/*
 * Each frame, reads the number keys into a weight. While a mouse button is held, it raycasts from
 * the main camera through the cursor up to 100 units and clicks the BlockCorner that is hit.
 */
using UnityEngine;

public class Clicker : MonoBehaviour
{
    /// <summary>
    /// Keeps the last number key pressed, from 0 to 9, until another is pressed; it starts at 0.
    /// </summary>
    private int weightKey;

    private void Update()
    {
        if (Input.GetKeyDown("1"))
        {
            weightKey = 1;
        }
        else if (Input.GetKeyDown("2"))
        {
            weightKey = 2;
        }
        else if (Input.GetKeyDown("3"))
        {
            weightKey = 3;
        }
        else if (Input.GetKeyDown("4"))
        {
            weightKey = 4;
        }
        else if (Input.GetKeyDown("5"))
        {
            weightKey = 5;
        }
        else if (Input.GetKeyDown("6"))
        {
            weightKey = 6;
        }
        else if (Input.GetKeyDown("7"))
        {
            weightKey = 7;
        }
        else if (Input.GetKeyDown("8"))
        {
            weightKey = 8;
        }
        else if (Input.GetKeyDown("9"))
        {
            weightKey = 9;
        }
        else if (Input.GetKeyDown("0"))
        {
            weightKey = 0;
        }

        RaycastHit hit;
        if (Input.GetMouseButton(0) && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 100))
        {
            // The left button toggles the corner. clickedThisFrame stops a held button from
            // toggling it again on later frames until BlockCorner clears it on release.
            if (hit.transform != null && hit.transform.GetComponent<BlockCorner>() && !hit.transform.GetComponent<BlockCorner>().clickedThisFrame)
            {
                hit.transform.GetComponent<BlockCorner>().clickedThisFrame = true;
                hit.transform.GetComponent<BlockCorner>().Clicked(false, weightKey);
            }
        }
        RaycastHit hit2;
        if (Input.GetMouseButton(1) && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit2, 100))
        {
            // The right button passes tighten true, which refreshes the corner's chunks without
            // flipping its state.
            if (hit2.transform != null && hit2.transform.GetComponent<BlockCorner>() && !hit2.transform.GetComponent<BlockCorner>().clickedThisFrame)
            {
                hit2.transform.GetComponent<BlockCorner>().clickedThisFrame = true;
                hit2.transform.GetComponent<BlockCorner>().Clicked(true, weightKey);
            }
        }
    }
}
