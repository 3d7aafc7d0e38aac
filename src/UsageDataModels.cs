/*
 * Per-plant usage records for a team, keyed by plant id, with queries for which plants still have
 * uses left and for ordering by positionIndex. PlantUsageData holds the counts, and GameTeamData
 * only reads them: none of its methods change remainingUses.
 */
using System.Collections.Generic;

/// <summary>
/// 游戏小队数据 - 管理小队中植物的使用次数
/// </summary>
[System.Serializable]
public class GameTeamData
{
    /// <summary>
    /// Methods that return ids give the dictionary keys, not the entries' plantId fields.
    /// </summary>
    public Dictionary<int, PlantUsageData> plantUsages = new Dictionary<int, PlantUsageData>();
    
    /// <summary>
    /// 获取可用植物ID列表（使用次数>0的植物）
    /// </summary>
    public List<int> GetAvailablePlantIds()
    {
        var availableIds = new List<int>();
        foreach (var usage in plantUsages)
        {
            // Zero or negative remaining uses count as unavailable, the same rule as IsExhausted.
            if (usage.Value.remainingUses > 0)
            {
                availableIds.Add(usage.Key);
            }
        }
        return availableIds;
    }
    
    /// <summary>
    /// 获取所有植物ID列表
    /// </summary>
    public List<int> GetAllPlantIds()
    {
        return new List<int>(plantUsages.Keys);
    }
    
    /// <summary>
    /// 检查植物是否可用
    /// </summary>
    public bool IsPlantAvailable(int plantId)
    {
        if (!plantUsages.ContainsKey(plantId)) return false;
        // Missing ids are handled by the check above, so this lookup only runs for ids that are
        // present.
        return plantUsages[plantId].remainingUses > 0;
    }
    
    /// <summary>
    /// 获取植物使用数据
    /// </summary>
    public PlantUsageData GetPlantUsageData(int plantId)
    {
        // An unknown id gives null instead of the exception that indexing the dictionary would
        // throw.
        return plantUsages.TryGetValue(plantId, out var data) ? data : null;
    }
    
    /// <summary>
    /// 获取小队总数
    /// </summary>
    public int GetTeamSize()
    {
        return plantUsages.Count;
    }
    
    /// <summary>
    /// 获取可用植物数量
    /// </summary>
    public int GetAvailablePlantCount()
    {
        int count = 0;
        foreach (var usage in plantUsages)
        {
            if (usage.Value.remainingUses > 0)
            {
                count++;
            }
        }
        return count;
    }
    
    /// <summary>
    /// 按位置索引排序获取植物列表
    /// </summary>
    public List<PlantUsageData> GetPlantsSortedByPosition()
    {
        // The values are copied, so sorting never reorders the dictionary. List.Sort is unstable,
        // so entries with equal positionIndex values come back in no fixed order.
        var plants = new List<PlantUsageData>(plantUsages.Values);
        plants.Sort((a, b) => a.positionIndex.CompareTo(b.positionIndex));
        return plants;
    }
}

/// <summary>
/// 植物使用情况数据
/// </summary>
[System.Serializable]
public class PlantUsageData
{
    /// <summary>
    /// 植物ID
    /// </summary>
    public int plantId;
    
    /// <summary>
    /// 剩余使用次数
    /// </summary>
    public int remainingUses;
    
    /// <summary>
    /// 最大使用次数
    /// </summary>
    public int maxUses;
    
    /// <summary>
    /// 位置索引（用于确保UI显示顺序与生成顺序一致）
    /// </summary>
    public int positionIndex;
    
    /// <summary>
    /// 是否已用完
    /// </summary>
    public bool IsExhausted() => remainingUses <= 0;
    
    /// <summary>
    /// 是否满载
    /// </summary>
    public bool IsFull() => remainingUses >= maxUses;
    
    /// <summary>
    /// 获取使用百分比
    /// </summary>
    public float GetUsagePercentage()
    {
        // Returns a fraction, not a percent: 3 uses left of 5 gives 0.6. A maxUses of zero or less
        // returns 0 instead of dividing, and remaining above max gives more than 1.
        return maxUses > 0 ? (float)remainingUses / maxUses : 0f;
    }
}
