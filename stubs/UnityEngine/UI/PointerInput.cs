// Stand-in for the engine's UI pointer input (the event system and its raycaster), played by the frame loop before the
// Updates: a left press over an active Button runs its onClick, and a held left button over an active Slider sets its
// value from the pointer's place along it. Rectangles are read in the world units of the orthographic camera that draws
// to the screen, as a screen-space canvas drawn by that camera is.
namespace UnityEngine.UI
{
    internal static class PointerInput
    {
        internal static void Process()
        {
            if (!Input.GetMouseButton(0))
            {
                return;
            }
            Camera camera = null;
            foreach (Camera candidate in Object.FindObjectsOfType<Camera>())
            {
                if (candidate.enabled && candidate.orthographic && candidate.targetTexture == null)
                {
                    camera = candidate;
                    break;
                }
            }
            if (camera == null)
            {
                return;
            }
            Vector3 pointer = camera.ScreenToWorldPoint(Input.mousePosition);
            if (Input.GetMouseButtonDown(0))
            {
                foreach (Button button in Object.FindObjectsOfType<Button>())
                {
                    if (button.enabled && Contains(button, pointer, out float _))
                    {
                        button.onClick.Invoke();
                    }
                }
            }
            foreach (Slider slider in Object.FindObjectsOfType<Slider>())
            {
                if (slider.enabled && Contains(slider, pointer, out float along))
                {
                    slider.value = along * slider.maxValue;
                }
            }
        }

        // Whether the point lies in the control's rectangle, and how far along its width, from 0 at the left edge to 1 at the right.
        private static bool Contains(Component control, Vector3 point, out float along)
        {
            RectTransform rect = (RectTransform)control.transform;
            Vector3 scale = rect.lossyScale;
            float width = rect.sizeDelta.x * scale.x;
            float height = rect.sizeDelta.y * scale.y;
            float left = rect.position.x - rect.pivot.x * width;
            float bottom = rect.position.y - rect.pivot.y * height;
            along = width > 0 ? (point.x - left) / width : 0;
            return point.x >= left && point.x <= left + width && point.y >= bottom && point.y <= bottom + height;
        }
    }
}
