// Float helpers: interpolation curves, a modulo that never goes negative, nearness tests.
using UnityEngine;

public enum eIpType
{
    Linear,
    EaseInOut,
}

public static class KuuMath
{
    public const float cEps = 0.0001f;

    // t is clamped to 0..1.
    public static float CalcIpLerp(float from, float to, float t, eIpType type = eIpType.Linear)
    {
        t = Mathf.Clamp01(t);
        if (type == eIpType.EaseInOut) t = t * t * (3f - 2f * t);
        return from + (to - from) * t;
    }

    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static bool IsNear(float a, float b, float eps) => Mathf.Abs(a - b) <= eps;
    public static bool IsNearZero(float v, float eps) => Mathf.Abs(v) <= eps;
    public static float LimitAbs(float value, float limit) => Clamp(value, -limit, limit);
    public static float Signf(bool positive) => positive ? 1f : -1f;

    public static float Mod(this float a, float b)
    {
        float r = a % b;
        return r < 0f ? r + Mathf.Abs(b) : r;
    }

    public static int Mod(int a, int b)
    {
        int r = a % b;
        return r < 0 ? r + (b < 0 ? -b : b) : r;
    }
}

public static class SoldanexMath
{
    public static float CalcIpLerp(float from, float to, float t, eIpType type, float unused = 0f) => KuuMath.CalcIpLerp(from, to, t, type);
    public static bool IsNearZero(float v) => KuuMath.IsNearZero(v, KuuMath.cEps);
    public static float Mod(float a, float b) => KuuMath.Mod(a, b);
    public static int Mod(int a, int b) => KuuMath.Mod(a, b);
}
