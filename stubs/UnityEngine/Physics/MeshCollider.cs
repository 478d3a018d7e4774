// Stand-in for the engine's MeshCollider (UnityEngine): the triangles of sharedMesh, placed by the transform and hit from either side.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_SharedMesh;
        [SerializeField] private bool m_Convex;

        // The mesh is read when first needed after sharedMesh is assigned, as the engine bakes it then.
        [NonSerialized] private bool m_Baked;
        [NonSerialized] private Vector3[] m_LocalVertices;
        [NonSerialized] private int[] m_Triangles;
        [NonSerialized] private Vector3 m_LocalMin;
        [NonSerialized] private Vector3 m_LocalMax;
        [NonSerialized] private bool m_WorldValid;
        [NonSerialized] private Matrix4x4 m_WorldMatrix;
        [NonSerialized] private Vector3[] m_WorldVertices;
        [NonSerialized] private Vector3 m_WorldMin;
        [NonSerialized] private Vector3 m_WorldMax;

        public Mesh sharedMesh
        {
            get { return m_SharedMesh; }
            set
            {
                m_SharedMesh = value;
                m_Baked = false;
                m_WorldValid = false;
            }
        }

        public bool convex
        {
            get { return m_Convex; }
            set { m_Convex = value; }
        }

        private bool EnsureBaked()
        {
            if (m_Baked && m_LocalVertices != null && m_SharedMesh == null)
            {
                m_Baked = false;
            }
            if (!m_Baked)
            {
                m_Baked = true;
                m_WorldValid = false;
                m_LocalVertices = null;
                m_Triangles = null;
                if (m_SharedMesh == null)
                {
                    return false;
                }
                Vector3[] vertices = m_SharedMesh.vertices;
                int[] triangles = m_SharedMesh.triangles;
                if (vertices == null || vertices.Length == 0 || triangles == null || triangles.Length < 3)
                {
                    return false;
                }
                List<int> valid = new List<int>(triangles.Length);
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    int a = triangles[i];
                    int b = triangles[i + 1];
                    int c = triangles[i + 2];
                    if (a < 0 || b < 0 || c < 0 || a >= vertices.Length || b >= vertices.Length || c >= vertices.Length)
                    {
                        a = b = c = -1;
                    }
                    valid.Add(a);
                    valid.Add(b);
                    valid.Add(c);
                }
                m_LocalVertices = vertices;
                m_Triangles = valid.ToArray();
                m_LocalMin = Vector3.positiveInfinity;
                m_LocalMax = Vector3.negativeInfinity;
                foreach (int index in m_Triangles)
                {
                    if (index >= 0)
                    {
                        m_LocalMin = Vector3.Min(m_LocalMin, m_LocalVertices[index]);
                        m_LocalMax = Vector3.Max(m_LocalMax, m_LocalVertices[index]);
                    }
                }
                if (m_LocalMin.x > m_LocalMax.x)
                {
                    m_LocalVertices = null;
                    m_Triangles = null;
                }
            }
            return m_LocalVertices != null;
        }

        private bool EnsureWorld()
        {
            if (!EnsureBaked())
            {
                return false;
            }
            Matrix4x4 matrix = transform.localToWorldMatrix;
            if (m_WorldValid && matrix.Equals(m_WorldMatrix))
            {
                return true;
            }
            if (m_WorldVertices == null || m_WorldVertices.Length != m_LocalVertices.Length)
            {
                m_WorldVertices = new Vector3[m_LocalVertices.Length];
            }
            Vector3 min = Vector3.positiveInfinity;
            Vector3 max = Vector3.negativeInfinity;
            for (int i = 0; i < m_LocalVertices.Length; i++)
            {
                Vector3 w = matrix.MultiplyPoint3x4(m_LocalVertices[i]);
                m_WorldVertices[i] = w;
            }
            foreach (int index in m_Triangles)
            {
                if (index >= 0)
                {
                    min = Vector3.Min(min, m_WorldVertices[index]);
                    max = Vector3.Max(max, m_WorldVertices[index]);
                }
            }
            m_WorldMin = min;
            m_WorldMax = max;
            m_WorldMatrix = matrix;
            m_WorldValid = true;
            return true;
        }

        internal override bool HasShape
        {
            get { return EnsureBaked(); }
        }

        internal override void GetWorldAabb(out Vector3 min, out Vector3 max)
        {
            if (EnsureWorld())
            {
                min = m_WorldMin;
                max = m_WorldMax;
                return;
            }
            min = transform.position;
            max = min;
        }

        /// <summary>
        /// On a non-convex mesh this stub still returns the nearest point on its triangles, whereas
        /// Unity supports ClosestPoint only on convex mesh colliders.
        /// </summary>
        public override Vector3 ClosestPoint(Vector3 position)
        {
            if (!EnsureWorld())
            {
                return position;
            }
            // Convex here means testing the mesh's own triangle planes, while Unity builds and
            // uses the mesh's convex hull, so a concave mesh marked convex gives different
            // answers.
            if (m_Convex && InsideConvex(position))
            {
                return position;
            }
            Vector3 best = position;
            float bestDistance = float.PositiveInfinity;
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                if (m_Triangles[i] < 0)
                {
                    continue;
                }
                Vector3 q = PhysicsGeometry.ClosestPointOnTriangle(position, m_WorldVertices[m_Triangles[i]], m_WorldVertices[m_Triangles[i + 1]], m_WorldVertices[m_Triangles[i + 2]]);
                float d = (q - position).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = q;
                }
            }
            return best;
        }

        private bool InsideConvex(Vector3 position)
        {
            Vector3 centroid = Vector3.zero;
            int count = 0;
            foreach (int index in m_Triangles)
            {
                if (index >= 0)
                {
                    centroid += m_WorldVertices[index];
                    count++;
                }
            }
            centroid /= count;
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                if (m_Triangles[i] < 0)
                {
                    continue;
                }
                Vector3 v0 = m_WorldVertices[m_Triangles[i]];
                Vector3 n = Vector3.Cross(m_WorldVertices[m_Triangles[i + 1]] - v0, m_WorldVertices[m_Triangles[i + 2]] - v0);
                if (n.sqrMagnitude < 1e-20f)
                {
                    continue;
                }
                if (Vector3.Dot(centroid - v0, n) > 0f)
                {
                    n = -n;
                }
                if (Vector3.Dot(position - v0, n) > 0f)
                {
                    return false;
                }
            }
            return true;
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal, out int triangleIndex)
        {
            distance = 0f;
            normal = Vector3.zero;
            triangleIndex = -1;
            // Rays test the mesh's triangles even when m_Convex is set, where Unity would test the
            // convex hull.
            if (!EnsureWorld() || !PhysicsGeometry.RayAabb(origin, direction, m_WorldMin, m_WorldMax, maxDistance))
            {
                return false;
            }
            float best = maxDistance;
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                if (m_Triangles[i] < 0)
                {
                    continue;
                }
                Vector3 v0 = m_WorldVertices[m_Triangles[i]];
                Vector3 v1 = m_WorldVertices[m_Triangles[i + 1]];
                Vector3 v2 = m_WorldVertices[m_Triangles[i + 2]];
                if (PhysicsGeometry.RayTriangle(origin, direction, v0, v1, v2, out float t) && t <= best)
                {
                    if (triangleIndex >= 0 && t == best)
                    {
                        continue;
                    }
                    best = t;
                    triangleIndex = i / 3;
                    normal = PhysicsGeometry.TriangleNormalFacing(v0, v1, v2, direction);
                }
            }
            if (triangleIndex < 0)
            {
                return false;
            }
            distance = best;
            return true;
        }

        internal override void CollectPieces(Vector3 min, Vector3 max, int owner, List<Piece> pieces)
        {
            if (!EnsureWorld() || !PhysicsGeometry.AabbOverlap(m_WorldMin, m_WorldMax, min, max))
            {
                return;
            }
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                if (m_Triangles[i] < 0)
                {
                    continue;
                }
                Vector3 v0 = m_WorldVertices[m_Triangles[i]];
                Vector3 v1 = m_WorldVertices[m_Triangles[i + 1]];
                Vector3 v2 = m_WorldVertices[m_Triangles[i + 2]];
                Vector3 triMin = Vector3.Min(v0, Vector3.Min(v1, v2));
                Vector3 triMax = Vector3.Max(v0, Vector3.Max(v1, v2));
                if (PhysicsGeometry.AabbOverlap(triMin, triMax, min, max))
                {
                    Piece piece = Piece.Triangle(v0, v1, v2, i / 3);
                    piece.owner = owner;
                    pieces.Add(piece);
                }
            }
        }

        // A moving mesh collides as the box of its local bounds.
        internal override bool TryGetBodyPiece(out Piece piece)
        {
            if (!EnsureBaked())
            {
                piece = default;
                return false;
            }
            Transform t = transform;
            Vector3 half = Vector3.Scale(m_LocalMax - m_LocalMin, t.lossyScale) * 0.5f;
            piece = Piece.Box(t.TransformPoint((m_LocalMin + m_LocalMax) * 0.5f), t.rotation, half);
            return true;
        }
    }
}
