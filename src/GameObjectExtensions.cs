/*
 * Extension methods that create a GameObject at the caller's position and rotation, either from a
 * named pool or from a prefab.
 */
using UnityEngine;

/// <summary>
/// GameObject 扩展方法
/// </summary>
public static class GameObjectExtensions
{
    public static GameObject Spawn(this GameObject self, string poolName)
    {
        if (poolName == null) return null;

        GameObject instance = PoolHelper.Get(poolName);

        instance.transform.position = self.gameObject.transform.position;
        instance.transform.rotation = self.gameObject.transform.rotation;

        return instance;
    }

    public static GameObject SpawnChild(this GameObject self, GameObject prefab)
    {
        if (prefab == null) return null;
        // Despite the name, no parent is passed, so the instance is not a child of self.
        return Object.Instantiate(prefab,
            self.transform.position,
            self.transform.rotation);
    }

    public static GameObject SpawnEffect(this GameObject self, EffectType effectType)
    {
        string name = effectType.ToString();
        return Spawn(self, name);
    }
}
