// Stand-in for the UnityEngine.Assertions namespace: src only imports it.
namespace UnityEngine.Assertions
{
    internal static class NamespaceMarker { }
}
