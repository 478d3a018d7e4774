// Stand-in for the engine's textures and sprites (UnityEngine): sizes are kept, no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
        private int textureWidth;
        private int textureHeight;

        protected Texture()
        {
        }

        public virtual int width
        {
            get { return textureWidth; }
            set { textureWidth = value; }
        }

        public virtual int height
        {
            get { return textureHeight; }
            set { textureHeight = value; }
        }
    }

    public class Texture2D : Texture
    {
        private Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class RenderTexture : Texture
    {
        private static RenderTexture activeTexture;

        private RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active
        {
            get { return activeTexture; }
            set { activeTexture = value; }
        }

        /// <summary>
        /// GetTemporary always makes a new texture and ReleaseTemporary does nothing, whereas Unity
        /// pools temporaries; the depth argument is dropped.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public sealed class Sprite : Object
    {
    }
}
