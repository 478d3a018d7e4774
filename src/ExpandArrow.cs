/*
 * Clickable arrow that toggles a panel. A left click while the cursor is over it flips the
 * expanded state, swaps the sprite, shows or hides activeObject, and sets otherActiveObject to the
 * opposite state.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class ExpandArrow : MonoBehaviour
{
    [SerializeField]
    public bool mouseOverMe;

    [SerializeField]
    private bool expanded;
    [SerializeField]
    private GameObject activeObject;
    [SerializeField]
    private GameObject otherActiveObject;
    [SerializeField]
    private Sprite shrinkSprite;
    [SerializeField]
    private Sprite expandSprite;

    private void Update()
    {
        mouseOverMe = GlobalVariables.DetectCursor(GetComponent<RectTransform>(), false, false);
        if (mouseOverMe && Input.GetMouseButtonDown(0))
        {
            ToggleState(!expanded, true);
        }
    }

    /// <summary>
    /// Can be called with toggleOther false to change only this panel; a ScrollingUI on the panel
    /// is refreshed only after the panel is active.
    /// </summary>
    public void ToggleState(bool state, bool toggleOther)
    {
        if (state)
        {
            GetComponent<Image>().sprite = shrinkSprite;
        }
        else
        {
            GetComponent<Image>().sprite = expandSprite;
        }
        activeObject.SetActive(state);
        if (activeObject.activeSelf && activeObject.GetComponent<ScrollingUI>())
        { activeObject.GetComponent<ScrollingUI>().UpdateVisuals(); }
        if (toggleOther)
        { otherActiveObject.SetActive(!state); }
        expanded = state;
    }
}
