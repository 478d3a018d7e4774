// Stand-in for Curvy's CurvySpline and CurvySplineSegment (FluffyUnderware.Curvy): for now a polyline through the
// spline's child control points, in the spline's local space; tf runs 0..1 by distance along it.
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public class CurvySpline : MonoBehaviour
    {
        public float Length
        {
            get
            {
                List<Vector3> points = LocalPoints();
                float length = 0f;
                for (int i = 0; i + 1 < points.Count; i++)
                {
                    length += Vector3.Distance(points[i], points[i + 1]);
                }
                return length;
            }
        }

        public Vector3 Interpolate(float tf, Space space = Space.Self)
        {
            List<Vector3> points = LocalPoints();
            if (points.Count == 0)
            {
                return space == Space.World ? transform.position : Vector3.zero;
            }
            Locate(points, tf, out int segment, out float t);
            Vector3 local = segment + 1 < points.Count ? Vector3.LerpUnclamped(points[segment], points[segment + 1], t) : points[segment];
            return space == Space.World ? transform.TransformPoint(local) : local;
        }

        public Vector3 GetTangent(float tf, Space space = Space.Self)
        {
            List<Vector3> points = LocalPoints();
            if (points.Count < 2)
            {
                return space == Space.World ? transform.forward : Vector3.forward;
            }
            Locate(points, tf, out int segment, out float t);
            int start = Mathf.Min(segment, points.Count - 2);
            Vector3 local = (points[start + 1] - points[start]).normalized;
            return space == Space.World ? transform.TransformDirection(local).normalized : local;
        }

        public Vector3 GetOrientationUpFast(float tf, Space space = Space.Self)
        {
            List<CurvySplineSegment> controlPoints = ControlPoints();
            if (controlPoints.Count == 0)
            {
                return space == Space.World ? transform.up : Vector3.up;
            }
            Locate(LocalPoints(), tf, out int segment, out float t);
            Vector3 up = controlPoints[segment].transform.up;
            if (segment + 1 < controlPoints.Count)
            {
                up = Vector3.LerpUnclamped(up, controlPoints[segment + 1].transform.up, t);
            }
            Vector3 world = up.normalized;
            return space == Space.World ? world : (Quaternion.Inverse(transform.rotation) * world).normalized;
        }

        public float GetNearestPointTF(Vector3 localPosition)
        {
            List<Vector3> points = LocalPoints();
            if (points.Count < 2)
            {
                return 0f;
            }
            float total = 0f;
            float bestDistance = float.PositiveInfinity;
            float bestAlong = 0f;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                Vector3 a = points[i];
                Vector3 ab = points[i + 1] - a;
                float segmentLength = ab.magnitude;
                float t = segmentLength > 0f ? Mathf.Clamp01(Vector3.Dot(localPosition - a, ab) / (segmentLength * segmentLength)) : 0f;
                float distance = Vector3.Distance(localPosition, a + ab * t);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestAlong = total + segmentLength * t;
                }
                total += segmentLength;
            }
            return total > 0f ? bestAlong / total : 0f;
        }

        public Vector3 ToLocalPosition(Vector3 worldPosition)
        {
            return transform.InverseTransformPoint(worldPosition);
        }

        private List<CurvySplineSegment> ControlPoints()
        {
            List<CurvySplineSegment> controlPoints = new List<CurvySplineSegment>();
            for (int i = 0; i < transform.childCount; i++)
            {
                CurvySplineSegment controlPoint = transform.GetChild(i).GetComponent<CurvySplineSegment>();
                if (controlPoint != null)
                {
                    controlPoints.Add(controlPoint);
                }
            }
            return controlPoints;
        }

        private List<Vector3> LocalPoints()
        {
            List<Vector3> points = new List<Vector3>();
            foreach (CurvySplineSegment controlPoint in ControlPoints())
            {
                points.Add(transform.InverseTransformPoint(controlPoint.transform.position));
            }
            return points;
        }

        // Finds the polyline piece holding tf (by distance) and the fraction t along it.
        private static void Locate(List<Vector3> points, float tf, out int segment, out float t)
        {
            segment = 0;
            t = 0f;
            float total = 0f;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                total += Vector3.Distance(points[i], points[i + 1]);
            }
            if (total <= 0f)
            {
                return;
            }
            float target = Mathf.Clamp01(tf) * total;
            float walked = 0f;
            for (int i = 0; i + 1 < points.Count; i++)
            {
                float segmentLength = Vector3.Distance(points[i], points[i + 1]);
                if (walked + segmentLength >= target || i + 2 == points.Count)
                {
                    segment = i;
                    t = segmentLength > 0f ? Mathf.Clamp01((target - walked) / segmentLength) : 0f;
                    return;
                }
                walked += segmentLength;
            }
        }
    }

    public class CurvySplineSegment : MonoBehaviour
    {
    }
}
