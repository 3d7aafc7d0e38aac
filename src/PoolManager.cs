/*
 * Keeps one registry of named object pools of any item type, with optional per-pool statistics and
 * a tag-to-names index. Pools are created through CreatePool or its GameObject and component
 * wrappers. They are then fetched, used and returned by name, with a type argument that must match
 * the pool's item type. Tags let groups of pools be listed or destroyed together, and
 * ReturnByObject finds a pool by reflection when the caller lacks the type. Destroying a pool or
 * the manager disposes pools that implement IDisposable and clears the maps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using ObjectPoolSystem;

/// <summary>
/// 对象池管理器
/// </summary>
public class PoolManager : Singleton<PoolManager>
{
    [Header("全局设置")]
    [SerializeField] private bool enableGlobalMonitoring = true;
    /// <summary>
    /// When this is off, CreatePool skips recording the pool's Statistics, so GetAllStatistics
    /// omits that pool.
    /// </summary>
    [SerializeField] private bool enableGlobalStatistics = true;
    [SerializeField] private float globalShrinkCheckInterval = 60f;
    
    /// <summary>
    /// Values are ObjectPool&lt;T&gt; instances of varying T. GetPool recovers them with an
    /// as-cast, and ReturnByObject uses reflection.
    /// </summary>
    private readonly Dictionary<string, object> pools = new();
    private readonly Dictionary<string, PoolStatistics> allStatistics = new();
    /// <summary>
    /// tags holds every tag name, and taggedPools maps each tag to the names of the pools that
    /// carry it.
    /// </summary>
    private readonly HashSet<string> tags = new();
    private readonly Dictionary<string, HashSet<string>> taggedPools = new();
    
    private IPoolMonitor globalMonitor;
    
    protected override void Awake()
    {
        base.Awake();
        
        // The monitor exists only when global monitoring was enabled at Awake; otherwise pools are
        // built with a null monitor.
        if (enableGlobalMonitoring)
        {
            globalMonitor = new DefaultPoolMonitor();
        }
    }
    
    /// <summary>
    /// 创建对象池
    /// </summary>
    public ObjectPool<T> CreatePool<T>(string name, IPoolFactory<T> factory, 
        PoolConfig config = null, string[] tags = null) where T : class
    {
        // Names are unique across all item types, and a duplicate throws ArgumentException.
        if (pools.ContainsKey(name))
        {
            throw new ArgumentException($"Pool with name '{name}' already exists");
        }
        
        var pool = new ObjectPool<T>(name, factory, config, null, globalMonitor);
        pools[name] = pool;
        
        if (enableGlobalStatistics)
        {
            allStatistics[name] = pool.Statistics;
        }
        
        // 添加标签
        if (tags != null)
        {
            // Tags are added after the pool is registered, because AddPoolTag ignores names that
            // are not in pools.
            foreach (var tag in tags)
            {
                AddPoolTag(name, tag);
            }
        }
        
        return pool;
    }
    
    /// <summary>
    /// 创建GameObject池
    /// </summary>
    public ObjectPool<GameObject> CreateGameObjectPool(string name, GameObject prefab,
        PoolConfig config = null, string[] tags = null)
    {
        var factory = new GameObjectFactory(prefab, null);
        return CreatePool(name, factory, config, tags);
    }

    /// <summary>
    /// 为组件创建池（会创建并返回指定类型的池）
    /// </summary>
    public ObjectPool<T> CreateComponentPool<T>(string name, GameObject prefab, Transform parent = null,
        PoolConfig config = null, string[] tags = null) where T : Component
    {
        var factory = new ComponentFactory<T>(prefab, parent);
        return CreatePool(name, factory, config, tags);
    }
    
    /// <summary>
    /// 获取对象池
    /// </summary>
    public ObjectPool<T> GetPool<T>(string name) where T : class
    {
        if (pools.TryGetValue(name, out var poolObj))
        {
            // Returns null both when the name is missing and when T differs from the pool's item
            // type, e.g. GetPool<Transform> on a GameObject pool.
            return poolObj as ObjectPool<T>;
        }
        return null;
    }
    
    /// <summary>
    /// 检查对象池是否存在
    /// </summary>
    public bool HasPool(string name)
    {
        return pools.ContainsKey(name);
    }
    
    /// <summary>
    /// 从指定池获取对象
    /// </summary>
    public T Get<T>(string poolName) where T : class
    {
        var pool = GetPool<T>(poolName);
        // With no matching pool this returns null, and Return below does nothing, with no error
        // either way.
        return pool?.Get();
    }
    
    /// <summary>
    /// 返回对象到指定池
    /// </summary>
    public void Return<T>(string poolName, T obj) where T : class
    {
        var pool = GetPool<T>(poolName);
        pool?.Return(obj);
    }
    
    /// <summary>
    /// 销毁对象池
    /// </summary>
    public void DestroyPool(string name)
    {
        if (pools.TryGetValue(name, out var poolObj))
        {
            if (poolObj is System.IDisposable disposable)
            {
                disposable.Dispose();
            }
            
            pools.Remove(name);
            allStatistics.Remove(name);
            
            // 清理标签映射
            foreach (var tagGroup in taggedPools.Values)
            {
                // Names are removed from each tag set, but emptied sets and their tags stay,
                // unlike in RemovePoolTag.
                tagGroup.Remove(name);
            }
        }
    }
    
    /// <summary>
    /// 添加池标签
    /// </summary>
    public void AddPoolTag(string poolName, string tag)
    {
        if (!pools.ContainsKey(poolName))
            return;
            
        tags.Add(tag);
        
        if (!taggedPools.ContainsKey(tag))
        {
            taggedPools[tag] = new HashSet<string>();
        }
        taggedPools[tag].Add(poolName);
    }
    
    /// <summary>
    /// 移除池标签
    /// </summary>
    public void RemovePoolTag(string poolName, string tag)
    {
        if (taggedPools.TryGetValue(tag, out var poolNames))
        {
            poolNames.Remove(poolName);
            // When the last pool leaves a tag, the tag is dropped from both maps.
            if (poolNames.Count == 0)
            {
                taggedPools.Remove(tag);
                this.tags.Remove(tag);
            }
        }
    }
    
    /// <summary>
    /// 根据标签获取池名称列表
    /// </summary>
    public List<string> GetPoolsByTag(string tag)
    {
        if (taggedPools.TryGetValue(tag, out var poolNames))
        {
            // Returns a copy, so callers can change the list and ClearPoolsByTag can destroy pools
            // while iterating it.
            return new List<string>(poolNames);
        }
        return new List<string>();
    }

    /// <summary>
    /// 通过对象归还（反射寻找合适的池并调用 TryReturn）
    /// 优先级：调用方应尽量显式使用类型化池进行归还。当类型化调用不可用时，可使用此回退方法。
    /// </summary>
    /// <param name="obj">要归还的对象实例</param>
    /// <returns>是否成功归还到某个池</returns>
    public bool ReturnByObject(object obj)
    {
        if (obj == null)
            return false;

        // Searches pools in dictionary order and stops at the first whose TryReturn returns true.
        // For example, a GameObject fits every ObjectPool<GameObject>, so a pool that refuses it
        // lets the next one try.
        foreach (var kv in pools)
        {
            var poolObj = kv.Value;
            if (poolObj == null) continue;

            // 检查池类型是否为泛型且匹配对象类型
            var poolType = poolObj.GetType();
            // Only pools whose exact runtime type is built from ObjectPool<> are considered.
            if (poolType.IsGenericType && poolType.GetGenericTypeDefinition() == typeof(ObjectPoolSystem.ObjectPool<>))
            {
                var itemType = poolType.GetGenericArguments()[0];
                if (itemType.IsAssignableFrom(obj.GetType()))
                {
                    // 调用 TryReturn 方法
                    var tryReturnMethodLocal = poolType.GetMethod("TryReturn", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    if (tryReturnMethodLocal != null)
                    {
                        try
                        {
                            var result = tryReturnMethodLocal.Invoke(poolObj, new object[] { obj });
                            if (result is bool success && success)
                                return true;
                        }
                        catch (System.Exception ex)
                        {
                            // An exception from one pool is logged, and the search moves on to the
                            // next pool.
                            Debug.LogWarning($"[PoolManager] ReturnByObject: trying to return to pool '{kv.Key}' threw: {ex}");
                            // continue searching other pools
                        }
                    }
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// 获取全局统计信息
    /// </summary>
    public Dictionary<string, PoolStatistics> GetAllStatistics()
    {
        return new Dictionary<string, PoolStatistics>(allStatistics);
    }
    
    /// <summary>
    /// 清理所有池
    /// </summary>
    public void ClearAllPools()
    {
        foreach (var poolObj in pools.Values)
        {
            if (poolObj is System.IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
        
        pools.Clear();
        allStatistics.Clear();
        taggedPools.Clear();
        tags.Clear();
    }
    
    /// <summary>
    /// 根据标签清理池
    /// </summary>
    public void ClearPoolsByTag(string tag)
    {
        // Iterates a copied list because DestroyPool removes names from the tag's live set, which
        // would break a foreach over that set.
        var poolsToRemove = GetPoolsByTag(tag);
        foreach (var poolName in poolsToRemove)
        {
            DestroyPool(poolName);
        }
    }
    
    private void Update()
    {
        // 全局内存压力检查
        if (Time.time % globalShrinkCheckInterval < Time.deltaTime)
        {
            CheckGlobalMemoryPressure();
        }
    }
    
    private void CheckGlobalMemoryPressure()
    {
        // Reads the managed heap size without forcing a collection and only logs above 104,857,600
        // bytes; no pool is shrunk.
        long currentMemory = System.GC.GetTotalMemory(false);
        if (currentMemory > 100 * 1024 * 1024) // 100MB
        {
            Debug.Log("[PoolManager] Memory pressure detected, considering pool cleanup");
        }
    }
    
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            Debug.Log("[PoolManager] Application paused, considering pool cleanup");
        }
    }

    protected override void OnDestroy()
    {
        // Disposes and forgets all pools once the singleton is torn down.
        base.OnDestroy();
        // 清理所有池
        ClearAllPools();
    }
}
