/*
 * On a left click made away from every InventoryUI under the player's UI parent, drops the held
 * item from the camera's transform.
 */
using UnityEngine;
using System.Linq;

public class PlayerInventory : BaseInventory
{
    [SerializeField] public PlayerManager player;

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (player.heldSlot.item.rawItemData != null)
            {
                if (!player.UIparent.GetComponentsInChildren<InventoryUI>().Any(UI => UI.mouseOverMe == true))
                {
                    GlobalVariables.DropItem(player.cameraController.transform, player.heldSlot.item);
                    // Removing the whole stack reaches zero, so the setter clears the item to no
                    // data and size -1.
                    player.heldSlot.item.SubtractFromStack(player.heldSlot.item.stackSize);
                }
                
                player.slot.UpdateGivenVisuals(player.heldSlot.item);
            }
            
        }
    }
}
