using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws the slot grid for linkedInventory, places the inversion button and sets up the linked
/// crafting panels.
/// </summary>
public class InventoryUI : MonoBehaviour
{
    [SerializeField] public PlayerManager belongingPlayer;
    
    [SerializeField] public GameObject inventorySlotPrefab;
    
    [SerializeField] public GameObject inversionButtonPrefab;
    public GameObject inversionButton;
    
    [Header("Slot Offset")]
    [SerializeField] public Vector2 constantSlotOffset;
    [SerializeField] public Vector2 cumulativeSlotOffset;
    
    [SerializeField] public Vector2 radialBackgroundBorderOffset;
    
    [Header("Stack Size Offet")]
    [SerializeField] public Vector2 constantStackSize;
    [SerializeField] public Vector2 cumulativeStackSize;
    
    [SerializeField] private int maxRows = 99;
    
    [Header("Attachments")]
    
    [SerializeField] public GameObject backgroundAttachment;
    //make sure to remove this link from any inventory it was linked to before replacing
    
    
    [SerializeField] private BaseInventory backing_linkedInventory;

    /// <summary>
    /// Setting this moves the UI's registration from the old inventory to the new one, and hands
    /// crafting ingredient and product inventories to their sub UIs.
    /// </summary>
    public BaseInventory linkedInventory
    {
        get
        {
            return backing_linkedInventory;
        }
        set
        {
            //this catches if the inventory is changed, but the old one isn't set to null first (use UpdateVisuals() to set it to null)
            if (backing_linkedInventory != null && backing_linkedInventory.linkedUIs.Contains(this))
            {
                // Removes every entry for this UI, so repeated adds cannot leave a stale link.
                backing_linkedInventory.linkedUIs.RemoveAll((InventoryUI ui) => ui == this);
            }
            
            backing_linkedInventory = value;
            
            if (value != null)
            {
                value.linkedUIs.Add(this);
                
                //hand off crafting slots in a crafting table to crafting slots
                if (value.GetComponent<CraftingIngredientInventory>() is CraftingIngredientInventory ingredient && craftingIngredientUI != null && ingredient != value)
                {
                    craftingIngredientUI.linkedInventory = ingredient;
                }
                if (value.GetComponent<CraftingProductInventory>() is CraftingProductInventory product && craftingProductUI != null && product != value)
                {
                    craftingProductUI.linkedInventory = product;
                }
            }
        }
    }
    
    
    [SerializeField] public bool interactable = true;
    [SerializeField] public InventoryUI transferInventoryUI;
    [SerializeField] public List<GameObject> instantiatedInventorySlots;
    [SerializeField] public List<CustomSlider> craftSliders = new List<CustomSlider>();
    
    [SerializeField] public Sprite defaultEncapsulatingBG;
    [SerializeField] public Sprite invertedEncapsulatingBG;
    
    [SerializeField] public InventoryUI craftingIngredientUI;
    [SerializeField] public InventoryUI craftingProductUI;
    
    [SerializeField] public GameObject craftingUIparent;
    [SerializeField] public GameObject recipeArrowUI;
    
    [SerializeField] public RecipeMenu recipeSelectionUI;
    [SerializeField] public ExpandArrow recipeSelectionArrow;
    
    [SerializeField] public VisualSlotUI mechanicalCursor;
    
    [SerializeField] public Vector2 constantCraftingOffset;
    [SerializeField] public Vector2 cumulativeCraftingOffset;
    
    public bool mouseOverMe;
    
    
    void Update()
    {
        // mouseOverMe is read by PlayerInventory to block dropping items while the cursor is over
        // this grid.
        mouseOverMe = GlobalVariables.DetectCursor(backgroundAttachment.GetComponent<RectTransform>());
        
        //this visualises crafting if it is currently assigned as our working inventory
        if ( mechanicalCursor != null && linkedInventory.GetComponent<CraftingManager>())
        {
            MechanicalSlotMovement mechanicalSlotMovement = linkedInventory.GetComponent<CraftingManager>().mechanicalSlotMovement;
            
            if (mechanicalSlotMovement && mechanicalSlotMovement.currentJob != null)
            {
                //we can continue if theres a currentJob
                    
                
                GameObject targetSlotUI = null;
                
                // Finds which of the three crafting grids holds the job's target slot, then takes
                // the slot object at the same index.
                if (linkedInventory.GetComponent<CraftingManager>().dumpInventory.inventorySlots.Contains(mechanicalSlotMovement.currentJob.targetSlot))
                {
                    targetSlotUI = instantiatedInventorySlots[linkedInventory.GetComponent<CraftingManager>().dumpInventory.inventorySlots.IndexOf(mechanicalSlotMovement.currentJob.targetSlot)];
                }
                //ingredient
                else if (linkedInventory.GetComponent<CraftingManager>().ingredientInventory.inventorySlots.Contains(mechanicalSlotMovement.currentJob.targetSlot))
                {
                    targetSlotUI = craftingIngredientUI.instantiatedInventorySlots[linkedInventory.GetComponent<CraftingManager>().ingredientInventory.inventorySlots.IndexOf(mechanicalSlotMovement.currentJob.targetSlot)];
                }
                //product
                else if (linkedInventory.GetComponent<CraftingManager>().productInventory.inventorySlots.Contains(mechanicalSlotMovement.currentJob.targetSlot))
                {
                    targetSlotUI = craftingProductUI.instantiatedInventorySlots[linkedInventory.GetComponent<CraftingManager>().productInventory.inventorySlots.IndexOf(mechanicalSlotMovement.currentJob.targetSlot)];
                }
                else
                {
                    Debug.LogError("no crafting inventory contains job's current slot");
                }
                    
                // Eases the cursor toward the target by operationProgress each frame. targetSlotUI
                // stays null if the slot was not found.
                mechanicalCursor.transform.position = Vector3.Lerp(mechanicalCursor.transform.position, targetSlotUI.transform.position, mechanicalSlotMovement.operationProgress);
                
            }
        }
    }

    /// <summary>
    /// Rebuilds the grid so there is one slot object per inventory slot, lays the slots out and
    /// refreshes the crafting panels.
    /// </summary>
    public void UpdateVisuals()
    {
        if (craftingIngredientUI)
        {
            // Crafting sub UIs are unlinked first and relinked further down only if this inventory
            // still has a CraftingManager.
            craftingIngredientUI.linkedInventory = null;
        }
        if (craftingProductUI)
        {
            craftingProductUI.linkedInventory = null;
        }
        if (craftingUIparent)
        {
            craftingUIparent.SetActive(false);
        }
        
        //there is a linked inventory
        if (linkedInventory)
        {
            if (linkedInventory.invertedUsage)
            {
                backgroundAttachment.GetComponent<Image>().sprite = invertedEncapsulatingBG;
            }
            else
            {
                backgroundAttachment.GetComponent<Image>().sprite = defaultEncapsulatingBG;
            }
            
            bool needsUpdate = false;
            
            //this loop subtracts any extraneous inventorySlotGOs if the linked inventory has fewer slots than you have instantiated
            {
                // Removes slot objects from the end. DestroyImmediate makes them disappear before
                // the slots are laid out again.
                int overAmount = instantiatedInventorySlots.Count - linkedInventory.inventorySlots.Count ;
                for (int i = 0; i < overAmount; i ++)
                {
                    needsUpdate = true;
                    
                    DestroyImmediate(instantiatedInventorySlots[instantiatedInventorySlots.Count - 1]);
                    instantiatedInventorySlots.RemoveAt(instantiatedInventorySlots.Count - 1);
                }
            }
            
            //this loop adds any missing inventorySlotGOs if the linked inventory has more slots than you have instantiated
            {
                int underAmount = linkedInventory.inventorySlots.Count - instantiatedInventorySlots.Count;
                for (int i = 0; i < underAmount; i ++)
                {
                    needsUpdate = true;
                    
                    GameObject newSlot = Instantiate(inventorySlotPrefab);
                
                    newSlot.transform.SetParent(backgroundAttachment.transform);
                
                    instantiatedInventorySlots.Add(newSlot);
                
                    //this conveys the inventory so we can access the correct inventory slot
                    newSlot.GetComponent<InventorySlotUI>().inventory = this;
                }
            }
            
            //this loop organizes the slots
            if (needsUpdate)
            {
                //modified this loop to have an upper bound for rows, then to simulate an inverted bounding box if there are not enough slots to fill all rows
                
                int v = 0; int h = 0; int i = 0; int rowsFilled = Mathf.FloorToInt(Mathf.Sqrt(instantiatedInventorySlots.Count)); int horizontalMatch = 0;
                
                //this allows us to have a specific amoumt of rows
                if (rowsFilled > maxRows)
                {
                    rowsFilled = maxRows;
                }
                
                // When the count does not divide evenly, each row ends at the ceiling of
                // (row+1)*count/rows. For 10 slots in 3 rows, rows end after 4, 7 and 10 slots,
                // giving 4, 3 and 3.
                for (int w = 0; w < instantiatedInventorySlots.Count; w++)
                {
                    //setting the position of slot at i/rowsFilled is technically correct, but it looks cooler if there are fewer slots in the last row so its centered?
                    //#DUNG v * cumulativeSlotOffset is faked, it creates an offset based on how many rows we've counted in v
                    instantiatedInventorySlots[w].GetComponent<RectTransform>().anchoredPosition = new Vector2((h * cumulativeSlotOffset.x) + (constantSlotOffset.x), (v * cumulativeSlotOffset.y ) + (constantSlotOffset.y));
                    i++;
                    //#DUNG this if statement checks if we have the ability to make the last row of slots shorter
                    if (linkedInventory.inventorySlots.Count % rowsFilled > 0)
                    {
                        //#dung this checks if we've filled up the current row with as many slots as we *should have* (this makes it so that all the rows have the same amount of slots besides the last one)
                        if (i >= Mathf.CeilToInt(0.001f + (v + 1) *
                                                 ((float)linkedInventory.inventorySlots.Count / (float)rowsFilled)))
                        {
                            //this resets the horizontal "counter".
                            h = 0;
                            //this increments the vertical loop which is basically the rows loop
                            v++;
                        }
                        else
                        {
                            //this increments the horizontal "counter" without a v++ meaning that we stay on the same row height
                            h++;
                        }
                    }
                    //#dung this else catches when we have a perfect square amount of slots for the [hardcoded] amount of rows that we want (it does a similar similar thing as the if)
                    else
                    {
                        // When the count divides evenly, each row holds count/rows slots. For 9
                        // slots in 3 rows the row breaks after every third slot.
                        if (h + 2 > linkedInventory.inventorySlots.Count / rowsFilled)
                        {
                            h = 0;
                            v++;
                        }
                        else
                        {
                            h++;
                        }
                    }
                }
                
                //this calculates the size of our background by multiplying our biggest rows and columns by an offset that we need to designate
                horizontalMatch = h + 1;
                // Guarding Count > 0 keeps the modulo off the empty case, where rowsFilled would
                // be 0.
                if (linkedInventory.inventorySlots.Count > 0 && linkedInventory.inventorySlots.Count % rowsFilled == 0)
                {
                    horizontalMatch = linkedInventory.inventorySlots.Count / rowsFilled;
                }
                backgroundAttachment.GetComponent<RectTransform>().sizeDelta = new Vector2(
                    2 * radialBackgroundBorderOffset.x + horizontalMatch * Mathf.Abs(cumulativeSlotOffset.x),
                    2 * radialBackgroundBorderOffset.y + rowsFilled * Mathf.Abs(cumulativeSlotOffset.y));
            }

            
            //this loop ensures that the inventory slots have a reference to their linked slot, then they update their visuals
            for (int i = 0; i < instantiatedInventorySlots.Count; i++)
            {
                instantiatedInventorySlots[i].GetComponent<InventorySlotUI>().slot = linkedInventory.inventorySlots[i];
                instantiatedInventorySlots[i].GetComponent<InventorySlotUI>().UpdateVisuals();
            }
            
            if (linkedInventory.GetComponentInParent<SplineJunction>())
            {
                linkedInventory.GetComponentInParent<SplineJunction>().VisualiseJunction();
            }
            
            //update the invert button to appear if there is a linked structural inventory
            if ( linkedInventory.inversible && inversionButton == null)
            {
                inversionButton = Instantiate(inversionButtonPrefab);
                
                inversionButton.transform.SetParent(backgroundAttachment.transform);
                // The position and double scale are fixed values, not taken from the slot offsets.
                inversionButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(5.1f,-12);
                inversionButton.GetComponent<RectTransform>().localScale *= 2;
                inversionButton.GetComponent<InventoryButtonUI>().inventory = this;
                
            }
            //update the invert button to disappear if there is no linked structural inventory
            else if ( !linkedInventory.inversible && inversionButton != null)
            {
                Destroy(inversionButton);
            }
            
            //this part belongs to a table crafting inventory
            if (linkedInventory.GetComponent<CraftingManager>())
            {
                if (craftingIngredientUI)
                {
                    craftingIngredientUI.linkedInventory = linkedInventory.GetComponent<CraftingManager>().ingredientInventory;
                }
                if (craftingProductUI)
                {
                    craftingProductUI.linkedInventory = linkedInventory.GetComponent<CraftingManager>().productInventory;
                }
                
                if (craftingUIparent)
                {
                    craftingUIparent.SetActive(true);
                }
            }
            
            if (mechanicalCursor != null && linkedInventory.GetComponent<CraftingManager>())
            {
                mechanicalCursor.transform.SetAsLastSibling();
                
                mechanicalCursor.UpdateGivenVisuals(linkedInventory.GetComponent<CraftingManager>().mechanicalSlotMovement.mechanicalSlot.item);
            }
            
        }
        
        if (craftingUIparent)
        {
            // The crafting panel width is one cumulativeCraftingOffset per ingredient, per
            // product, plus one for the arrow. A recipe with 2 ingredients and 1 product gives 4.
            if (craftingIngredientUI.linkedInventory is CraftingIngredientInventory ingredientInventory)
            {
                var recipeSize = ingredientInventory.craftingManager.currentRecipe.ingredients.Count +
                                       ingredientInventory.craftingManager.currentRecipe.products.Count + 1;
                
                craftingUIparent.GetComponent<RectTransform>().sizeDelta = constantCraftingOffset + cumulativeCraftingOffset * recipeSize;
                
                
                // Multiplying by (1,0) zeroes the vertical offsets, so the panel keeps the
                // parent's height and only its width changes.
                craftingUIparent.GetComponent<RectTransform>().offsetMin *= new Vector2(1 , 0);
                craftingUIparent.GetComponent<RectTransform>().offsetMax *= new Vector2(1 , 0);
                    
                if (recipeArrowUI)
                {
                    // Shifts the arrow by half the difference between ingredient and product
                    // counts. 3 ingredients and 1 product move it by one slot offset.
                    recipeArrowUI.GetComponent<RectTransform>().anchoredPosition = new Vector2(cumulativeSlotOffset.x * 
                        ((ingredientInventory.craftingManager.currentRecipe.ingredients.Count -
                          ingredientInventory.craftingManager.currentRecipe.products.Count) / 2f), 0);
                }

                if (recipeSelectionUI)
                {
                    // The recipe menu is rebuilt only when its entry count no longer matches the
                    // available recipes.
                    if (recipeSelectionUI.instantiatedRecipeSelections.Count !=
                        recipeSelectionUI.avaliableRecipes.Count)
                    {
                        recipeSelectionUI.UpdateVisuals();
                    }
                }
            }
        }
        
        if (craftingIngredientUI)
        {
            // Sub UIs are refreshed after this grid, so they draw the crafting inventories linked
            // above.
            if (craftingIngredientUI.linkedInventory && craftingIngredientUI.linkedInventory is CraftingIngredientInventory)
            {
                craftingIngredientUI.UpdateVisuals();
            }
        }
        if (craftingProductUI)
        {
            if (craftingProductUI.linkedInventory && craftingProductUI.linkedInventory is CraftingProductInventory)
            {
                craftingProductUI.UpdateVisuals();    
            }
        }
    }
}
