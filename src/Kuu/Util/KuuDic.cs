// Dictionary helpers: typed reads of string attributes, and array <-> collection copies for saving.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Serializable pair that DictionaryToKeyValueArray and KeyValueArrayToDictionary use as array
/// elements, so a dictionary's contents can be stored as a plain array.
/// </summary>
[Serializable]
public class KeyValue<TKey, TValue>
{
    public TKey mKey;
    public TValue mValue;

    public KeyValue() { }
    public KeyValue(TKey key, TValue value) { mKey = key; mValue = value; }
}

public static class KuuDic
{
    // The value is changed only when the key exists and its text parses as T.
    public static bool TryGetValueT<T>(ref T value, Dictionary<string, string> dic, string key)
    {
        // A null dictionary or a missing key returns false without logging and leaves value
        // untouched; only a present value that fails to parse is logged below.
        if (dic == null || !dic.TryGetValue(key, out var str)) return false;
        if (TryConvert(str, out T v))
        {
            value = v;
            return true;
        }
        Debug.LogError($"[{key}={str}] is not a {typeof(T).Name}");
        return false;
    }

    // Like TryGetValueT, but a missing key is an error.
    public static void GetValueT<T>(ref T value, Dictionary<string, string> dic, string key)
    {
        // A missing key is logged here, and a present but unparsable value is logged by
        // TryGetValueT, so either failure logs once and leaves value as it was.
        if (dic == null || !dic.ContainsKey(key)) Debug.LogError($"key [{key}] not found");
        else TryGetValueT(ref value, dic, key);
    }
    public static void GetValue(ref float value, Dictionary<string, string> dic, string key) => GetValueT(ref value, dic, key);
    public static void GetValue(ref string value, Dictionary<string, string> dic, string key) => GetValueT(ref value, dic, key);

    // The index of the key's value among values; -1 (logged) when missing or unknown.
    public static int GetValueEnumIdx(Dictionary<string, string> dic, string key, params string[] values)
    {
        // Array.IndexOf uses ordinal, case-sensitive equality: with values "Left","Right", the
        // text "Right" gives 1, but "right" gives -1 and a log.
        int idx = dic != null && dic.TryGetValue(key, out var str) ? Array.IndexOf(values, str) : -1;
        if (idx < 0) Debug.LogError($"[{key}] must be one of {string.Join(",", values)}");
        return idx;
    }

    /// <summary>
    /// Enum text goes through Enum.TryParse, which also accepts numeric strings, and bool also
    /// accepts "1" and "0". Other types use Convert.ChangeType with the invariant culture, so
    /// number formats do not depend on the machine's locale. Any exception becomes false with value
    /// left at default, for example "300" overflowing a byte.
    /// </summary>
    static bool TryConvert<T>(string str, out T value)
    {
        value = default;
        var type = typeof(T);
        try
        {
            object o;
            if (type == typeof(string)) o = str;
            else if (type.IsEnum) { if (!Enum.TryParse(type, str, out o)) return false; }
            else if (type == typeof(bool))
            {
                if (str == "1") o = true;
                else if (str == "0") o = false;
                else o = bool.Parse(str);
            }
            else o = Convert.ChangeType(str, type, CultureInfo.InvariantCulture);
            value = (T)o;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// A null array gives an empty set, and duplicate elements collapse into one.
    /// </summary>
    public static HashSet<T> ArrayToHashSet<T>(T[] array) => array == null ? new HashSet<T>() : new HashSet<T>(array);
    public static void HashSetToArray<T>(out T[] array, HashSet<T> set) => array = set == null ? new T[0] : set.ToArray();

    public static void DictionaryToKeyValueArray<TKey, TValue>(out KeyValue<TKey, TValue>[] array, Dictionary<TKey, TValue> dic)
        => array = dic == null ? new KeyValue<TKey, TValue>[0] : dic.Select(p => new KeyValue<TKey, TValue>(p.Key, p.Value)).ToArray();

    public static Dictionary<TKey, TValue> KeyValueArrayToDictionary<TKey, TValue>(KeyValue<TKey, TValue>[] array)
    {
        var dic = new Dictionary<TKey, TValue>();
        // A null array gives an empty dictionary, null entries are skipped, and for a repeated key
        // the later entry overwrites the earlier one.
        if (array != null)
            foreach (var kv in array)
                if (kv != null) dic[kv.mKey] = kv.mValue;
        return dic;
    }
}
