// Stand-in for Curvy's generator (FluffyUnderware.Curvy.Generator): the belt model's modules keep what they are given and build nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator
{
    public class CurvyGenerator : MonoBehaviour
    {
        public void Refresh(bool forceUpdate = false)
        {
            foreach (CGModule module in GetComponentsInChildren<CGModule>(true))
            {
                module.Dirty = false;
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
    }
}

namespace FluffyUnderware.DevTools.Extensions
{
    internal static class NamespacePlaceholder
    {
    }
}
