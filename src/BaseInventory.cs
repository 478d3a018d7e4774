/*
 * Holds a list of slots and moves item counts in and out of them, refreshing every linked
 * InventoryUI after each change. AddItem and RemoveItem each return how much of the request could
 * not be met, and the list helpers and the crafting classes build on those returns. A slot counts
 * as empty when its item has no rawItemData, and specificItemData can tie an empty slot to one
 * kind of item. DropItem and EmptyInventoryOntoFloor move contents into the world, either as a
 * dropped bag for stacks over one or as a single physical item.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BaseInventory : MonoBehaviour
{
    [SerializeField]
    public List<InventorySlot> inventorySlots = new List<InventorySlot>();
    /// <summary>
    /// Every InventoryUI here has UpdateVisuals called whenever this class changes the contents.
    /// </summary>
    public List<InventoryUI> linkedUIs = new List<InventoryUI>();
    /// <summary>
    /// When set, AddItem ignores both the stack cap and the slot restrictions, and piles every unit
    /// into the first matching slot.
    /// </summary>
    [SerializeField]
    public bool singleStacker;
    [SerializeField]
    public bool inversible;
    [SerializeField]
    public bool invertedUsage;

    /// <summary>
    /// Adds passItem.stackSize units one at a time and returns how many did not fit; passItem
    /// itself is not changed. Example: adding 5 with a matching slot at 8 of cap 10 raises that
    /// slot to 10, puts 1 into the first allowed empty slot, and the next passes grow that new
    /// stack to 3, returning 0.
    /// </summary>
    public virtual int AddItem(InventoryItem passItem)
    {
        //returns excess items
        int temp_addCountRemaining = passItem.stackSize;

        if (!singleStacker)
        {
            while (temp_addCountRemaining > 0)
            {
                // Partly filled matching stacks are topped up before any empty slot is used, so
                // one kind spreads across as few slots as the cap allows.
                if (inventorySlots.Any(slot => GlobalVariables.CompareItems(slot.item, passItem) && slot.item.stackSize < slot.item.rawItemData.stackSizeCap))
                {
                    inventorySlots.First(slot => GlobalVariables.CompareItems(slot.item, passItem) && slot.item.stackSize < slot.item.rawItemData.stackSizeCap).item.stackSize++;
                    temp_addCountRemaining--;
                }
                else if (inventorySlots.Any(slot => slot.item.rawItemData == null && (slot.specificItemData == passItem.rawItemData || slot.specificItemData == null)))
                {
                    // An empty slot is allowed only if it has no restriction or is restricted to
                    // this item's data.
                    InventorySlot emptySlot = inventorySlots.First(slot => slot.item.rawItemData == null && (slot.specificItemData == passItem.rawItemData || slot.specificItemData == null));
                    emptySlot.item = GlobalVariables.DuplicateItemData(passItem);
                    // The new stack starts at 1 because this pass places just one unit; later
                    // passes find it through the matching branch above.
                    emptySlot.item.stackSize = 1;
                    temp_addCountRemaining--;
                }
                else
                {
                    UpdateUIs();
                    return temp_addCountRemaining; //returns count remaining to add because there are no free slots
                }
            }
            UpdateUIs();
            return temp_addCountRemaining;
        }
        else
        {
            while (temp_addCountRemaining > 0)
            {
                // There is no cap check here, so a single matching slot absorbs the whole
                // remainder; a new slot is used only while no slot matches yet.
                if (inventorySlots.Any(slot => GlobalVariables.CompareItems(slot.item, passItem)))
                {
                    inventorySlots.First(slot => GlobalVariables.CompareItems(slot.item, passItem)).item.stackSize++;
                    temp_addCountRemaining--;
                }
                else
                {
                    // Restrictions set by specificItemData are not checked on this path.
                    if (inventorySlots.Any(slot => slot.item.rawItemData == null))
                    {
                        InventorySlot emptySlot = inventorySlots.First(slot => slot.item.rawItemData == null);
                        emptySlot.item = GlobalVariables.DuplicateItemData(passItem);
                        emptySlot.item.stackSize = 1;
                        temp_addCountRemaining--;
                    }
                    else
                    {
                        UpdateUIs();
                        return temp_addCountRemaining;//returns count remaining to add because there are no free slots
                    }
                }
            }
            UpdateUIs();
            return temp_addCountRemaining;
        }
    }

    /// <summary>
    /// Removes up to passItem.stackSize units across all matching slots and returns the shortfall;
    /// units already taken are not put back when the total falls short. Example: slots A with 5 and
    /// B with 3, removing 6, empties B, takes 3 from A to leave 2, and returns 0.
    /// </summary>
    public virtual int RemoveItem(InventoryItem passItem)
    {
        //returns remaining removal count, if it can't remove everything
        int temp_subtractCountRemaining = passItem.stackSize;
        List<InventorySlot> matchingSlots = inventorySlots.Where(slot => GlobalVariables.CompareItems(slot.item, passItem)).ToList();
        matchingSlots.Reverse();//when removing, take from later slots first
        foreach (InventorySlot slot in matchingSlots)
        {
            // The last slot needed gives up only the remainder, and the loop stops there.
            if (slot.item.stackSize >= temp_subtractCountRemaining)
            {
                slot.item.SubtractFromStack(temp_subtractCountRemaining);
                temp_subtractCountRemaining = 0;
                break;
            }

            temp_subtractCountRemaining -= slot.item.stackSize;
            slot.item.SubtractFromStack(slot.item.stackSize);
        }
        UpdateUIs();
        return temp_subtractCountRemaining;
    }

    public virtual int CountTypeOfItem(InventoryItem passItem)
    {
        int temp_count = 0;
        foreach (InventorySlot slot in inventorySlots.Where(slot => GlobalVariables.CompareItems(slot.item, passItem)))
        {
            temp_count += slot.item.stackSize;
        }
        return temp_count;
    }

    /// <summary>
    /// Uses the same empty test as AddItem, no rawItemData on the slot's item.
    /// </summary>
    public int CountEmptySlots()
    {
        int temp_count = 0;
        foreach (InventorySlot slot in inventorySlots.Where(slot => slot.item.rawItemData == null))
        {
            temp_count++;
        }
        return temp_count;
    }

    /// <summary>
    /// With removeFromList set, each item's stackSize is overwritten with what did not fit and
    /// those items are returned; otherwise the items keep their counts, the returned list is always
    /// empty, and a remainder only logs a warning.
    /// </summary>
    public virtual List<InventoryItem> AddItemsViaList(List<InventoryItem> items, bool removeFromList = true)
    {
        List<InventoryItem> temp_leftOverItems = new List<InventoryItem>();
        foreach (InventoryItem item in items)
        {
            if (removeFromList)
            {
                item.stackSize = AddItem(item);
                if (item.stackSize != 0)
                { temp_leftOverItems.Add(item); }
            }
            else
            {
                if (AddItem(item) != 0)
                { Debug.LogWarning("there should probably be no remainder given that said remainder does nothing."); }
            }
        }
        UpdateUIs();
        return temp_leftOverItems;
    }
    /// <summary>
    /// Callers are expected to have checked the counts first; a shortfall only logs an error, and
    /// what was removed stays removed.
    /// </summary>
    public virtual void RemoveItemsViaList(List<InventoryItem> items)
    {
        foreach (InventoryItem item in items)
        {
            if (RemoveItem(item) != 0)
            { Debug.LogError("RemoveItemsViaList() should not be called if the sufficient items were not in there, this check should be externally performed."); }
        }
    }

    public virtual void UpdateUIs()
    {
        foreach (InventoryUI linkedUI in linkedUIs)
        {
            linkedUI.UpdateVisuals();
        }
    }

    /// <summary>
    /// A stack over one goes into the first DroppedInventory the overlap sphere returns within
    /// bagDropSearchRadius, or into a new bag prefab at this position if none is found; a stack of
    /// one or less becomes its own item prefab pushed forward by itemDropSpeed.
    /// </summary>
    public void DropItem(InventoryItem passItem)
    {//drops items in a bag on the floor
        if (passItem.stackSize > 1)
        {
            //check for droppedinventory in a radius
            bool foundSuitableBag = false;
            foreach (Collider hit in Physics.OverlapSphere(transform.position, GlobalVariables.Instance.bagDropSearchRadius, GlobalVariables.Instance.potentialInventoryMask))
            {
                // foundSuitableBag keeps later hits from receiving the same stack a second time.
                if (!foundSuitableBag && hit.GetComponent<DroppedInventory>())
                {
                    hit.GetComponent<DroppedInventory>().AddItem(passItem);
                    foundSuitableBag = true;
                }
            }
            //if no bags found, spawn new one
            if (!foundSuitableBag)
            {
                GameObject newBag = Instantiate(GlobalVariables.Instance.droppedBagPrefab);
                newBag.transform.position = transform.position;
                newBag.GetComponent<DroppedInventory>().AddItem(passItem);
            }
        }
        else
        {
            GameObject newDrop = Instantiate(passItem.rawItemData.itemPrefab.gameObject);
            // The spawned object's slot gets the result of DuplicateItemData, not passItem itself.
            newDrop.GetComponent<RealItemObject>().internalSlot.item = GlobalVariables.DuplicateItemData(passItem);
            newDrop.GetComponent<RealItemObject>().detachTime = 1;
            newDrop.transform.position = transform.position;
            newDrop.GetComponent<Rigidbody>().AddForce(GlobalVariables.Instance.itemDropSpeed * transform.forward);
        }
    }
    /// <summary>
    /// Drops every filled slot, then zeroes every slot whether it was filled or not.
    /// </summary>
    public void EmptyInventoryOntoFloor()
    {
        foreach (InventorySlot slot in inventorySlots)
        {
            // Empty slots have nothing to drop.
            if (slot.item.rawItemData != null)
            {
                DropItem(slot.item);
            }
            // The slot is emptied by setting its count to zero, which also clears its item data.
            slot.item.stackSize = 0;
        }
    }
}
