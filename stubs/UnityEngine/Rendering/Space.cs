// Stand-in for the engine's Space enum (UnityEngine): world or local coordinates.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
