// Stand-in for the UnityEngine.AI namespace: src only imports it.
namespace UnityEngine.AI
{
    internal static class NamespaceMarker { }
}
