// Stand-in for engine namespaces the game imports but uses nothing from (EventSystems, Rendering, TextCore.Text, SocialPlatforms).
namespace UnityEngine.EventSystems
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Rendering
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.TextCore.Text
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class NamespacePlaceholder
    {
    }
}
