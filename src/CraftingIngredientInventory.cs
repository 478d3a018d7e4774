/*
 * Rebuilds the crafting input slots to fit the manager's current recipe. Each filled slot is first
 * pushed into the dump inventory, and anything the dump refuses is dropped at this transform. The
 * old slots are discarded, and one empty slot per ingredient, restricted to that ingredient's item
 * data, is added.
 */
using System.Collections.Generic;
using UnityEngine;


public class CraftingIngredientInventory : BaseInventory
{
    [SerializeField]
    public CraftingManager craftingManager;

    /// <summary>
    /// updateUIs of 1 refreshes only this inventory's UIs, 2 or more also the dump inventory's, 0
    /// neither.
    /// </summary>
    public void DumpSlots(int updateUIs = 2)
    {
        List<InventorySlot> ingredientSlots = new List<InventorySlot>();
        ingredientSlots.AddRange(inventorySlots);

        foreach (InventorySlot slot in inventorySlots)
        {
            if (slot.item.rawItemData != null)
            {
                slot.item.stackSize = craftingManager.dumpInventory.AddItem(slot.item);
                if (slot.item.stackSize > 0)
                { GlobalVariables.DropItem(transform, slot.item); }
            }
            ingredientSlots.Remove(slot);
        }

        inventorySlots = ingredientSlots;
        for (int i = 0; i < craftingManager.currentRecipe.ingredients.Count; i++)
        { inventorySlots.Add(new InventorySlot { item = new InventoryItem { }, specificItemData = craftingManager.currentRecipe.ingredients[i].rawItemData }); }

        if (updateUIs > 0)
        { UpdateUIs(); }
        if (updateUIs > 1)
        { craftingManager.dumpInventory.UpdateUIs(); }
    }
}
