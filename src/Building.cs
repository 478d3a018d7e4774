using UnityEngine;

/// <summary>
/// Placeable structure with a footprint and a locator for the build grid's origin.
/// </summary>
public class Building : Structure
{
    [SerializeField] public Vector3 buildingSize;
    [SerializeField] public GameObject gridOriginLocator;
}
