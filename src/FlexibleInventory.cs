using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Inventory that grows as items arrive and keeps one empty slot on the end, so a free slot is
/// always there to drop into.
/// </summary>
public class FlexibleInventory : BaseInventory
{
    [SerializeField] private bool destroyWhenEmpty;
    
    bool needsSimplify;
    
    /// <summary>
    /// Slots are compacted only once every linked UI is closed, so slot indices never shift under
    /// an open grid.
    /// </summary>
    public virtual void Update()
    {
        //this makes it so that we don't simplify an inventory while a player is interacting with it
        if (!linkedUIs.Any(UI => UI.gameObject.activeInHierarchy))
        {
            if (needsSimplify)
            {
                needsSimplify = false;
                SimplifySlots();
            }
        }
        else
        {
            // Set while a UI is open, so the cleanup runs on the first frame after the last UI
            // closes.
            needsSimplify = true;
        }
    }
    /// <summary>
    /// Adds one item at a time, so a stack of 5 takes five passes through the loop. Returns how
    /// many did not fit.
    /// </summary>
    public override int AddItem(InventoryItem passItem)
    {
        //this calculates how many items we can add
        int amountLeftToAdd = passItem.stackSize;
        
        //this is the normal loop that stacks added items
        if (singleStacker == false)
        {
            while (amountLeftToAdd > 0)
            {
                //subtract one from the incoming item stack and add one to an existing item stack (this catches if this item still has room for another item of itself)
                if (inventorySlots.Any(slot => 
                        GlobalVariables.CompareItems(slot.item, passItem) && slot.item.stackSize < slot.item.rawItemData.stackSizeCap))
                {
                    // Tops up the first matching stack that is under its cap before any empty slot
                    // is used.
                    inventorySlots.First(slot => 
                        GlobalVariables.CompareItems(slot.item, passItem) && slot.item.stackSize < slot.item.rawItemData.stackSizeCap).item.stackSize++;
                    amountLeftToAdd--;
                }
                //this catches if there is an existing but empty inventory slot
                else if (inventorySlots.Any(slot => slot.item.rawItemData == null && (slot.specificItemData == passItem.rawItemData || slot.specificItemData == null)) )
                {
                    InventorySlot tempSlot = inventorySlots.First(slot => slot.item.rawItemData == null && (slot.specificItemData == passItem.rawItemData || slot.specificItemData == null));
                    // The new slot gets its own copy of the item, so later stack changes here
                    // never touch passItem.
                    tempSlot.item = GlobalVariables.DuplicateItemData(passItem, -2);
                    tempSlot.item.stackSize = 1;
                    
                    // After filling an empty slot, a new empty slot is appended if no usable empty
                    // slot is left.
                    if (inventorySlots.Any(slot => slot.item.rawItemData == null && (slot.specificItemData == passItem.rawItemData || slot.specificItemData == null)) == false)
                    {
                        inventorySlots.Add(new InventorySlot { item = new InventoryItem() });
                    }
                    amountLeftToAdd--;
                    
                }
                //this catches if there isn't an existing or empty slot with space for the desired item, so we make a new InventorySlot and add it to the inventory along with an inventoryItem
                else
                {
                    InventorySlot tempSlot = new InventorySlot();
                    tempSlot.item = GlobalVariables.DuplicateItemData(passItem, -2);
                    tempSlot.item.stackSize = 1;
                    inventorySlots.Add(tempSlot);
                    
                    // This check is looser than the one above: any empty slot counts, whatever its
                    // specificItemData.
                    if (inventorySlots.Any(slot => slot.item.rawItemData == null) == false)
                    {
                        inventorySlots.Add(new InventorySlot { item = new InventoryItem() });
                    }
                    amountLeftToAdd--;
                }
                
            }
            
        }
        //this is the loop for items that don't stack
        else
        {
            // Single stackers hold at most one per slot. Each pass fills one slot with a stack of
            // 1.
            while (amountLeftToAdd > 0)
                //this catches if there is an existing slot with the desired item, which a single stacker can't join
                if (inventorySlots.Any(slot =>
                        GlobalVariables.CompareItems(slot.item, passItem)))
                {
                    // If this item is already held anywhere, nothing more is added and the whole
                    // remainder is returned.
                    UpdateUIs();
                    return amountLeftToAdd;
                }
                //this catches if there is an empty slot in the inventory, adds the item to the first encountered empty slot
                else if (inventorySlots.Any(slot => slot.item.rawItemData == null))
                {
                    InventorySlot tempSlot = inventorySlots.First(slot => slot.item.rawItemData == null);
                    tempSlot.item = GlobalVariables.DuplicateItemData(passItem, -2);
                    tempSlot.item.stackSize = 1;
                    
                    //this makes sure there is space for another item, even if it isn't added here
                    if (inventorySlots.Any(slot => slot.item.rawItemData == null) == false)
                    {
                        inventorySlots.Add(new InventorySlot { item = new InventoryItem() });
                    }
                    amountLeftToAdd--;
                }
                //this catches if there isnt an existing or empty slot with space for the desired item, so we make a new InventorySlot and add it to the inventory along with an inventoryItem
                else
                {
                    InventorySlot tempSlot = new InventorySlot();
                    tempSlot.item = GlobalVariables.DuplicateItemData(passItem, -2);
                    tempSlot.item.stackSize = 1;
                    inventorySlots.Add(tempSlot);
                    
                    //this makes sure there is space for another item, even if it isn't added here
                    if (inventorySlots.Any(slot => slot.item.rawItemData == null) == false)
                    {
                        inventorySlots.Add(new InventorySlot { item = new InventoryItem() });
                    }
                    amountLeftToAdd--;
                }
        }
        
        //updates the linked inventories
        UpdateUIs();
        
        //returns the amount that didn't fit
        return amountLeftToAdd;
    }

    /// <summary>
    /// Drops every empty slot and then appends one fresh empty slot. If destroyWhenEmpty is set and
    /// nothing is left, the object is destroyed instead.
    /// </summary>
    public void SimplifySlots()
    {
        List<InventorySlot> tempSlots = new List<InventorySlot>();
        // Works on a copy, because removing from inventorySlots while looping over it would throw.
        tempSlots.AddRange(inventorySlots);
        
        foreach (InventorySlot slot in inventorySlots)
        {
            //assume any slots with null item data are garbage
            if (slot.item.rawItemData == null)
            {
                tempSlots.Remove(slot);
            }
        }
        
        inventorySlots = tempSlots;
        
        // Covers the non-empty case and the case where destruction is off.
        if (!destroyWhenEmpty || inventorySlots.Count > 0)
        {
            inventorySlots.Add(new InventorySlot { item = new InventoryItem() });
        }
        else if (inventorySlots.Count == 0)
        {
            Destroy(gameObject);
        }
        
        
        UpdateUIs();
    }
}
