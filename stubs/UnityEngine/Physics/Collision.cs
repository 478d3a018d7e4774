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
    }
}
