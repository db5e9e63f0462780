// Enum parsing by name (case-sensitive, defined values only).
using System;
using UnityEngine;

public static class KuuEnum
{
    public static bool TryParse<T>(out T result, string str) where T : struct, Enum
    {
        // Enum.TryParse alone would also accept numbers, so IsDefined rejects a parsed "7" when no
        // member has the value 7; any failure resets result to default.
        if (!string.IsNullOrEmpty(str) && Enum.TryParse(str, out result) && Enum.IsDefined(typeof(T), result)) return true;
        result = default;
        return false;
    }

    public static bool TryParse<T>(out T result, string str, T default_value) where T : struct, Enum
    {
        // Returns false even though result now holds the fallback, so callers can tell the
        // fallback was used.
        if (TryParse(out result, str)) return true;
        result = default_value;
        return false;
    }

    public static T Parse<T>(string str) where T : struct, Enum
    {
        if (TryParse(out T result, str)) return result;
        // Logs and returns default(T), the value 0.
        Debug.LogError($"[{str}] is not a {typeof(T).Name}");
        return default;
    }

    public static T Parse<T>(string str, T default_value) where T : struct, Enum
    {
        TryParse(out T result, str, default_value);
        return result;
    }

    public static string ToString<T>(T value) where T : struct, Enum => value.ToString();
}

public static class SoldanexEnum
{
    public static T Parse<T>(string str, T default_value) where T : struct, Enum => KuuEnum.Parse(str, default_value);
}
