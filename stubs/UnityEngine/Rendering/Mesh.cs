// Stand-in for the engine's Mesh and CombineInstance (UnityEngine): vertex and triangle data, normals, bounds, combining.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Vector3[] normalArray = new Vector3[0];
        private Vector2[] uvArray = new Vector2[0];
        private List<int[]> submeshes = new List<int[]> { new int[0] };
        private Bounds meshBounds;
        [System.NonSerialized] private int[] allTriangles;
        [System.NonSerialized] private int version;

        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            // Any length is accepted here, even one too short for the current triangles, while
            // Unity rejects such an array with an error.
            set
            {
                vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                Changed();
            }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvArray.Clone(); }
            set { uvArray = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])Triangles.Clone(); }
            // Bounds are left as they were here, while Unity recalculates them automatically when
            // triangles are assigned, so code using this stub must call RecalculateBounds itself.
            set
            {
                int[] copy = value == null ? new int[0] : (int[])value.Clone();
                if (!CheckTriangles(copy))
                {
                    return;
                }
                submeshes = new List<int[]> { copy };
                Changed();
            }
        }

        public int subMeshCount
        {
            get { return submeshes.Count; }
            set
            {
                List<int[]> resized = new List<int[]>();
                for (int i = 0; i < value; i++)
                {
                    resized.Add(i < submeshes.Count ? submeshes[i] : new int[0]);
                }
                submeshes = resized;
                Changed();
            }
        }

        public Bounds bounds
        {
            get { return meshBounds; }
            set { meshBounds = value; }
        }

        internal int[] Triangles
        {
            get
            {
                if (allTriangles == null)
                {
                    List<int> all = new List<int>();
                    foreach (int[] submesh in submeshes)
                    {
                        all.AddRange(submesh);
                    }
                    allTriangles = all.ToArray();
                }
                return allTriangles;
            }
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            SetTriangles(triangles == null ? new int[0] : triangles.ToArray(), submesh);
        }

        /// <summary>
        /// This has no calculateBounds or baseVertex argument and never updates bounds, while
        /// Unity's SetTriangles recalculates bounds by default.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= submeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            int[] copy = triangles == null ? new int[0] : (int[])triangles.Clone();
            if (!CheckTriangles(copy))
            {
                return;
            }
            List<int[]> updated = new List<int[]>(submeshes);
            updated[submesh] = copy;
            submeshes = updated;
            Changed();
        }

        public void RecalculateNormals()
        {
            Vector3[] sums = new Vector3[vertexArray.Length];
            int[] tris = Triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = vertexArray[tris[i]];
                Vector3 b = vertexArray[tris[i + 1]];
                Vector3 c = vertexArray[tris[i + 2]];
                Vector3 face = Vector3.Cross(b - a, c - a);
                sums[tris[i]] += face;
                sums[tris[i + 1]] += face;
                sums[tris[i + 2]] += face;
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            normalArray = sums;
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                meshBounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = vertexArray[0];
            Vector3 max = vertexArray[0];
            foreach (Vector3 v in vertexArray)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            meshBounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>
        /// Each instance's transform is always applied, as with Unity's default useMatrices. Only
        /// positions, normals and uv are carried over, since this mesh keeps no other vertex data.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
        {
            List<Vector3> newVertices = new List<Vector3>();
            List<Vector3> newNormals = new List<Vector3>();
            List<Vector2> newUv = new List<Vector2>();
            List<int[]> newSubmeshes = new List<int[]>();
            List<int> merged = new List<int>();
            bool anyNormals = false;
            bool anyUv = false;
            foreach (CombineInstance instance in combine ?? new CombineInstance[0])
            {
                Mesh source = instance.mesh;
                if (source == null)
                {
                    Debug.LogWarning("Combine mesh instance is null.");
                    continue;
                }
                if (instance.subMeshIndex < 0 || instance.subMeshIndex >= source.submeshes.Count)
                {
                    Debug.LogWarning("Combine mesh instance submesh index is out of bounds.");
                    continue;
                }
                int offset = newVertices.Count;
                Matrix4x4 matrix = instance.transform;
                Matrix4x4 normalMatrix = matrix.inverse.transpose;
                for (int i = 0; i < source.vertexArray.Length; i++)
                {
                    newVertices.Add(matrix.MultiplyPoint3x4(source.vertexArray[i]));
                    bool hasNormal = i < source.normalArray.Length;
                    newNormals.Add(hasNormal ? normalMatrix.MultiplyVector(source.normalArray[i]).normalized : Vector3.zero);
                    anyNormals |= hasNormal;
                    bool hasUv = i < source.uvArray.Length;
                    newUv.Add(hasUv ? source.uvArray[i] : new Vector2(0, 0));
                    anyUv |= hasUv;
                }
                int[] sourceTriangles = source.submeshes[instance.subMeshIndex];
                int[] shifted = new int[sourceTriangles.Length];
                for (int i = 0; i < shifted.Length; i++)
                {
                    shifted[i] = sourceTriangles[i] + offset;
                }
                if (mergeSubMeshes)
                {
                    merged.AddRange(shifted);
                }
                else
                {
                    newSubmeshes.Add(shifted);
                }
            }
            if (mergeSubMeshes || newSubmeshes.Count == 0)
            {
                newSubmeshes = new List<int[]> { merged.ToArray() };
            }
            vertexArray = newVertices.ToArray();
            normalArray = anyNormals ? newNormals.ToArray() : new Vector3[0];
            uvArray = anyUv ? newUv.ToArray() : new Vector2[0];
            submeshes = newSubmeshes;
            Changed();
            RecalculateBounds();
        }

        internal Mesh Duplicate()
        {
            Mesh copy = new Mesh();
            copy.name = name + " Instance";
            copy.vertexArray = vertexArray;
            copy.normalArray = normalArray;
            copy.uvArray = uvArray;
            copy.submeshes = new List<int[]>(submeshes);
            copy.meshBounds = meshBounds;
            return copy;
        }

        private bool CheckTriangles(int[] tris)
        {
            if (tris.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int index in tris)
            {
                if (index < 0 || index >= vertexArray.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return false;
                }
            }
            return true;
        }

        private void Changed()
        {
            allTriangles = null;
            version++;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }
}
