using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks a body's world-space velocity by differencing its position across physics steps.
/// Shared base for bodies that ride an orbit: tracks per-step displacement and can freeze the
/// rigidbody in place.
/// </summary>
public class BaseGravity : MonoBehaviour
{
    [SerializeField] public bool kinematic;
    [SerializeField] public Vector3 initialAngularVelocity;

    public List<BaseGravity> objectsOrbitingMe = new List<BaseGravity>();

    [SerializeField] public BaseGravity myOrbit;
    [SerializeField] public GravitationalMass myMass;
    [SerializeField] public Rigidbody myRigidbody;

    [SerializeField] public Transform staticOrbitParent;
    [SerializeField] public Transform rotatingOrbitParent;

    public Vector3 localVelocity;
    public Vector3 worldVelocity;
    public Vector3 positionLastFrame;
    public bool pausedInSpace = false;
    public Vector3 savedVelocity;
    
    [System.NonSerialized]public bool orbitParentUpdate = true;

    public virtual void Awake()
    {
        if (myRigidbody == null)
        {
            myRigidbody = GetComponent<Rigidbody>();
        }
        positionLastFrame = transform.position;

        if (initialAngularVelocity != Vector3.zero)
        {
            // Requires a CustomRigidbody on the same object whenever an initial angular velocity
            // is set.
            GetComponent<CustomRigidbody>().angularVelocity = initialAngularVelocity;
        }
    }

    /// <summary>
    /// Velocities here are units per second. With an orbit, world velocity is the local velocity
    /// plus the orbit's world velocity.
    /// </summary>
    protected virtual void UpdateVelocities()
    {
        // Measures displacement per fixed step. For example, 0.2 units over a 0.02 s step is 10
        // units/s.
        worldVelocity = (transform.position - positionLastFrame) / Time.fixedDeltaTime;
        if (myOrbit != null)
        {
            localVelocity = worldVelocity - myOrbit.worldVelocity;
        }
        else
        {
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
    /// Runs once per physics step. positionLastFrame must be updated after UpdateVelocities, or the
    /// next displacement would read as zero.
    /// </summary>
    public virtual void FixedUpdate()
    {
        if (kinematic) return;

        // A zero last position counts as unset, so on the first step the velocity is zero rather
        // than a jump from the origin. A body sitting exactly at the origin also resets each step.
        if (positionLastFrame == Vector3.zero)
        {
            positionLastFrame = transform.position;
        }

        UpdateVelocities();
        DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(positionLastFrame, DEBUG_CrossDrawer.Instance.timedRainbowColor, false, 0.1f, 0.1f, 0f);

        Debug.DrawLine(positionLastFrame, transform.position, DEBUG_CrossDrawer.Instance.timedRainbowColor, 1);

        positionLastFrame = transform.position;
        if (myOrbit != null && myRigidbody != null)
        {
            // Resets velocity to the orbit's velocity every step, so subclasses add their gravity
            // on top of this base value.
            myRigidbody.velocity = myOrbit.worldVelocity;
        }
    }
}
