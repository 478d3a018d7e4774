using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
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

    /// <summary>
    /// Takes the curve's control points, adding new ones until there are the four that
    /// AdjustSplineControlPoints places.
    /// </summary>
    public void SetControlPoints()
    {
        controlPoints.Clear();
        foreach (CurvySplineSegment segment in splineCurve.GetComponentsInChildren<CurvySplineSegment>(true))
        {
            controlPoints.Add(segment.transform);
        }
        while (controlPoints.Count < 4)
        {
            GameObject controlPoint = new GameObject("Control Point", typeof(CurvySplineSegment));
            controlPoint.transform.SetParent(splineCurve.transform, false);
            controlPoints.Add(controlPoint.transform);
        }
    }

    /// <summary>
    /// The inner points sit a third of the distance out from each end along that end's forward,
    /// so the curve leaves the start along startForward and arrives at the end against endForward.
    /// </summary>
    public void AdjustSplineControlPoints(Vector3 startPosition, Vector3 endPosition, Quaternion startRotation, Quaternion endRotation, Vector3 startForward, Vector3 endForward)
    {
        float reach = Vector3.Distance(startPosition, endPosition) / 3f;
        controlPoints[0].position = startPosition;
        controlPoints[1].position = startPosition + startForward.normalized * reach;
        controlPoints[2].position = endPosition + endForward.normalized * reach;
        controlPoints[3].position = endPosition;
        controlPoints[0].rotation = startRotation;
        controlPoints[1].rotation = startRotation;
        controlPoints[2].rotation = endRotation;
        controlPoints[3].rotation = endRotation;
    }

    /// <summary>
    /// The items stay where they are, so their distances are counted from the other end and the
    /// furthest along is again first.
    /// </summary>
    public void Flip()
    {
        SplineAnchor oldStart = startPoint;
        startPoint = endPoint;
        endPoint = oldStart;
        for (int i = 0; i < controlPoints.Count / 2; i++)
        {
            Transform front = controlPoints[i];
            Transform back = controlPoints[controlPoints.Count - 1 - i];
            Vector3 frontPosition = front.localPosition;
            Quaternion frontRotation = front.localRotation;
            front.localPosition = back.localPosition;
            front.localRotation = back.localRotation;
            back.localPosition = frontPosition;
            back.localRotation = frontRotation;
        }
        foreach (GameObject item in travellingItems)
        {
            SplineController controller = item.GetComponent<SplineController>();
            controller.RelativePosition = 1 - controller.RelativePosition;
        }
        travellingItems.Reverse();
    }

    public void ReverseInsideJunction()
    {
        Flip();
    }

    public void CreateItem(InventoryItem item)
    {
        GameObject itemObject = Instantiate(item.rawItemData.itemPrefab);
        itemObject.GetComponent<RealItemObject>().internalSlot.item = item;
        itemObject.transform.position = splineCurve.Interpolate(0, Space.World);
        itemObject.GetComponent<RealItemObject>().AttachToSpline(this, 0);
    }

    public IEnumerator SortTravellingItems()
    {
        List<GameObject> sorted = travellingItems.OrderByDescending(item => item.GetComponent<SplineController>().AbsolutePosition).ToList();
        travellingItems.Clear();
        travellingItems.AddRange(sorted);
        yield break;
    }
}
