/*
 * Rebuilds the crafting output slots to fit the manager's current recipe. Filled slots are emptied
 * into the dump inventory, and any excess is dropped at this transform. The old list is discarded,
 * and one empty slot per product, restricted to that product's item data, is added. updateUIs of 1
 * refreshes this inventory's UIs, and 2 or more also refreshes the dump's.
 */
using System.Collections.Generic;
using UnityEngine;


public class CraftingProductInventory : BaseInventory
{
    [SerializeField]
    public CraftingManager craftingManager;

    public void DumpSlots(int updateUIs = 2)
    {
        List<InventorySlot> productSlots = new List<InventorySlot>();
        productSlots.AddRange(inventorySlots);

        foreach (InventorySlot slot in inventorySlots)
        {
            if (slot.item.rawItemData != null)
            {
                slot.item.stackSize = craftingManager.dumpInventory.AddItem(slot.item);
                if (slot.item.stackSize > 0)
                { GlobalVariables.DropItem(transform, slot.item); }
            }
            productSlots.Remove(slot);
        }

        inventorySlots = productSlots;
        for (int i = 0; i < craftingManager.currentRecipe.products.Count; i++)
        { inventorySlots.Add(new InventorySlot { item = new InventoryItem { }, specificItemData = craftingManager.currentRecipe.products[i].rawItemData }); }

        if (updateUIs > 0)
        { UpdateUIs(); }
        if (updateUIs > 1)
        { craftingManager.dumpInventory.UpdateUIs(); }
    }
}
