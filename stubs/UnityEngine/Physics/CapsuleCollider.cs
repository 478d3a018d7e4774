// Stand-in for the engine's CapsuleCollider (UnityEngine): a capsule of the given center, radius and height along the chosen local axis.
using System;

namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        /// <summary>
        /// Unity also exposes center and direction as public properties; this stub keeps m_Center
        /// and m_Direction reachable only through serialization.
        /// </summary>
        [SerializeField] private int m_Direction = 1;

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        public float height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        internal override bool TryGetPiece(out Piece piece)
        {
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            int axis = m_Direction < 0 || m_Direction > 2 ? 1 : m_Direction;
            Vector3 localAxis = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
            float radiusScale = axis == 0 ? MaxAbs(scale.y, scale.z) : axis == 1 ? MaxAbs(scale.x, scale.z) : MaxAbs(scale.x, scale.y);
            float r = Math.Abs(m_Radius) * radiusScale;
            float h = Math.Abs(m_Height) * Math.Abs(scale[axis]);
            float halfSegment = Math.Max(0f, h * 0.5f - r);
            Vector3 c = t.TransformPoint(m_Center);
            Vector3 worldAxis = t.rotation * localAxis;
            piece = Piece.Capsule(c - worldAxis * halfSegment, c + worldAxis * halfSegment, r);
            return true;
        }
    }
}
