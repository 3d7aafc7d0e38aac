using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 对象池辅助类
/// 简化对象池的使用，提供常用操作的便捷方法
/// </summary>
public static class PoolHelper
{
    /// <summary>
    /// 快速获取GameObject
    /// </summary>
    /// <param name="poolName">池名称</param>
    /// <returns>GameObject实例</returns>
    public static GameObject Get(string poolName)
    {
        // Returns null when there is no PoolManager.
        return PoolManager.Instance?.Get<GameObject>(poolName);
    }

    /// <summary>
    /// 获取组件
    /// </summary>
    /// <typeparam name="T">组件类型</typeparam>
    /// <param name="poolName">池名称</param>
    /// <returns>组件实例</returns>
    public static T GetComponent<T>(string poolName) where T : Component
    {
        var obj = PoolManager.Instance?.Get<GameObject>(poolName);
        // Returns null if there is no manager or object, or if the object lacks T; in that last
        // case the object is still taken from the pool.
        return obj != null ? obj.GetComponent<T>() : null;
    }

    /// <summary>
    /// 返回对象到指定池
    /// </summary>
    /// <param name="poolName">池名称</param>
    /// <param name="obj">要返回的对象</param>
    public static void Return(string poolName, GameObject obj)
    {
        PoolManager.Instance?.Return(poolName, obj);
    }

    /// <summary>
    /// 自动根据对象找到池并返回
    /// </summary>
    /// <param name="obj">要返回的对象</param>
    public static void Return(object obj)
    {
        // Null is ignored; lookup of the owning pool is left to PoolManager.
        if (obj == null) return;

        if (PoolManager.Instance != null)
        {
            PoolManager.Instance.ReturnByObject(obj);
        }
    }

    /// <summary>
    /// 延迟返回
    /// </summary>
    /// <param name="poolName">池名称</param>
    /// <param name="obj">对象</param>
    /// <param name="delay">延迟时间（秒）</param>
    /// <param name="coroutineRunner">用于运行协程的MonoBehaviour</param>
    public static void ReturnDelayed(string poolName, GameObject obj, float delay, MonoBehaviour coroutineRunner)
    {
        // With no runner nothing is scheduled, and the object is never returned.
        if (coroutineRunner != null)
        {
            coroutineRunner.StartCoroutine(ReturnDelayedCoroutine(poolName, obj, delay));
        }
    }

    private static System.Collections.IEnumerator ReturnDelayedCoroutine(string poolName, GameObject obj, float delay)
    {
        // Real time is used, so the delay ignores timeScale. If the runner is destroyed or
        // disabled first, Unity stops the coroutine and the return never happens.
        yield return new WaitForSecondsRealtime(delay);
        Return(poolName, obj);
    }

    /// <summary>
    /// 获取池统计信息
    /// </summary>
    /// <param name="poolName">池名称</param>
    /// <returns>统计信息</returns>
    public static ObjectPoolSystem.PoolStatistics GetStatistics(string poolName)
    {
        var stats = PoolManager.Instance?.GetAllStatistics();
        // Returns null when there is no manager or no statistics for that name.
        return stats != null && stats.TryGetValue(poolName, out var result) ? result : null;
    }

    /// <summary>
    /// 检查池是否存在
    /// </summary>
    /// <param name="poolName">池名称</param>
    /// <returns>是否存在</returns>
    public static bool PoolExists(string poolName)
    {
        // Only GameObject pools are checked; the result is false when there is no manager.
        return PoolManager.Instance?.GetPool<GameObject>(poolName) != null;
    }

    /// <summary>
    /// 获取池中可用对象数量
    /// </summary>
    /// <param name="poolName">池名称</param>
    /// <returns>可用对象数量</returns>
    public static int GetAvailableCount(string poolName)
    {
        var pool = PoolManager.Instance?.GetPool<GameObject>(poolName);
        // Gives 0 both for an empty pool and for a missing pool or manager, so the two cases can't
        // be told apart.
        return pool?.AvailableCount ?? 0;
    }

    /// <summary>
    /// 获取池中激活对象数量
    /// </summary>
    /// <param name="poolName">池名称</param>
    /// <returns>激活对象数量</returns>
    public static int GetActiveCount(string poolName)
    {
        var pool = PoolManager.Instance?.GetPool<GameObject>(poolName);
        return pool?.ActiveCount ?? 0;
    }

    /// <summary>
    /// 预热池
    /// </summary>
    /// <param name="poolName">池名称</param>
    public static void PreWarm(string poolName)
    {
        var pool = PoolManager.Instance?.GetPool<GameObject>(poolName);
        pool?.PreWarm();
    }

    /// <summary>
    /// 清空池
    /// </summary>
    /// <param name="poolName">池名称</param>
    public static void Clear(string poolName)
    {
        // Despite the name, this calls DestroyPool for that pool.
        PoolManager.Instance?.DestroyPool(poolName);
    }

    /// <summary>
    /// 清空所有池
    /// </summary>
    public static void ClearAll()
    {
        PoolManager.Instance?.ClearAllPools();
    }
}
