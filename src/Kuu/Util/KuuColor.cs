// Color helpers.
using UnityEngine;

public static class KuuColor
{
    /// <summary>
    /// Color is a struct, so c is a copy; the caller's color stays unchanged.
    /// </summary>
    public static Color ColorWithAlpha(this Color c, float a)
    {
        c.a = a;
        return c;
    }

    // 0xRRGGBB, opaque.
    public static Color GetFromHex24(int hex) => new Color(((hex >> 16) & 255) / 255f, ((hex >> 8) & 255) / 255f, (hex & 255) / 255f, 1f);
}
