// Transform helpers: set one coordinate, walk and search the hierarchy.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class KuuTrans
{
    public static void x(this Transform t, float v) { var p = t.position; p.x = v; t.position = p; }
    public static void y(this Transform t, float v) { var p = t.position; p.y = v; t.position = p; }
    public static void z(this Transform t, float v) { var p = t.position; p.z = v; t.position = p; }
    public static void localX(this Transform t, float v) { var p = t.localPosition; p.x = v; t.localPosition = p; }
    public static void localY(this Transform t, float v) { var p = t.localPosition; p.y = v; t.localPosition = p; }
    public static void localZ(this Transform t, float v) { var p = t.localPosition; p.z = v; t.localPosition = p; }

    public static Transform CalcRoot(Transform t)
    {
        while (t.parent != null) t = t.parent;
        return t;
    }

    // Depth-first among the descendants.
    public static Transform FindRecursiveByName(Transform t, string name)
    {
        foreach (var c in Children(t))
        {
            if (c.name == name) return c;
            var found = FindRecursiveByName(c, name);
            if (found != null) return found;
        }
        return null;
    }

    public static Transform FindSafe(Transform t, string name)
    {
        var found = t.Find(name);
        if (found == null) Debug.LogError($"[{name}] not found under [{t.name}]", t);
        return found;
    }

    public static void LocalAllIdentity(Transform t)
    {
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }

    // Every descendant (inactive ones too), parents first; the root itself only when with_root.
    public static void RecursiveProcess(Transform root, Action<Transform> proc, bool with_root = false)
    {
        if (with_root) proc(root);
        foreach (var c in Children(root)) RecursiveProcess(c, proc, true);
    }

    // A copy, so the callback may change the hierarchy.
    internal static List<Transform> Children(Transform t)
    {
        var list = new List<Transform>();
        foreach (Transform c in t) list.Add(c);
        return list;
    }
}

public static class SoldanexTrans
{
    public static void x(Transform t, float v) => KuuTrans.x(t, v);
    public static void y(Transform t, float v) => KuuTrans.y(t, v);
    public static void z(Transform t, float v) => KuuTrans.z(t, v);
    public static void localY(Transform t, float v) => KuuTrans.localY(t, v);
    public static void RecursiveProcess(Transform root, Action<Transform> proc) => KuuTrans.RecursiveProcess(root, proc);
}
