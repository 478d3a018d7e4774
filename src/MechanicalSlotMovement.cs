/*
 * Runs an automated single-slot mover that shuttles items between a crafting manager's product,
 * ingredient and dump inventories. Each frame it queues pickup jobs for filled product slots and
 * putdown jobs for ingredient slots below half their stackSizeCap. When empty, it can chain a
 * priority 2 pickup from the dump to feed a restock. It then picks the highest-priority job valid
 * for what the mechanical slot holds, or dumps a stray item. A job completes after jobDuration
 * seconds of progress, moves as much of the stack as fits, refreshes all three inventory UIs and
 * is removed.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class MechanicalSlotMovement : MonoBehaviour
{
    /// <summary>
    /// Job being timed; it may be one not held in avaliableJobs, such as a dump-restock pickup or
    /// an emergency dump.
    /// </summary>
    public MechanicalSlotJob currentJob;

    [SerializeField] public CraftingManager craftingManager;
    [SerializeField] public InventorySlot mechanicalSlot;

    [SerializeField] public List<MechanicalSlotJob> avaliableJobs = new List<MechanicalSlotJob>();

    [SerializeField] public float jobDuration = 0.5f;
    /// <summary>
    /// Runs from 0 to 1 over jobDuration seconds and resets whenever currentJob changes.
    /// </summary>
    public float operationProgress = 0;

    private void Update()
    {
        //PICKUP
        foreach (InventorySlot productSlot in craftingManager.productInventory.inventorySlots)
        {
            //pickup: item exists, no wrong item, job doesnt already exist, loooow priority
            if (productSlot.item.rawItemData != null && mechanicalSlot.item.rawItemData != productSlot.item.rawItemData)
            {
                bool preExistingJob = false;
                foreach (MechanicalSlotJob job in avaliableJobs)
                {
                    if (job.targetSlot == productSlot) preExistingJob = true;
                }
                if (!preExistingJob)
                {
                    // Valid data of null plus the item lets the pickup run while the mechanical
                    // slot is empty or already holds that item.
                    MechanicalSlotJob pickupJob = new MechanicalSlotJob { targetSlot = productSlot, operation = 0, validData = { null, productSlot.item.rawItemData }, priority = 0 };
                    // Raised above the dump restock (2) when the dump holds fewer of this item
                    // than the product slot's stack.
                    if (craftingManager.dumpInventory.CountTypeOfItem(productSlot.item) < productSlot.item.stackSize) pickupJob.priority = 3;
                    avaliableJobs.Add(pickupJob);
                }
            }
        }

        //PUTDOWN
        foreach (InventorySlot ingredientSlot in craftingManager.ingredientInventory.inventorySlots)
        {
            bool needingRestock = false;
            if (ingredientSlot.item.rawItemData == null) needingRestock = true;
            else if (ingredientSlot.item.stackSize < ingredientSlot.item.rawItemData.stackSizeCap / 2) needingRestock = true;

            if (needingRestock)
            {
                bool preExistingJob = false;
                foreach (MechanicalSlotJob job in avaliableJobs)
                {
                    if (job.targetSlot == ingredientSlot) preExistingJob = true;
                }
                if (!preExistingJob)
                {
                    // Putdowns rank highest, at 100; they are valid only while the mechanical slot
                    // holds the ingredient slot's reserved type.
                    MechanicalSlotJob putdownJob = new MechanicalSlotJob { targetSlot = ingredientSlot, operation = 1, validData = { ingredientSlot.specificItemData }, priority = 100 };
                    avaliableJobs.Add(putdownJob);
                }
            }
        }

        foreach (MechanicalSlotJob job in avaliableJobs)
        {
            // Only an empty mechanical slot with no job, or one of priority 2 or lower, looks for
            // a dump stack to restock from.
            if (job.operation == 1 && mechanicalSlot.item.rawItemData == null && (currentJob == null || currentJob.priority <= 2))
            {
                bool needingRestock = false;
                if (job.targetSlot.item.rawItemData == null) needingRestock = true;
                else if (job.targetSlot.item.stackSize < job.targetSlot.item.rawItemData.stackSizeCap / 2) needingRestock = true;

                if (needingRestock)
                {
                    // Finds the first dump slot whose item is one this ingredient slot accepts.
                    InventorySlot dumpMatchingResultSlot = craftingManager.dumpInventory.inventorySlots.FirstOrDefault(slot => job.validData.Contains(slot.item.rawItemData));
                    // Requires a non-null reserved type, otherwise the null entry would match an
                    // empty dump slot.
                    if (job.validData.Any(data => data != null) && dumpMatchingResultSlot != null)
                    {
                        bool preExistingJob = false;
                        foreach (MechanicalSlotJob otherJob in avaliableJobs)
                        {
                            if (otherJob.targetSlot == dumpMatchingResultSlot) preExistingJob = true;
                        }
                        if (!preExistingJob)
                        {
                            MechanicalSlotJob pickupJob = new MechanicalSlotJob { targetSlot = dumpMatchingResultSlot, operation = 0, validData = { null, dumpMatchingResultSlot.item.rawItemData }, priority = 2 };
                            // Set directly and not queued, then the search stops at the first
                            // restock found.
                            currentJob = pickupJob;
                            break;
                        }
                    }
                }  
            }
        }

        foreach (MechanicalSlotJob job in avaliableJobs)
        {
            // Jobs are checked in ascending priority order from the last sort, so among valid jobs
            // the highest priority ends up chosen.
            if (job.validData.Contains(mechanicalSlot.item.rawItemData))
            {
                // Pickups need room in the mechanical slot, putdowns need room in the target; &&
                // binds tighter than ||.
                if (job.operation == 0 && mechanicalSlot.CheckSpace() || job.operation == 1 && job.targetSlot.CheckSpace())
                {
                    if (currentJob == null)
                    {
                        currentJob = job;
                        operationProgress = 0;
                    }
                    else if (currentJob != job && job.priority > currentJob.priority)
                    {
                        currentJob = job;
                        operationProgress = 0;
                    }
                }
            }
        }

        // With no job but an item in hand, it goes to a matching dump stack with room, else the
        // first empty dump slot.
        if (currentJob == null && mechanicalSlot.item.rawItemData != null)
        {
            InventorySlot emergencyDumpSlot = craftingManager.dumpInventory.inventorySlots.FirstOrDefault(slot => GlobalVariables.CompareItems(slot.item, mechanicalSlot.item) && slot.CheckSpace());
            if (emergencyDumpSlot == null)
            {
                emergencyDumpSlot = craftingManager.dumpInventory.inventorySlots.FirstOrDefault(slot => slot.item.rawItemData == null);
            }
            if (emergencyDumpSlot != null)
            {
                // Priority 1 lets any queued pickup or putdown above it replace the dump on a
                // later frame.
                MechanicalSlotJob dumpJob = new MechanicalSlotJob { targetSlot = emergencyDumpSlot, operation = 1, validData = { mechanicalSlot.item.rawItemData }, priority = 1 };
                currentJob = dumpJob;
            }
        }

        avaliableJobs = avaliableJobs.OrderBy(job => job.priority).ToList();
        // A job dropped because the held item changed is removed; List.Remove simply returns false
        // for jobs that were never queued.
        if (currentJob != null && !currentJob.validData.Contains(mechanicalSlot.item.rawItemData))
        {
            avaliableJobs.Remove(currentJob);
            currentJob = null;
        }

        if (currentJob != null)
        {
            // Progress adds deltaTime divided by jobDuration: at 0.5 seconds that is 2 per second,
            // so the job finishes after half a second.
            operationProgress += Time.deltaTime * (1f / jobDuration);
            if (operationProgress >= 1)
            {
                if (currentJob.operation == 0)
                {
                    if (currentJob.validData.Contains(mechanicalSlot.item.rawItemData))
                    {
                        if (mechanicalSlot.item.rawItemData == null)
                        {
                            // An empty mechanical slot first takes one copy of the item, so
                            // AddToStack below has a type to stack onto.
                            mechanicalSlot.item = GlobalVariables.DuplicateItemData(currentJob.targetSlot.item);
                            if (mechanicalSlot.item.rawItemData != null) mechanicalSlot.item.stackSize = 1;
                            else mechanicalSlot.item.stackSize = -1;
                            currentJob.targetSlot.item.stackSize--;
                        }
                        // AddToStack returns the amount that did not fit, which becomes what is
                        // left in the source slot.
                        currentJob.targetSlot.item.stackSize = mechanicalSlot.item.AddToStack(currentJob.targetSlot.item.stackSize, false);
                    }
                    else
                    {
                        Debug.LogError("job should be valid by now");
                    }
                }
                else if (currentJob.operation == 1)
                {
                    if (currentJob.validData.Contains(mechanicalSlot.item.rawItemData))
                    {
                        if (currentJob.targetSlot.item.rawItemData == null)
                        {
                            // An empty target is seeded with one item before the rest is stacked
                            // in.
                            currentJob.targetSlot.item = GlobalVariables.DuplicateItemData(mechanicalSlot.item);
                            currentJob.targetSlot.item.stackSize = 1;
                            mechanicalSlot.item.stackSize--;
                        }
                        mechanicalSlot.item.stackSize = currentJob.targetSlot.item.AddToStack(mechanicalSlot.item.stackSize, false);
                    }
                    else
                    {
                        Debug.LogError("job should be valid by now");
                    }
                }

                craftingManager.dumpInventory.UpdateUIs();
                craftingManager.ingredientInventory.UpdateUIs();
                craftingManager.productInventory.UpdateUIs();
                // The finished job is dropped; the next frame's scan queues it again if the slot
                // still needs work.
                avaliableJobs.Remove(currentJob);
                currentJob = null;
                operationProgress = 0;
            }
        }
    }
    public class MechanicalSlotJob
    {
        public InventorySlot targetSlot;
        public int operation; //0 = pickup / 1 = putdown
        /// <summary>
        /// Item types the mechanical slot may hold for the job to run; a null entry means empty.
        /// </summary>
        public List<RawItemData> validData = new List<RawItemData>();
        /// <summary>
        /// Higher numbers win when jobs compete for currentJob.
        /// </summary>
        public int priority;
    }
}
