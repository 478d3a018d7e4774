/*
 * Shows an item that is passed in, such as the player's held item, instead of reading a slot. It
 * has no hover or click handling, since its Update only spins the model. UpdateGivenVisuals
 * rebuilds the model and counter and resizes the element between its empty and full sizes.
 */
using TMPro;
using UnityEngine;

public class VisualSlotUI : InventorySlotUI
{
    /// <summary>
    /// These badge sizes belong to this element rather than coming from an inventory view.
    /// </summary>
    [SerializeField] public Vector2 constantStackSize;
    [SerializeField] public Vector2 cumulativeStackSize;

    [SerializeField] public Vector2 emptyBackgroundSize;
    [SerializeField] public Vector2 fullBackgroundSize;

    public override void Update()
    {
        // Uses the same time-based angle as inventory slots, so the held model spins in step with
        // them.
        if (itemModel)
        {
            itemModel.transform.localEulerAngles = new Vector3(itemModel.transform.localEulerAngles.x, GlobalVariables.Instance.itemRotationSpeed * Time.time, itemModel.transform.localEulerAngles.z);
        }
    }
    
    /// <summary>
    /// Called after each slot interaction with the player's held item.
    /// </summary>
    public void UpdateGivenVisuals(InventoryItem passItem)
    {
        if (passItem.rawItemData != null)
        {
            Destroy(itemModel);
            itemModel = Instantiate(passItem.rawItemData.itemPrefab.GetComponent<RealItemObject>().model);
            itemModel.layer = GlobalVariables.Instance.layer_UI;
            foreach (Transform child in itemModel.GetComponentsInChildren<Transform>())
            {
                child.gameObject.layer = GlobalVariables.Instance.layer_UI;
            }
            itemModel.transform.SetParent(itemBG.transform);
            // Uses a fixed Z offset of 50 instead of the global UI3DModelOffset.
            itemModel.transform.position = new Vector3(itemBG.transform.position.x, itemBG.transform.position.y, itemBG.transform.position.z - 50);
            itemModel.transform.localEulerAngles = passItem.rawItemData.itemPrefab.transform.localEulerAngles;
            itemModel.transform.localScale = GlobalVariables.Instance.inventory3DModelSize * passItem.rawItemData.itemPrefab.transform.localScale;

            if (passItem.stackSize > 1)
            {
                stackCounter.text = passItem.stackSize.ToString();
                GetComponent<RectTransform>().sizeDelta = fullBackgroundSize;
                // The badge width grows with the digit count: "15" adds two cumulative steps to
                // the constant size.
                stackBG.GetComponent<RectTransform>().sizeDelta = constantStackSize + stackCounter.text.Length * cumulativeStackSize;
            }
            else
            {
                stackCounter.text = "";
                GetComponent<RectTransform>().sizeDelta = fullBackgroundSize;
                stackBG.sizeDelta = Vector2.zero;
            }
        }
        else
        {
            Destroy(itemModel);
            stackCounter.text = "";
            // With nothing passed, the model is removed and the element shrinks to its empty size.
            GetComponent<RectTransform>().sizeDelta = emptyBackgroundSize;
            stackBG.sizeDelta = Vector2.zero;
        }
    }
}
