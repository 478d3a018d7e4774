/*
 * Keeps a scroll position between 0 and 1 and applies it to a scrolled content object and any
 * linked scrollbars.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScrollingUI : MonoBehaviour
{
    [SerializeField] float backing_Percent = 0; public float scrollPercent
    {
        get { return backing_Percent; }
        set
        {
            // Mathf.Lerp clamps its factor, so the stored value may go past 0 to 1 while the
            // position stays between topValue and bottomValue; with top 0, bottom 400 and 0.25, Y
            // is 100.
            backing_Percent = value;
            scrollBackgroundAttachment.GetComponent<RectTransform>().anchoredPosition = new Vector3(scrollBackgroundAttachment.GetComponent<RectTransform>().anchoredPosition.x, Mathf.Lerp(topValue, bottomValue, value));
            foreach (CustomScrollbar scrollbar in linkedScrollbars)
            {
                scrollbar.scrollPercent = value;
            }
        }
    }

    [SerializeField] public GameObject scrollBackgroundAttachment;
    [SerializeField] public List<CustomScrollbar> linkedScrollbars = new List<CustomScrollbar>();
    [SerializeField] public float topValue;
    [SerializeField] public float bottomValue;

    /// <summary>
    /// Empty hook that subclasses can override.
    /// </summary>
    public virtual void UpdateVisuals()
    {

    }
}
