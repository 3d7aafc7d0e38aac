/*
 * Serializable snapshot of one running game session: a timestamp, the map variant and prefab name,
 * per-subsystem state (seed counters, navigation grid, blessings, curios, inventory) and run
 * statistics. Every nested container is allocated in the constructors, so a freshly built snapshot
 * has empty lists and dictionaries instead of nulls. The numeric counters start at zero by
 * default. Blessings and the available pools are kept as names or enum values, not object
 * references.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 游戏会话存档数据（完整关卡数据）
/// </summary>
[System.Serializable]
public class GameSessionSaveData
{
    // 游戏会话信息
    public string saveDate;                      // 存档时间
    public int currentVariantIndex;              // 当前使用的地图变体
    public string currentPlaneName;              // 当前使用的地图预制体名称

    // 子系统数据
    public SeedManagerSaveData seedData;         // 种子管理器数据
    public SceneNaviSaveData naviData;           // 场景导航数据
    public BlessingsSaveData blessingsData;      // BUFF系统数据
    public CuriosSaveData curiosData;            // 奇物系统数据
    public ItemInventoryData sessionInventory;   // 物品背包数据

    // 统计信息
    public int currentStepCount;                 // 当前步数
    public int totalBattlesWon;                  // 战斗胜利总数
    public int totalEventsCompleted;             // 事件完成总数

    public GameSessionSaveData()
    {
        // Records when the snapshot object was built, in local time and in the same format
        // AccountData uses for its creation stamp.
        saveDate = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        seedData = new SeedManagerSaveData();
        naviData = new SceneNaviSaveData();
        blessingsData = new BlessingsSaveData();
        curiosData = new CuriosSaveData();
        sessionInventory = new ItemInventoryData(); // 初始化物品背包数据
    }
}

/// <summary>
/// 种子管理器存档数据
/// </summary>
[System.Serializable]
public class SeedManagerSaveData
{
    public int gameSeed;                                        // 游戏种子
    public bool useFixedSeed;                                   // 是否使用固定种子
    /// <summary>
    /// Counters keyed by a system name string; the constructor starts it empty.
    /// </summary>
    public SerializableDictionary<string,int> systemCounters;   // 所有系统的计数器

    public SeedManagerSaveData()
    {
        systemCounters = new SerializableDictionary<string, int>();
    }
}

/// <summary>
/// 场景导航存档数据
/// </summary>
[System.Serializable]
public class SceneNaviSaveData
{
    /// <summary>
    /// Q and R together locate the current cell; each entry in cellStates carries its own q and r
    /// pair for the cell it describes.
    /// </summary>
    public int currentCellQ;                    // 当前所在格子坐标Q
    public int currentCellR;                    // 当前所在格子坐标R
    public string worldConfigName;              // 世界配置名称
    public List<CellRuntimeState> cellStates;   // 所有格子状态
    public int pendingStepChange;               // 待触发的选步数

    public SceneNaviSaveData()
    {
        cellStates = new List<CellRuntimeState>();
    }
}

/// <summary>
/// 格子运行时状态
/// </summary>
[System.Serializable]
public class CellRuntimeState
{
    public int q;                                   // 格子坐标Q
    public int r;                                   // 格子坐标R
    public bool isVisited;                          // 是否已访问
    public bool isUnlocked;                         // 是否已解锁
    public string sceneNaviDataName;                // 导航场景数据名称（可选）
}

/// <summary>
/// BUFF系统存档数据（简化版，存储名称引用）
/// </summary>
[System.Serializable]
public class BlessingsSaveData
{
    public List<string> playerBlessingNames;                // 玩家拥有的BUFF名称列表
    public List<string> enhancedBlessingNames;              // 已强化的BUFF名称列表
    /// <summary>
    /// Effect types are kept as enum values, while the other three lists hold names.
    /// </summary>
    public List<BlessingEffectType> unlockedEffects;        // 已解锁的BUFF效果类型
    public List<string> availableBlessingNames;             // 可选BUFF池

    public BlessingsSaveData()
    {
        playerBlessingNames = new List<string>();
        enhancedBlessingNames = new List<string>();
        unlockedEffects = new List<BlessingEffectType>();
        availableBlessingNames = new List<string>();
    }
}

/// <summary>
/// 奇物系统存档数据（简化版）
/// </summary>
[System.Serializable]
public class CuriosSaveData
{
    /// <summary>
    /// Owned curios keep full runtime state objects rather than names, unlike the available pool
    /// beside them.
    /// </summary>
    public List<CurioRuntimeState> playerCurios;            // 玩家拥有的奇物列表（运行时状态）
    public List<string> availableCurioNames;                // 可选奇物池（名称）

    public CuriosSaveData()
    {
        playerCurios = new List<CurioRuntimeState>();
        availableCurioNames = new List<string>();
    }
}
