/*
 * Drives one crafter. A coroutine checks on a fixed tick whether the ingredient inventory holds a
 * full recipe, takes those ingredients and starts progress at 0, while Update advances progress
 * each frame and, once it reaches 1, puts the products into the product inventory.
 * craftingProgress of -1 means idle, and both loops read it to hand work between them. Changing
 * currentRecipe dumps both slot sets and resets progress, and every craft slider on the dump
 * inventory's UIs is fed the progress each frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class CraftingManager : MonoBehaviour
{
    [SerializeField]
    public CraftingIngredientInventory ingredientInventory;
    [SerializeField]
    public CraftingProductInventory productInventory;
    [SerializeField]
    public BaseInventory dumpInventory;

    [SerializeField]
    public MechanicalSlotMovement mechanicalSlotMovement;

    [SerializeField]
    public float craftingProgress = -1; //less than zero is not crafting

    [SerializeField]
    private CraftingRecipe backing_currentRecipe;
    /// <summary>
    /// Setting the recipe always dumps and rebuilds both slot lists and ends a running craft.
    /// </summary>
    public CraftingRecipe currentRecipe { get { return backing_currentRecipe; } set { backing_currentRecipe = value; UpdateRecipe(); } }
    [SerializeField]
    private CraftingRecipe DEBUG_manualRecipe;
    /// <summary>
    /// Refilled each tick with the product slot counts as they stood at the end of that tick.
    /// </summary>
    private List<float> outputStackSizesLastTick = new List<float>();
    [SerializeField]
    public float tickTime;

    /// <summary>
    /// Slots are rebuilt for the serialized recipe before the first tick runs, so the ingredient
    /// and product lists match it.
    /// </summary>
    private void Start()
    {
        ingredientInventory.DumpSlots();
        productInventory.DumpSlots();
        StartCoroutine(CraftOnTick());
    }

    /// <summary>
    /// Runs for the life of the component; WaitForSeconds uses scaled time, so changing
    /// Time.timeScale also changes how often the check happens.
    /// </summary>
    public IEnumerator CraftOnTick() //not framerate dependant
    {
        while (true)
        {
            if (craftingProgress == -1)
            {
                bool tempAllCanCraft = true;
                foreach (InventoryItem item in currentRecipe.ingredients)
                {
                    if (ingredientInventory.CountTypeOfItem(item) < item.stackSize)
                    { tempAllCanCraft = false; ; }
                }
                // Ingredients are taken only after every one is confirmed present, so a partial
                // recipe consumes nothing.
                if (tempAllCanCraft)
                {
                    foreach (InventoryItem item in currentRecipe.ingredients)
                    {
                        if (ingredientInventory.RemoveItem(item) != 0)
                        { Debug.LogError("tried to craft without enough ingredients"); }
                        ingredientInventory.UpdateUIs();
                    }
                    craftingProgress = 0;
                }
            }
            outputStackSizesLastTick = new List<float>();
            foreach (InventorySlot slot in productInventory.inventorySlots)
            { outputStackSizesLastTick.Add(slot.item.stackSize); }

            yield return new WaitForSeconds(tickTime);
        }
    }

    private void Update()
    {
        // A recipe placed in the debug field is applied once through the property setter, then the
        // field is cleared.
        if (DEBUG_manualRecipe != null)
        {
            currentRecipe = DEBUG_manualRecipe;
            DEBUG_manualRecipe = null;
        }

        if (craftingProgress != -1)
        {
            bool tempAllCanCraft = true;
            if (productInventory.CountEmptySlots() == 0)
            {
                foreach(InventoryItem currentProduct in currentRecipe.products)
                {
                    if(productInventory.CountTypeOfItem(currentProduct) == 0)
                    { tempAllCanCraft = false; }
                    else if(!productInventory.inventorySlots.Where(slot => GlobalVariables.CompareItems(slot.item, currentProduct)).Where(slot => slot.item.stackSize + currentProduct.stackSize <= slot.item.rawItemData.stackSizeCap).Any())
                    { tempAllCanCraft = false;  }
                }
            }//if there are no free slots, need to check adding on each product to at least one slot without overflow. if there is free slots this isn't necessary because crafting will stop when you run out of free slots
            // When the products cannot fit, progress is held at 0 instead of kept, so a blocked
            // craft restarts its full timer once space frees up.
            if (!tempAllCanCraft)
            { craftingProgress = 0; }
            else
            { craftingProgress += Time.deltaTime / currentRecipe.craftingTime; }

            // Progress grows by deltaTime / craftingTime; with craftingTime 4 at 60 frames per
            // second each frame adds about 0.0042, and the craft completes after about 240 frames.
            if (craftingProgress >= 1)
            {
                // removeFromList false leaves the recipe's product entries unchanged, so the same
                // recipe can be crafted again.
                if(productInventory.AddItemsViaList(currentRecipe.products, false).Count != 0)
                { Debug.LogError("crafted without enough space"); }
                productInventory.UpdateUIs();
                craftingProgress = -1;
            }
        }

        // The sliders clamp to 0..1, so the idle value -1 shows them at their base size.
        foreach (InventoryUI ui in dumpInventory.linkedUIs)
        {
            foreach (CustomSlider slider in ui.craftSliders)
            {
                slider.UpdateSlider(craftingProgress);
            }
        }
    }

    /// <summary>
    /// The ingredient dump refreshes only its own UIs, while the product dump also refreshes the
    /// dump inventory's, so that inventory is redrawn once; any queued slot-movement job is dropped
    /// as well.
    /// </summary>
    public void UpdateRecipe()
    {
        ingredientInventory.DumpSlots(1);
        productInventory.DumpSlots();
        mechanicalSlotMovement.avaliableJobs.Clear();
        mechanicalSlotMovement.currentJob = null;
        craftingProgress = -1;
    }
}
