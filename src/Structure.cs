/*
 * Lets placed buildings give back their build ingredients when they are destroyed. OnDestroy calls
 * returnIngredients, which does nothing while the scene is unloading. Belt ingredients are scaled
 * by spline length. When the last damage came from a player, non-essential stacks are scaled by
 * remaining health and offered to that player's inventory. Whatever list remains is dropped in a
 * bag at the structure's position if it holds any real item.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Structure : MonoBehaviour
{
    [SerializeField]
    public GameObject structurePrefab;
    [SerializeField]
    public List<InventoryItem> buildingIngredients = new List<InventoryItem>();

    public virtual void OnDestroy()//for what ingredients to return
    {
        returnIngredients(this);
    }
    public void returnIngredients(Structure structure)
    {
        if (!gameObject.scene.isLoaded)
        {
            return;
        }
        List<InventoryItem> droppedItems = new List<InventoryItem>();
        //sometimes multiply attached things need to return food proportionally based on their attachment
        if (structure is SplineBuilding)
        {
            List<InventoryItem> tempList = new List<InventoryItem>();
            tempList.AddRange(buildingIngredients);
            for (int count = 0; count < tempList.Count; count++)
            {
                tempList[count].stackSize = Mathf.CeilToInt(buildingIngredients[count].stackSize * GetComponent<SplineBuilding>().itemSpline.splineCurve.Length);
                droppedItems.Add(tempList[count]);
            }
        }
        else
        {
            droppedItems.AddRange(buildingIngredients);
        }
        // The player path runs only when there is a health component and its last damage source
        // has a PlayerManager.
        if (GetComponent<BaseHealthStat>() && GetComponent<BaseHealthStat>().lastDamageSource && GetComponent<BaseHealthStat>().lastDamageSource.GetComponent<PlayerManager>())
        {
            InventoryItem[] newItems = new InventoryItem[droppedItems.Count];
            for (int count = 0; count < droppedItems.Count; count++)
            {
                newItems[count] = droppedItems[count];
                //get the proper count of items
                if (!droppedItems[count].rawItemData.essential)
                {
                    // Non-essential stacks are scaled by the fraction curHealth / maxHealth,
                    // rounded down, with a floor of 0. For example, 7 at 30 of 100 health gives
                    // FloorToInt(2.1) = 2. Essential stacks keep their full size.
                    newItems[count].stackSize = Mathf.Max(0, Mathf.FloorToInt(droppedItems[count].stackSize * (GetComponent<BaseHealthStat>().curHealth / GetComponent<BaseHealthStat>().maxHealth)));
                }
            }
            // The list returned by the player's inventory replaces droppedItems, so only that
            // returned list can end up in a bag.
            droppedItems = GetComponent<BaseHealthStat>().lastDamageSource.GetComponent<PlayerInventory>().AddItemsViaList(droppedItems, true);
        }
        // A bag is spawned only if at least one entry has rawItemData.
        if (droppedItems.Any(item => item.rawItemData != null))
        {
            GameObject spawnedDroppedBag = Instantiate(GlobalVariables.Instance.droppedBagPrefab);
            spawnedDroppedBag.transform.position = transform.position;
            spawnedDroppedBag.GetComponent<DroppedInventory>().AddItemsViaList(droppedItems, true);
        }
    }
}
