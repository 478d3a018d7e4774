// Stand-in for the engine's Rigidbody and ForceMode (UnityEngine): a body moved by its velocity on each physics step.
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        Acceleration = 5
    }

    public class Rigidbody : Component
    {
        [NonSerialized] private Vector3 m_Velocity = Vector3.zero;
        [NonSerialized] private Vector3 m_AngularVelocity = Vector3.zero;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private float m_Drag;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private float m_Mass = 1f;

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        // Radians per second around a world axis.
        public Vector3 angularVelocity
        {
            get { return m_AngularVelocity; }
            set { m_AngularVelocity = value; }
        }

        public bool isKinematic
        {
            get { return m_IsKinematic; }
            set { m_IsKinematic = value; }
        }

        // Kept for the game; the stand-in's world gravity is zero.
        public bool useGravity
        {
            get { return m_UseGravity; }
            set { m_UseGravity = value; }
        }

        public float drag
        {
            get { return m_Drag; }
            set { m_Drag = Math.Max(0f, value); }
        }

        public float angularDrag
        {
            get { return m_AngularDrag; }
            set { m_AngularDrag = Math.Max(0f, value); }
        }

        public float mass
        {
            get { return m_Mass; }
            set { m_Mass = Math.Max(1e-7f, value); }
        }

        // Forces act only on non-kinematic bodies, as in the engine.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic)
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force:
                    m_Velocity += force / m_Mass * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    m_Velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    m_Velocity += force / m_Mass;
                    break;
                default:
                    m_Velocity += force;
                    break;
            }
        }

        // The force is given in the body's local axes.
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            AddForce(transform.TransformDirection(force), mode);
        }

        // Only the linear part: the force moves the body as if applied at its center.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
        }
    }
}
