// Stand-in for the engine's SphereCollider (UnityEngine): a sphere of the given center and radius, scaled by the largest axis of the transform.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        internal override bool TryGetPiece(out Piece piece)
        {
            Transform t = transform;
            Vector3 scale = t.lossyScale;
            float r = System.Math.Abs(m_Radius) * MaxAbs(scale.x, MaxAbs(scale.y, scale.z));
            Vector3 c = t.TransformPoint(m_Center);
            piece = Piece.Capsule(c, c, r);
            return true;
        }
    }
}
