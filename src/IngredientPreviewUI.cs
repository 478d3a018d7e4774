/*
 * Lays out a grid of preview slots for an ingredient list. UpdateVisuals destroys the previous
 * slots, instantiates one slot prefab per ingredient under this object, places the slots in rows
 * of at most maxColumns, and lets each one draw its item. Slots of type IngredientSlotUI also
 * receive the inventory to count against and the unit flag. CalculateSize and CalculatePosition
 * then read the first and last slots to give the grid's extent and centre.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class IngredientPreviewUI : MonoBehaviour
{
    [SerializeField] GameObject slotPrefab;
    public List<InventorySlotUI> instantiatedSlots = new List<InventorySlotUI>();

    public List<InventoryItem> previousIngredientList;

    [Header("Slot Offset")]
    [SerializeField] public Vector2 rowTotalSlotOffset;
    [SerializeField] public Vector2 constantSlotOffset;
    [SerializeField] public Vector2 cumulativeSlotOffset;
    [SerializeField] public int maxColumns;
    [SerializeField] public Vector2 rowOffset; //for multi row arrangements

    public void UpdateVisuals(List<InventoryItem> ingredientList, BaseInventory checker, bool unitMarker = false)
    {
        previousIngredientList = ingredientList;

        //remove the old instanced slots
        foreach (InventorySlotUI item in instantiatedSlots)
        {
            Destroy(item.gameObject);
        }


        //create new blank aray
        instantiatedSlots = new List<InventorySlotUI>();
        int columnIndex = 0;
        int rowIndex = 0;
        // This counts the slots from the start of the current row onward and drops only when a row
        // completes.
        int slotsLeftInTotal = ingredientList.Count;
        int slotsInCurrentRow = 0;

        // The first row holds maxColumns slots, or all of them if there are fewer.
        if (slotsLeftInTotal > maxColumns)
        {
            slotsInCurrentRow = maxColumns;
        }
        else
        {
            slotsInCurrentRow = slotsLeftInTotal;
        }


        //cycle through the list
        foreach (InventoryItem item in ingredientList)
        {
            //instantiate a new slot
            GameObject newSlot = Instantiate(slotPrefab);
            newSlot.transform.SetParent(transform);
            // With maxColumns 3 and 5 ingredients, slots 0 to 2 use rowIndex 0 and
            // slotsInCurrentRow 3; slot 3 starts rowIndex 1 at column 0 with slotsInCurrentRow 2,
            // so its row shift uses 1 rather than 2 times rowTotalSlotOffset.x.
            newSlot.GetComponent<RectTransform>().anchoredPosition = constantSlotOffset + (columnIndex * cumulativeSlotOffset) + new Vector2((slotsInCurrentRow - 1) * rowTotalSlotOffset.x, rowTotalSlotOffset.y) + (rowIndex * rowOffset); //position is calculated by cumulative sum

            //cache the slot, then cast it down
            InventorySlotUI trueCastedSlot = newSlot.GetComponent<InventorySlotUI>();

            //add new slot to the igredient list
            instantiatedSlots.Add(trueCastedSlot);


            //draw the item
            VisualSlotUI currentSlot = trueCastedSlot as VisualSlotUI;
            // Each cast that succeeds draws the item; a prefab that matches neither type stays
            // blank.
            if (currentSlot != null)
            {
                currentSlot.UpdateGivenVisuals(item);
            }

            IngredientSlotUI ingredientSlot = trueCastedSlot as IngredientSlotUI;
            if (ingredientSlot != null)
            {
                // inventoryToCheck is set before drawing because the ingredient slot counts held
                // items against it.
                ingredientSlot.inventoryToCheck = checker;
                ingredientSlot.UpdateGivenVisuals(item, unitMarker);
            }


            //prepare values for next instatiation
            columnIndex++;
            if (columnIndex >= maxColumns) //check if total amount of rows is too many
            {
                //reset these, and start new row
                columnIndex = 0;
                rowIndex++;

                slotsLeftInTotal -= maxColumns;
                if (slotsLeftInTotal > maxColumns)
                {
                    slotsInCurrentRow = maxColumns;
                }
                else
                {
                    slotsInCurrentRow = slotsLeftInTotal;
                }
            }
        }
    }

    public Vector2 CalculateSize()
    {
        if (instantiatedSlots.Count == 0)
        {
            return Vector2.zero;
        }
        // Half the world-space offset from the last slot to the first, added to the first slot's
        // sizeDelta; with a single slot the offset is zero, so the result is just that slot's
        // size.
        return 0.5f * (Vector2)(instantiatedSlots[0].GetComponent<RectTransform>().position - instantiatedSlots[instantiatedSlots.Count - 1].GetComponent<RectTransform>().position) + instantiatedSlots[0].GetComponent<RectTransform>().sizeDelta;
    }
    public Vector2 CalculatePosition()
    {
        if (instantiatedSlots.Count == 0)
        {
            return Vector2.zero;
        }
        // Midpoint of the first and last slots in anchored coordinates; with a single slot this is
        // that slot's own position.
        return 0.5f * (instantiatedSlots[0].GetComponent<RectTransform>().anchoredPosition + instantiatedSlots[instantiatedSlots.Count - 1].GetComponent<RectTransform>().anchoredPosition);
    }
}
