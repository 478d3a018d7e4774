// Stand-in for the engine's MeshFilter (UnityEngine): the shared mesh, and the filter's own copy made on first read of mesh.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh shared;
        [System.NonSerialized] private Mesh own;

        public Mesh sharedMesh
        {
            get { return shared; }
            set { shared = value; }
        }

        public Mesh mesh
        {
            get
            {
                if (shared == null)
                {
                    shared = new Mesh();
                    own = shared;
                }
                else if (!ReferenceEquals(shared, own))
                {
                    own = shared.Duplicate();
                    shared = own;
                }
                return shared;
            }
            set
            {
                shared = value;
                own = value;
            }
        }
    }
}
