/*
 * Scrollbar handle that a left-button drag moves vertically. Its height is converted into a 0 to 1
 * scroll amount for the linked ScrollingUI.
 */
using UnityEngine;

public class CustomScrollbar : MonoBehaviour
{
  public bool mouseOverMe;
  bool followMouse;

  [SerializeField] private float topValue, bottomValue, backing_Percent;
  [SerializeField] private ScrollingUI linkedBuildingMenu;

  public float scrollPercent
  {
    get { return backing_Percent; }
    // Setting the percent moves the handle between topValue and bottomValue; for example, top 100,
    // bottom -100 and 0.25 give y = 50.
    set
    {
      backing_Percent = value;
      GetComponent<RectTransform>().localPosition = new Vector3(GetComponent<RectTransform>().localPosition.x,
       Mathf.Lerp(topValue, bottomValue, value), GetComponent<RectTransform>().localPosition.z);
    }
  }

  void Update()
  {
    mouseOverMe = GlobalVariables.DetectCursor(GetComponent<RectTransform>());
    if (Input.GetMouseButtonDown(0) && mouseOverMe)
    {
      followMouse = true;
    }
    if (Input.GetMouseButtonUp(0))
    {
      followMouse = false;
    }

    if (followMouse)
    {
      float originalX = GetComponent<RectTransform>().localPosition.x;
      // The handle jumps to the cursor's world point, then keeps its old x and sits at z 200.
      // InverseLerp clamps the resulting percent to 0 to 1.
      GetComponent<RectTransform>().position = GlobalVariables.Instance.UIcamera2D.ScreenToWorldPoint(Input.mousePosition);
      GetComponent<RectTransform>().localPosition = new Vector3(originalX, GetComponent<RectTransform>().localPosition.y, 200);

      linkedBuildingMenu.scrollPercent = Mathf.InverseLerp(topValue, bottomValue, GetComponent<RectTransform>().localPosition.y);
    }
  }
}
