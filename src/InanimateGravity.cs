/*
 * Each physics step, applies gravity to a loose item and parents the item to the body it is near.
 * It is parented to the rotating frame when grounded and to the static frame when airborne, and
 * its velocity is adjusted when it changes frames. It also sets the item's zeroGMode when total
 * gravity is at or below the zero-G threshold. Kinematic items stop after the base step.
 */
using UnityEngine;

public class InanimateGravity : BaseGravity
{
    [SerializeField] public RealItemObject itemObject;
    public override void Awake()
    {
        base.Awake();

        itemObject = GetComponent<RealItemObject>();
    }
    
    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if (kinematic) return;
        
        GravitationalMass parentMass;
        // No player is passed, so items feel only mass gravity and never magnetic or belt pulls.
        Vector3 gravity = GlobalVariables.Instance.gravityManager.FindGravity(transform,
            GlobalVariables.Instance.maximumGravityInZeroG, out parentMass, manualMasses: null);

        //Flag that we pulled up from a rotating body to static body
        bool comingUpToStaticBody = false;
        
        if (parentMass != null && itemObject != null)
        {
            Transform newParent = parentMass.transform;

            // Without originGravity the item is parented to the mass itself. Otherwise: grounded
            // picks rotatingOrbitParent, airborne picks staticOrbitParent, and the originGravity
            // transform is the fallback.
            if (parentMass.originGravity != null)
            {
                newParent = parentMass.originGravity.transform;

                if (!itemObject.CheckGroundedSphere())
                {
                    if (parentMass.originGravity.staticOrbitParent != null)
                    {
                        newParent = parentMass.originGravity.staticOrbitParent;
                        
                        //Flag to reset our velocity back to a localspace entity 
                        if (transform.parent != null)
                        {
                            comingUpToStaticBody = true;
                        }
                    }
                }

                if (itemObject.CheckGroundedSphere())
                {
                    if (parentMass.originGravity.rotatingOrbitParent != null)
                    {
                        newParent = parentMass.originGravity.rotatingOrbitParent;
                    }
                }
            }

            // Velocity and parent change only when the parent actually changes. Moving up to a
            // static frame sets velocity to worldVelocity minus the orbit's worldVelocity.
            if (transform.parent != newParent)
            {
                if (myOrbit != null)
                {
                    if (comingUpToStaticBody)
                    {
                        GetComponent<Rigidbody>().velocity = worldVelocity - myOrbit.worldVelocity;
                    }
                }

                transform.SetParent(newParent);
                itemObject.myOrbitParent = parentMass.originGravity;
            }
        }
        else
        {
            // No parent mass means the item leaves every frame: the orbit's world velocity is
            // added to the rigidbody before it is detached.
            if (transform.parent != null)
            {
                if (myOrbit != null)
                {
                    GetComponent<Rigidbody>().velocity += myOrbit.worldVelocity;
                }
                transform.SetParent(null);
                if (itemObject != null)
                {
                    itemObject.myOrbitParent = null;
                }
            }
        }
        
        
        // Uses the same threshold as the cutoff in FindGravity; a magnitude exactly equal to it
        // counts as zero-G.
        if (gravity.magnitude > GlobalVariables.Instance.maximumGravityInZeroG)
        {
            if (itemObject != null)
            {
                itemObject.zeroGMode = false;
            }
            
        }
        else
        {
            if (itemObject != null)
            {
                itemObject.zeroGMode = true;
            }
        }
        
        // Gravity is added to velocity once per physics step without multiplying by the timestep,
        // so strengths act as velocity change per step.
        myRigidbody.velocity += gravity;
    }
}
