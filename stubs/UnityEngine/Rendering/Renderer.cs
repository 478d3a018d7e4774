// Stand-in for the engine's Renderer, MeshRenderer and SkinnedMeshRenderer (UnityEngine): shared materials, and per-renderer copies made on first read.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        [System.NonSerialized] private List<Material> own = new List<Material>();

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { SetFirst(value); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material material
        {
            get
            {
                if (shared.Length == 0)
                {
                    return null;
                }
                MakeOwn(0);
                return shared[0];
            }
            set { SetFirst(value); }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++)
                {
                    MakeOwn(i);
                }
                return (Material[])shared.Clone();
            }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        private void SetFirst(Material value)
        {
            if (shared.Length == 0)
            {
                shared = new Material[1];
            }
            else
            {
                shared = (Material[])shared.Clone();
            }
            shared[0] = value;
        }

        private void MakeOwn(int index)
        {
            Material current = shared[index];
            if (current == null || own.Contains(current))
            {
                return;
            }
            Material copy = new Material(current);
            copy.name = current.name + " (Instance)";
            own.Add(copy);
            shared[index] = copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// Empty in this stub, unlike the engine's SkinnedMeshRenderer, which also holds the skinned
    /// sharedMesh and its bones.
    /// </summary>
    public class SkinnedMeshRenderer : Renderer
    {
    }
}
