using System;
using UnityEngine;

/// <summary>
/// Shared base for bodies that ride an orbit: tracks per-step displacement and can freeze the
/// rigidbody in place.
/// </summary>
public class BaseGravity : MonoBehaviour
{
    protected Rigidbody myRigidbody;
    public CustomRigidbody myOrbit;
    public Vector3 localVelocity;
    public Vector3 worldVelocity;
    private Vector3 previousPosition;
    public bool pausedInSpace = false;
    public Vector3 savedVelocity;
    public bool kinematic = false;
    
    [System.NonSerialized]public bool orbitParentUpdate = true;

    public virtual void Awake()
    {
        myRigidbody = GetComponent<Rigidbody>();
        previousPosition = transform.position;
    }

    /// <summary>
    /// Velocities here are per-step displacements, not units per second. With an orbit, world
    /// velocity adds the orbit's world velocity to the local displacement.
    /// </summary>
    protected virtual void UpdateVelocities()
    {
        if (myOrbit != null)
        {
            localVelocity = transform.position - previousPosition;
            worldVelocity = localVelocity + myOrbit.worldVelocity;
        }
        else
        {
            worldVelocity = transform.position - previousPosition;
            localVelocity = worldVelocity;
        }
    }

    public void PauseInSpace()
    {
        // Toggles, so each call flips between paused and resumed.
        pausedInSpace = !pausedInSpace;
        if (pausedInSpace)
        {
            // Saved before zeroing so a second call can restore it.
            savedVelocity = myRigidbody.velocity;
            myRigidbody.velocity = Vector3.zero;
            
            myRigidbody.useGravity = false;
            myRigidbody.drag = 999999;
            myRigidbody.angularDrag = 999999;
            myRigidbody.isKinematic = true;
        }
        else
        {
            myRigidbody.velocity = savedVelocity;
            myRigidbody.useGravity = true;
            myRigidbody.drag = GlobalVariables.Instance.baseRigidbodyDrag;
            myRigidbody.angularDrag = GlobalVariables.Instance.baseRigidbodyAngularDrag;
            myRigidbody.isKinematic = false;
        }
    }

    /// <summary>
    /// Runs once per physics step. previousPosition must be updated after UpdateVelocities, or the
    /// next displacement would read as zero.
    /// </summary>
    public virtual void FixedUpdate()
    {
        if (kinematic) return;
        UpdateVelocities();
        previousPosition = transform.position; 
        if (myOrbit != null && myRigidbody != null)
        {
            // Resets velocity to the orbit's velocity every step, so subclasses add their gravity
            // on top of this base value.
            myRigidbody.velocity = myOrbit.worldVelocity;
        }
    }
}
