// DebugManager (per-frame debug hook ticked by Global) and KuuDebug (asserts and the develop flag).
using UnityEngine;

public class DebugManager : CacheBehaviour
{
    /// <summary>Called by Global.Update every frame; no debug tool is hooked here.</summary>
    public void ExecUpdate() { }
}

public static class KuuDebug
{
#if DEBUG
    public static bool isDevelop => true;
#else
    public static bool isDevelop => false;
#endif

    public static void AssertArg(string name, bool cond, string message)
    {
        if (!cond) Debug.LogErrorFormat("Argument [{0}]: {1}", name, message);
    }

    /// <summary>Warns when cond is false.</summary>
    public static void Warning(bool cond, Object context, string message)
    {
        if (!cond) Debug.LogWarningFormat(context, "{0}", message);
    }
}
