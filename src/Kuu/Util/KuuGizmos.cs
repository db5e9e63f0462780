// Editor gizmo drawing in a transform's local space.
using UnityEngine;

public static class KuuGizmos
{
    public static void DrawArrow(Vector3 from, Vector3 to, float size)
    {
        Gizmos.DrawLine(from, to);
        var dir = to - from;
        if (dir.sqrMagnitude <= 0f) return;
        var back = dir.normalized * size;
        var side = new Vector3(-back.y, back.x, 0f) * 0.5f;
        Gizmos.DrawLine(to, to - back + side);
        Gizmos.DrawLine(to, to - back - side);
    }

    public static void DrawLocalBounds(Transform t, Bounds b) => Gizmos.DrawWireCube(t.TransformPoint(b.center), Vector3.Scale(b.size, t.lossyScale));
    public static void DrawLocalLine(Transform t, Vector3 from, Vector3 to) => Gizmos.DrawLine(t.TransformPoint(from), t.TransformPoint(to));
    public static void DrawLocalWireSphere(Transform t, Vector3 pos, float radius = 1f) => Gizmos.DrawWireSphere(t.TransformPoint(pos), radius);
}

public static class SoldanexGizmos
{
    public static void DrawArrowXy(Vector3 from, Vector3 to, float size) => KuuGizmos.DrawArrow(from, new Vector3(to.x, to.y, from.z), size);
    public static void DrawLocalWireSphere(Transform t, Vector3 pos, float radius) => KuuGizmos.DrawLocalWireSphere(t, pos, radius);

    // Text labels need the editor's scene view; nothing is drawn outside it.
    public static void DrawLabel(Vector3 pos, string text, int size) { }
    public static void DrawLabelFormat(Vector3 pos, string format, params object[] args) => DrawLabel(pos, string.Format(format, args), 0);
}
