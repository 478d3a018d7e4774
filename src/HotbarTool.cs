/*
 * Base hotbar tool. Switching to it swaps the player's crosshair for a new copy of this tool's
 * prefab, centred under the gameplay UI, and shows the tool name. UseTool does nothing unless a
 * subclass overrides it.
 */
using UnityEngine;

[System.Serializable]
public class HotbarTool : MonoBehaviour
{
    public string toolName;
    [SerializeField] private GameObject crosshairPrefab;
    [SerializeField] public GameObject model;

    public virtual void SwitchToTool(PlayerManager player)
    {
        if (player.crosshair)
        {
            // The previous crosshair is destroyed before the new one is stored, so repeated
            // switches don't pile up crosshairs.
            Destroy(player.crosshair);
        }
        GameObject newCrosshair = Instantiate(crosshairPrefab);
        newCrosshair.transform.SetParent(player.gameplayUIobject);
        newCrosshair.GetComponent<RectTransform>().localPosition = Vector2.zero;

        player.crosshair = newCrosshair;
        player.DEBUG_toolNameShower.text = toolName;
    }
    public virtual void UseTool(PlayerManager player, Transform pointer)
    {
    }
}
