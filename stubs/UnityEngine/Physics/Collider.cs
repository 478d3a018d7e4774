// Stand-in for the engine's Collider (UnityEngine): the base of the shapes physics queries and bodies collide with.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        public virtual Vector3 ClosestPoint(Vector3 position)
        {
            if (!TryGetPiece(out Piece piece))
            {
                return position;
            }
            return PhysicsGeometry.ClosestPointOnPiece(position, piece);
        }

        // The world-space primitive of a box, sphere or capsule collider.
        internal virtual bool TryGetPiece(out Piece piece)
        {
            piece = default;
            return false;
        }

        internal virtual bool HasShape
        {
            get { return TryGetPiece(out Piece _); }
        }

        internal virtual void GetWorldAabb(out Vector3 min, out Vector3 max)
        {
            if (TryGetPiece(out Piece piece))
            {
                min = piece.min;
                max = piece.max;
                return;
            }
            min = transform.position;
            max = min;
        }

        internal virtual bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal, out int triangleIndex)
        {
            triangleIndex = -1;
            if (TryGetPiece(out Piece piece) && PhysicsGeometry.RayPiece(origin, direction, piece, out distance, out normal) && distance <= maxDistance)
            {
                return true;
            }
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        // Adds the convex pieces of this collider whose bounds meet min..max.
        internal virtual void CollectPieces(Vector3 min, Vector3 max, int owner, List<Piece> pieces)
        {
            if (TryGetPiece(out Piece piece) && PhysicsGeometry.AabbOverlap(piece.min, piece.max, min, max))
            {
                piece.owner = owner;
                pieces.Add(piece);
            }
        }

        // The single piece standing for this collider when it moves with a body.
        internal virtual bool TryGetBodyPiece(out Piece piece)
        {
            return TryGetPiece(out piece);
        }

        internal static float MaxAbs(float a, float b)
        {
            return Math.Max(Math.Abs(a), Math.Abs(b));
        }
    }
}
