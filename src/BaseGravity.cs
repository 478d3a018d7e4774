using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks a body's world-space velocity by differencing its position across physics steps.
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

    public Vector3 worldVelocity;
    public Vector3 positionLastFrame;

    public virtual void Awake()
    {
        if (myRigidbody == null)
        {
            myRigidbody = GetComponent<Rigidbody>();
        }

        if (initialAngularVelocity != Vector3.zero)
        {
            // Requires a CustomRigidbody on the same object whenever an initial angular velocity
            // is set.
            GetComponent<CustomRigidbody>().angularVelocity = initialAngularVelocity;
        }
    }

    public virtual void FixedUpdate()
    {
        // A zero last position counts as unset, so on the first step the velocity is zero rather
        // than a jump from the origin. A body sitting exactly at the origin also resets each step.
        if (positionLastFrame == Vector3.zero)
        {
            positionLastFrame = transform.position;
        }

        // Measures displacement per fixed step. For example, 0.2 units over a 0.02 s step is 10
        // units/s.
        worldVelocity = (transform.position - positionLastFrame) / Time.fixedDeltaTime;
        DEBUG_CrossDrawer.Instance.DEBUG_DrawVariablePointCross(positionLastFrame, DEBUG_CrossDrawer.Instance.timedRainbowColor, false, 0.1f, 0.1f, 0f);

        Debug.DrawLine(positionLastFrame, transform.position, DEBUG_CrossDrawer.Instance.timedRainbowColor, 1);

        positionLastFrame = transform.position;
    }
}
