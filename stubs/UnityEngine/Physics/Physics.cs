// Stand-in for the engine's Physics (UnityEngine): ray and overlap queries over the scene's colliders, and the fixed-step body simulation.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics
    {
        private const float ContactSkin = 0.01f;
        private const int MaxSubsteps = 32;
        private const int MaxPushes = 8;

        private static HashSet<ContactKey> s_Contacts = new HashSet<ContactKey>();
        private static readonly List<Piece> s_QueryPieces = new List<Piece>();

        /// <summary>
        /// The layerMask default of -1 takes every layer in both Raycast overloads, while Unity
        /// defaults to Physics.DefaultRaycastLayers, which leaves out the Ignore Raycast layer.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return CastNearest(origin, direction, maxDistance, layerMask, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            return CastNearest(ray.origin, ray.direction, maxDistance, layerMask, out hitInfo);
        }

        // Every collider the ray hits, each with its nearest hit, in no particular order.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (!NormalizeRay(direction, maxDistance, out Vector3 dir))
            {
                return hits.ToArray();
            }
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (Accepts(collider, layerMask) && collider.RaycastShape(origin, dir, maxDistance, out float distance, out Vector3 normal, out int triangle))
                {
                    hits.Add(new RaycastHit(collider, origin + dir * distance, normal, distance, triangle));
                }
            }
            return hits.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return Overlap(Piece.Capsule(position, position, Math.Abs(radius)), layerMask, false);
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = -1)
        {
            return Overlap(Piece.Box(center, orientation, halfExtents), layerMask, false);
        }

        /// <summary>
        /// Unity's CheckSphere also defaults to DefaultRaycastLayers; here -1 takes every layer.
        /// </summary>
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return Overlap(Piece.Capsule(position, position, Math.Abs(radius)), layerMask, true).Length > 0;
        }

        private static bool Accepts(Collider collider, int layerMask)
        {
            return collider != null && collider.enabled && ((1 << collider.gameObject.layer) & layerMask) != 0;
        }

        private static bool NormalizeRay(Vector3 direction, float maxDistance, out Vector3 normalized)
        {
            float length = direction.magnitude;
            if (!(length > 1e-12f) || float.IsInfinity(length) || !(maxDistance >= 0f))
            {
                normalized = Vector3.zero;
                return false;
            }
            normalized = direction / length;
            return true;
        }

        private static bool CastNearest(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            if (!NormalizeRay(direction, maxDistance, out Vector3 dir))
            {
                return false;
            }
            bool found = false;
            float best = maxDistance;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!Accepts(collider, layerMask))
                {
                    continue;
                }
                if (collider.RaycastShape(origin, dir, best, out float distance, out Vector3 normal, out int triangle) && (!found || distance < best))
                {
                    found = true;
                    best = distance;
                    hit = new RaycastHit(collider, origin + dir * distance, normal, distance, triangle);
                }
            }
            return found;
        }

        private static Collider[] Overlap(Piece shape, int layerMask, bool firstOnly)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (!Accepts(collider, layerMask) || !collider.HasShape)
                {
                    continue;
                }
                collider.GetWorldAabb(out Vector3 min, out Vector3 max);
                if (!PhysicsGeometry.AabbOverlap(min, max, shape.min, shape.max))
                {
                    continue;
                }
                s_QueryPieces.Clear();
                collider.CollectPieces(shape.min, shape.max, 0, s_QueryPieces);
                foreach (Piece piece in s_QueryPieces)
                {
                    if (PhysicsGeometry.Overlaps(shape, piece))
                    {
                        found.Add(collider);
                        break;
                    }
                }
                s_QueryPieces.Clear();
                if (firstOnly && found.Count > 0)
                {
                    break;
                }
            }
            return found.ToArray();
        }

        // Called by the frame loop after each fixed step's FixedUpdates. World gravity is zero.
        // The default surface friction: a contact takes off up to this share of the speed it stopped from the sliding speed.
        private const float Friction = 0.6f;

        internal static void Simulate(float step)
        {
            if (!(step > 0f))
            {
                return;
            }
            List<Entry> entries = new List<Entry>();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider == null || !collider.enabled || !collider.HasShape)
                {
                    continue;
                }
                Entry entry = new Entry();
                entry.collider = collider;
                entry.body = collider.attachedRigidbody;
                collider.GetWorldAabb(out entry.min, out entry.max);
                entries.Add(entry);
            }

            HashSet<ContactKey> current = new HashSet<ContactKey>();
            List<PendingEnter> enters = new List<PendingEnter>();
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body == null || body.isKinematic)
                {
                    continue;
                }
                StepBody(body, step, entries, current, enters);
            }
            s_Contacts = current;

            // Only OnCollisionEnter is sent; unlike Unity, this stub raises no OnCollisionStay,
            // OnCollisionExit or trigger messages.
            foreach (PendingEnter enter in enters)
            {
                if (enter.body != null && enter.other != null)
                {
                    enter.body.gameObject.SendCallback("OnCollisionEnter", new Collision(enter.other, enter.relativeVelocity));
                }
                if (enter.other != null && enter.own != null)
                {
                    Rigidbody otherBody = enter.other.attachedRigidbody;
                    GameObject target = otherBody != null ? otherBody.gameObject : enter.other.gameObject;
                    if (target != null && (enter.body == null || target != enter.body.gameObject))
                    {
                        target.SendCallback("OnCollisionEnter", new Collision(enter.own, -enter.relativeVelocity));
                    }
                }
            }
        }

        /// <summary>
        /// Each dynamic body moves on its own against every other collider as a fixed obstacle:
        /// mass is never read and nothing else is pushed, whereas Unity exchanges impulses between
        /// bodies according to their mass.
        /// </summary>
        private static void StepBody(Rigidbody body, float step, List<Entry> entries, HashSet<ContactKey> current, List<PendingEnter> enters)
        {
            Transform t = body.transform;
            Vector3 velocity = body.velocity * Math.Max(0f, 1f - body.drag * step);
            // Angular speed is not clamped here; Unity caps it at Rigidbody.maxAngularVelocity, 7
            // radians per second by default.
            Vector3 spin = body.angularVelocity * Math.Max(0f, 1f - body.angularDrag * step);
            body.angularVelocity = spin;
            if (spin.sqrMagnitude > 1e-12f)
            {
                t.rotation = Quaternion.AngleAxis(spin.magnitude * step * Mathf.Rad2Deg, spin.normalized) * t.rotation;
            }

            List<Piece> own = new List<Piece>();
            for (int i = 0; i < entries.Count; i++)
            {
                if (ReferenceEquals(entries[i].body, body) && entries[i].collider.TryGetBodyPiece(out Piece piece))
                {
                    piece.owner = i;
                    own.Add(piece);
                }
            }

            Vector3 start = t.position;
            Vector3 move = velocity * step;
            if (own.Count == 0)
            {
                if (move.sqrMagnitude > 0f)
                {
                    t.position = start + move;
                }
                body.velocity = velocity;
                return;
            }

            Vector3 min = Vector3.positiveInfinity;
            Vector3 max = Vector3.negativeInfinity;
            float thinnest = float.PositiveInfinity;
            foreach (Piece piece in own)
            {
                min = Vector3.Min(min, Vector3.Min(piece.min, piece.min + move));
                max = Vector3.Max(max, Vector3.Max(piece.max, piece.max + move));
                thinnest = Math.Min(thinnest, piece.Thickness);
            }
            Vector3 size = max - min;
            float margin = ContactSkin + 0.25f * Math.Max(size.x, Math.Max(size.y, size.z));
            Vector3 pad = new Vector3(margin, margin, margin);
            min -= pad;
            max += pad;

            List<Piece> others = new List<Piece>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry entry = entries[i];
                if (ReferenceEquals(entry.body, body) || !PhysicsGeometry.AabbOverlap(entry.min, entry.max, min, max) || IsUnder(entry.collider.transform, t))
                {
                    continue;
                }
                entry.collider.CollectPieces(min, max, i, others);
            }

            Vector3 incoming = velocity;
            Vector3 offset = Vector3.zero;
            Vector3 lastOffset = Vector3.zero;
            if (others.Count == 0)
            {
                offset = move;
            }
            else
            {
                float maxMove = Math.Max(0.5f * thinnest, 0.005f);
                int substeps = Math.Min(MaxSubsteps, Math.Max(1, (int)Math.Ceiling(move.magnitude / maxMove)));
                float dt = step / substeps;
                for (int s = 0; s < substeps; s++)
                {
                    lastOffset = offset;
                    offset += velocity * dt;
                    Sweep(own, others, lastOffset, ref offset, ref velocity);
                    Resolve(own, others, lastOffset, ref offset, ref velocity);
                }
            }

            if (offset.sqrMagnitude > 0f)
            {
                t.position = start + offset;
                foreach (Piece piece in own)
                {
                    entries[piece.owner].min += offset;
                    entries[piece.owner].max += offset;
                }
            }
            body.velocity = velocity;

            Vector3 skin = new Vector3(ContactSkin, ContactSkin, ContactSkin);
            foreach (Piece ownPiece in own)
            {
                Piece moved = ownPiece.Translated(offset);
                foreach (Piece other in others)
                {
                    if (!PhysicsGeometry.AabbOverlap(moved.min - skin, moved.max + skin, other.min, other.max))
                    {
                        continue;
                    }
                    PhysicsGeometry.Separation(moved, other, ownPiece.Center + lastOffset, velocity, out float separation, out Vector3 _);
                    if (separation > ContactSkin)
                    {
                        continue;
                    }
                    Entry ownEntry = entries[ownPiece.owner];
                    Entry otherEntry = entries[other.owner];
                    ContactKey key = new ContactKey(ownEntry.collider, otherEntry.collider);
                    if (current.Add(key) && !s_Contacts.Contains(key))
                    {
                        Vector3 otherVelocity = otherEntry.body != null && !otherEntry.body.isKinematic ? otherEntry.body.velocity : Vector3.zero;
                        PendingEnter enter = new PendingEnter();
                        enter.body = body;
                        enter.own = ownEntry.collider;
                        enter.other = otherEntry.collider;
                        enter.relativeVelocity = incoming - otherVelocity;
                        enters.Add(enter);
                    }
                }
            }
        }

        // Colliders below the body in the hierarchy move with it, even under a Rigidbody of their own, so they cannot push it.
        private static bool IsUnder(Transform transform, Transform root)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (ReferenceEquals(t, root))
                {
                    return true;
                }
            }
            return false;
        }

        // Stops the move where a piece's center would first cross another piece, so thin bodies do not pass through.
        private static void Sweep(List<Piece> own, List<Piece> others, Vector3 previousOffset, ref Vector3 offset, ref Vector3 velocity)
        {
            foreach (Piece ownPiece in own)
            {
                Vector3 from = ownPiece.Center + previousOffset;
                Vector3 delta = offset - previousOffset;
                float length = delta.magnitude;
                if (length < 1e-7f)
                {
                    return;
                }
                Vector3 direction = delta / length;
                Vector3 to = from + delta;
                Vector3 min = Vector3.Min(from, to);
                Vector3 max = Vector3.Max(from, to);
                float best = length;
                Vector3 bestNormal = Vector3.zero;
                foreach (Piece other in others)
                {
                    if (PhysicsGeometry.AabbOverlap(min, max, other.min, other.max)
                        && PhysicsGeometry.RayPiece(from, direction, other, out float t, out Vector3 normal) && t < best)
                    {
                        best = t;
                        bestNormal = normal;
                    }
                }
                if (best < length)
                {
                    offset = previousOffset + direction * Math.Max(0f, best - 1e-4f);
                    float into = Vector3.Dot(velocity, bestNormal);
                    if (into < 0f)
                    {
                        velocity -= bestNormal * into;
                    }
                }
            }
        }

        // Pushes the body's pieces out of the other pieces, deepest overlap first, removing the
        // velocity that points into them.
        private static void Resolve(List<Piece> own, List<Piece> others, Vector3 previousOffset, ref Vector3 offset, ref Vector3 velocity)
        {
            for (int push = 0; push < MaxPushes; push++)
            {
                float deepest = 0f;
                Vector3 deepestNormal = Vector3.zero;
                foreach (Piece ownPiece in own)
                {
                    Vector3 previousCenter = ownPiece.Center + previousOffset;
                    Piece moved = ownPiece.Translated(offset);
                    foreach (Piece other in others)
                    {
                        if (!PhysicsGeometry.AabbOverlap(moved.min, moved.max, other.min, other.max))
                        {
                            continue;
                        }
                        PhysicsGeometry.Separation(moved, other, previousCenter, velocity, out float separation, out Vector3 normal);
                        if (separation < deepest)
                        {
                            deepest = separation;
                            deepestNormal = normal;
                        }
                    }
                }
                if (deepest >= 0f)
                {
                    break;
                }
                // Contacts only change position and linear velocity; unlike Unity, they never add
                // spin to the body.
                offset += deepestNormal * -deepest;
                float into = Vector3.Dot(velocity, deepestNormal);
                if (into < 0f)
                {
                    velocity -= deepestNormal * into;
                    Vector3 slide = velocity - deepestNormal * Vector3.Dot(velocity, deepestNormal);
                    if (slide.magnitude <= -into * Friction)
                    {
                        // Static friction holds the body: it loses its sliding speed, and the step's move along the
                        // contact is undone, so pushing it out along a tilted normal does not creep it downhill.
                        velocity -= slide;
                        Vector3 moved = offset - previousOffset;
                        offset -= moved - deepestNormal * Vector3.Dot(moved, deepestNormal);
                    }
                    else
                    {
                        velocity -= slide.normalized * (-into * Friction);
                    }
                }
            }
        }

        private sealed class Entry
        {
            public Collider collider;
            public Rigidbody body;
            public Vector3 min;
            public Vector3 max;
        }

        private struct PendingEnter
        {
            public Rigidbody body;
            public Collider own;
            public Collider other;
            public Vector3 relativeVelocity;
        }

        // An unordered pair of colliders in contact.
        private readonly struct ContactKey : IEquatable<ContactKey>
        {
            private readonly Collider m_A;
            private readonly Collider m_B;

            public ContactKey(Collider a, Collider b)
            {
                m_A = a;
                m_B = b;
            }

            public bool Equals(ContactKey other)
            {
                return (ReferenceEquals(m_A, other.m_A) && ReferenceEquals(m_B, other.m_B)) || (ReferenceEquals(m_A, other.m_B) && ReferenceEquals(m_B, other.m_A));
            }

            public override bool Equals(object obj)
            {
                return obj is ContactKey other && Equals(other);
            }

            public override int GetHashCode()
            {
                return RuntimeHelpers.GetHashCode(m_A) ^ RuntimeHelpers.GetHashCode(m_B);
            }
        }
    }
}
