// KuuNovel: helpers for novel scripts and commands: loading, errors, required attributes.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class KuuNovel
{
    public static void Assert(bool cond, string format, params object[] args)
    {
        // The format is applied only when args are given, so a message with literal braces and no
        // args is logged as is.
        if (!cond) LogError(args.Length > 0 ? string.Format(format, args) : format);
    }

    // A script from Resources (e.g. "Talk/TestTalk").
    public static TextAsset LoadScript(string path)
    {
        var script = Resources.Load<TextAsset>(path);
        if (script == null) LogError("script not found: " + path);
        return script;
    }

    public static void LogError(string message) => Debug.LogError("KuuNovel: " + message);

    /// <summary>
    /// The command reported is the name of the method the delegate wraps.
    /// </summary>
    public static void RequireKeysCom<T>(Func<Dictionary<string, string>, T> func, Dictionary<string, string> attr, string[] keys)
        => RequireKeys(func.Method.Name, attr, keys);

    internal static void RequireKeys(string command, Dictionary<string, string> attr, string[] keys)
    {
        foreach (var key in keys)
        {
            // A missing key is only logged, once per key, and the caller goes on. A null attr
            // reports every key.
            if (attr == null || !attr.ContainsKey(key)) LogError(command + ": attribute '" + key + "' is missing");
        }
    }
}
