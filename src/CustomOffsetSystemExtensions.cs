/*
 * Extension methods that return a GameObject's CustomPosition component, adding one when none
 * exists, and remember it in a static cache keyed by instance ID. Entries whose component was
 * destroyed are removed lazily during lookup, or by two cleanup methods: one runs in a single
 * pass, the other spreads the scan over frames as a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class CustomOffsetSystemExtensions
{
    /// <summary>
    /// Static and shared by every caller; pre-sized for 1024 entries.
    /// </summary>
    private static readonly Dictionary<int, CustomPosition> cache = new Dictionary<int, CustomPosition>(1024);

    public static CustomPosition OffsetSystem(this GameObject gameObject)
    {
        if (gameObject == null) return null;

        int id = gameObject.GetInstanceID();

        if (cache.TryGetValue(id, out CustomPosition cachedComponent))
        {
            // A destroyed Unity component compares equal to null, so its stale entry is dropped
            // and the component is looked up again.
            if (cachedComponent != null)
            {
                return cachedComponent;
            }
            else
            {
                cache.Remove(id);
            }
        }

        // For a non-null GameObject the result is never null, because a missing component is
        // added.
        if (!gameObject.TryGetComponent<CustomPosition>(out CustomPosition component))
        {
            component = gameObject.AddComponent<CustomPosition>();
        }

        cache[id] = component;
        return component;
    }

    public static CustomPosition OffsetSystem(this Component component)
    {
        return component == null ? null : component.gameObject.OffsetSystem();
    }

    public static CustomPosition SetSorting(this GameObject gameObject, SortingType sortingType)
    {
        var offsetComponent = gameObject.OffsetSystem();
        offsetComponent.SortingType = sortingType;
        return offsetComponent;
    }

    public static CustomPosition SetSorting(this Component component, SortingType sortingType)
    {
        return component.gameObject.SetSorting(sortingType);
    }

    public static IEnumerator CleanupCacheCoroutine(int batchSize = 64)
    {
        if (cache.Count == 0) yield break;

        // Keys are copied first, since removing entries while enumerating the dictionary's own key
        // collection throws.
        List<int> keys = ListPool<int>.Get();
        keys.AddRange(cache.Keys);

        int processed = 0;
        foreach (int key in keys)
        {
            // Entries may change between yielded frames, so each key is looked up again rather
            // than trusted from the copy.
            if (!cache.TryGetValue(key, out var component) || component == null)
            {
                cache.Remove(key);
            }

            processed++;
            // Example: with 200 entries and a batch size of 64, the coroutine yields after 64, 128
            // and 192 keys, finishing on the fourth frame.
            if (processed >= batchSize)
            {
                processed = 0;
                yield return null;
            }
        }

        keys.Clear();
        ListPool<int>.Release(keys);
    }

    public static void CleanupCacheImmediate()
    {
        List<int> keysToRemove = ListPool<int>.Get();
        keysToRemove.AddRange(cache.Keys);

        foreach (int key in keysToRemove)
        {
            if (!cache.TryGetValue(key, out var component) || component == null)
            {
                cache.Remove(key);
            }
        }

        keysToRemove.Clear();
        ListPool<int>.Release(keysToRemove);
    }
}
