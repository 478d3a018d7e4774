/*
 * Shows a spinning 3D copy of a hotbar tool's model inside a UI slot. UpdateGivenVisuals replaces
 * the displayed model from a tool object, and Update turns it about its local y axis every frame.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class VisualBlueprintSlotUI : MonoBehaviour
{
    public GameObject itemModel;
    [SerializeField]
    public RectTransform itemBG;
    [SerializeField]
    public TextMeshProUGUI stackCounter;

    public void Update()
    {
        // The angle is set from Time.time rather than added to, so every slot with the same speed
        // shows the same rotation at a given moment.
        if (itemModel)
        { itemModel.transform.localEulerAngles = new Vector3(itemModel.transform.localEulerAngles.x, GlobalVariables.Instance.itemRotationSpeed * Time.time, itemModel.transform.localEulerAngles.z); }
    }

    /// <summary>
    /// Any previous model is destroyed before a new one is made, so at most one instance sits under
    /// itemBG; without a tool model the existing one is removed and the counter text stays blank.
    /// </summary>
    public void UpdateGivenVisuals(GameObject virtualTool)
    {
        stackCounter.text = "";
        bool foundModel = false;
        if (virtualTool &&
            virtualTool.GetComponent<HotbarTool>() &&
            virtualTool.GetComponent<HotbarTool>().model)
        {
            foundModel = true;
            if (itemModel != null)
            { Destroy(itemModel); }
            itemModel = Instantiate(virtualTool.GetComponent<HotbarTool>().model);
            itemModel.layer = GlobalVariables.Instance.layer_UI;
            //set all children of itemModel to the same layer
            foreach (Transform child in itemModel.GetComponentsInChildren<Transform>())
            {
                // Layer is not inherited by children, so each transform in the hierarchy is set
                // one by one.
                child.gameObject.layer = GlobalVariables.Instance.layer_UI;
            }
            itemModel.transform.SetParent(itemBG.transform);
            // Places the model 50 units toward negative z from the background; rotation and scale
            // come from the model prefab, with the scale multiplied by hotbar3DModelSize.
            itemModel.transform.position = new Vector3(itemBG.transform.position.x, itemBG.transform.position.y, itemBG.transform.position.z - 50);
            itemModel.transform.localEulerAngles = virtualTool.GetComponent<HotbarTool>().model.transform.localEulerAngles;
            itemModel.transform.localScale = GlobalVariables.Instance.hotbar3DModelSize * virtualTool.GetComponent<HotbarTool>().model.transform.localScale;
        }
        if (!foundModel)
        { Destroy(itemModel); }
    }
}
