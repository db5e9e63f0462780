// Bounds helpers: containment on x / x-y, bounds from two corners.
using UnityEngine;

public static class KuuBounds
{
    public static bool ContainsX(this Bounds b, float x) => b.min.x <= x && x <= b.max.x;
    public static bool ContainsXy(Bounds b, Vector3 p) => b.ContainsX(p.x) && b.min.y <= p.y && p.y <= b.max.y;

    public static Bounds CreateFrom2Poses(Vector3 a, Vector3 b)
    {
        var size = new Vector3(Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y), Mathf.Abs(a.z - b.z));
        return new Bounds((a + b) * 0.5f, size);
    }
}
