using System.Collections;
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;

/// <summary>
/// Curve that carries items from startPoint to endPoint, on a belt or inside a junction.
/// </summary>
public class ItemSpline : MonoBehaviour
{
    [SerializeField] public SplineBuilding building;
    [SerializeField] public SplineAnchor startPoint;
    [SerializeField] public SplineAnchor endPoint;
    [SerializeField] public CurvySpline splineCurve;
    [SerializeField] public List<Transform> controlPoints = new List<Transform>();

    [SerializeField] public float beltSpeed;
    [SerializeField] public float beltLaunchForce;
    [SerializeField] public float itemSocialDistance;
    [SerializeField] public float itemDisappearBuffer;

    public bool paused;
    public List<GameObject> travellingItems = new List<GameObject>();

    public void SetControlPoints()
    {
    }

    public void AdjustSplineControlPoints(Vector3 startPosition, Vector3 endPosition, Quaternion startRotation, Quaternion endRotation, Vector3 startForward, Vector3 endForward)
    {
    }

    public void Flip()
    {
    }

    public void ReverseInsideJunction()
    {
    }

    public void CreateItem(InventoryItem item)
    {
    }

    public IEnumerator SortTravellingItems()
    {
        yield break;
    }
}
