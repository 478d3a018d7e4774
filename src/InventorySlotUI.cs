/*
 * Draws one inventory slot and turns mouse clicks on it into item moves between the slot, the
 * player's held item and an optional transfer inventory. Each frame, Update checks whether the
 * cursor is over the slot. When the owning InventoryUI is interactable, it runs InteractWithSlot
 * and shows the hover sprite. UpdateVisuals rebuilds the spinning 3D model and the stack counter
 * from the slot's data. After each click it handles, InteractWithSlot refreshes this inventory,
 * the player's held-item display and, if items moved there, the transfer inventory, so every view
 * matches the data.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventorySlotUI : MonoBehaviour
{
    /// <summary>
    /// Owning inventory view; it supplies interactable, the linked inventory, the transfer view,
    /// the belonging player and the stack badge sizes.
    /// </summary>
    public InventoryUI inventory;
    public InventorySlot slot;
    [SerializeField] public RectTransform itemBG;
    /// <summary>
    /// 3D copy of the item's model, parented under itemBG and rebuilt on each UpdateVisuals.
    /// </summary>
    public GameObject itemModel;
    [SerializeField] public RectTransform stackBG;
    [SerializeField] public TextMeshProUGUI stackCounter;

    [SerializeField] public Sprite defaultBG;
    [SerializeField] public Sprite hoverBG;
    [SerializeField] public Sprite transparentBG;

    /// <summary>
    /// Item data the current model was built from: the stored item, or the slot's required type
    /// when the slot is empty.
    /// </summary>
    RawItemData modelData;

    public bool mouseOverMe = false;

    public virtual void Update()
    {
        mouseOverMe = GlobalVariables.DetectCursor(GetComponent<RectTransform>(), false, false);
        // Clicks are handled only while hovered and interactable; otherwise the plain sprite is
        // restored every frame.
        if (mouseOverMe && inventory.interactable)
        {
            InteractWithSlot();
            ChangeDefaultBackground(true);
        }
        else
        {
            ChangeDefaultBackground(false);
        }

        if (itemModel)
        {
            // The Y angle comes from absolute time rather than being added to, so every slot model
            // faces the same way at any moment; with speed 30 at 2 seconds it is 60 degrees.
            itemModel.transform.localEulerAngles = new Vector3(itemModel.transform.localEulerAngles.x, GlobalVariables.Instance.itemRotationSpeed * Time.time, itemModel.transform.localEulerAngles.z);
        }
    }
    public virtual void UpdateVisuals()
    {
        if (itemModel)
        {
            // Destroy is deferred to the end of the frame, so the old model is hidden now to avoid
            // it drawing beside the new one.
            itemModel.SetActive(false);
            Destroy(itemModel);
        }
        if (slot.item.rawItemData != null)
        {
            // A stored item draws its 2D image at full opacity; the reserved-type branch below
            // uses 0.85 alpha to mark a placeholder.
            if (itemBG.GetComponent<UIModelConverter>().display2D)
            {
                itemBG.GetComponent<UIModelConverter>().display2D.GetComponent<RawImage>().color = new Color(1, 1, 1, 1);
            }
            modelData = slot.item.rawItemData;
            itemModel = Instantiate(slot.item.rawItemData.itemPrefab.GetComponent<RealItemObject>().model);
            itemModel.layer = GlobalVariables.Instance.layer_UI;
            // GetComponentsInChildren includes the root, so the whole model hierarchy ends up on
            // the UI layer.
            foreach (Transform child in itemModel.GetComponentsInChildren<Transform>())
            {
                child.gameObject.layer = GlobalVariables.Instance.layer_UI;
            }
            itemModel.transform.SetParent(itemBG.transform);
            // Pulled toward the viewer by UI3DModelOffset along Z so the model sits in front of
            // the slot background.
            itemModel.transform.position = new Vector3(itemBG.transform.position.x, itemBG.transform.position.y, itemBG.transform.position.z - GlobalVariables.Instance.UI3DModelOffset);
            itemModel.transform.localEulerAngles = slot.item.rawItemData.itemPrefab.transform.localEulerAngles;
            // The global size multiplies the prefab's own scale, so relative sizes between items
            // are kept.
            itemModel.transform.localScale = GlobalVariables.Instance.inventory3DModelSize * slot.item.rawItemData.itemPrefab.transform.localScale;

            if (slot.item.stackSize > 1)
            {
                stackCounter.text = slot.item.stackSize.ToString();
                // The badge grows with the digit count: a stack of 12 gives constantStackSize plus
                // two times cumulativeStackSize.
                stackBG.sizeDelta = inventory.constantStackSize + slot.item.stackSize.ToString().Length * inventory.cumulativeStackSize;
            }
            else
            {
                stackCounter.text = "";
                stackBG.sizeDelta = Vector2.zero;
            }
        }
        else if (slot.specificItemData != null)
        {
            if (itemBG.GetComponent<UIModelConverter>().display2D)
            {
                itemBG.GetComponent<UIModelConverter>().display2D.GetComponent<RawImage>().color = new Color(1, 1, 1, 0.85f);
            }
            modelData = slot.specificItemData;
            itemModel = Instantiate(slot.specificItemData.itemPrefab.GetComponent<RealItemObject>().model);
            itemModel.layer = GlobalVariables.Instance.layer_UI;
            foreach (Transform child in itemModel.GetComponentsInChildren<Transform>())
            {
                child.gameObject.layer = GlobalVariables.Instance.layer_UI;
            }
            itemModel.transform.SetParent(itemBG.transform);
            itemModel.transform.position = new Vector3(itemBG.transform.position.x, itemBG.transform.position.y, itemBG.transform.position.z - GlobalVariables.Instance.UI3DModelOffset);
            itemModel.transform.localEulerAngles = slot.specificItemData.itemPrefab.transform.localEulerAngles;
            itemModel.transform.localScale = GlobalVariables.Instance.inventory3DModelSize * slot.specificItemData.itemPrefab.transform.localScale;

            stackCounter.text = "";
            stackBG.sizeDelta = Vector2.zero;
        }
        else
        {
            stackCounter.text = "";
            stackBG.sizeDelta = Vector2.zero;
        }
        if (itemModel)
        {
            // Starts a new model at the same angle that Update would give it, so it does not snap
            // on the next frame.
            itemModel.transform.localEulerAngles = new Vector3(itemModel.transform.localEulerAngles.x, GlobalVariables.Instance.itemRotationSpeed * Time.time, itemModel.transform.localEulerAngles.z);
        }
        // Forces the converter to refresh now instead of waiting for its own Update.
        itemBG.GetComponent<UIModelConverter>().Update();
    }
    public virtual void ChangeDefaultBackground(bool hover)
    {

        // An empty reserved slot keeps the transparent sprite even when hovered, so the faded hint
        // model stays visible.
        if (slot.specificItemData != null && slot.item.rawItemData == null)
        {
            itemBG.GetComponent<Image>().sprite = transparentBG;
        }
        else if (hover)
        {
            itemBG.GetComponent<Image>().sprite = hoverBG;
        }
        else
        {
            itemBG.GetComponent<Image>().sprite = defaultBG;
        }
    }
    public void InteractWithSlot()
    {
        bool passUpdates = false;
        if (Input.GetMouseButtonDown(0))
        {
            PlayerManager heldPlayer = FindItemHolder();
            InventorySlot heldSlot = heldPlayer.heldSlot;
            // Shift-click sends a copy of the whole stack to the transfer inventory; AddItem's
            // result becomes this slot's count, so whatever did not fit stays here.
            if (Input.GetKey("left shift") && inventory.transferInventoryUI)
            {
                InventoryItem copyItem = GlobalVariables.DuplicateItemData(slot.item);
                copyItem.stackSize = slot.item.stackSize;
                slot.item.stackSize = inventory.transferInventoryUI.linkedInventory.AddItem(copyItem);
                passUpdates = true;
            }
            else if (!Input.GetKey("left shift"))
            {
                // Same item in hand: the held stack is merged into the slot and the part that does
                // not fit stays in hand.
                if (GlobalVariables.CompareItems(heldSlot.item, slot.item))
                {
                    heldSlot.item.stackSize = slot.item.AddToStack(heldSlot.item.stackSize, inventory.linkedInventory.singleStacker);
                }
                else if (slot.specificItemData == heldSlot.item.rawItemData || heldSlot.item.rawItemData == null || slot.specificItemData == null)
                {
                    // Single-stacker inventories never take a whole held stack by swapping; they
                    // go through the one-item branch below instead.
                    if (!(inventory.linkedInventory.singleStacker && heldSlot.item.rawItemData != null))
                    {
                        InventoryItem swap = heldSlot.item;
                        heldSlot.item = slot.item;
                        slot.item = swap;
                    }
                    else if (slot.item.rawItemData == null && !inventory.linkedInventory.inventorySlots.Any(otherSlot => GlobalVariables.CompareItems(otherSlot.item, heldSlot.item)))
                    {
                        slot.item = GlobalVariables.DuplicateItemData(heldSlot.item);
                        slot.item.stackSize = 1;
                        heldSlot.item.stackSize--;
                        if (inventory.linkedInventory is FlexibleInventory)
                        {
                            // A flexible inventory appends a fresh empty slot once its last empty
                            // one is filled, so it can keep growing.
                            if (!inventory.linkedInventory.inventorySlots.Any(otherSlot => otherSlot.item.rawItemData == null))
                            {
                                InventorySlot newSlot = new InventorySlot();
                                newSlot.item = new InventoryItem();
                                inventory.linkedInventory.inventorySlots.Add(newSlot);
                            }
                        }
                    }
                }
            }

            // Refresh runs even when no branch changed anything, such as a shift-click with no
            // transfer view.
            inventory.UpdateVisuals();
            heldPlayer.slot.UpdateGivenVisuals(heldPlayer.heldSlot.item);
            if (passUpdates)
            {
                inventory.transferInventoryUI.UpdateVisuals();
            }
            return;
        }
        else if (Input.GetMouseButtonDown(1) && slot.item.rawItemData != null)
        {
            PlayerManager heldPlayer = FindItemHolder();
            InventorySlot heldSlot = heldPlayer.heldSlot;
            if (Input.GetKey("left shift") && inventory.transferInventoryUI && inventory.transferInventoryUI.linkedInventory && Input.GetKey("left ctrl"))
            {
                // Shift+Ctrl right-click sends half, rounded up, one unit at a time: a stack of 7
                // sends up to 4.
                AddOneToOtherInventory(Mathf.CeilToInt(slot.item.stackSize / 2f));
                passUpdates = true;
            }
            else if (Input.GetKey("left shift") && inventory.transferInventoryUI && inventory.transferInventoryUI.linkedInventory && !Input.GetKey("left ctrl"))
            {
                AddOneToOtherInventory(1);
                passUpdates = true;
            }
            else if (!Input.GetKey("left shift") && Input.GetKey("left ctrl"))
            {
                if (heldSlot.item.rawItemData == null)
                {
                    heldSlot.item = GlobalVariables.DuplicateItemData(slot.item);
                    // Both halves use the unchanged stack size, since it is only lowered
                    // afterward: for 7, the hand gets 4 and the slot keeps 3.
                    heldSlot.item.stackSize = Mathf.CeilToInt(slot.item.stackSize / 2f);
                    slot.item.stackSize -= Mathf.CeilToInt(slot.item.stackSize / 2f);
                }
                else if (GlobalVariables.CompareItems(slot.item, heldSlot.item))
                {
                    // The slot loses only what the hand accepted: for 7 with room for 2, the half
                    // is 4, AddToStack returns 2 left over and the slot drops to 5.
                    slot.item.stackSize -= Mathf.CeilToInt(slot.item.stackSize / 2f) - heldSlot.item.AddToStack(Mathf.CeilToInt(slot.item.stackSize / 2f), false);
                }
            }
            else if (!Input.GetKey("left shift") && !Input.GetKey("left ctrl"))
            {
                if (heldSlot.item.rawItemData == null)
                {
                    heldSlot.item = GlobalVariables.DuplicateItemData(slot.item);
                    heldSlot.item.stackSize = 1;
                    slot.item.stackSize--;
                }
                else if (GlobalVariables.CompareItems(slot.item, heldSlot.item) && heldSlot.item.AddToStack(1, false) == 0)
                {
                    slot.item.stackSize--;
                }
            }

            inventory.UpdateVisuals();
            heldPlayer.slot.UpdateGivenVisuals(heldPlayer.heldSlot.item);
            if (passUpdates)
            {
                inventory.transferInventoryUI.UpdateVisuals();
            }
        }
    }

    void AddOneToOtherInventory(int amount)
    {
        // Each pass moves one unit. If the target has no fitting place, the pass changes nothing
        // and that unit stays here.
        for (int i = 0; i < amount; i++)
        {
            // First choice is a matching stack below its stackSizeCap; the cap is read only after
            // CompareItems has matched.
            if (inventory.transferInventoryUI.linkedInventory.inventorySlots.Any(otherSlot => GlobalVariables.CompareItems(otherSlot.item, slot.item) && otherSlot.item.stackSize < otherSlot.item.rawItemData.stackSizeCap))
            {
                inventory.transferInventoryUI.linkedInventory.inventorySlots.First(otherSlot => GlobalVariables.CompareItems(otherSlot.item, slot.item) && otherSlot.item.stackSize < otherSlot.item.rawItemData.stackSizeCap).item.stackSize++;
                slot.item.stackSize -= 1;
            }
            else if (inventory.transferInventoryUI.linkedInventory.inventorySlots.Any(otherSlot => otherSlot.item.rawItemData == null && (otherSlot.specificItemData == slot.item.rawItemData || otherSlot.specificItemData == null)))
            {
                InventorySlot selectedSlot = inventory.transferInventoryUI.linkedInventory.inventorySlots.First(otherSlot => otherSlot.item.rawItemData == null && (otherSlot.specificItemData == slot.item.rawItemData || otherSlot.specificItemData == null));
                selectedSlot.item = GlobalVariables.DuplicateItemData(slot.item);
                selectedSlot.item.stackSize = 1;
                slot.item.stackSize -= 1;
            }
            else if (inventory.transferInventoryUI.linkedInventory is DroppedInventory)
            {
                InventorySlot newSlot = new InventorySlot();
                inventory.transferInventoryUI.linkedInventory.inventorySlots.Add(newSlot);
                newSlot.item = GlobalVariables.DuplicateItemData(slot.item);
                newSlot.item.stackSize = 1;
                slot.item.stackSize -= 1;
            }
        }
    }

    /// <summary>
    /// The player whose held slot takes part in clicks is the one that owns this inventory view.
    /// </summary>
    public PlayerManager FindItemHolder()
    {
        return inventory.belongingPlayer;
    }
}

/// <summary>
/// Pairs a player with an item in one object.
/// </summary>
public class HeldItemFinderStruct
{
    public PlayerManager heldItemOwner;
    public InventoryItem heldItem;
}
