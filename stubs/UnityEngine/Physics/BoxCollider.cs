// Stand-in for the engine's BoxCollider (UnityEngine): a box of the given center and size in the transform's space.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override bool TryGetPiece(out Piece piece)
        {
            Transform t = transform;
            Vector3 half = Vector3.Scale(m_Size, t.lossyScale) * 0.5f;
            piece = Piece.Box(t.TransformPoint(m_Center), t.rotation, half);
            return true;
        }
    }
}
