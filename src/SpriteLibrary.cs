/*
 * Holds a serialized list of named, categorised sprites and answers lookups from two dictionaries
 * built from it, one keyed by name and one by category. OnEnable builds them, and every getter
 * rebuilds them first if they are still null. Edits to the list therefore reach lookups only after
 * the next rebuild.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 统一的 Sprite 资源管理 ScriptableObject
/// 用于存储和管理游戏中所有类型的 Sprite（植物、僵尸、UI 等）
/// </summary>
[CreateAssetMenu(fileName = "SpriteLibrary", menuName = "Sprite Library")]
public class SpriteLibrary : ScriptableObject
{
    [Serializable]
    public class SpriteData
    {
        public string name;
        public Sprite sprite;
        public string category = "Default";

        public SpriteData(string name, Sprite sprite, string category = "Default")
        {
            this.name = name;
            this.sprite = sprite;
            this.category = category;
        }
    }

    [SerializeField]
    private List<SpriteData> sprites = new List<SpriteData>();

    [SerializeField]
    private Dictionary<string, Sprite> spriteDict;

    [SerializeField]
    private Dictionary<string, List<Sprite>> categoryDict;

    private void OnEnable()
    {
        BuildDictionaries();
    }

    /// <summary>
    /// 构建快速查询字典
    /// </summary>
    private void BuildDictionaries()
    {
        spriteDict = new Dictionary<string, Sprite>();
        categoryDict = new Dictionary<string, List<Sprite>>();

        foreach (var spriteData in sprites)
        {
            // Entries with no sprite are skipped, so they appear in neither lookup. A repeated
            // name keeps the last entry's sprite, while every entry still goes into its category's
            // list. A null name or category makes the dictionary indexer throw.
            if (spriteData.sprite != null)
            {
                // 按名称索引
                spriteDict[spriteData.name] = spriteData.sprite;

                // 按类别索引
                if (!categoryDict.ContainsKey(spriteData.category))
                {
                    categoryDict[spriteData.category] = new List<Sprite>();
                }
                categoryDict[spriteData.category].Add(spriteData.sprite);
            }
        }
    }

    /// <summary>
    /// 根据 Sprite 名称获取 Sprite 资源
    /// </summary>
    public Sprite GetSprite(string spriteName)
    {
        if (spriteDict == null)
        {
            BuildDictionaries();
        }

        spriteDict.TryGetValue(spriteName, out Sprite sprite);
        return sprite;
    }

    /// <summary>
    /// 根据 Sprite 类别获取该类别的所有 Sprite
    /// </summary>
    public List<Sprite> GetSpritesByCategory(string category)
    {
        if (categoryDict == null)
        {
            BuildDictionaries();
        }

        categoryDict.TryGetValue(category, out List<Sprite> spriteList);
        // Returns the stored list itself, so changes a caller makes to it show up in later
        // lookups; an unknown category gets a new empty list.
        return spriteList ?? new List<Sprite>();
    }

    /// <summary>
    /// 获取随机 Sprite（指定类别）
    /// </summary>
    public Sprite GetRandomSprite(string category = "Default")
    {
        var spriteList = GetSpritesByCategory(category);
        if (spriteList.Count > 0)
        {
            // The int overload of Random.Range excludes the upper bound, so with 3 sprites the
            // index is 0, 1 or 2.
            return spriteList[UnityEngine.Random.Range(0, spriteList.Count)];
        }
        return null;
    }

    /// <summary>
    /// 获取所有 Sprite 名称
    /// </summary>
    public string[] GetAllSpriteNames()
    {
        if (spriteDict == null)
        {
            BuildDictionaries();
        }
        
        // Names come from the name dictionary, so duplicates and entries without a sprite are
        // already removed.
        var names = new string[spriteDict.Count];
        spriteDict.Keys.CopyTo(names, 0);
        return names;
    }

    /// <summary>
    /// 获取所有类别
    /// </summary>
    public string[] GetAllCategories()
    {
        if (categoryDict == null)
        {
            BuildDictionaries();
        }
        
        var categories = new string[categoryDict.Count];
        categoryDict.Keys.CopyTo(categories, 0);
        return categories;
    }
}
