// Component lookups: Get* log when missing, TryGet* return null quietly.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each Get wraps its TryGet in Found, which logs an error when nothing is found but still returns
/// the null or default result.
/// </summary>
public static class KuuComp
{
    /// <summary>
    /// The Object check catches destroyed Unity objects, which compare equal to null even though
    /// the reference is set. This matters for results typed as interfaces or generics, where a
    /// plain null check would miss them.
    /// </summary>
    static bool IsNull(object o) => o == null || (o is Object uo && uo == null);

    /// <summary>
    /// The log names the target (or "null") plus the suffix in what, and passes context so the
    /// message points at the caller in the editor.
    /// </summary>
    static T Found<T>(T c, Object context, Object target, string what = null)
    {
        if (IsNull(c)) Debug.LogError($"{typeof(T).Name} not found on [{(target != null ? target.name : "null")}{what}]", context);
        return c;
    }

    /// <summary>
    /// The context parameter is unused here. A null target gives default quietly, and Get then logs
    /// with the name "null".
    /// </summary>
    public static T TryGet<T>(MonoBehaviour context, Component target) => target == null ? default : target.GetComponent<T>();
    public static T Get<T>(MonoBehaviour context, Component target) => Found(TryGet<T>(context, target), context, target);

    public static T TryGetInterface<T>(Component context, Transform target) => target == null ? default : target.GetComponent<T>();
    public static T GetInterface<T>(MonoBehaviour context, Transform target) => Found(TryGetInterface<T>(context, target), context, target);

    // The T1 component of target, only if it is also a T.
    public static T1 TryGetWithCast<T, T1>(MonoBehaviour context, Transform target)
    {
        var c = TryGetInterface<T1>(context, target);
        // A missing component is null, and null is never T, so it yields default.
        return c is T ? c : default;
    }
    public static T1 GetWithCast<T, T1>(MonoBehaviour context, Transform target) => Found(TryGetWithCast<T, T1>(context, target), context, target);

    public static T TryGetChild<T>(Component parent, string path)
    {
        // Find takes a slash-separated path relative to parent, not a name searched at any depth.
        var t = parent.transform.Find(path);
        return t == null ? default : t.GetComponent<T>();
    }
    public static T GetChild<T>(Component parent, string path) => Found(TryGetChild<T>(parent, path), parent, parent, "/" + path);

    // trans itself, then its parents up to the root; the first param is only the caller's context.
    public static T TryGetInParentsOrMe<T>(Transform context, Transform trans)
    {
        // Stops at the first object that has a live T, so the nearest ancestor wins.
        for (var t = trans; t != null; t = t.parent)
        {
            var c = t.GetComponent<T>();
            if (!IsNull(c)) return c;
        }
        return default;
    }

    // trans and all its descendants, inactive ones too.
    public static T[] FindAllInDescendants<T>(Component root)
    {
        var list = new List<T>();
        KuuTrans.RecursiveProcess(root.transform, t =>
        {
            var c = t.GetComponent<T>();
            if (!IsNull(c)) list.Add(c);
        }, true);
        return list.ToArray();
    }

    /// <summary>
    /// Logs when the scene has no object of type T, then returns the null result.
    /// </summary>
    public static T FindObjectOfTypeSafe<T>(MonoBehaviour context) where T : Object
    {
        var found = Object.FindObjectOfType<T>();
        if (found == null) Debug.LogError($"{typeof(T).Name} not found in the scene", context);
        return found;
    }
}

/// <summary>
/// Forwards to KuuComp with the same logging behaviour.
/// </summary>
public static class SoldanexComp
{
    public static T FindObjectOfTypeSafe<T>(MonoBehaviour context) where T : Object => KuuComp.FindObjectOfTypeSafe<T>(context);
    public static T GetChild<T>(Component parent, string path) => KuuComp.GetChild<T>(parent, path);
    public static T TryGetInParentsOrMe<T>(Transform context, Transform trans) => KuuComp.TryGetInParentsOrMe<T>(context, trans);
}
