/*
 * Dictionary subclass that Unity can serialize: OnBeforeSerialize copies the pairs into the
 * entries list, and OnAfterDeserialize rebuilds the dictionary from that list and then empties it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 可序列化字典：继承 Dictionary，序列化时以键值对列表保存，供 JsonUtility 保存存档数据
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [Serializable]
    private class Entry
    {
        public TKey key;
        public TValue value;
    }

    [SerializeField] private List<Entry> entries = new List<Entry>();

    public SerializableDictionary()
    {
    }

    public SerializableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
    {
    }

    /// <summary>
    /// 复制为普通 Dictionary
    /// </summary>
    public Dictionary<TKey, TValue> ToDictionary()
    {
        return new Dictionary<TKey, TValue>(this);
    }

    public void OnBeforeSerialize()
    {
        // Clearing first keeps entries from an earlier serialization from piling up.
        entries.Clear();
        foreach (var pair in this)
        {
            entries.Add(new Entry { key = pair.Key, value = pair.Value });
        }
    }

    public void OnAfterDeserialize()
    {
        Clear();
        foreach (var entry in entries)
        {
            // The indexer overwrites instead of throwing, so a duplicate key in saved data keeps
            // its last value.
            this[entry.key] = entry.value;
        }
        entries.Clear();
    }
}
