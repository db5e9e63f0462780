// Array helpers.
using System;
using UnityEngine;

public static class KuuArray
{
    /// <summary>
    /// A null array gives -1, so ContainsValue is false for it.
    /// </summary>
    public static int IndexOf<T>(T[] array, T value) => array == null ? -1 : Array.IndexOf(array, value);
    public static bool ContainsValue<T>(T[] array, T value) => IndexOf(array, value) >= 0;

    // Searches backward from start-1; -1 when nothing matches.
    public static int LastIndexOf<T>(this T[] array, int start, Func<T, bool> pred)
    {
        // Start is clamped to the length. For example, with length 5 and start 10, indexes 4 down
        // to 0 are checked. A start of 0 or less checks nothing.
        for (int i = Mathf.Min(start, array.Length) - 1; i >= 0; i--)
            if (pred(array[i])) return i;
        return -1;
    }
}

public static class SoldanexRandom
{
    /// <summary>
    /// Random.Range with ints excludes the max, so every index can be picked.
    /// </summary>
    public static T PickFromArray<T>(T[] array) => array == null || array.Length == 0 ? default : array[UnityEngine.Random.Range(0, array.Length)];
}
