// Stand-in for Curvy's CurvySpline and CurvySplineSegment (FluffyUnderware.Curvy): a Catmull-Rom curve through the
// spline's child control points, in the spline's local space. tf runs 0..1 by distance along the curve; the curve is
// sampled again whenever a control point moves, turns, or is added or removed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public class CurvySpline : MonoBehaviour
    {
        private const int SamplesPerSegment = 16;

        [NonSerialized] private readonly List<Vector3> points = new List<Vector3>();
        [NonSerialized] private readonly List<Quaternion> rotations = new List<Quaternion>();
        // Sample k lies at curve parameter sampleParameters[k] (segment index plus fraction) and at
        // sampleDistances[k] along the curve.
        [NonSerialized] private readonly List<float> sampleParameters = new List<float>();
        [NonSerialized] private readonly List<float> sampleDistances = new List<float>();
        [NonSerialized] private readonly List<Vector3> samplePositions = new List<Vector3>();
        [NonSerialized] private bool sampled;
        [NonSerialized] private int version;

        // Grows each time the curve is sampled again, so the generator knows when to rebuild.
        internal int Version
        {
            get
            {
                Sample();
                return version;
            }
        }

        public float Length
        {
            get
            {
                Sample();
                return sampleDistances.Count > 0 ? sampleDistances[sampleDistances.Count - 1] : 0f;
            }
        }

        public Vector3 Interpolate(float tf, Space space = Space.Self)
        {
            Sample();
            Vector3 local = points.Count == 0 ? Vector3.zero : Position(Parameter(tf));
            return space == Space.World ? transform.TransformPoint(local) : local;
        }

        public Vector3 GetTangent(float tf, Space space = Space.Self)
        {
            Sample();
            Vector3 local = points.Count < 2 ? Vector3.zero : Derivative(Parameter(tf)).normalized;
            if (local == Vector3.zero)
            {
                local = Vector3.forward;
            }
            return space == Space.World ? transform.TransformDirection(local).normalized : local;
        }

        // The control points' up directions, blended along each segment.
        public Vector3 GetOrientationUpFast(float tf, Space space = Space.Self)
        {
            Sample();
            Vector3 local = Vector3.up;
            if (points.Count > 0)
            {
                float parameter = Parameter(tf);
                int segment = Mathf.Min((int)parameter, points.Count - 1);
                int next = Mathf.Min(segment + 1, points.Count - 1);
                local = Vector3.Lerp(rotations[segment] * Vector3.up, rotations[next] * Vector3.up, parameter - segment).normalized;
            }
            return space == Space.World ? transform.TransformDirection(local).normalized : local;
        }

        public float GetNearestPointTF(Vector3 localPosition)
        {
            Sample();
            float length = Length;
            if (length <= 0f)
            {
                return 0f;
            }
            float bestDistance = float.PositiveInfinity;
            float bestAlong = 0f;
            for (int k = 0; k + 1 < samplePositions.Count; k++)
            {
                Vector3 a = samplePositions[k];
                Vector3 ab = samplePositions[k + 1] - a;
                float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(localPosition - a, ab) / ab.sqrMagnitude) : 0f;
                float distance = (localPosition - (a + ab * t)).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestAlong = Mathf.Lerp(sampleDistances[k], sampleDistances[k + 1], t);
                }
            }
            return bestAlong / length;
        }

        public Vector3 ToLocalPosition(Vector3 worldPosition)
        {
            return transform.InverseTransformPoint(worldPosition);
        }

        // Reads the control points (the children with a CurvySplineSegment, in order) and samples the curve again
        // when any of them changed since the last time.
        private void Sample()
        {
            List<Transform> controlPoints = new List<Transform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                if (child.GetComponent<CurvySplineSegment>() != null)
                {
                    controlPoints.Add(child);
                }
            }
            bool changed = !sampled || controlPoints.Count != points.Count;
            for (int i = 0; !changed && i < controlPoints.Count; i++)
            {
                changed = !controlPoints[i].localPosition.Equals(points[i]) || !controlPoints[i].localRotation.Equals(rotations[i]);
            }
            if (!changed)
            {
                return;
            }
            sampled = true;
            version++;
            points.Clear();
            rotations.Clear();
            foreach (Transform controlPoint in controlPoints)
            {
                points.Add(controlPoint.localPosition);
                rotations.Add(controlPoint.localRotation);
            }
            sampleParameters.Clear();
            sampleDistances.Clear();
            samplePositions.Clear();
            if (points.Count < 2)
            {
                return;
            }
            int samples = (points.Count - 1) * SamplesPerSegment;
            float distance = 0f;
            for (int k = 0; k <= samples; k++)
            {
                float parameter = (float)k / SamplesPerSegment;
                Vector3 position = Position(parameter);
                if (k > 0)
                {
                    distance += Vector3.Distance(samplePositions[k - 1], position);
                }
                sampleParameters.Add(parameter);
                sampleDistances.Add(distance);
                samplePositions.Add(position);
            }
        }

        // The curve parameter at tf of the way along the curve's length.
        private float Parameter(float tf)
        {
            if (sampleDistances.Count < 2)
            {
                return 0f;
            }
            float target = Mathf.Clamp01(tf) * sampleDistances[sampleDistances.Count - 1];
            int k = 0;
            while (k + 2 < sampleDistances.Count && sampleDistances[k + 1] < target)
            {
                k++;
            }
            float piece = sampleDistances[k + 1] - sampleDistances[k];
            float t = piece > 0f ? Mathf.Clamp01((target - sampleDistances[k]) / piece) : 0f;
            return Mathf.Lerp(sampleParameters[k], sampleParameters[k + 1], t);
        }

        private Vector3 Position(float parameter)
        {
            Segment(parameter, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3, out float u);
            return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
        }

        private Vector3 Derivative(float parameter)
        {
            Segment(parameter, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3, out float u);
            return 0.5f * ((p2 - p0) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (2f * u) + (3f * p1 - p0 - 3f * p2 + p3) * (3f * u * u));
        }

        // The four points around the segment holding the parameter; past either end the curve's first or last piece
        // is mirrored, so the curve leaves its first point towards the second and reaches its last point from the
        // one before.
        private void Segment(float parameter, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3, out float u)
        {
            int last = points.Count - 1;
            if (last < 1)
            {
                p0 = p1 = p2 = p3 = last == 0 ? points[0] : Vector3.zero;
                u = 0f;
                return;
            }
            int segment = Mathf.Clamp((int)parameter, 0, last - 1);
            u = Mathf.Clamp01(parameter - segment);
            p1 = points[segment];
            p2 = points[segment + 1];
            p0 = segment > 0 ? points[segment - 1] : 2f * p1 - p2;
            p3 = segment + 1 < last ? points[segment + 2] : 2f * p2 - p1;
        }
    }

    public class CurvySplineSegment : MonoBehaviour
    {
    }
}
