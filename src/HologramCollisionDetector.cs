using UnityEngine;

/// <summary>
/// Sits on a construction hologram and tells whether it can be placed where it is.
/// </summary>
public class HologramCollisionDetector : MonoBehaviour
{
    public bool validPlacement;
}
