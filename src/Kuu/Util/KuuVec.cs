// Vector3 helpers: nearness, box tests on x/y, length limits.
using UnityEngine;

public static class KuuVec
{
    static float Eps(float eps) => eps > 0f ? eps : KuuMath.cEps;

    public static bool IsInBoxXy(Vector3 a, Vector3 b, Vector2 half_size) => Mathf.Abs(a.x - b.x) <= half_size.x && Mathf.Abs(a.y - b.y) <= half_size.y;
    public static bool IsInBoxXy(Vector3 a, Vector3 b, Vector3 half_size) => Mathf.Abs(a.x - b.x) <= half_size.x && Mathf.Abs(a.y - b.y) <= half_size.y;
    public static bool IsNear(Vector3 a, Vector3 b) => (a - b).sqrMagnitude <= KuuMath.cEps * KuuMath.cEps;
    public static bool IsNearX(Vector3 a, Vector3 b, float eps = 0f) => Mathf.Abs(a.x - b.x) <= Eps(eps);
    public static bool IsNearY(Vector3 a, Vector3 b) => Mathf.Abs(a.y - b.y) <= KuuMath.cEps;
    public static bool IsNearZero(this Vector3 v, float eps = 0f) => v.sqrMagnitude <= Eps(eps) * Eps(eps);
    public static Vector3 LimitLength(this Vector3 v, float len) => v.sqrMagnitude > len * len ? v.normalized * len : v;
    public static Vector3 VecWithZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);
}

public static class SoldanexVec
{
    public static Vector3 CalcIpLerp(Vector3 from, Vector3 to, float t, eIpType type) => Vector3.Lerp(from, to, KuuMath.CalcIpLerp(0f, 1f, t, type));
    public static bool IsInBoxXy(Vector3 a, Vector3 b, Vector2 half_size) => KuuVec.IsInBoxXy(a, b, half_size);
}
