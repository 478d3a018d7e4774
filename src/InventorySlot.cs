using UnityEngine;
using System;

[Serializable]
public class InventorySlot
{
    [SerializeField] private InventoryItem backingItem;
    
    [SerializeField] public RawItemData specificItemData;
    
    //this should be set externally to whatever the player intends to place (otherwise we end up with no pickaxes because we cant have a generic tool item in the players inventory, for example)
    public InventoryItem item 
    {
        get
        {
            return backingItem;
        }
        set
        {
            backingItem = value;

            if (backingItem != null)
            {
                backingItem.inventorySlot = this;
            }
        }
    }

    //returns true if there is space or if the slot is empty
    public bool CheckSpace()
    {
        if (item.rawItemData == null)
        {
            return true;
        }
        else
        {
            // Full means stackSize has reached stackSizeCap.
            if (item.stackSize < item.rawItemData.stackSizeCap)
            {
                return true;
            }
            return false;
        }    
    }
}
