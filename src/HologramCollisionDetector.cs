using UnityEngine;

/// <summary>
/// Sits on a construction hologram and tells whether it can be placed where it is.
/// </summary>
public class HologramCollisionDetector : MonoBehaviour
{
    public bool validPlacement;

    void FixedUpdate()
    {
        validPlacement = true;
        // Each of the hologram's meshes is checked as the box of its bounds, a little inside so that
        // standing against a building is not meeting it. Only other structures block it, so the
        // ground, the player and holograms are passed over.
        foreach (MeshCollider shape in GetComponentsInChildren<MeshCollider>(true))
        {
            if (shape.sharedMesh == null)
            {
                continue;
            }
            Bounds bounds = shape.sharedMesh.bounds;
            foreach (Collider other in Physics.OverlapBox(shape.transform.TransformPoint(bounds.center), Vector3.Scale(bounds.extents, shape.transform.lossyScale) - 0.01f * Vector3.one, shape.transform.rotation))
            {
                if (other.GetComponentInParent<Structure>() && !other.GetComponentInParent<HologramCollisionDetector>())
                {
                    validPlacement = false;
                }
            }
        }
    }
}
