// Stand-in for Curvy's generator (FluffyUnderware.Curvy.Generator): the modules among the generator's children keep
// what they are given. Refresh, and any frame after a module was marked dirty or the input spline moved, has each
// CreateMesh module build the belt's mesh along the InputSplinePath module's spline: a flat strip as wide as the input
// meshes, on a child object with a MeshFilter, a MeshRenderer holding the input meshes' materials, and a MeshCollider,
// in the CreateMesh module's layer. Nothing is drawn.
using System;
using System.Collections.Generic;
using FluffyUnderware.Curvy.Generator.Modules;
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator
{
    public class CurvyGenerator : MonoBehaviour
    {
        [NonSerialized] private int builtVersion = -1;

        public void Refresh(bool forceUpdate = false)
        {
            InputSplinePath path = GetComponentInChildren<InputSplinePath>(true);
            CurvySpline spline = path != null ? path.Spline : null;
            List<CGMeshProperties> meshes = new List<CGMeshProperties>();
            foreach (InputMesh inputMesh in GetComponentsInChildren<InputMesh>(true))
            {
                meshes.AddRange(inputMesh.Meshes);
            }
            foreach (CreateMesh createMesh in GetComponentsInChildren<CreateMesh>(true))
            {
                createMesh.Build(spline, meshes);
            }
            foreach (CGModule module in GetComponentsInChildren<CGModule>(true))
            {
                module.Dirty = false;
            }
            builtVersion = spline != null ? spline.Version : -1;
        }

        private void Update()
        {
            InputSplinePath path = GetComponentInChildren<InputSplinePath>(true);
            bool moved = path != null && path.Spline != null && path.Spline.Version != builtVersion;
            bool dirty = false;
            foreach (CGModule module in GetComponentsInChildren<CGModule>(true))
            {
                dirty |= module.Dirty;
            }
            if (moved || dirty)
            {
                Refresh();
            }
        }
    }

    public class CGModule : MonoBehaviour
    {
        [SerializeField] private bool dirty;

        public bool Dirty
        {
            get { return dirty; }
            set { dirty = value; }
        }

        public virtual void Reset()
        {
            Dirty = true;
        }
    }

    [Serializable]
    public class CGMeshProperties
    {
        [SerializeField] private Mesh mesh;
        [SerializeField] private Material[] material = new Material[0];

        public Mesh Mesh
        {
            get { return mesh; }
            set { mesh = value; }
        }

        public Material[] Material
        {
            get { return material; }
            set { material = value; }
        }
    }
}

namespace FluffyUnderware.Curvy.Generator.Modules
{
    public class InputSplinePath : CGModule
    {
        [SerializeField] private CurvySpline spline;

        public CurvySpline Spline
        {
            get { return spline; }
            set { spline = value; }
        }
    }

    public class InputMesh : CGModule
    {
        [SerializeField] private List<CGMeshProperties> meshes = new List<CGMeshProperties>();

        public List<CGMeshProperties> Meshes => meshes;

        public override void Reset()
        {
            base.Reset();
            meshes = new List<CGMeshProperties>();
        }
    }

    public class CreateMesh : CGModule
    {
        private const float StepLength = 0.25f;

        [SerializeField] private GameObject created;

        // The strip runs along the curve, across its up and tangent, one pair of vertices a step; with no spline,
        // no input mesh, or no length, the mesh is empty and the collider has nothing to be hit on.
        internal void Build(CurvySpline spline, List<CGMeshProperties> meshes)
        {
            if (created == null)
            {
                created = new GameObject("Generated Mesh", typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
                created.transform.SetParent(transform, false);
            }
            created.layer = gameObject.layer;
            List<Material> materials = new List<Material>();
            float left = 0f;
            float right = 0f;
            foreach (CGMeshProperties properties in meshes)
            {
                materials.AddRange(properties.Material);
                foreach (Vector3 vertex in properties.Mesh != null ? properties.Mesh.vertices : new Vector3[0])
                {
                    left = Mathf.Min(left, vertex.x);
                    right = Mathf.Max(right, vertex.x);
                }
            }
            if (right - left <= 0f)
            {
                left = -0.5f;
                right = 0.5f;
            }
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            float length = spline != null ? spline.Length : 0f;
            if (meshes.Count > 0 && length > 0f)
            {
                int steps = Mathf.CeilToInt(length / StepLength);
                for (int i = 0; i <= steps; i++)
                {
                    float tf = (float)i / steps;
                    Vector3 point = spline.Interpolate(tf, Space.World);
                    Vector3 side = Vector3.Cross(spline.GetOrientationUpFast(tf, Space.World), spline.GetTangent(tf, Space.World)).normalized;
                    vertices.Add(created.transform.InverseTransformPoint(point + side * left));
                    vertices.Add(created.transform.InverseTransformPoint(point + side * right));
                    if (i > 0)
                    {
                        int a = 2 * i - 2;
                        triangles.AddRange(new[] { a, a + 2, a + 1, a + 1, a + 2, a + 3 });
                    }
                }
                if (vertices.Exists(vertex => !float.IsFinite(vertex.x + vertex.y + vertex.z)))
                {
                    vertices.Clear();
                    triangles.Clear();
                }
            }
            Mesh mesh = new Mesh { name = "Generated Mesh" };
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            created.GetComponent<MeshFilter>().sharedMesh = mesh;
            created.GetComponent<MeshRenderer>().sharedMaterials = materials.ToArray();
            created.GetComponent<MeshCollider>().sharedMesh = mesh;
        }
    }
}

namespace FluffyUnderware.DevTools.Extensions
{
    internal static class NamespacePlaceholder
    {
    }
}
