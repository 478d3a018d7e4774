/*
 * Stretches a RectTransform as a progress bar: size is sizeAtBase plus the percent, clamped to
 * 0..1, times sizeByPercentage.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class CustomSlider : MonoBehaviour
{
    [SerializeField]
    private Vector2 sizeAtBase;
    [SerializeField]
    private Vector2 sizeByPercentage;

    public void UpdateSlider(float percent)
    {
        percent = Mathf.Clamp(percent, 0, 1);
        GetComponent<RectTransform>().sizeDelta = sizeAtBase + percent * sizeByPercentage;
    }
}
