/*
 * Creates chest instances from database entries and tracks the unopened ones. The name and type
 * overloads resolve a TreasureChestData and delegate to SpawnChest. SpawnChest instantiates the
 * prefab, injects the data, and wraps the caller's callback so that opening also removes the chest
 * from tracking. The query methods drop destroyed entries before answering, and ClearAllChests
 * destroys every tracked chest.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 宝箱管理器
/// </summary>
public class TreasureChestManager : Singleton<TreasureChestManager>
{
    [Header("数据库")]
    [SerializeField] private TreasureChestDatabase chestDatabase;
         
    /// <summary>
    /// Chests leave this list when opened, through the wrapped callback, or when a query finds them
    /// destroyed.
    /// </summary>
    private List<TreasureChest> activeChests = new List<TreasureChest>();
    
    /// <summary>
    /// 获取宝箱数据库
    /// </summary>
    public TreasureChestDatabase ChestDatabase => chestDatabase;
    
    protected override void Awake()
    {
        base.Awake();
        
        // 检查数据库
        if (chestDatabase == null)
        {
            Debug.LogError("[TreasureChestManager] 宝箱数据库未设置");
        }
    }

    /// <summary>
    /// 根据名称生成宝箱
    /// </summary>
    public TreasureChest SpawnChestByName(string chestName, Vector3 position, System.Action onOpenCallback = null)
    {
        if (chestDatabase == null)
        {
            Debug.LogError("[TreasureChestManager] 宝箱数据库未设置");
            return null;
        }
        
        TreasureChestData data = chestDatabase.GetChestDataByName(chestName);
        if (data == null)
        {
            Debug.LogError($"[TreasureChestManager] 找不到名称为 '{chestName}' 的宝箱数据");
            return null;
        }
        
        return SpawnChest(data, position, onOpenCallback);
    }
    
    /// <summary>
    /// 根据类型生成宝箱
    /// </summary>
    public TreasureChest SpawnChestByType(TreasureChestType chestType, Vector3 position, System.Action onOpenCallback = null)
    {
        if (chestDatabase == null)
        {
            Debug.LogError("[TreasureChestManager] 宝箱数据库未设置");
            return null;
        }
        
        TreasureChestData data = chestDatabase.GetChestDataByType(chestType);
        if (data == null)
        {
            Debug.LogError($"[TreasureChestManager] 找不到类型为 '{chestType}' 的宝箱数据");
            return null;
        }
        
        return SpawnChest(data, position, onOpenCallback);
    }
    
    /// <summary>
    /// 根据数据生成宝箱（核心方法）
    /// </summary>
    public TreasureChest SpawnChest(TreasureChestData data, Vector3 position, System.Action onOpenCallback = null)
    {
        if (data == null || data.Prefab == null)
        {
            Debug.LogError("[TreasureChestManager] 宝箱数据或预制体为空");
            return null;
        }
        
        // 实例化预制体
        GameObject chestObject = Instantiate(data.Prefab, position, Quaternion.identity);
        // The TreasureChest must sit on the prefab's root, or the new instance is destroyed and
        // null is returned. SetChestData then overrides any data the prefab carried and recolours
        // the dissolve edge.
        TreasureChest chest = chestObject.GetComponent<TreasureChest>();
        
        if (chest == null)
        {
            Debug.LogError("[TreasureChestManager] 预制体上没有 TreasureChest 组件");
            Destroy(chestObject);
            return null;
        }
        
        // 设置宝箱数据
        chest.SetChestData(data);
        
        // 设置打开回调
        chest.SetOpenCallback(() => {
            // Runs when the chest opens, before its dissolve starts: first the caller's callback,
            // then removal from tracking. Opened chests therefore drop out of queries at once,
            // even though their GameObject lives until the dissolve ends.
            onOpenCallback?.Invoke();
            RemoveChest(chest);
        });
        
        // 添加到管理列表
        activeChests.Add(chest);
        
        Debug.Log($"[TreasureChestManager] 生成宝箱: {data.ChestName} at {position}");
        return chest;
    }
    
    /// <summary>
    /// 使用Transform位置生成宝箱（名称）
    /// </summary>
    public TreasureChest SpawnChestByName(string chestName, Transform spawnPoint, System.Action onOpenCallback = null)
    {
        // spawnPoint must be non-null; only its position is used, not its rotation.
        return SpawnChestByName(chestName, spawnPoint.position, onOpenCallback);
    }
    
    /// <summary>
    /// 使用Transform位置生成宝箱（类型）
    /// </summary>
    public TreasureChest SpawnChestByType(TreasureChestType chestType, Transform spawnPoint, System.Action onOpenCallback = null)
    {
        return SpawnChestByType(chestType, spawnPoint.position, onOpenCallback);
    }
    
    /// <summary>
    /// 移除宝箱
    /// </summary>
    private void RemoveChest(TreasureChest chest)
    {
        if (activeChests.Contains(chest))
        {
            activeChests.Remove(chest);
        }
    }
    
    /// <summary>
    /// 获取所有活动宝箱
    /// </summary>
    public List<TreasureChest> GetActiveChests()
    {
        // 清理已销毁的宝箱引用
        activeChests.RemoveAll(chest => chest == null);
        
        // Returns a copy, so callers can alter it without affecting tracking.
        return new List<TreasureChest>(activeChests);
    }
    
    /// <summary>
    /// 根据类型获取活动宝箱
    /// </summary>
    public List<TreasureChest> GetActiveChestsByType(TreasureChestType chestType)
    {
        // 清理已销毁的宝箱引用
        activeChests.RemoveAll(chest => chest == null);
        
        // Builds a new filtered list; chests with no data never match.
        return activeChests.FindAll(chest => chest.ChestData != null && chest.ChestData.ChestType == chestType);
    }
    
    /// <summary>
    /// 清理所有宝箱
    /// </summary>
    public void ClearAllChests()
    {
        foreach (var chest in activeChests)
        {
            if (chest != null)
            {
                // Destroy takes effect later in the frame, but clearing the list below removes the
                // chests from queries immediately.
                Destroy(chest.gameObject);
            }
        }
        
        activeChests.Clear();
        Debug.Log("[TreasureChestManager] 清理所有宝箱");
    }
}
