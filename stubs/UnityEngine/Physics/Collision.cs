// Stand-in for the engine's Collision (UnityEngine): the other side of a contact, passed to OnCollisionEnter.
namespace UnityEngine
{
    public class Collision
    {
        private Collider m_Collider;
        private Rigidbody m_Rigidbody;
        private Vector3 m_RelativeVelocity;

        public Collision()
        {
        }

        internal Collision(Collider other, Vector3 relativeVelocity)
        {
            m_Collider = other;
            m_Rigidbody = other != null ? other.attachedRigidbody : null;
            m_RelativeVelocity = relativeVelocity;
        }

        public Collider collider
        {
            get { return m_Collider; }
        }

        public Rigidbody rigidbody
        {
            get { return m_Rigidbody; }
        }

        public GameObject gameObject
        {
            get
            {
                if (m_Rigidbody != null)
                {
                    return m_Rigidbody.gameObject;
                }
                return m_Collider != null ? m_Collider.gameObject : null;
            }
        }

        public Transform transform
        {
            get
            {
                GameObject go = gameObject;
                return go != null ? go.transform : null;
            }
        }

        public Vector3 relativeVelocity
        {
            get { return m_RelativeVelocity; }
        }
    }
}
