/*
 * Builds the scrollable grid of crafting recipes. Old cells are destroyed, the list is padded to
 * whole rows, and each RecipeSelectionUI is filled and reports its section heights. Finished rows
 * are equalised and stacked downward. The background width follows the widest cell, and the scroll
 * content height follows CalculateSize, which also sets the scroll range.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class RecipeMenu : ScrollingUI
{
    [SerializeField] public PlayerManager player;
    [SerializeField] public List<CraftingRecipe> avaliableRecipes = new List<CraftingRecipe>();
    [SerializeField] public GameObject recipeSelectionPrefab;
    [SerializeField] public GameObject backgroundAttachment;

    [SerializeField] public List<GameObject> instantiatedRecipeSelections;
    [SerializeField] public float scrollSpeed;
    [SerializeField] public InventoryUI crafterIngredientDisplay;

    [Header("Slot Offset")]
    [SerializeField] public Vector2 slotOffsetAtBase;
    [SerializeField] public Vector2 slotOffsetPerSlot;
    [SerializeField] public Vector2 radialBackgroundBorderOffset;
    [SerializeField] public Vector2 extraSize;
    [SerializeField] private int columns;
    [SerializeField] private bool invertMouseOverDirections;

    public bool mouseOverMe;

    void Update()
    {
        // invertMouseOverDirections is passed as the third DetectCursor argument, so hover testing
        // can be set per menu.
        mouseOverMe = GlobalVariables.DetectCursor(backgroundAttachment.GetComponent<RectTransform>(), false, invertMouseOverDirections);
        if (mouseOverMe)
        {
            if (Input.GetAxis("Mouse ScrollWheel") != 0f)
            {
                // Wheel up lowers the scroll percent, which is clamped to 0 to 1.
                scrollPercent = Mathf.Clamp(scrollPercent + (scrollSpeed * -Input.GetAxis("Mouse ScrollWheel")), 0, 1);
            }
        }
    }

    public override void UpdateVisuals()
    {
        //Backup destroy and remake
        foreach (GameObject slot in instantiatedRecipeSelections)
        {
            Destroy(slot);
        }

        instantiatedRecipeSelections = new List<GameObject>();

        //1. Get recipe array
        List<CraftingRecipe> recipeArray = new List<CraftingRecipe>();
        recipeArray.AddRange(avaliableRecipes);

        //1b. Make recipe list perfectly divisble by item row length
        while (recipeArray.Count % columns != 0)
        {
            recipeArray.Add(null);
        }

        //2. Move through it, instantiating visual slots depending on what's inside of it
        int curColumnNum = 0;
        int curRowNum = 0;
        float curHeightOffset = 0;

        Vector3 maxSizes = Vector3.zero;
        float maxCellWidth = 0;
        List<RecipeSelectionUI> curSelectionUIRow = new List<RecipeSelectionUI>();

        foreach (CraftingRecipe recipe in recipeArray)
        {
            GameObject selectionObject = Instantiate(recipeSelectionPrefab);
            selectionObject.transform.SetParent(scrollBackgroundAttachment.transform);
            instantiatedRecipeSelections.Add(selectionObject);

            // x steps per column from slotOffsetAtBase.x. y steps per row, starts below the top
            // border and drops by the finished rows' heights.
            selectionObject.GetComponent<RectTransform>().anchoredPosition = new Vector2((slotOffsetPerSlot.x * curColumnNum) + slotOffsetAtBase.x,
                (slotOffsetPerSlot.y * curRowNum) - radialBackgroundBorderOffset.y - curHeightOffset);
            selectionObject.GetComponent<RecipeSelectionUI>().recipeMenu = this;
            selectionObject.GetComponent<RecipeSelectionUI>().currentRecipe = recipe;
            maxSizes = selectionObject.GetComponent<RecipeSelectionUI>().UpdateVisuals(maxSizes);
            curSelectionUIRow.Add(selectionObject.GetComponent<RecipeSelectionUI>());

            // Tracks the widest cell, which later sets the background width.
            if (selectionObject.GetComponent<RectTransform>().sizeDelta.x > maxCellWidth)
            {
                maxCellWidth = selectionObject.GetComponent<RectTransform>().sizeDelta.x;
            }
            curColumnNum++;
            if (curColumnNum > columns - 1)
            {
                curColumnNum = 0;
                curRowNum++;
                foreach (RecipeSelectionUI UIElement in curSelectionUIRow)
                {
                    // Section heights map as x to the title, z to the ingredients and y to the
                    // product display.
                    UIElement.titleBG.sizeDelta = new Vector2(UIElement.titleBG.sizeDelta.x, maxSizes.x);
                    UIElement.ingredientDisplay.sizeDelta = new Vector2(UIElement.ingredientDisplay.sizeDelta.x, maxSizes.z);
                    UIElement.productDisplay.sizeDelta = new Vector2(UIElement.productDisplay.sizeDelta.x, maxSizes.y);

                    // Cell height is the title height plus the ingredient background height, minus
                    // 1.
                    UIElement.GetComponent<RectTransform>().sizeDelta = new Vector2(UIElement.GetComponent<RectTransform>().sizeDelta.x, UIElement.titleBG.sizeDelta.y + UIElement.ingredientBackground.sizeDelta.y - 1);
                }
                // curRowNum is already incremented here, so the tallest cell's height in the row
                // is always added.
                curHeightOffset += curRowNum > 0 ? curSelectionUIRow.Max(UIElement => UIElement.GetComponent<RectTransform>().sizeDelta.y) : 0;
                curSelectionUIRow = new List<RecipeSelectionUI>();
                // Maxima reset so each row is sized only by its own cells.
                maxSizes = Vector3.zero;
            }
        }

        //3. Resize the background accordingly
        {
            backgroundAttachment.GetComponent<RectTransform>().sizeDelta = new Vector2(maxCellWidth + (2 * radialBackgroundBorderOffset.x), backgroundAttachment.GetComponent<RectTransform>().sizeDelta.y);
            // Height is the top and bottom borders plus the grid span from CalculateSize. Width is
            // one widest cell plus the side borders.
            scrollBackgroundAttachment.GetComponent<RectTransform>().sizeDelta = new Vector2(maxCellWidth + (2 * radialBackgroundBorderOffset.x), ((2 * radialBackgroundBorderOffset.y) + CalculateSize().y));

            // The scroll range runs from minus the content height to minus the visible background
            // height.
            topValue = -scrollBackgroundAttachment.GetComponent<RectTransform>().sizeDelta.y;
            bottomValue = -(backgroundAttachment.GetComponent<RectTransform>().sizeDelta.y);

            scrollPercent = scrollPercent; //Force update the scrollbar's visuals
        }
    }

    /// <summary>
    /// Measures the grid from the first cell's local position to the last cell's, plus the last
    /// cell's size and extraSize; padding cells count. For example, first (10,-10), last
    /// (210,-310), size (100,80) and zero extra give (-100,380). No cells gives zero.
    /// </summary>
    public Vector2 CalculateSize()
    {
        if (instantiatedRecipeSelections.Count == 0)
        {
            return Vector2.zero;
        }
        else
        {
            return (Vector2)(instantiatedRecipeSelections[0].GetComponent<RectTransform>().localPosition -
            instantiatedRecipeSelections[instantiatedRecipeSelections.Count - 1].GetComponent<RectTransform>().localPosition) +
            instantiatedRecipeSelections[instantiatedRecipeSelections.Count - 1].GetComponent<RectTransform>().sizeDelta + extraSize;
        }
    }
}
