// Stand-in for the engine's collision geometry (UnityEngine physics): the convex pieces colliders are made of, and their ray, distance and overlap tests.
using System;

namespace UnityEngine
{
    internal enum PieceKind
    {
        Capsule,
        Box,
        Triangle
    }

    // A capsule (segment p0-p1 with radius; a sphere when p0 == p1), an oriented box (center p0, unit axes,
    // half extents) or a triangle (p0, p1, p2), in world space, with its world AABB.
    internal struct Piece
    {
        public PieceKind kind;
        public Vector3 p0;
        public Vector3 p1;
        public Vector3 p2;
        public float radius;
        public Vector3 ax0;
        public Vector3 ax1;
        public Vector3 ax2;
        public Vector3 half;
        public int index;
        public int owner;
        public Vector3 min;
        public Vector3 max;

        public static Piece Capsule(Vector3 a, Vector3 b, float radius)
        {
            Piece piece = new Piece();
            piece.kind = PieceKind.Capsule;
            piece.p0 = a;
            piece.p1 = b;
            piece.radius = radius;
            piece.index = -1;
            Vector3 r = new Vector3(radius, radius, radius);
            piece.min = Vector3.Min(a, b) - r;
            piece.max = Vector3.Max(a, b) + r;
            return piece;
        }

        public static Piece Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            Piece piece = new Piece();
            piece.kind = PieceKind.Box;
            piece.p0 = center;
            piece.ax0 = rotation * Vector3.right;
            piece.ax1 = rotation * Vector3.up;
            piece.ax2 = rotation * Vector3.forward;
            piece.half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            piece.index = -1;
            Vector3 e = new Vector3(
                piece.half.x * Math.Abs(piece.ax0.x) + piece.half.y * Math.Abs(piece.ax1.x) + piece.half.z * Math.Abs(piece.ax2.x),
                piece.half.x * Math.Abs(piece.ax0.y) + piece.half.y * Math.Abs(piece.ax1.y) + piece.half.z * Math.Abs(piece.ax2.y),
                piece.half.x * Math.Abs(piece.ax0.z) + piece.half.y * Math.Abs(piece.ax1.z) + piece.half.z * Math.Abs(piece.ax2.z));
            piece.min = center - e;
            piece.max = center + e;
            return piece;
        }

        public static Piece Triangle(Vector3 a, Vector3 b, Vector3 c, int index)
        {
            Piece piece = new Piece();
            piece.kind = PieceKind.Triangle;
            piece.p0 = a;
            piece.p1 = b;
            piece.p2 = c;
            piece.index = index;
            piece.min = Vector3.Min(a, Vector3.Min(b, c));
            piece.max = Vector3.Max(a, Vector3.Max(b, c));
            return piece;
        }

        public Vector3 Center
        {
            get
            {
                switch (kind)
                {
                    case PieceKind.Capsule:
                        return (p0 + p1) * 0.5f;
                    case PieceKind.Triangle:
                        return (p0 + p1 + p2) / 3f;
                    default:
                        return p0;
                }
            }
        }

        // The smallest distance from the center to the surface, used to size simulation substeps.
        public float Thickness
        {
            get
            {
                if (kind == PieceKind.Box)
                {
                    return Math.Min(half.x, Math.Min(half.y, half.z));
                }
                return radius;
            }
        }

        public Piece Translated(Vector3 offset)
        {
            Piece piece = this;
            piece.p0 += offset;
            piece.p1 += offset;
            piece.p2 += offset;
            piece.min += offset;
            piece.max += offset;
            return piece;
        }
    }

    internal static class PhysicsGeometry
    {
        private const float Epsilon = 1e-6f;

        public static bool AabbOverlap(Vector3 minA, Vector3 maxA, Vector3 minB, Vector3 maxB)
        {
            return minA.x <= maxB.x && maxA.x >= minB.x && minA.y <= maxB.y && maxA.y >= minB.y && minA.z <= maxB.z && maxA.z >= minB.z;
        }

        public static Vector3 ClosestPointOnSegment(Vector3 p, Vector3 a, Vector3 b, out float t)
        {
            Vector3 ab = b - a;
            float lengthSqr = ab.sqrMagnitude;
            if (lengthSqr < 1e-12f)
            {
                t = 0f;
                return a;
            }
            t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSqr);
            return a + ab * t;
        }

        // Closest points c1 on p1-q1 and c2 on p2-q2.
        public static void ClosestPointsSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1;
            Vector3 d2 = q2 - p2;
            Vector3 r = p1 - p2;
            float a = Vector3.Dot(d1, d1);
            float e = Vector3.Dot(d2, d2);
            float f = Vector3.Dot(d2, r);
            float s;
            float t;
            if (a <= 1e-12f && e <= 1e-12f)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a <= 1e-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        public static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = p - a;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f)
            {
                return a;
            }
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3)
            {
                return b;
            }
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                float v = d1 / (d1 - d3);
                return a + ab * v;
            }
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6)
            {
                return c;
            }
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                float w = d2 / (d2 - d6);
                return a + ac * w;
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f)
            {
                float w = (d4 - d3) / ((d4 - d3) + (d5 - d6));
                return b + (c - b) * w;
            }
            float denom = va + vb + vc;
            if (Math.Abs(denom) < 1e-20f)
            {
                return a;
            }
            float inv = 1f / denom;
            return a + ab * (vb * inv) + ac * (vc * inv);
        }

        // Closest points between segment a-b and triangle v0 v1 v2; returns the distance.
        public static float ClosestPointsSegmentTriangle(Vector3 a, Vector3 b, Vector3 v0, Vector3 v1, Vector3 v2, out Vector3 onSegment, out Vector3 onTriangle)
        {
            Vector3 dir = b - a;
            float length = dir.magnitude;
            if (length > 1e-9f && RayTriangle(a, dir / length, v0, v1, v2, out float hitT) && hitT <= length)
            {
                onSegment = a + dir * (hitT / length);
                onTriangle = onSegment;
                return 0f;
            }
            onSegment = a;
            onTriangle = ClosestPointOnTriangle(a, v0, v1, v2);
            float best = (onSegment - onTriangle).sqrMagnitude;
            if (length <= 1e-9f)
            {
                return (float)Math.Sqrt(best);
            }
            Vector3 q = ClosestPointOnTriangle(b, v0, v1, v2);
            float d = (b - q).sqrMagnitude;
            if (d < best)
            {
                best = d;
                onSegment = b;
                onTriangle = q;
            }
            TrySegmentEdge(a, b, v0, v1, ref best, ref onSegment, ref onTriangle);
            TrySegmentEdge(a, b, v1, v2, ref best, ref onSegment, ref onTriangle);
            TrySegmentEdge(a, b, v2, v0, ref best, ref onSegment, ref onTriangle);
            return (float)Math.Sqrt(best);
        }

        private static void TrySegmentEdge(Vector3 a, Vector3 b, Vector3 e0, Vector3 e1, ref float best, ref Vector3 onSegment, ref Vector3 onTriangle)
        {
            ClosestPointsSegmentSegment(a, b, e0, e1, out Vector3 c1, out Vector3 c2);
            float d = (c1 - c2).sqrMagnitude;
            if (d < best)
            {
                best = d;
                onSegment = c1;
                onTriangle = c2;
            }
        }

        public static Vector3 ToBoxLocal(Vector3 p, in Piece box)
        {
            Vector3 d = p - box.p0;
            return new Vector3(Vector3.Dot(d, box.ax0), Vector3.Dot(d, box.ax1), Vector3.Dot(d, box.ax2));
        }

        public static Vector3 ClosestPointOnBox(Vector3 p, in Piece box)
        {
            Vector3 l = ToBoxLocal(p, box);
            float x = Mathf.Clamp(l.x, -box.half.x, box.half.x);
            float y = Mathf.Clamp(l.y, -box.half.y, box.half.y);
            float z = Mathf.Clamp(l.z, -box.half.z, box.half.z);
            return box.p0 + box.ax0 * x + box.ax1 * y + box.ax2 * z;
        }

        private static float SqrDistanceToBox(Vector3 p, in Piece box)
        {
            Vector3 l = ToBoxLocal(p, box);
            float dx = Math.Max(Math.Abs(l.x) - box.half.x, 0f);
            float dy = Math.Max(Math.Abs(l.y) - box.half.y, 0f);
            float dz = Math.Max(Math.Abs(l.z) - box.half.z, 0f);
            return dx * dx + dy * dy + dz * dz;
        }

        // The point of segment a-b nearest to the box (the distance along the segment is convex).
        public static Vector3 SegmentPointNearestBox(Vector3 a, Vector3 b, in Piece box)
        {
            if ((b - a).sqrMagnitude < 1e-12f)
            {
                return a;
            }
            const float golden = 0.618034f;
            float lo = 0f;
            float hi = 1f;
            float x1 = hi - golden * (hi - lo);
            float x2 = lo + golden * (hi - lo);
            float f1 = SqrDistanceToBox(Vector3.LerpUnclamped(a, b, x1), box);
            float f2 = SqrDistanceToBox(Vector3.LerpUnclamped(a, b, x2), box);
            for (int i = 0; i < 36; i++)
            {
                if (f1 <= f2)
                {
                    hi = x2;
                    x2 = x1;
                    f2 = f1;
                    x1 = hi - golden * (hi - lo);
                    f1 = SqrDistanceToBox(Vector3.LerpUnclamped(a, b, x1), box);
                }
                else
                {
                    lo = x1;
                    x1 = x2;
                    f1 = f2;
                    x2 = lo + golden * (hi - lo);
                    f2 = SqrDistanceToBox(Vector3.LerpUnclamped(a, b, x2), box);
                }
            }
            float t = (lo + hi) * 0.5f;
            Vector3 best = Vector3.LerpUnclamped(a, b, t);
            float bestDistance = SqrDistanceToBox(best, box);
            if (SqrDistanceToBox(a, box) < bestDistance)
            {
                best = a;
                bestDistance = SqrDistanceToBox(a, box);
            }
            if (SqrDistanceToBox(b, box) < bestDistance)
            {
                best = b;
            }
            return best;
        }

        public static Vector3 ClosestPointOnPiece(Vector3 p, in Piece piece)
        {
            switch (piece.kind)
            {
                case PieceKind.Capsule:
                {
                    Vector3 q = ClosestPointOnSegment(p, piece.p0, piece.p1, out float _);
                    Vector3 d = p - q;
                    float distance = d.magnitude;
                    if (distance <= piece.radius)
                    {
                        return p;
                    }
                    return q + d * (piece.radius / distance);
                }
                case PieceKind.Box:
                    return ClosestPointOnBox(p, piece);
                default:
                    return ClosestPointOnTriangle(p, piece.p0, piece.p1, piece.p2);
            }
        }

        // ---- Rays (direction normalized). A ray starting inside a solid piece does not hit it.

        public static bool RayPiece(Vector3 origin, Vector3 direction, in Piece piece, out float t, out Vector3 normal)
        {
            switch (piece.kind)
            {
                case PieceKind.Capsule:
                    return RayCapsule(origin, direction, piece.p0, piece.p1, piece.radius, out t, out normal);
                case PieceKind.Box:
                    return RayBox(origin, direction, piece, out t, out normal);
                default:
                    // Triangles are hit from either side here, and the normal is turned to face
                    // against the ray, whereas Unity's raycasts by default skip the back faces of
                    // mesh collider triangles, because Physics.queriesHitBackfaces is false by
                    // default.
                    if (RayTriangle(origin, direction, piece.p0, piece.p1, piece.p2, out t))
                    {
                        normal = TriangleNormalFacing(piece.p0, piece.p1, piece.p2, direction);
                        return true;
                    }
                    normal = Vector3.zero;
                    return false;
            }
        }

        public static Vector3 TriangleNormalFacing(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 direction)
        {
            Vector3 n = Vector3.Cross(v1 - v0, v2 - v0).normalized;
            if (Vector3.Dot(n, direction) > 0f)
            {
                n = -n;
            }
            return n;
        }

        public static bool RaySphere(Vector3 origin, Vector3 direction, Vector3 center, float radius, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            Vector3 m = origin - center;
            float c = Vector3.Dot(m, m) - radius * radius;
            if (c <= 0f)
            {
                return false;
            }
            float b = Vector3.Dot(m, direction);
            if (b > 0f)
            {
                return false;
            }
            float disc = b * b - c;
            if (disc < 0f)
            {
                return false;
            }
            t = Math.Max(0f, -b - (float)Math.Sqrt(disc));
            normal = radius > 0f ? (origin + direction * t - center) / radius : -direction;
            return true;
        }

        public static bool RayCapsule(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, float radius, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 onAxis = ClosestPointOnSegment(origin, a, b, out float _);
            if ((origin - onAxis).sqrMagnitude <= radius * radius)
            {
                return false;
            }
            bool hit = false;
            if (RaySphere(origin, direction, a, radius, out float ta, out Vector3 na))
            {
                t = ta;
                normal = na;
                hit = true;
            }
            if (RaySphere(origin, direction, b, radius, out float tb, out Vector3 nb) && tb < t)
            {
                t = tb;
                normal = nb;
                hit = true;
            }
            Vector3 axis = b - a;
            float length = axis.magnitude;
            if (length > 1e-9f)
            {
                Vector3 u = axis / length;
                Vector3 m = origin - a;
                Vector3 dPerp = direction - u * Vector3.Dot(direction, u);
                Vector3 mPerp = m - u * Vector3.Dot(m, u);
                float qa = Vector3.Dot(dPerp, dPerp);
                float qb = 2f * Vector3.Dot(mPerp, dPerp);
                float qc = Vector3.Dot(mPerp, mPerp) - radius * radius;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
                    if (tc >= 0f && tc < t)
                    {
                        Vector3 p = origin + direction * tc;
                        float s = Vector3.Dot(p - a, u);
                        if (s >= 0f && s <= length)
                        {
                            t = tc;
                            normal = (p - (a + u * s)).normalized;
                            hit = true;
                        }
                    }
                }
            }
            return hit;
        }

        public static bool RayBox(Vector3 origin, Vector3 direction, in Piece box, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            Vector3 o = ToBoxLocal(origin, box);
            Vector3 d = new Vector3(Vector3.Dot(direction, box.ax0), Vector3.Dot(direction, box.ax1), Vector3.Dot(direction, box.ax2));
            if (Math.Abs(o.x) <= box.half.x && Math.Abs(o.y) <= box.half.y && Math.Abs(o.z) <= box.half.z)
            {
                return false;
            }
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int enterAxis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i];
                float di = d[i];
                float h = box.half[i];
                if (Math.Abs(di) < 1e-12f)
                {
                    if (oi < -h || oi > h)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-h - oi) / di;
                float t2 = (h - oi) / di;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    enterAxis = i;
                }
                exit = Math.Min(exit, t2);
                if (enter > exit)
                {
                    return false;
                }
            }
            if (enterAxis < 0 || enter < 0f)
            {
                return false;
            }
            t = enter;
            Vector3 axis = enterAxis == 0 ? box.ax0 : enterAxis == 1 ? box.ax1 : box.ax2;
            normal = d[enterAxis] > 0f ? -axis : axis;
            return true;
        }

        // Two-sided ray-triangle test.
        public static bool RayTriangle(Vector3 origin, Vector3 direction, Vector3 v0, Vector3 v1, Vector3 v2, out float t)
        {
            t = 0f;
            Vector3 e1 = v1 - v0;
            Vector3 e2 = v2 - v0;
            Vector3 p = Vector3.Cross(direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-12f)
            {
                return false;
            }
            float inv = 1f / det;
            Vector3 s = origin - v0;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(direction, q) * inv;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }

        public static bool RayAabb(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, float maxDistance)
        {
            float enter = 0f;
            float exit = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                float o = origin[i];
                float d = direction[i];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < min[i] || o > max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - o) / d;
                float t2 = (max[i] - o) / d;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                enter = Math.Max(enter, t1);
                exit = Math.Min(exit, t2);
                if (enter > exit)
                {
                    return false;
                }
            }
            return true;
        }

        // ---- Separation of a moving piece (capsule or box) from another piece: the signed distance
        // (negative when they overlap) and the normal pointing from the other piece toward the moving one.
        // prevCenter (where the moving piece was before this move) and velocity pick the side when
        // the pieces cross.

        public static void Separation(in Piece body, in Piece other, Vector3 prevCenter, Vector3 velocity, out float separation, out Vector3 normal)
        {
            if (body.kind == PieceKind.Capsule)
            {
                switch (other.kind)
                {
                    case PieceKind.Capsule:
                        CapsuleCapsule(body, other, prevCenter, velocity, out separation, out normal);
                        return;
                    case PieceKind.Box:
                        CapsuleBox(body, other, out separation, out normal);
                        return;
                    default:
                        CapsuleTriangle(body, other, prevCenter, velocity, out separation, out normal);
                        return;
                }
            }
            switch (other.kind)
            {
                case PieceKind.Capsule:
                    CapsuleBox(other, body, out separation, out normal);
                    normal = -normal;
                    return;
                case PieceKind.Box:
                    BoxBox(body, other, out separation, out normal);
                    return;
                default:
                    BoxTriangle(body, other, prevCenter, velocity, out separation, out normal);
                    return;
            }
        }

        public static bool Overlaps(in Piece shape, in Piece other)
        {
            Separation(shape, other, shape.Center, Vector3.zero, out float separation, out Vector3 _);
            return separation <= 0f;
        }

        private static Vector3 FallbackNormal(Vector3 away, Vector3 velocity)
        {
            if (away.sqrMagnitude > 1e-12f)
            {
                return away.normalized;
            }
            if (velocity.sqrMagnitude > 1e-12f)
            {
                return -velocity.normalized;
            }
            return Vector3.up;
        }

        private static void CapsuleCapsule(in Piece body, in Piece other, Vector3 prevCenter, Vector3 velocity, out float separation, out Vector3 normal)
        {
            ClosestPointsSegmentSegment(body.p0, body.p1, other.p0, other.p1, out Vector3 c1, out Vector3 c2);
            Vector3 d = c1 - c2;
            float distance = d.magnitude;
            normal = distance > Epsilon ? d / distance : FallbackNormal(prevCenter - other.Center, velocity);
            separation = distance - body.radius - other.radius;
        }

        private static void CapsuleBox(in Piece capsule, in Piece box, out float separation, out Vector3 normal)
        {
            Vector3 q = SegmentPointNearestBox(capsule.p0, capsule.p1, box);
            Vector3 cp = ClosestPointOnBox(q, box);
            Vector3 d = q - cp;
            float distance = d.magnitude;
            if (distance > Epsilon)
            {
                normal = d / distance;
                separation = distance - capsule.radius;
                return;
            }
            Vector3 l = ToBoxLocal(q, box);
            int axis = 0;
            float least = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float depth = box.half[i] - Math.Abs(l[i]);
                if (depth < least)
                {
                    least = depth;
                    axis = i;
                }
            }
            float sign = l[axis] >= 0f ? 1f : -1f;
            Vector3 unit = axis == 0 ? box.ax0 : axis == 1 ? box.ax1 : box.ax2;
            normal = unit * sign;
            float s0 = Vector3.Dot(capsule.p0 - box.p0, normal);
            float s1 = Vector3.Dot(capsule.p1 - box.p0, normal);
            separation = Math.Min(s0, s1) - box.half[axis] - capsule.radius;
        }

        private static void CapsuleTriangle(in Piece capsule, in Piece tri, Vector3 prevCenter, Vector3 velocity, out float separation, out Vector3 normal)
        {
            float distance = ClosestPointsSegmentTriangle(capsule.p0, capsule.p1, tri.p0, tri.p1, tri.p2, out Vector3 onSegment, out Vector3 onTriangle);
            if (distance > Epsilon)
            {
                normal = (onSegment - onTriangle) / distance;
                separation = distance - capsule.radius;
                return;
            }
            if (!OrientedTriangleNormal(tri, prevCenter, velocity, out normal))
            {
                separation = float.PositiveInfinity;
                return;
            }
            float s0 = Vector3.Dot(capsule.p0 - tri.p0, normal);
            float s1 = Vector3.Dot(capsule.p1 - tri.p0, normal);
            separation = Math.Min(s0, s1) - capsule.radius;
        }

        private static bool OrientedTriangleNormal(in Piece tri, Vector3 prevCenter, Vector3 velocity, out Vector3 normal)
        {
            normal = Vector3.Cross(tri.p1 - tri.p0, tri.p2 - tri.p0);
            float length = normal.magnitude;
            if (length < 1e-12f)
            {
                return false;
            }
            normal /= length;
            float side = Vector3.Dot(prevCenter - tri.p0, normal);
            if (side < -Epsilon || (side <= Epsilon && Vector3.Dot(velocity, normal) > 0f))
            {
                normal = -normal;
            }
            return true;
        }

        private static float BoxRadiusAlong(in Piece box, Vector3 axis)
        {
            return box.half.x * Math.Abs(Vector3.Dot(box.ax0, axis)) + box.half.y * Math.Abs(Vector3.Dot(box.ax1, axis)) + box.half.z * Math.Abs(Vector3.Dot(box.ax2, axis));
        }

        private static void BoxBox(in Piece body, in Piece other, out float separation, out Vector3 normal)
        {
            Vector3[] a = { body.ax0, body.ax1, body.ax2 };
            Vector3[] b = { other.ax0, other.ax1, other.ax2 };
            float maxGap = float.NegativeInfinity;
            float bestPush = float.PositiveInfinity;
            Vector3 bestAxis = Vector3.up;
            Vector3 toBody = body.p0 - other.p0;
            for (int i = 0; i < 15; i++)
            {
                Vector3 axis;
                if (i < 3)
                {
                    axis = a[i];
                }
                else if (i < 6)
                {
                    axis = b[i - 3];
                }
                else
                {
                    axis = Vector3.Cross(a[(i - 6) / 3], b[(i - 6) % 3]);
                    float length = axis.magnitude;
                    if (length < 1e-6f)
                    {
                        continue;
                    }
                    axis /= length;
                }
                float centerA = Vector3.Dot(body.p0, axis);
                float centerB = Vector3.Dot(other.p0, axis);
                float ra = BoxRadiusAlong(body, axis);
                float rb = BoxRadiusAlong(other, axis);
                float gap = Math.Abs(centerA - centerB) - ra - rb;
                if (gap > maxGap)
                {
                    maxGap = gap;
                }
                float push = -gap * (i < 6 ? 1f : 1.01f) + (i < 6 ? 0f : 1e-5f);
                if (gap <= 0f && push < bestPush)
                {
                    bestPush = push;
                    bestAxis = Vector3.Dot(toBody, axis) >= 0f ? axis : -axis;
                }
            }
            normal = bestAxis;
            separation = maxGap;
            if (maxGap <= 0f)
            {
                float cA = Vector3.Dot(body.p0, normal);
                float cB = Vector3.Dot(other.p0, normal);
                separation = (cA - BoxRadiusAlong(body, normal)) - (cB + BoxRadiusAlong(other, normal));
            }
        }

        // SAT test of a box against a triangle. When they overlap, the box takes the shortest push
        // that separates them on one of the axes, among pushes within 60 degrees of the triangle's
        // normal on the side the box came from (so it is not caught on the edges between triangles).
        private static void BoxTriangle(in Piece box, in Piece tri, Vector3 prevCenter, Vector3 velocity, out float separation, out Vector3 normal)
        {
            if (!OrientedTriangleNormal(tri, prevCenter, velocity, out Vector3 face))
            {
                normal = Vector3.up;
                separation = float.PositiveInfinity;
                return;
            }
            Vector3[] boxAxes = { box.ax0, box.ax1, box.ax2 };
            Vector3[] edges = { tri.p1 - tri.p0, tri.p2 - tri.p1, tri.p0 - tri.p2 };
            float maxGap = float.NegativeInfinity;
            float bestPush = float.PositiveInfinity;
            Vector3 bestDirection = face;
            for (int i = 0; i < 13; i++)
            {
                Vector3 axis;
                if (i < 3)
                {
                    axis = boxAxes[i];
                }
                else if (i == 3)
                {
                    axis = face;
                }
                else
                {
                    axis = Vector3.Cross(boxAxes[(i - 4) / 3], edges[(i - 4) % 3]);
                    float length = axis.magnitude;
                    if (length < 1e-6f)
                    {
                        continue;
                    }
                    axis /= length;
                }
                float c = Vector3.Dot(box.p0, axis);
                float r = BoxRadiusAlong(box, axis);
                float t0 = Vector3.Dot(tri.p0, axis);
                float t1 = Vector3.Dot(tri.p1, axis);
                float t2 = Vector3.Dot(tri.p2, axis);
                float triMin = Math.Min(t0, Math.Min(t1, t2));
                float triMax = Math.Max(t0, Math.Max(t1, t2));
                float gap = Math.Max(triMin - (c + r), (c - r) - triMax);
                if (gap > maxGap)
                {
                    maxGap = gap;
                }
                float facing = Vector3.Dot(axis, face);
                float bias = i == 3 ? 0f : 1e-5f;
                if (facing >= 0.5f && triMax - (c - r) + bias < bestPush)
                {
                    bestPush = triMax - (c - r) + bias;
                    bestDirection = axis;
                }
                if (-facing >= 0.5f && (c + r) - triMin + bias < bestPush)
                {
                    bestPush = (c + r) - triMin + bias;
                    bestDirection = -axis;
                }
            }
            normal = bestDirection;
            if (maxGap > 0f)
            {
                separation = maxGap;
                return;
            }
            float push = Vector3.Dot(tri.p0, face) - (Vector3.Dot(box.p0, face) - BoxRadiusAlong(box, face));
            if (bestDirection != face)
            {
                float c = Vector3.Dot(box.p0, bestDirection);
                float r = BoxRadiusAlong(box, bestDirection);
                float triMax = Math.Max(Vector3.Dot(tri.p0, bestDirection), Math.Max(Vector3.Dot(tri.p1, bestDirection), Vector3.Dot(tri.p2, bestDirection)));
                push = triMax - (c - r);
            }
            separation = -Math.Max(0f, push);
        }
    }
}
