using UnityEngine;

/// <summary>
/// Anchor point of a structure, pole or junction where a belt can attach.
/// </summary>
public class SplineAnchor : MonoBehaviour
{
    public ItemSpline attachment;
    [SerializeField] public int interactionType;
    [SerializeField] public BaseInventory attachedInventory;
}
