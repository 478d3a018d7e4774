// Stand-in for the engine's LayerMask (UnityEngine): a bit mask of layers, interchangeable with int.
namespace UnityEngine
{
    public struct LayerMask
    {
        int mask;

        public static implicit operator int(LayerMask mask) => mask.mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m = new LayerMask();
            m.mask = intVal;
            return m;
        }
    }
}
