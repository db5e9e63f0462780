/*
 * Dictionary that Unity can serialize. Before saving it copies its pairs into parallel key and
 * value lists, and after loading it rebuilds itself from those lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    public void OnBeforeSerialize()
    {
        keys.Clear();
        vals.Clear();
        foreach (var pair in this)
        {
            keys.Add(pair.Key);
            vals.Add(pair.Value);
        }
    }

    public void OnAfterDeserialize()
    {
        this.Clear();
        // Unequal lists are cut to the shorter one: keys a, b, c with values 1, 2 give {a:1, b:2}.
        // A repeated key keeps its last value because the indexer overwrites it.
        int count = Math.Min(keys.Count, vals.Count);
        for (int idx = 0; idx < count; idx++)
        {
            this[keys[idx]] = vals[idx];
        }
    }

    [SerializeField] private List<TKey> keys = new List<TKey>();
    [SerializeField] private List<TValue> vals = new List<TValue>();
}
