using UnityEngine;
using System.Linq;

/// <summary>
/// Fixed inventory that outputs onto the belt attached to its output anchor, at belt speed.
/// </summary>
public class StructuralInventory : BaseInventory
{
    [SerializeField] public SplineAnchor input;
    [SerializeField] public SplineAnchor output;
    
    [SerializeField] private Vector3 conveyorClogSize;
    [SerializeField] public LayerMask conveyorClogMask;
    
    float timeSinceLastOutput;
    
    void Update()
    {
        timeSinceLastOutput += Time.deltaTime;
        
        //this outputs
        if (output 
            && output.attachment != null 
            && Physics.OverlapBox(output.transform.position + output.attachment.itemDisappearBuffer * output.transform.forward, conveyorClogSize/2, output.transform.rotation, conveyorClogMask).Length == 0 
            && timeSinceLastOutput > 1f/output.attachment.beltSpeed)
        {
            PutItemInWorld();
        }
    }

    /// <summary>
    /// Same as the flexible version, except that nothing is output while the attached belt is
    /// paused.
    /// </summary>
    public bool PutItemInWorld(InventoryItem specificItem = null)
    {
        // output.attachment is used without a null check, so a belt must be attached before this
        // is called.
        if (!output.attachment.paused)
        {
            if (inventorySlots.Any(slot => slot.item.rawItemData != null))
            {
                
                //operate on specific item
                if (specificItem != null)
                {
                    //if we remove the item, run the rest
                    if (RemoveItem(specificItem) == 0)
                    {
                        UpdateUIs();

                        output.attachment.CreateItem(specificItem);
                        
                        timeSinceLastOutput = 0;
                        
                        return true;
                    }
                }
                //operate on last slot
                else
                {
                    InventorySlot tempSlot = inventorySlots.Last(slot => slot.item.rawItemData != null);

                    //this catches if there isn't any items in the first place;
                    if (tempSlot.item.rawItemData != null)
                    {
                        InventoryItem outputDummyItem =  GlobalVariables.DuplicateItemData(tempSlot.item, -2);
                        outputDummyItem.stackSize = 1;
                    
                        //this catches when there isnt enough space to output (the timed beltspeed should make it so no interim packs would be lost)
                        if (tempSlot.item.SubtractFromStack(1))
                        {
                            UpdateUIs();

                            output.attachment.CreateItem(outputDummyItem);
                            
                            timeSinceLastOutput = 0;
                            
                            return true;
                        }
                    }
                }
            }
        }

        
        
        return false;
    }
}
