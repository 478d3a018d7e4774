// Stand-in for the engine's selectable UI controls (UnityEngine.UI): Selectable and Slider.
namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
    }

    public class Slider : Selectable
    {
        private float maximum = 1f;
        private float current;

        public float maxValue
        {
            get { return maximum; }
            set
            {
                maximum = value;
                current = Clamp(current);
            }
        }

        public float value
        {
            get { return current; }
            set { current = Clamp(value); }
        }

        /// <summary>
        /// The lower bound is fixed at 0; Unity clamps to its settable minValue.
        /// </summary>
        private float Clamp(float input)
        {
            return Mathf.Clamp(input, 0, maximum);
        }
    }
}
