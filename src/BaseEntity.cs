/*
 * Holds an entity's gravity settings and a ground probe: it counts as grounded when any collider
 * on the global grounded mask overlaps a sphere of groundCheckRadius centred on groundChecker.
 */
using UnityEngine;

public class BaseEntity : MonoBehaviour
{
    [SerializeField]
    public BaseGravity myOrbitParent;
    [SerializeField]
    public bool zeroGMode;
    [SerializeField]
    public Transform groundChecker;
    [SerializeField]
    public float groundCheckRadius = 1f;

    //7.15.23 Determining whether an object is touching the ground
    public bool CheckGroundedSphere()
    {
        return Physics.CheckSphere(groundChecker.position, groundCheckRadius, GlobalVariables.Instance.groundedCollisionMask);
    }
}
