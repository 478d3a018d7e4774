/*
 * Declares an inventory that adds no members to BaseInventory.
 */
using UnityEngine;

public class HotbarInventory : BaseInventory
{
    
}
