using FluffyUnderware.Curvy;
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
        // A belt's strip meets the anchors it runs between, so a belt hologram is checked as a narrow strip of
        // boxes along its curve instead, and anchors never block.
        SplineBuilding belt = GetComponent<SplineBuilding>();
        if (belt)
        {
            CurvySpline curve = belt.itemSpline.splineCurve;
            int steps = Mathf.CeilToInt(curve.Length / 0.25f);
            for (int i = 0; i < steps; i++)
            {
                float tf = (i + 0.5f) / steps;
                Check(curve.Interpolate(tf, Space.World), new Vector3(0.25f, 0.05f, curve.Length / steps / 2), Quaternion.LookRotation(curve.GetTangent(tf, Space.World), curve.GetOrientationUpFast(tf, Space.World)));
            }
            return;
        }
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
            Check(shape.transform.TransformPoint(bounds.center), Vector3.Scale(bounds.extents, shape.transform.lossyScale) - 0.01f * Vector3.one, shape.transform.rotation);
        }
    }

    private void Check(Vector3 center, Vector3 halfExtents, Quaternion rotation)
    {
        foreach (Collider other in Physics.OverlapBox(center, halfExtents, rotation))
        {
            if (other.GetComponentInParent<Structure>() && !other.GetComponentInParent<HologramCollisionDetector>() && !other.GetComponent<SplineAnchor>())
            {
                validPlacement = false;
            }
        }
    }
}
