using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps a UI element lined up in front of the 3D UI camera so it can show rendered models.
/// </summary>
public class UIModelRenderer : MonoBehaviour
{
  [SerializeField] private Camera renderCamera;
  [SerializeField] private RenderTexture cameraTexture;

  // Start is called before the first frame update
  void Start()
  {
    renderCamera = GlobalVariables.Instance.UIcamera3D;

    // Z of -100 places the element in front of the camera position in x and y.
    GetComponent<RectTransform>().position = new Vector3(renderCamera.transform.position.x, renderCamera.transform.position.y, -100);
    Transform group = this.transform.parent;
    int index = transform.GetSiblingIndex();
    // Unparenting first makes localScale equal world scale, then reparenting and restoring the
    // sibling index keeps draw order.
    this.transform.SetParent(null);
    this.transform.localScale = 2 * Vector3.one; //I don't want scale that's influenced by my groupObject
    this.transform.SetParent(group);
    this.transform.SetSiblingIndex(index);
    // Size is half the screen, matching the scale of 2 so the element covers the full screen.
    GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height) / 2;
  }

  // Update is called once per frame
  void Update()
  {
    GetComponent<RectTransform>().position = new Vector3(renderCamera.transform.position.x, renderCamera.transform.position.y, -100);
  }
}
