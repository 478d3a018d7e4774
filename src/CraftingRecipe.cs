/*
 * Recipe asset made from the Item/Recipe create menu, holding the ingredients consumed, the
 * products made and how long a craft takes.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(menuName = "Item/Recipe")]
public class CraftingRecipe : ScriptableObject
{
    [SerializeField]
    public string processName;
    [SerializeField]
    public float craftingTime; //just in seconds for now;
    [SerializeField]
    public List<InventoryItem> ingredients = new List<InventoryItem>();
    [SerializeField]
    public List<InventoryItem> products = new List<InventoryItem>();
}
