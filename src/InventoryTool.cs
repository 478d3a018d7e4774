/*
 * Inventory item subtype whose startup only defers to InventoryItem.ManualStart.
 */
using UnityEngine;

[System.Serializable]
public class InventoryTool : InventoryItem
{
    public override void ManualStart()
    {
        base.ManualStart();
    }
}
