/*
 * Hands out System.Random instances whose seeds come from one game seed, a hash of a system name
 * and a per-name call counter, so the same calls under the same seed give the same sequences. The
 * singleton is set in Awake, where the game seed is picked once if fixed mode is on. The counter
 * dictionary is the shared state: every CreateSystemRandom call advances it, and the reset and set
 * methods rewrite it, for example to restore saved counts. GetListHash gives callers an
 * order-independent number for a list of named items to pass as additionalSeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 种子管理器 - 负责可控随机数生成
/// 为不同系统提供独立随机序列，同一种子下随机结果可重现
/// </summary>
public class SeedManager : MonoBehaviour
{
    public static SeedManager Instance { get; private set; }
    
    [Header("固定随机设置")]
    [SerializeField] private int gameSeed = -1;
    [SerializeField] private bool useFixedSeed = true;
    [SerializeField] private bool debugMode = false;
    
    // 各系统决策计数器
    private Dictionary<string, int> systemCounters = new Dictionary<string, int>();

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            InitializeGameSeed();
        }
        else
        {
            // A second instance removes its whole GameObject, leaving the first one's seed and
            // counters untouched.
            Destroy(gameObject);
        }
    }
    
    #region 核心接口
    
    /// <summary>
    /// 初始化游戏种子
    /// </summary>
    private void InitializeGameSeed()
    {
        // With fixed mode off the seed keeps its serialized value, including -1.
        if (!useFixedSeed) return;

        if (gameSeed == -1)
        {
            // Millisecond gives 0-999 and Random.Range(0, 10000) gives 0-9999, so the picked seed
            // lies between 0 and 10998.
            gameSeed = DateTime.Now.Millisecond + UnityEngine.Random.Range(0, 10000);
        }

        if (debugMode)
        {
            Debug.Log($"[SeedManager] 游戏种子初始化: {gameSeed}");
        }
    }
    
    /// <summary>
    /// 创建系统随机数生成器（供地图生成器、物品可用性判定等外部模块使用）
    /// </summary>
    public System.Random CreateSystemRandom(string systemName, int additionalSeed = 0)
    {
        if (!useFixedSeed)
        {
            // The result is unseeded, and this path neither reads nor advances the system's
            // counter.
            return new System.Random();
        }
        
        if (!systemCounters.ContainsKey(systemName))
        {
            systemCounters[systemName] = 0;
        }
        
        int nameHash = systemName.GetHashCode();
        // Example: gameSeed 500, a name hash of 40, the third call (counter 2) and additionalSeed
        // 7 give 500 + 40 + 2000 + 7 = 2547. The sum is unchecked int arithmetic, so large hashes
        // wrap around.
        int seed = gameSeed + nameHash + systemCounters[systemName] * 1000 + additionalSeed;
        
        if (debugMode)
        {
            Debug.Log($"[SeedManager] {systemName} 系统事件 #{systemCounters[systemName]} 种子: {seed} " + 
                     $"(基础种子: {gameSeed}, 系统哈希: {nameHash}, 计数器: {systemCounters[systemName]}, 额外: {additionalSeed})");
        }
        
        // The counter advances after the seed is built, so the first call for a name uses counter
        // 0 and each later call gets a seed 1000 higher.
        systemCounters[systemName]++;
        return new System.Random(seed);
    }
    
    /// <summary>
    /// 获取列表的哈希值（用于确保有序数据结构的一致性）
    /// </summary>
    public int GetListHash<T>(List<T> items, Func<T, string> getName) where T : class
    {
        if (items == null || items.Count == 0) return 0;
        
        int hash = 0;
        // 对每个元素的名称计算哈希
        foreach (var itemName in items
            .Where(item => item != null)
            .Select(getName)
            .OrderBy(name => name)
            .ToList())
        {
            // XOR makes the result independent of order. Two items with the same name cancel each
            // other out, and a null name from getName throws here.
            hash ^= itemName.GetHashCode();
        }
        return hash;
    }
    
    #endregion

    #region 控制方法
    
    /// <summary>
    /// 重置系统计数器（用于调试或重新开始游戏）
    /// </summary>
    public void ResetSystemCounter(string systemName)
    {
        if (systemCounters.ContainsKey(systemName))
        {
            // Names that were never used stay absent rather than being added at 0;
            // CreateSystemRandom treats both cases the same.
            systemCounters[systemName] = 0;
            if (debugMode)
            {
                Debug.Log($"[SeedManager] 重置 {systemName} 系统计数器");
            }
        }
    }
    
    /// <summary>
    /// 重置所有系统计数器
    /// </summary>
    public void ResetAllCounters()
    {
        systemCounters.Clear();
        if (debugMode)
        {
            Debug.Log("[SeedManager] 重置所有系统计数器");
        }
    }
    
    /// <summary>
    /// 设置游戏种子
    /// </summary>
    public void SetGameSeed(int newSeed = -1)
    {
        if (newSeed == -1)
        {
            gameSeed = DateTime.Now.Millisecond + UnityEngine.Random.Range(0, 10000);
        }
        else
        {
            gameSeed = newSeed;
        }
        
        // Clearing the counters restarts every system's sequence at counter 0 under the new seed.
        ResetAllCounters();
        if (debugMode)
        {
            Debug.Log($"[SeedManager] 设置新游戏种子: {gameSeed}");
        }
    }
    
    #endregion

    #region 属性访问

    /// <summary>
    /// 获取游戏种子
    /// </summary>
    public int GameSeed => gameSeed;
    
    /// <summary>
    /// 是否使用固定种子模式
    /// </summary>
    public bool UseFixedSeed => useFixedSeed;
    
    /// <summary>
    /// 调试模式状态
    /// </summary>
    public bool DebugMode => debugMode;
    
    /// <summary>
    /// 获取系统计数器值
    /// </summary>
    public int GetSystemCounter(string systemName)
    {
        if (!systemCounters.ContainsKey(systemName))
            return 0;
        return systemCounters[systemName];
    }
    
    /// <summary>
    /// 获取所有系统计数器
    /// </summary>
    public Dictionary<string, int> GetAllSystemCounters()
    {
        // Returns a copy, so callers can keep or edit it without touching the live counters.
        return new Dictionary<string, int>(systemCounters);
    }
    
    /// <summary>
    /// 设置固定种子模式
    /// </summary>
    public void SetUseFixedSeed(bool useFixed)
    {
        // gameSeed is not re-derived here, so turning fixed mode on later uses whatever value it
        // holds, which may still be -1.
        useFixedSeed = useFixed;
        if (debugMode)
        {
            Debug.Log($"[SeedManager] 固定种子模式: {(useFixed ? "开启" : "关闭")}");
        }
    }
    
    /// <summary>
    /// 设置系统计数器值
    /// </summary>
    public void SetSystemCounter(string systemName, int count)
    {
        if (!systemCounters.ContainsKey(systemName))
        {
            systemCounters[systemName] = 0;
        }
        systemCounters[systemName] = count;
    }
    
    /// <summary>
    /// 批量设置系统计数器
    /// </summary>
    public void SetAllSystemCounters(Dictionary<string, int> counters)
    {
        // Replaces the counters rather than merging them: names absent from the argument restart
        // at 0.
        systemCounters.Clear();
        foreach (var counter in counters)
        {
            systemCounters[counter.Key] = counter.Value;
        }
    }
    
    /// <summary>
    /// 设置调试模式
    /// </summary>
    public void SetDebugMode(bool debug)
    {
        debugMode = debug;
        // Logged whatever the debug setting is, so the switch is visible in both directions.
        Debug.Log($"[SeedManager] 调试模式: {(debug ? "开启" : "关闭")}");
    }
    
    #endregion
}
