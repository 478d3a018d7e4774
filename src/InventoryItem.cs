using UnityEngine;
using System;

//this class represents a stack on single item
[Serializable]
public class InventoryItem
{
    /// <summary>
    /// -1 marks an empty stack. A size of 0 is never stored.
    /// </summary>
    [SerializeField] private int backing_StackSize = -1;
    
    [NonSerialized] public InventorySlot inventorySlot;
    
    [SerializeField] public RawItemData rawItemData;
    public int stackSize 
    {
        get
        {
            return backing_StackSize;
        }
        set
        {
            backing_StackSize = value;
            
            //this makes it so that inventory stack sizes are always safe
            if (backing_StackSize == 0)
            {
                rawItemData = null;
                backing_StackSize = -1;
            }
        }
    }

    /// <summary>
    /// Weapon and tool data swap in the matching subclass, which takes over the stack size and item
    /// data and is started in turn. inventorySlot must already be set.
    /// </summary>
    public virtual void ManualStart()
    {
        //create weapons and other specific items
        if (rawItemData as RawWeaponData != null)
        {
            if (!(this is InventoryWeapon))
            {
                inventorySlot.item = new InventoryWeapon { stackSize = stackSize, rawItemData = rawItemData };
                inventorySlot.item.ManualStart();
            }
        }
        else if (rawItemData as RawToolData != null)
        {
            if (!(this is InventoryTool))
            {
                inventorySlot.item = new InventoryTool { stackSize = stackSize, rawItemData = rawItemData };
                inventorySlot.item.ManualStart();
            }
        }
    }
    
    //add an amount to an existing InventoryItem's stack, returns the amount that could not be added
    public int AddToStack(int value, bool singleStack = false)
    {
        int amountLeftToAdd = value;
        
        while (amountLeftToAdd > 0)
        {
            
            
            //this catches if this is a stacker (for example, resource)
            if (singleStack == false)
            {
                //this makes sure we don't add more than it can take
                if (stackSize < rawItemData.stackSizeCap)
                {
                    // An empty stack (-1) that holds item data counts from zero.
                    stackSize = Mathf.Max(stackSize, 0) + 1;
                    amountLeftToAdd--;
                }
            
                //this catches when there isn't enough space to store everything
                else
                {
                    return amountLeftToAdd;
                }
            }
            else
            {
                //this makes sure we don't add more than it can take
                if (stackSize < 1)
                {
                    stackSize = Mathf.Max(stackSize, 0) + 1;
                    amountLeftToAdd--;
                }
            
                //this catches when there isn't enough space to store everything
                else
                {
                    return amountLeftToAdd;
                }
            }
        }
        return amountLeftToAdd;
    }

    //subtract an amount from an existing InventoryItem's stack, returns true if successfully subtracted
    public bool SubtractFromStack(int value)
    {
        //this makes sure that it is safe to take value from stack size
        if (stackSize >= value)
        {
            stackSize -= value;
            return true;
        }
        else
        {
            return false;
        }
    }
}
