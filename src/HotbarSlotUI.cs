/*
 * Drives one hotbar slot. Each frame it checks for cursor hover and lets the player swap items
 * through the base slot interaction or place a held hotbar tool into the slot. It also picks frame
 * and background sprites for hover and for the currently selected hotbar key. A slot shows either
 * a real item from its inventory slot or, when that is empty, a tool from the player's hotbarTools
 * array at the slot's index in the linked inventory. UpdateVisuals rebuilds the rotating 3D
 * preview and the stack counter, and caches that tool in virtualTool for the background methods to
 * read. Update applies hover backgrounds before the selected-key styling, so the styling can leave
 * hover sprites in place.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using Array = System.Array;

public class HotbarSlotUI : InventorySlotUI
{
    /// <summary>
    /// The frame switches between these two sprites depending on whether this slot is the selected
    /// hotbar key; the blueprint background pair below is for slots that show a tool rather than an
    /// item.
    /// </summary>
    [SerializeField] public Sprite defaultFrame;
    [SerializeField] public Sprite hoverFrame;
    [SerializeField] public Sprite defaultBlueprintBG;
    [SerializeField] public Sprite hoverBlueprintBG;

    [SerializeField] GameObject frameBG;

    /// <summary>
    /// UpdateVisuals overwrites this from hotbarTools, so it holds the tool seen at the last
    /// redraw, or null when there is none.
    /// </summary>
    [SerializeField] GameObject virtualTool;


    public override void Update()
    {
        // Recomputed every frame; UpdateHotbarSelectedBackground reads it later in the same frame
        // to decide whether to keep a hover background.
        mouseOverMe = GlobalVariables.DetectCursor(GetComponent<RectTransform>());

        PlayerManager itemHolder = FindItemHolder();


        //hotbar slot specific updates
        if (mouseOverMe && inventory.interactable)
        {
            // The base slot interaction runs only when the cursor holds a tool item or holds
            // nothing at all; a held hotbar tool takes the other branch.
            if ((itemHolder.heldSlot.item is InventoryTool) || (itemHolder.heldSlot.item.rawItemData == null && itemHolder.heldHotbarTool == null))
            {
                InteractWithSlot();
                // A real item left here by the interaction replaces any tool assigned to this
                // index, so that tool entry is cleared.
                if (slot.item.rawItemData != null)
                {
                    inventory.linkedInventory.GetComponent<PlayerManager>().hotbarTools[inventory.linkedInventory.inventorySlots.IndexOf(slot)] = null;
                }

                ChangeDefaultBackground(true);
            }


            else if (itemHolder.heldHotbarTool != null)
            {
                if (Input.GetMouseButtonDown(0)) //left click to pick up
                {
                    // The tool is written at the slot's index in the linked inventory, which is
                    // the same index UpdateVisuals reads back.
                    itemHolder.hotbarTools[inventory.linkedInventory.inventorySlots.IndexOf(slot)] = itemHolder.heldHotbarTool;
                    itemHolder.heldHotbarTool = null;

                    if (slot.item.rawItemData != null)
                    {
                        // If AddItem returns 0, the old stack is simply zeroed; any other result
                        // drops it into the world at the camera controller's transform and then
                        // zeroes it.
                        if (itemHolder.GetComponent<PlayerInventory>().AddItem(slot.item) == 0) //try to add the old item to inventory
                        {
                            slot.item.stackSize = 0;
                        }
                        else //if it didn't fit, drop it
                        {
                            GlobalVariables.DropItem(itemHolder.cameraController.transform, slot.item);
                            slot.item.stackSize = 0;
                        }
                    }
                    UpdateVisuals();

                    // heldHotbarTool was set to null above, so the cursor's blueprint slot is
                    // redrawn from null.
                    itemHolder.slot.GetComponent<VisualBlueprintSlotUI>().UpdateGivenVisuals(itemHolder.heldHotbarTool);
                    ChangeDefaultBackground(false);
                }
            }
        }

        // The selected slot is the linked inventory's slot at the player's currentHotbarKey,
        // compared by reference.
        if (inventory.linkedInventory.inventorySlots[inventory.linkedInventory.GetComponent<PlayerManager>().currentHotbarKey] == slot)
        {
            UpdateHotbarSelectedBackground(true);
        }
        else
        {
            UpdateHotbarSelectedBackground(false);
        }



        //ensure item rotates
        if (itemModel)
        {
            // The Y angle is computed from time since level load instead of being accumulated, so
            // every slot turns in step; at a speed of 90, after 2 seconds the angle is 180.
            itemModel.transform.localEulerAngles = new Vector3(itemModel.transform.localEulerAngles.x, GlobalVariables.Instance.itemRotationSpeed * Time.timeSinceLevelLoad, itemModel.transform.localEulerAngles.z);
        }
    }



    /// <summary>
    /// Destroys the previous model first, then builds a preview for either the slot's item or the
    /// tool at its index; a slot with neither ends up with no model and an empty counter.
    /// </summary>
    public override void UpdateVisuals()
    {
        //destroy old item model
        Destroy(itemModel);

        //check for actual item
        if (slot.item.rawItemData != null)
        {
            //spawn new item model
            itemModel = Instantiate(slot.item.rawItemData.itemPrefab.GetComponent<RealItemObject>().model);
            itemModel.layer = GlobalVariables.Instance.layer_UI;
            // GetComponentsInChildren reaches nested children too, so every part of the model
            // moves to the UI layer.
            foreach (Transform item in itemModel.GetComponentsInChildren<Transform>())
            {
                item.gameObject.layer = GlobalVariables.Instance.layer_UI;
            }
            itemModel.transform.SetParent(itemBG.transform);

            //position and scale the model accordingly
            itemModel.transform.position = new Vector3(itemBG.transform.position.x, itemBG.transform.position.y, itemBG.transform.position.z - GlobalVariables.Instance.UI3DModelOffset);
            itemModel.transform.localEulerAngles = slot.item.rawItemData.itemPrefab.transform.localEulerAngles;
            // Scale is the prefab's own scale multiplied by the hotbar-wide size factor.
            itemModel.transform.localScale = GlobalVariables.Instance.hotbar3DModelSize * slot.item.rawItemData.itemPrefab.transform.localScale;


            //update the stack counter if there are any in the slot
            if (slot.item.stackSize > 1)
            {
                //displaying the counter
                stackCounter.text = "" + slot.item.stackSize;

                //resize the counter's background
                stackBG.GetComponent<RectTransform>().sizeDelta = inventory.constantStackSize + ((slot.item.stackSize).ToString().Length * inventory.cumulativeStackSize);
            }
            //clear the stack display
            else
            {
                // Stacks of one or fewer show no count and a zero-size background; larger stacks
                // widen the background per digit, so a stack of 12 gets constantStackSize plus 2
                // times cumulativeStackSize.
                stackCounter.text = "";
                stackBG.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            }


            //reset the slot background
            itemBG.GetComponent<Image>().sprite = defaultBG;
        }
        //there is a tool in the slot instead of an item
        else
        {
            bool toolLoaded = false;

            // Reached only when the slot has no item; the tool is read from hotbarTools at this
            // slot's index and kept for the background methods.
            virtualTool = inventory.linkedInventory.GetComponent<PlayerManager>().hotbarTools[inventory.linkedInventory.inventorySlots.IndexOf(slot)];
            // Without a HotbarTool component or its model, no preview is built and the counter is
            // cleared below.
            if (virtualTool && virtualTool.GetComponent<HotbarTool>() && virtualTool.GetComponent<HotbarTool>().model)
            {
                toolLoaded = true;

                //spawn new item model
                itemModel = Instantiate(virtualTool.GetComponent<HotbarTool>().model);
                itemModel.layer = GlobalVariables.Instance.layer_UI;
                foreach (Transform item in itemModel.GetComponentsInChildren<Transform>())
                {
                    item.gameObject.layer = GlobalVariables.Instance.layer_UI;
                }
                itemModel.transform.SetParent(itemBG.transform);

                //position and scale the model accordingly
                itemModel.transform.position = new Vector3(itemBG.transform.position.x, itemBG.transform.position.y, itemBG.transform.position.z - 50f);
                // Rotation and scale come from the tool's model instead of an item prefab, and the
                // depth offset above is a fixed 50 rather than UI3DModelOffset.
                itemModel.transform.localEulerAngles = virtualTool.GetComponent<HotbarTool>().model.transform.localEulerAngles;
                itemModel.transform.localScale = GlobalVariables.Instance.hotbar3DModelSize * virtualTool.GetComponent<HotbarTool>().model.transform.localScale;

                //update stack counter to say nothing
                stackCounter.text = "";
                stackBG.GetComponent<RectTransform>().sizeDelta = Vector2.zero;

                //reset the slot background
                itemBG.GetComponent<Image>().sprite = defaultBlueprintBG;
            }


            // This also covers an empty slot, whose background sprite is left unchanged.
            if (!toolLoaded)
            {
                //update stack counter to say nothing
                stackCounter.text = "";
                stackBG.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            }

        }


        PlayerManager itemHolder = FindItemHolder();
        // When the redrawn slot is the selected one, ChangeActiveHotbar is called again with the
        // same key after the contents change.
        if (itemHolder.currentHotbarKey == inventory.linkedInventory.inventorySlots.IndexOf(slot))
        {
            itemHolder.ChangeActiveHotbar(itemHolder.currentHotbarKey);
        }
    }
    /// <summary>
    /// Leaving hover never resets the selected slot, so its selected background survives; a slot
    /// with neither an item nor a cached tool is left untouched.
    /// </summary>
    public override void ChangeDefaultBackground(bool hover)
    {
        if (slot.item.rawItemData != null)
        {
            if (hover)
            {
                itemBG.GetComponent<Image>().sprite = hoverBG;
            }
            else if (inventory.linkedInventory.inventorySlots[inventory.linkedInventory.GetComponent<PlayerManager>().currentHotbarKey] != slot)
            {
                itemBG.GetComponent<Image>().sprite = defaultBG;
            }
        }
        else if (virtualTool != null)
        {
            if (hover)
            {
                itemBG.GetComponent<Image>().sprite = hoverBlueprintBG;
            }
            else if (inventory.linkedInventory.inventorySlots[inventory.linkedInventory.GetComponent<PlayerManager>().currentHotbarKey] != slot)
            {
                itemBG.GetComponent<Image>().sprite = defaultBlueprintBG;
            }
        }
    }


    /// <summary>
    /// Gives the selected slot hoverFrame and a hover background, and other slots the default
    /// frame; which background set is used depends on whether the slot holds an item, a cached tool
    /// or nothing.
    /// </summary>
    public void UpdateHotbarSelectedBackground(bool hover)
    {
        if (slot.item.rawItemData != null)
        {
            if (hover)
            {
                // In Unity UI, later siblings draw over earlier ones, so moving the selected slot
                // last puts it above its neighbours.
                frameBG.GetComponent<Image>().sprite = hoverFrame;
                itemBG.GetComponent<Image>().sprite = hoverBG;

                //set object as last child
                transform.SetSiblingIndex(-1);
            }
            else
            {
                frameBG.GetComponent<Image>().sprite = defaultFrame;
                // A hovered slot keeps the hover background it was given earlier in the frame.
                if (!(mouseOverMe && inventory.interactable))
                {
                    itemBG.GetComponent<Image>().sprite = defaultBG;
                }
            }
        }
        else if (virtualTool != null)
        {
            if (hover)
            {
                frameBG.GetComponent<Image>().sprite = hoverFrame;
                itemBG.GetComponent<Image>().sprite = hoverBlueprintBG;

                //set object as last child
                transform.SetSiblingIndex(-1);
            }
            else
            {
                frameBG.GetComponent<Image>().sprite = defaultFrame;
                // A hovered slot keeps the hover background it was given earlier in the frame.
                if (!(mouseOverMe && inventory.interactable))
                {
                    itemBG.GetComponent<Image>().sprite = defaultBlueprintBG;
                }
            }
        }
        else
        {
            if (hover)
            {
                frameBG.GetComponent<Image>().sprite = hoverFrame;
                itemBG.GetComponent<Image>().sprite = hoverBG;

                //set object as last child
                transform.SetSiblingIndex(-1);
            }
            else
            {
                // ChangeDefaultBackground never gives an empty slot a hover sprite, so there is
                // nothing to keep and the default is restored directly.
                frameBG.GetComponent<Image>().sprite = defaultFrame;
                itemBG.GetComponent<Image>().sprite = defaultBG;
            }
        }
    }
}
