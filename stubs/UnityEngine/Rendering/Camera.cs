// Stand-in for the engine's Camera (UnityEngine): projection settings, and screen pixels to world rays and points from the camera's transform.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float nearClipPlane { get; set; } = 0.3f;

        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        public void Render()
        {
        }

        /// <summary>
        /// Draws nothing here, while Unity renders the camera's view, into targetTexture when one
        /// is set.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 onNearPlane = ViewPoint(pos, nearClipPlane);
            Vector3 direction = orthographic ? Vector3.forward : onNearPlane;
            return new Ray(transform.position + transform.rotation * onNearPlane, (transform.rotation * direction).normalized);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + transform.rotation * ViewPoint(position, position.z);
        }

        // A point in the camera's own axes (forward is +z) at the given depth, under the given pixel.
        private Vector3 ViewPoint(Vector3 pixel, float depth)
        {
            float x = pixelWidth > 0 ? pixel.x / pixelWidth * 2f - 1f : 0f;
            float y = pixelHeight > 0 ? pixel.y / pixelHeight * 2f - 1f : 0f;
            if (orthographic)
            {
                return new Vector3(x * orthographicSize * aspect, y * orthographicSize, depth);
            }
            float halfHeight = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0) * depth;
            return new Vector3(x * halfHeight * aspect, y * halfHeight, depth);
        }
    }
}
