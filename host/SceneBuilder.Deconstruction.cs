// The planet scene's deconstruction: the tool held while x is down, with its crosshair. The hologram materials it
// paints with are GlobalVariables' (BuildManagers), its mask the player's (BuildPlayer).
using UnityEngine;

public static partial class SceneBuilder
{
    static partial void BuildDeconstruction(PlayerManager player)
    {
        GameObject prefab = Prefab("Deconstructor", typeof(PlayerDeconstructor));
        PlayerDeconstructor tool = prefab.GetComponent<PlayerDeconstructor>();
        tool.toolName = "Deconstructor";
        Set(tool, "crosshairPrefab", Crosshair("Deconstruct Crosshair", 10));
        Set(player, "deconstructionToolPrefab", prefab);
    }
}
