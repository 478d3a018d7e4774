/*
 * Every frame, moves this UI element to the mouse by converting the cursor through the 2D UI
 * camera, then fixes its local depth at 200.
 */
using UnityEngine;

//drag item to anywhere
//move UI
public class RectangleTransformFollowMouse : MonoBehaviour
{

    void Update()
    {
        this.GetComponent<RectTransform>().position = GlobalVariables.Instance.UIcamera2D.ScreenToWorldPoint(Input.mousePosition);
        this.GetComponent<RectTransform>().localPosition = new Vector3(this.GetComponent<RectTransform>().localPosition.x, this.GetComponent<RectTransform>().localPosition.y, 200f);
    }
}
