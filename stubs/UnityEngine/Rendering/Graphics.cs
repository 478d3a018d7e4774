// Stand-in for the engine's Graphics, Gizmos and GUIStyle (UnityEngine): drawing calls that draw nothing.
namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>
        /// Copies nothing here, unlike Unity's, which copies src's pixel data into dst.
        /// </summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawMesh(Mesh mesh)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling = true)
        {
        }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }
}
