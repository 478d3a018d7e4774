/*
 * Shows one required ingredient as a rotating 3D model with a two-line counter: the amount held in
 * inventoryToCheck above the amount required. The counter is coloured valid or invalid by
 * comparing those two amounts, or uses unitColor when the unit flag is set. Its background widens
 * with the longer of the two lines.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class IngredientSlotUI : InventorySlotUI
{
    public BaseInventory inventoryToCheck;

    [SerializeField] public Color validColor;
    [SerializeField] public Color invalidColor;
    [SerializeField] public Color unitColor; //ignore context

    [SerializeField] public Vector2 constantStackSize;
    [SerializeField] public Vector2 cumulativeStackSize;

    /// <summary>
    /// Uses Time.time, so the angle does not restart on a level load, unlike the hotbar slot, which
    /// uses time since level load.
    /// </summary>
    public override void Update()
    {
        //ensure item rotates
        if (itemModel)
        {
            itemModel.transform.localEulerAngles = new Vector3(itemModel.transform.localEulerAngles.x, GlobalVariables.Instance.itemRotationSpeed * Time.time, itemModel.transform.localEulerAngles.z);
        }
    }

    /// <summary>
    /// inventoryToCheck must be set before an item is passed, because both counting calls use it.
    /// </summary>
    public void UpdateGivenVisuals(InventoryItem passItem, bool unitMarker = false)
    {
        //check for actual item
        if (passItem.rawItemData != null)
        {
            //spawn new item model
            itemModel = Instantiate(passItem.rawItemData.itemPrefab.GetComponent<RealItemObject>().model);
            foreach (Transform item in itemModel.GetComponentsInChildren<Transform>())
            {
                item.gameObject.layer = GlobalVariables.Instance.layer_UI;
            }
            itemModel.transform.SetParent(itemBG.transform);

            //position and scale the model accordingly
            itemModel.transform.position = new Vector3(itemBG.transform.position.x, itemBG.transform.position.y, itemBG.transform.position.z - GlobalVariables.Instance.UI3DModelOffset);
            itemModel.transform.localEulerAngles = passItem.rawItemData.itemPrefab.transform.localEulerAngles;
            itemModel.transform.localScale = GlobalVariables.Instance.inventory3DModelSize * passItem.rawItemData.itemPrefab.transform.localScale;
            // Overwrites the Y just copied from the prefab so that a new model starts at the same
            // angle Update would give it.
            itemModel.transform.localEulerAngles = new Vector3(itemModel.transform.localEulerAngles.x, GlobalVariables.Instance.itemRotationSpeed * Time.time, itemModel.transform.localEulerAngles.z);


            //update the stack counter if there are any in the slot

            //calculate marker
            string markerA = "" + inventoryToCheck.CountTypeOfItem(passItem); //calculates how many there are in the players inventory
            // Holding 3 against a requirement of 10 gives markerA "3" and markerB "10", or "10/u"
            // with the unit flag.
            string markerB = "" + passItem.stackSize;
            if (unitMarker)
            {
                markerB += "/u";
            }


            //resize BG
            if (markerA.Length >= markerB.Length)
            {
                // Width follows the longer line: for "3" over "10/u" that is 4 characters, giving
                // constantStackSize plus 4 times cumulativeStackSize.
                stackBG.GetComponent<RectTransform>().sizeDelta = constantStackSize + (markerA.Length * cumulativeStackSize);
            }
            else
            {
                stackBG.GetComponent<RectTransform>().sizeDelta = constantStackSize + (markerB.Length * cumulativeStackSize);
            }


            //coloring
            if (unitMarker) //unit marker overrides color
            {
                stackCounter.GetComponent<TextMeshProUGUI>().color = unitColor;
            }
            else if (inventoryToCheck.CountTypeOfItem(passItem) >= passItem.stackSize) //full value
            {
                // Having at least the required amount counts as valid, so 10 held against 10
                // needed shows validColor.
                stackCounter.GetComponent<TextMeshProUGUI>().color = validColor;
            }
            else //not enough value
            {
                stackCounter.GetComponent<TextMeshProUGUI>().color = invalidColor;
            }


            //display
            stackCounter.GetComponent<TextMeshProUGUI>().text = markerA + "\n" + markerB;
        }
        else
        {
            // An empty ingredient removes any previous model and hides the counter.
            Destroy(itemModel);

            //update stack counter to say nothing
            stackBG.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            stackCounter.GetComponent<TextMeshProUGUI>().text = "";
        }
    }
}
