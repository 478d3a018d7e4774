/*
 * Builds the scrollable grid of building blueprints from avaliableBuildingPrefabs. UpdateVisuals
 * destroys the previous cells, pads the list to whole rows and creates one BlueprintSelectionUI
 * per entry. As each row fills, all its cells get the row's tallest title, model and ingredient
 * heights, and the next row moves down by that height. Update scrolls while the cursor is over the
 * background and clears the player's held tool on a left click anywhere else.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class BuildingMenu : ScrollingUI
{
    [SerializeField] public PlayerManager player;
    [SerializeField] public List<GameObject> avaliableBuildingPrefabs = new List<GameObject>();
    [SerializeField] public GameObject blueprintSelectionPrefab;
    [SerializeField] public GameObject backgroundAttachment;

    [SerializeField] public List<GameObject> instantiatedBlueprintSelections;
    [SerializeField] public float scrollSpeed;

    [Header("Slot Offset")]
    [SerializeField] public Vector2 constantSlotOffset;
    [SerializeField] public Vector2 cumulativeSlotOffset;
    [SerializeField] public Vector2 radialBackgroundBorderOffset;
    [SerializeField] private int columns;

    public bool mouseOverMe;

    void Update()
    {
        mouseOverMe = GlobalVariables.DetectCursor(backgroundAttachment.GetComponent<RectTransform>(), false, false);
        if (mouseOverMe)
        {
            if (Input.GetAxis("Mouse ScrollWheel") != 0f)
            {
                // Moving the wheel up (positive axis) lowers scrollPercent, which stays within 0
                // to 1.
                scrollPercent = Mathf.Clamp(scrollPercent + (scrollSpeed * -Input.GetAxis("Mouse ScrollWheel")), 0, 1);
            }
        }
        else if (Input.GetMouseButtonDown(0))
        {
            // A left click outside the menu drops the chosen blueprint and empties the slot
            // display.
            player.heldHotbarTool = null;
            player.slot.GetComponent<VisualBlueprintSlotUI>().UpdateGivenVisuals(null);
        }
    }

    public override void UpdateVisuals()
    {
        //Backup destroy and remake
        foreach (GameObject slot in instantiatedBlueprintSelections)
        {
            Destroy(slot);
        }

        instantiatedBlueprintSelections = new List<GameObject>();

        //1. Get recipe array
        List<GameObject> blueprintArray = new List<GameObject>();
        blueprintArray.AddRange(avaliableBuildingPrefabs);

        //1b. Make recipe list perfectly divisble by item row length
        while (blueprintArray.Count % columns != 0)
        {
            blueprintArray.Add(null);
        }

        //2. Move through it, instantiating visual slots depending on what's inside of it
        int curColumnNum = 0;
        int curRowNum = 0;
        float curHeightOffset = 0;

        Vector3 maxSizes = Vector3.zero;
        List<BlueprintSelectionUI> curSelectionUIRow = new List<BlueprintSelectionUI>();

        foreach (GameObject blueprint in blueprintArray)
        {
            GameObject selectionObject = Instantiate(blueprintSelectionPrefab);
            selectionObject.transform.SetParent(scrollBackgroundAttachment.transform);
            instantiatedBlueprintSelections.Add(selectionObject);

            // x steps by cumulativeSlotOffset.x per column. y adds cumulativeSlotOffset.y per row
            // and subtracts the summed heights of rows already finished.
            selectionObject.GetComponent<RectTransform>().anchoredPosition = new Vector2((cumulativeSlotOffset.x * curColumnNum) + constantSlotOffset.x,
                -curHeightOffset + (cumulativeSlotOffset.y * curRowNum) + constantSlotOffset.y);
            selectionObject.GetComponent<BlueprintSelectionUI>().buildingMenu = this;
            selectionObject.GetComponent<BlueprintSelectionUI>().builderPrefab = blueprint;
            maxSizes = selectionObject.GetComponent<BlueprintSelectionUI>().UpdateVisuals(maxSizes);
            curSelectionUIRow.Add(selectionObject.GetComponent<BlueprintSelectionUI>());

            curColumnNum++;
            // When a row is full, every cell in it takes the row maxima, and its total height is
            // the three section heights minus 8.
            if (curColumnNum > columns - 1)
            {
                curColumnNum = 0;
                curRowNum++;
                foreach (BlueprintSelectionUI UIElement in curSelectionUIRow)
                {
                    UIElement.titleBG.sizeDelta = new Vector2(UIElement.titleBG.sizeDelta.x, maxSizes.x);
                    UIElement.itemBG.sizeDelta = new Vector2(UIElement.itemBG.sizeDelta.x, maxSizes.y);
                    UIElement.ingredientDisplay.sizeDelta = new Vector2(UIElement.ingredientDisplay.sizeDelta.x, maxSizes.z);

                    UIElement.GetComponent<RectTransform>().sizeDelta = new Vector2(UIElement.constantTitleSize.x, UIElement.titleBG.sizeDelta.y + UIElement.itemBG.sizeDelta.y + UIElement.ingredientDisplay.sizeDelta.y - 8);
                }
                // All cells in the finished row now share one height, so the first cell's height
                // is the row height. maxSizes then resets for the next row.
                curHeightOffset += curSelectionUIRow[0].GetComponent<RectTransform>().sizeDelta.y;
                curSelectionUIRow = new List<BlueprintSelectionUI>();
                maxSizes = Vector3.zero;
            }
        }

        //3. Resize the background accordingly
        {
            // Width is the side borders plus one slot step per column; for example, border 10, 4
            // columns and step 120 give 500. Scroll content height uses the row count times the
            // row step.
            backgroundAttachment.GetComponent<RectTransform>().sizeDelta = new Vector2((2 * radialBackgroundBorderOffset.x) + (columns * Mathf.Abs(cumulativeSlotOffset.x)), backgroundAttachment.GetComponent<RectTransform>().sizeDelta.y);
            scrollBackgroundAttachment.GetComponent<RectTransform>().sizeDelta = new Vector2((2 * radialBackgroundBorderOffset.x) + (columns * Mathf.Abs(cumulativeSlotOffset.x)), (2 * radialBackgroundBorderOffset.y) + (curRowNum * Mathf.Abs(cumulativeSlotOffset.y)));

            // The scroll range depends on the rows: topValue shrinks by 6 per row, and bottomValue
            // rises with total row height plus 6 per row.
            topValue = 156 - (curRowNum * 6);
            bottomValue = -161 + (curHeightOffset) + (curRowNum * 6);

            scrollPercent = scrollPercent; //Force update the scrollbar's visuals
        }
    }
}
