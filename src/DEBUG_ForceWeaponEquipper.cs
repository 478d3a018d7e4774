/*
 * On Awake, copies the serialized items and weapons into the player's PlayerInventory and
 * HotbarInventory slots in order, entry i into slot i, so each list must not be longer than its
 * slot array.
 */
using System.Collections.Generic;
using UnityEngine;

public class DEBUG_ForceWeaponEquipper : MonoBehaviour
{
    [SerializeField] private PlayerManager player;
    [SerializeField] public List<InventoryItem> items = new List<InventoryItem>();
    [SerializeField] public List<InventoryWeapon> weapons = new List<InventoryWeapon>();

    private void Awake()
    {
        for (int i = 0; i < items.Count; i++)
        {
            player.GetComponent<PlayerInventory>().inventorySlots[i].item = items[i];
        }

        for (int i = 0; i < weapons.Count; i++)
        {
            player.GetComponent<HotbarInventory>().inventorySlots[i].item = weapons[i];
        }
    }
}
