/*
 * Defines two asset types. WorldConfig describes one world: display sprites and text, unlock
 * settings, a plane reference and a list of numbered DifficultyOption entries. Its lookups scan
 * that list for the first entry with a given number, and its unlock checks compare against account
 * data held by the SaveSystem singleton. WorldPlane groups scene variants reached by name or by
 * index, and keeps visit progress per (q, r) cell in memory only, so that progress is never
 * written into the asset and is reset by ClearPlaneProgress.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 世界配置 - 符合"难度编号为数，难度对象编码为该世界/难度的特征与进入条件"
/// 
/// 设计原则：
/// 1. DifficultyOption的difficultyNumber是数字，本身不包含所有需要的参数
/// </summary>
[CreateAssetMenu(fileName = "新世界配置", menuName = "世界/世界配置")]
public class WorldConfig : ScriptableObject
{
    public Sprite worldIconSprite;
    public Sprite worldBGSprite;
    [ColorUsage(true, true)]
    public Color worldColor;

    public string worldName;
    public string worldDetailedName;
    [TextArea(3, 5)]
    public string worldDescription;

    [TextArea(5, 10)]
    public string worldDetailedDescription;

    // 是否存在开头教程
    public bool hasPrologueTutorial = false;

    /// <summary>
    /// Used as the key when asking the account data whether one of this world's difficulties is
    /// force-unlocked.
    /// </summary>
    public WorldType worldType = WorldType.M1;
    public bool isUnlocked = true; // 标记世界是否已解锁
    public int unlockLevel = 1; // 解锁所需的玩家等级

    /// <summary>
    /// Numbers need not be sorted or contiguous, and number lookups skip null entries; the
    /// selection screen maps number n to toggle n - 1.
    /// </summary>
    [Header("本世界可用的数字难度（例如 1,2,3...）")]
    public List<DifficultyOption> availableDifficulties = new List<DifficultyOption>();
    
    /// <summary>
    /// 获取指定难度编号的难度配置
    /// </summary>
    /// <param name="number">难度编号</param>
    /// <returns>对应的难度配置，如果不存在返回null</returns>
    public DifficultyOption GetDifficultyByNumber(int number)
    {
        if (availableDifficulties == null) return null;
        
        // The linear scan returns the first match, so with duplicate numbers the later entries are
        // never found; ValidateUniqueDifficultyNumbers reports that case.
        foreach (var difficulty in availableDifficulties)
        {
            if (difficulty != null && difficulty.difficultyNumber == number)
            {
                return difficulty;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// 获取该世界的第一个（或默认）难度配置
    /// </summary>
    /// <returns>默认难度配置</returns>
    public DifficultyOption GetDefaultDifficulty()
    {
        // A missing or empty list gives null. Example: entries numbered 3 then 2 have no number 1,
        // so the entry numbered 3 is returned only because it is first; a null first entry is
        // returned as null.
        if (availableDifficulties == null || availableDifficulties.Count == 0) 
            return null;
        
        // 优先返回难度编号为1的配置
        var defaultDifficulty = GetDifficultyByNumber(1);
        if (defaultDifficulty != null) return defaultDifficulty;
        
        // 否则返回第一个难度配置
        return availableDifficulties[0];
    }

    /// <summary>
    /// 检查指定难度是否已解锁
    /// </summary>
    /// <param name="difficultyNum">难度编号</param>
    /// <returns>是否已解锁</returns>
    public bool IsDifficultyUnlocked(int difficultyNum)
    {
        // GetDifficultyByNumber returns null for a number that is not configured, and such a
        // number is reported as not unlocked.
        var difficulty = GetDifficultyByNumber(difficultyNum);
        if (difficulty == null) return false;
        // Unlocked when the account's player level meets or exceeds requirePlayerLevel: level 10
        // with a requirement of 10 unlocks.
        return Singleton<SaveSystem>.Instance.accountData.playerLevel >=
               difficulty.requirePlayerLevel;
    }
    
    /// <summary>
    /// 检查指定难度是否被强制解锁
    /// </summary>
    /// <param name="difficultyNum">难度编号</param>
    /// <returns>是否被强制解锁</returns>
    public bool IsDifficultyForceUnlocked(int difficultyNum)
    {
        // A missing save system or missing account data reports not force-unlocked instead of
        // throwing.
        if (Singleton<SaveSystem>.Instance == null || Singleton<SaveSystem>.Instance.accountData == null)
            return false;
        
        return Singleton<SaveSystem>.Instance.accountData.IsDifficultyForceUnlocked(worldType, difficultyNum);
    }

    /// <summary>
    /// Validate that difficulty numbers are unique within this world
    /// </summary>
    /// <param name="message">Validation message</param>
    /// <returns>True if validation passes</returns>
    public bool ValidateUniqueDifficultyNumbers(out string message)
    {
        message = "";
        if (availableDifficulties == null) return true;
        
        // Holds the numbers already seen. The first repeat ends the scan with a message naming it,
        // null entries are ignored, and a null or empty list passes with an empty message.
        HashSet<int> difficultyNumbers = new HashSet<int>();
        
        foreach (var difficulty in availableDifficulties)
        {
            if (difficulty != null)
            {
                if (difficultyNumbers.Contains(difficulty.difficultyNumber))
                {
                    message = $"发现重复的难度编号: {difficulty.difficultyNumber}";
                    return false;
                }
                difficultyNumbers.Add(difficulty.difficultyNumber);
            }
        }
        
        return true;
    }

    /// <summary>
    /// 获取UI显示用的世界名称（本身）
    /// </summary>
    /// <returns>显示名称</returns>
    public string GetDisplayName()
    {
        return worldName;
    }

    /// <summary>
    /// 获取UI显示用的世界详细名称（本身）
    /// </summary>
    /// <returns>显示名称</returns>
    public string GetDetailName()
    {
        return worldDetailedName;
    }

    /// <summary>
    /// 获取UI显示用的世界描述
    /// </summary>
    /// <returns>显示描述</returns>
    public string GetDisplayDescription()
    {
        // 使用 worldDetailedDescription
        if (!string.IsNullOrEmpty(worldDetailedDescription))
        {
            return worldDetailedDescription;
        }

        // A null or empty detailed description falls back to the short one, which may itself be
        // empty.
        return worldDescription;
    }

    public override string ToString()
    {
        return $"世界: {GetDisplayName()} (类型: {worldType}, 解锁: {isUnlocked})";
    }
    
    /// <summary>
    /// Asset reference handed out unchanged by GetPlane; it is not checked for null here.
    /// </summary>
    public WorldPlane worldPlane;
    
    public WorldPlane GetPlane()
    {
        return worldPlane;
    }
}

/// <summary>
/// 世界位面
/// </summary>
[CreateAssetMenu(fileName = "新世界位面配置", menuName = "世界/世界位面配置")]
public class WorldPlane : ScriptableObject
{
    [Header("基本信息")]
    public string planeName;

    /// <summary>
    /// Variants are found by name or by index through the methods below.
    /// </summary>
    [Header("位面下的场景配置（可设置多个）")]
    public List<PlaneVariant> variants = new List<PlaneVariant>();
    
    // 以下字段不保存到Asset，仅存储在内存中
    [System.NonSerialized]
    [Header("运行时数据（不保存到Asset）")]
    private HashSet<Vector2Int> visitedCells = new HashSet<Vector2Int>();
    
    /// <summary>
    /// This flag and the visited-cell set above are NonSerialized, so progress exists only in
    /// memory and is never saved into the asset.
    /// </summary>
    [System.NonSerialized]
    private bool hasEnteredPlane = false;

    /// <summary>
    /// 标记位面已被进入（进入任意变体场景即认为进入位面）
    /// </summary>
    public void MarkPlaneEntered()
    {
        // Nothing here sets the flag back to false except ClearPlaneProgress.
        hasEnteredPlane = true;
    }

    /// <summary>
    /// 是否已经进入过该位面
    /// </summary>
    public bool HasEnteredPlane()
    {
        return hasEnteredPlane;
    }

    /// <summary>
    /// 标记格子已被访问
    /// </summary>
    public void MarkCellVisited(int q, int r)
    {
        var roomID = new Vector2Int(q, r);
        // The Contains check turns repeated visits into no-ops, so the log line appears only on a
        // cell's first visit.
        if (!visitedCells.Contains(roomID))
        {
            visitedCells.Add(roomID);
            Debug.Log($"[WorldPlane] 标记格子已访问: ({q}, {r})");
        }
    }

    /// <summary>
    /// 检查格子是否已被访问
    /// </summary>
    public bool IsCellVisited(int q, int r)
    {
        // Uses the same (q, r) key as MarkCellVisited, so q and r must be passed in the same
        // order.
        return visitedCells.Contains(new Vector2Int(q, r));
    }

    /// <summary>
    /// 获取所有已访问的房间ID
    /// </summary>
    public HashSet<Vector2Int> GetVisitedCells()
    {
        // Returns a copy, so callers can change the result without altering the recorded progress.
        return new HashSet<Vector2Int>(visitedCells);
    }

    /// <summary>
    /// 清除位面进度
    /// </summary>
    public void ClearPlaneProgress()
    {
        visitedCells.Clear();
        // Both runtime fields are reset together, so the plane reads as never entered and no cell
        // reads as visited.
        hasEnteredPlane = false;
        Debug.Log($"[WorldPlane] 清除位面进度: {planeName}");
    }

    /// <summary>
    /// 返回该位面下的变体名称列表（调试用）
    /// </summary>
    public List<string> GetVariantNames()
    {
        var list = new List<string>();
        if (variants == null) return list;
        // A null variant adds a null name, which keeps each name at the same index as its variant.
        foreach (var v in variants) list.Add(v?.variantName);
        return list;
    }

    /// <summary>
    /// 根据名称查找变体，找不到返回 null
    /// </summary>
    public PlaneVariant GetVariantByName(string name)
    {
        // A null or empty name returns null without scanning; otherwise the first variant with
        // exactly that name wins.
        if (variants == null || string.IsNullOrEmpty(name)) return null;
        foreach (var v in variants)
        {
            if (v != null && v.variantName == name) return v;
        }
        return null;
    }

    /// <summary>
    /// 根据索引获取变体（越界返回 null）
    /// </summary>
    public PlaneVariant GetVariantByIndex(int index)
    {
        if (variants == null) return null;
        // Out-of-range indexes, negative ones included, return null instead of throwing.
        if (index < 0 || index >= variants.Count) return null;
        return variants[index];
    }

    /// <summary>
    /// 单个场景/环境变体
    /// </summary>
    [System.Serializable]
    public class PlaneVariant
    {
        public string variantName;
        public SceneNaviWorldConfig sceneNaviConfig;
    }
}
