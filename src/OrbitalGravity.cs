/*
 * Moves a CustomRigidbody around the mass of myOrbit by setting its velocity directly each physics
 * step. The cross product of the direction to the center and the initial velocity direction gives
 * a sideways step. The stepped position is projected onto a sphere of radius orbitingDistance
 * around the mass, and the velocity is the offset from the current position to that point. Awake
 * caches the mass and rigidbody, so myOrbit must already be set by base.Awake.
 */
using UnityEngine;

public class OrbitalGravity : BaseGravity
{
    private GravitationalMass orbitingMass;
    private CustomRigidbody orbitingRigidbody;

    [SerializeField] public float orbitingDistance;
    [SerializeField] public Vector3 initialOrbitalVelocity;

    public override void Awake()
    {
        base.Awake();
        
        if (myOrbit != null)
        {
            orbitingMass = myOrbit.myMass;
            orbitingRigidbody = myOrbit.GetComponent<CustomRigidbody>();
        }
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        
        if (GetComponent<CustomRigidbody>())
        {
            if (orbitingMass != null && orbitingRigidbody != null)
            {
                Vector3 perpendicularDirection = Vector3.Cross(orbitingMass.transform.position - transform.position, initialOrbitalVelocity.normalized);
                Vector3 orbitVelocity =
                    ((initialOrbitalVelocity.magnitude * perpendicularDirection.normalized + transform.position - orbitingMass.transform.position).normalized * orbitingDistance) + orbitingMass.transform.position - transform.position;

                GetComponent<CustomRigidbody>().velocity = orbitVelocity;
            }
        }
    }
}
