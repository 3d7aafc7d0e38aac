/*
 * Finds sprites across every SpriteLibrary asset under a Resources folder. Each public method
 * first calls Initialize, which loads the libraries once and keys them by asset name, then
 * searches or lists that map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SpriteManager
{
    private static Dictionary<string, SpriteLibrary> libraryDict;
    private static bool initialized = false;

    /// <summary>
    /// 初始化 SpriteManager，加载所有 SpriteLibrary 资源
    /// </summary>
    private static void Initialize()
    {
        if (initialized)
        {
            return;
        }

        // Set before loading, so the load runs at most once; of two libraries sharing an asset
        // name, only the first returned by LoadAll is kept.
        initialized = true;
        libraryDict = new Dictionary<string, SpriteLibrary>();

        // 自动加载 Resources 文件夹中的所有 SpriteLibrary
        var libraries = Resources.LoadAll<SpriteLibrary>("");
        foreach (var library in libraries)
        {
            if (library != null && !libraryDict.ContainsKey(library.name))
            {
                libraryDict.Add(library.name, library);
            }
        }
    }

    /// <summary>
    /// 根据类别和 Sprite 名称获取 Sprite
    /// </summary>
    public static Sprite GetSprite(string category, string spriteName)
    {
        Initialize();

        // 直接搜索所有库
        foreach (var kvp in libraryDict)
        {
            var library = kvp.Value;
            var categorySprites = library.GetSpritesByCategory(category);
            foreach (var sprite in categorySprites)
            {
                // A sprite matches when the library's name lookup returns that same object,
                // meaning the named sprite also sits in the requested category; the first library
                // with such a match wins.
                if (library.GetSprite(spriteName) == sprite)
                {
                    return sprite;
                }
            }
        }

        Debug.LogWarning($"[SpriteManager] Sprite '{spriteName}' not found in category '{category}'!");
        return null;
    }

    /// <summary>
    /// 只根据 Sprite 名称获取 Sprite（搜索所有库）
    /// </summary>
    public static Sprite GetSprite(string spriteName)
    {
        Initialize();

        foreach (var kvp in libraryDict)
        {
            // A name present in several libraries resolves to whichever library the loop reaches
            // first.
            var sprite = kvp.Value.GetSprite(spriteName);
            if (sprite != null)
            {
                return sprite;
            }
        }

        Debug.LogWarning($"[SpriteManager] Sprite '{spriteName}' not found in any library!");
        return null;
    }

    /// <summary>
    /// 获取特定库中的所有 Sprites
    /// </summary>
    public static SpriteLibrary GetLibrary(string libraryName)
    {
        Initialize();

        // Unknown library names return null without a warning, unlike the GetSprite overloads.
        libraryDict.TryGetValue(libraryName, out SpriteLibrary library);
        return library;
    }

    /// <summary>
    /// 获取所有库名
    /// </summary>
    public static string[] GetAllLibraryNames()
    {
        Initialize();

        var names = new string[libraryDict.Count];
        libraryDict.Keys.CopyTo(names, 0);
        return names;
    }
}
