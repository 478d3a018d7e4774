/*
 * Bag on the floor that DropItem finds or spawns; adds nothing to FlexibleInventory.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class DroppedInventory : FlexibleInventory
{

}
