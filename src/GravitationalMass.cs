/*
 * Holds tuning values for a gravity source and, whenever UpdateMass is called, rebuilds the list
 * of this object's enabled colliders.
 */
using System.Collections.Generic;
using UnityEngine;

public class GravitationalMass : MonoBehaviour
{
    [SerializeField] public float gravitationalStrength = 1;
    [SerializeField] public float gravitationalCurve = 2;
    [SerializeField] public float radialLimit;

    [HideInInspector] public List<Collider> gravityColliders = new List<Collider>();

    [SerializeField] public bool spotlight;
    [SerializeField] public BaseGravity originGravity;

    public void UpdateMass()
    {
        // A fresh list replaces the old one, so colliders disabled since the last call drop out
        // and none is listed twice.
        gravityColliders = new List<Collider>();

        foreach (Collider col in GetComponents<Collider>())
        {
            if (col.enabled)
            {
                gravityColliders.Add(col);
            }
        }
    }
}
