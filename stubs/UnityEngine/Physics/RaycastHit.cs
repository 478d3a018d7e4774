// Stand-in for the engine's RaycastHit (UnityEngine): what a ray hit, where, and facing which way.
namespace UnityEngine
{
    public struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private Collider m_Collider;
        private int m_TrianglePlusOne;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance, int triangleIndex)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
            m_TrianglePlusOne = triangleIndex + 1;
        }

        public Vector3 point
        {
            get { return m_Point; }
            set { m_Point = value; }
        }

        public Vector3 normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        public Collider collider
        {
            get { return m_Collider; }
        }

        public Transform transform
        {
            get { return m_Collider != null ? m_Collider.transform : null; }
        }

        // The hit triangle of a MeshCollider's sharedMesh (index into triangles / 3), -1 otherwise.
        public int triangleIndex
        {
            get { return m_TrianglePlusOne - 1; }
        }
    }
}
