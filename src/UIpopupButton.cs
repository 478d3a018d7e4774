using UnityEngine;

public class UIpopupButton : MonoBehaviour
{
    public GameObject UItoActivate;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Passing true always closes the popup.
    /// </summary>
    public void ToggleUIpopup(bool overrideToFalse)
    {
        bool toggle = !UItoActivate.activeSelf;
        if (overrideToFalse)
        {
            toggle = false;
        }

        UItoActivate.SetActive(toggle);

        if (toggle)
        {
            // Opening moves the popup, then this button, to the end of their sibling lists so both
            // draw on top.
            UItoActivate.transform.SetAsLastSibling();
            transform.SetAsLastSibling();
        }
    }
}
