/*
 * One entry in a recipe menu. It shows a recipe's title, ingredient and product previews, sizes
 * its backgrounds around them, and applies the recipe to a crafter when clicked. UpdateVisuals
 * lays out the entry and folds its heights into running maxima that the caller passes from entry
 * to entry. A click needs the cursor over both this entry and the menu, and the recipe only
 * changes while the crafter is idle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class RecipeSelectionUI : MonoBehaviour
{
    [SerializeField]
    public RecipeMenu recipeMenu;
    [SerializeField]
    public CraftingRecipe currentRecipe;
    public bool mouseOverMe;
    [SerializeField]
    public RectTransform titleBG;
    [SerializeField]
    public TextMeshProUGUI titleText;
    [SerializeField]
    public Vector2 titleSizeAtBase;
    [SerializeField]
    private Vector2 titleSizePerRow;
    [SerializeField]
    private Vector2 overlapOffset;
    [SerializeField]
    public RectTransform ingredientDisplay;
    [SerializeField]
    public RectTransform productDisplay;
    [SerializeField]
    public RectTransform ingredientBackground;
    [SerializeField]
    public RectTransform productBackground;
    [SerializeField]
    public GameObject recipeArrowUI;
    [SerializeField]
    public Sprite defaultBG;
    [SerializeField]
    public Sprite hoverBG;

    public void Update()
    {
        mouseOverMe = GlobalVariables.DetectCursor(GetComponent<RectTransform>(), false, true);
        if (mouseOverMe && recipeMenu.mouseOverMe && Input.GetMouseButtonDown(0))
        {
            // The cast yields null when the menu's crafter display is linked to another inventory
            // type, and then the click does nothing.
            CraftingIngredientInventory ingredientInventory = recipeMenu.crafterIngredientDisplay.linkedInventory as CraftingIngredientInventory;
            // A recipe cannot be swapped mid-craft; progress must be at the idle value -1.
            if (ingredientInventory != null && ingredientInventory.craftingManager.craftingProgress == -1)
            {
                ingredientInventory.craftingManager.currentRecipe = currentRecipe;
                ingredientInventory.craftingManager.UpdateRecipe();
            }
        }
    }

    /// <summary>
    /// maxSizes packs three running maxima: x is the title background height, y the product
    /// background height, and z the ingredient background height. Each is raised if this entry is
    /// taller, and the vector is returned. The entry's own size is the title width by the title
    /// height plus the taller preview background, minus overlapOffset.
    /// </summary>
    public Vector3 UpdateVisuals(Vector3 maxSizes)
    {
        if (currentRecipe != null)
        {
            //ingredients
            ingredientDisplay.GetComponent<IngredientPreviewUI>().UpdateVisuals(currentRecipe.ingredients, recipeMenu.player.GetComponent<PlayerInventory>());
            ingredientBackground.GetComponent<RectTransform>().sizeDelta = ingredientDisplay.GetComponent<IngredientPreviewUI>().CalculateSize();
            ingredientBackground.GetComponent<RectTransform>().anchoredPosition = ingredientDisplay.GetComponent<IngredientPreviewUI>().CalculatePosition();
            if (ingredientBackground.sizeDelta.y > maxSizes.z)
            { maxSizes.z = ingredientBackground.sizeDelta.y; }
            //products
            productDisplay.GetComponent<IngredientPreviewUI>().UpdateVisuals(currentRecipe.products, recipeMenu.player.GetComponent<PlayerInventory>());
            productBackground.GetComponent<RectTransform>().sizeDelta = productDisplay.GetComponent<IngredientPreviewUI>().CalculateSize();
            productBackground.GetComponent<RectTransform>().anchoredPosition = productDisplay.GetComponent<IngredientPreviewUI>().CalculatePosition();
            if (productBackground.sizeDelta.y > maxSizes.y)
            { maxSizes.y = productBackground.sizeDelta.y; }
            //text bg
            titleText.text = currentRecipe.processName;
            titleText.ForceMeshUpdate();
            // Example: titleSizeAtBase (0, 20) and titleSizePerRow (0, 15) with a two-line title
            // give a height of 50; ForceMeshUpdate above makes lineCount current within this call.
            Vector2 tempBGSize = titleSizeAtBase + titleSizePerRow * titleText.textInfo.lineCount;
            // The width is replaced by the span between the previews, so only the height comes
            // from the line count.
            tempBGSize = new Vector2(CalculateSize().x, tempBGSize.y);
            if (tempBGSize.y > maxSizes.x)
            { maxSizes.x = tempBGSize.y; }
            titleBG.sizeDelta = tempBGSize;
            GetComponent<RectTransform>().sizeDelta = new Vector2(tempBGSize.x, titleBG.sizeDelta.y + Mathf.Max(ingredientBackground.sizeDelta.y, productBackground.sizeDelta.y)) - overlapOffset;
        }
        else
        {
            // With no recipe the entry, its title background and the ingredient display collapse
            // to zero size.
            titleText.text = "";
            GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            titleBG.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            ingredientDisplay.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        }
        return maxSizes;
    }

    /// <summary>
    /// Returns zero if either preview has no slots; otherwise returns half the world-space offset
    /// from the last ingredient slot to the first product slot, plus the first ingredient slot's
    /// sizeDelta.
    /// </summary>
    public Vector2 CalculateSize()
    {
        if (ingredientDisplay.GetComponent<IngredientPreviewUI>().instantiatedSlots.Count == 0 || productDisplay.GetComponent<IngredientPreviewUI>().instantiatedSlots.Count == 0)
        {
            return Vector2.zero;
        }
        return (Vector2)(productDisplay.GetComponent<IngredientPreviewUI>().instantiatedSlots[0].GetComponent<RectTransform>().position - ingredientDisplay.GetComponent<IngredientPreviewUI>().instantiatedSlots[ingredientDisplay.GetComponent<IngredientPreviewUI>().instantiatedSlots.Count - 1].GetComponent<RectTransform>().position) / 2 + ingredientDisplay.GetComponent<IngredientPreviewUI>().instantiatedSlots[0].GetComponent<RectTransform>().sizeDelta;
    }
    /// <summary>
    /// Sets the title background from base size plus rows only, without the width that
    /// UpdateVisuals applies.
    /// </summary>
    public IEnumerator WaitForLineCalc()
    {
        yield return new WaitForEndOfFrame(); //have to update frame before text mesh is updated
        titleBG.GetComponent<RectTransform>().sizeDelta = titleSizeAtBase + titleSizePerRow * titleText.textInfo.lineCount;
    }
}
