// Stand-in for the engine's selectable UI controls (UnityEngine.UI): Selectable and Slider.
namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
    }

    public class Slider : Selectable
    {
        private float minimum;
        private float maximum = 1f;
        private float current;

        public float minValue
        {
            get { return minimum; }
            set
            {
                minimum = value;
                current = Clamp(current);
            }
        }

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

        private float Clamp(float input)
        {
            return minimum < maximum ? Mathf.Clamp(input, minimum, maximum) : Mathf.Clamp(input, maximum, minimum);
        }
    }
}
