/*
 * Moves this object each physics step by writing its transform directly from its own velocity and
 * angular velocity (degrees per second, through Quaternion.Euler), with no Unity physics involved.
 */
using UnityEngine;

public class CustomRigidbody : MonoBehaviour
{
    [SerializeField] public Vector3 velocity;
    [SerializeField] public Vector3 angularVelocity;

    [SerializeField] public Transform specificAngularRotator;

    private void FixedUpdate()
    {
        transform.position += velocity * Time.fixedDeltaTime;

        if (specificAngularRotator != null)
        {
            // When a rotator is assigned, spin goes only to it and this object keeps its rotation.
            specificAngularRotator.rotation *= Quaternion.Euler(angularVelocity * Time.fixedDeltaTime);
        }
        else
        {
            transform.rotation *= Quaternion.Euler(angularVelocity * Time.fixedDeltaTime);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        Debug.Log(name + "AAAH I HIT OSMETHING ");
    }
}
