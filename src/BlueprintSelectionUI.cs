/*
 * Shows one building blueprint cell in the build menu: a title, a spinning 3D model and an
 * ingredient list. BuildingMenu calls UpdateVisuals with running per-row maxima and later
 * stretches every cell in the row to them. Update spins the model. On a left click over both this
 * cell and the menu, Update hands the blueprint's builder prefab to the player's held tool slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class BlueprintSelectionUI : MonoBehaviour
{
    [SerializeField] public BuildingMenu buildingMenu;
    [SerializeField] public GameObject builderPrefab;
    public GameObject itemModel;

    public bool mouseOverMe;

    [SerializeField] public RectTransform titleBG;
    [SerializeField] public TextMeshProUGUI titleText;
    [SerializeField] public Vector2 constantTitleSize;
    [SerializeField] private Vector2 cumulativeTitleSize;

    [SerializeField] public RectTransform itemBG;
    [SerializeField] private Vector2 constantItemBGSize;

    [SerializeField] public RectTransform ingredientDisplay;
    [SerializeField] private Vector2 constantIngredientSize;
    [SerializeField] private Vector2 cumulativeIngredientSize;

    [SerializeField] public Sprite defaultBG;
    [SerializeField] public Sprite hoverBG;

    // Update is called once per frame
    public virtual void Update()
    {
        mouseOverMe = GlobalVariables.DetectCursor(GetComponent<RectTransform>(), false, true);

        if (itemModel)
        {
            // The Y angle comes from elapsed time, not a per-frame step, so every model using the
            // same speed faces the same way.
            itemModel.transform.localEulerAngles = new Vector3(itemModel.transform.localEulerAngles.x, GlobalVariables.Instance.itemRotationSpeed * Time.time, itemModel.transform.localEulerAngles.z);
        }

        if (mouseOverMe && buildingMenu.mouseOverMe && Input.GetMouseButtonDown(0))
        {
            buildingMenu.player.heldHotbarTool = builderPrefab;
            buildingMenu.player.slot.GetComponent<VisualBlueprintSlotUI>().UpdateGivenVisuals(builderPrefab);
        }
    }

    /// <summary>
    /// maxSizes carries the tallest title (x), item background (y) and ingredient area (z) seen so
    /// far in the row. Each is raised if this cell's is larger, and the result is returned for the
    /// next cell.
    /// </summary>
    public Vector3 UpdateVisuals(Vector3 maxSizes)
    {
        if (builderPrefab != null)
        {
            titleText.text = builderPrefab.GetComponent<HotbarTool>().toolName;
            titleText.ForceMeshUpdate();
            // ForceMeshUpdate refreshes lineCount for the new text before it is used. For example,
            // constant (120,20), cumulative (0,15) and two lines give (120,50).
            Vector2 tempSizeTitle = constantTitleSize + (cumulativeTitleSize * titleText.textInfo.lineCount);
            if (tempSizeTitle.y > maxSizes.x)
            {
                maxSizes.x = tempSizeTitle.y;
            }
            titleBG.sizeDelta = tempSizeTitle;

            Vector2 tempSizeBG = constantItemBGSize;
            if (tempSizeBG.y > maxSizes.y)
            {
                maxSizes.y = tempSizeBG.y;
            }
            itemBG.sizeDelta = tempSizeBG;

            bool isSplineBuilding = false;

            if (builderPrefab.GetComponent<PlayerBuilder>().constructionPrefab.GetComponent<SplineBuilding>())
            {
                isSplineBuilding = true;
            }

            //CALL FOR INGREDIENT LIST UI
            ingredientDisplay.GetComponent<IngredientPreviewUI>().UpdateVisuals(builderPrefab.GetComponent<PlayerBuilder>().constructionPrefab.GetComponent<Structure>().buildingIngredients, buildingMenu.player.GetComponent<PlayerInventory>(), isSplineBuilding);
            // Integer division adds one ingredient step per row beyond the first: 5 slots in 4
            // columns give (5-1)/4 = 1, while 4 slots give 0.
            Vector2 tempSizeItems = constantIngredientSize + (cumulativeIngredientSize * ((ingredientDisplay.GetComponent<IngredientPreviewUI>().instantiatedSlots.Count - 1) / ingredientDisplay.GetComponent<IngredientPreviewUI>().maxColumns));
            if (tempSizeItems.y > maxSizes.z)
            {
                maxSizes.z = tempSizeItems.y;
            }
            ingredientDisplay.sizeDelta = tempSizeItems;

            // A fresh model copy is made on every call and moved, with all its children, to the UI
            // layer.
            itemModel = Instantiate(builderPrefab.GetComponent<HotbarTool>().model);
            itemModel.layer = GlobalVariables.Instance.layer_UI;
            foreach (Transform child in itemModel.GetComponentsInChildren<Transform>())
            {
                child.gameObject.layer = GlobalVariables.Instance.layer_UI;
            }
            itemModel.transform.SetParent(itemBG.transform);
            // The model sits at the item background's lower edge, offset on z by UI3DModelOffset,
            // and is scaled by the menu's model size times the prefab's scale.
            itemModel.transform.localPosition = new Vector3(itemBG.transform.localPosition.x, -itemBG.sizeDelta.y / 2, itemBG.transform.localPosition.z - GlobalVariables.Instance.UI3DModelOffset);
            itemModel.transform.localEulerAngles = builderPrefab.transform.localEulerAngles;
            itemModel.transform.localScale = GlobalVariables.Instance.buildingMenu3DModelSize * builderPrefab.transform.localScale;
        }
        else
        {
            // Padding cells with no prefab collapse to zero size and leave maxSizes unchanged.
            titleText.text = "";
            GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            titleBG.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            itemBG.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            ingredientDisplay.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        }

        return maxSizes;
    }

    public IEnumerator WaitForLineCalc()
    {
        // Waiting until end of frame lets the text settle before the title height is recomputed
        // with the same formula as UpdateVisuals.
        yield return new WaitForEndOfFrame();
        titleBG.GetComponent<RectTransform>().sizeDelta = constantTitleSize + (cumulativeTitleSize * titleText.textInfo.lineCount);
    }
}
