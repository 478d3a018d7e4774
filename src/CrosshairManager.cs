/*
 * Sets this object's RectTransform sizeDelta to the requested size, but raises each axis on its
 * own to the serialized minimum so the crosshair cannot shrink below it.
 */
using UnityEngine;

public class CrosshairManager : MonoBehaviour
{
    [SerializeField] private Vector2 minimumSize;
    public void ChangeCrosshairSize(Vector2 changeSize)
    {
        Vector2 finalSize = changeSize;

        if (changeSize.x < minimumSize.x)
        {
            finalSize.x = minimumSize.x;
        }
        if (changeSize.y < minimumSize.y)
        {
            finalSize.y = minimumSize.y;
        }

        GetComponent<RectTransform>().sizeDelta = finalSize;
    }
}
