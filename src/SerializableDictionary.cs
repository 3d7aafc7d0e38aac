using System;
using System.Collections.Generic;

/// <summary>
/// 可序列化字典：继承 Dictionary，供 JsonUtility 保存存档数据
/// </summary>
[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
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
}
