// Stand-in for the engine's Light (UnityEngine): keeps its settings, lights nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }
}
