using UnityEngine;
using System.Linq;

/// <summary>
/// Flexible inventory that also pushes its contents out onto the belt attached to its output
/// anchor.
/// </summary>
public class FlexibleStructuralInventory : FlexibleInventory
{
    [SerializeField] public SplineAnchor input;
    [SerializeField] public SplineAnchor output;
    
    [SerializeField] private Vector3 conveyorClogSize;
    [SerializeField] public LayerMask conveyorClogMask;
    
    float timeSinceLastOutput;

    public override void Update()
    {
        // Runs the base update first, so slot compacting happens before this frame's output.
        base.Update();
        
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
    /// Puts either specificItem or one item from the last filled slot onto the output belt. Returns
    /// false if nothing was output.
    /// </summary>
    public bool PutItemInWorld(InventoryItem specificItem = null)
    {
        DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(transform.position, Color.green, false, .1f,.1f,1);
        
        
        if (inventorySlots.Any(slot => slot.item.rawItemData != null))
        {
                        
            //operate on specific item
            if (specificItem != null)
            {
                //if we remove the item, run the rest
                if (RemoveItem(specificItem) == 0)
                {
                    UpdateUIs();

                    // Uses output.attachment without a null check, so callers must make sure a
                    // belt is attached.
                    output.attachment.CreateItem(specificItem);
                    
                    timeSinceLastOutput = 0;
                    
                    return true;
                }
            }
            //operate on last slot
            else
            {
                // Takes from the last slot that holds something, so items leave in reverse order
                // of their slots.
                InventorySlot tempSlot = inventorySlots.Last(slot => slot.item.rawItemData != null);

                //this catches if there isn't any items in the first place;
                if (tempSlot.item.rawItemData != null)
                {
                    // A copy with stackSize 1 goes onto the belt, while the slot's own stack is
                    // reduced by one.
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

        
        return false;
    }
}
