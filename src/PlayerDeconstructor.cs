/*
 * Hotbar tool that, on each use, raycasts along the camera's view and adds the Structure hit to
 * the player's deconstruction set, together with every building attached through that structure's
 * spline anchors. It then tints each structure in the set with the invalid-hologram material, and
 * on a left click with unlocked input destroys them all. The set lives on the player, and this
 * method never clears it.
 */
using TMPro;
using UnityEngine;

public class PlayerDeconstructor : HotbarTool
{
    public override void UseTool(PlayerManager player, Transform pointer)
    {
        RaycastHit hit;
        Physics.Raycast(player.cameraController.transform.position, player.cameraController.transform.forward, out hit, Mathf.Infinity, player.deconstructionMask);

        if (hit.collider)
        {
            // The Contains checks keep each structure in the set only once, even when the tool is
            // used on every frame while aiming at it.
            if (hit.collider.GetComponentInParent<Structure>() && !player.deconstructingBuildings.Contains(hit.collider.GetComponentInParent<Structure>()))
            {
                player.deconstructingBuildings.Add(hit.collider.GetComponentInParent<Structure>());
            }

            // A collider that has no Structure adds no belts.
            if (hit.collider.GetComponentInParent<Structure>())
            {
                foreach (SplineAnchor anchor in hit.collider.GetComponentInParent<Structure>().GetComponentsInChildren<SplineAnchor>())
                {
                    if (anchor.attachment != null && !player.deconstructingBuildings.Contains(anchor.attachment.building))
                    {
                        player.deconstructingBuildings.Add(anchor.attachment.building);
                    }
                }
            }

            foreach (Structure structure in player.deconstructingBuildings)
            {
                if (structure.GetComponent<SplineBuilding>())
                {
                    Debug.Log("gurunyuh");
                    // Spline buildings also pass their structure prefab to the material swap.
                    GlobalVariables.ChangeMaterialsInModel(structure.transform, GlobalVariables.Instance.invalidHologramMaterial, structure.structurePrefab);
                }
                else
                {
                    Debug.Log("gurunyuh2");
                    GlobalVariables.ChangeMaterialsInModel(structure.transform, GlobalVariables.Instance.invalidHologramMaterial);
                }
            }

            if (Input.GetMouseButtonDown(0) && !player.inputsLocked)
            {
                foreach (Structure structure in player.deconstructingBuildings)
                {
                    // Destroy takes effect at the end of the frame, so the health component is
                    // still reachable when the damage source is recorded.
                    structure.GetComponent<BaseHealthStat>().lastDamageSource = (player.gameObject);
                    Destroy(structure.gameObject);

                }
            }
        }
    }
}
