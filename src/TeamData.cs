using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 玩家队伍配置数据
/// </summary>
[System.Serializable]
public class TeamData : ISaveable
{
    /// <summary>
    /// 队伍中的植物ID列表（最多4个）
    /// </summary>
    public List<int> teamPlantIds = new List<int>();
    
    /// <summary>
    /// 获取数据ID
    /// </summary>
    public string GetDataID()
    {
        return "TeamData";
    }
    
    /// <summary>
    /// 队伍是否已满
    /// </summary>
    public bool IsFull()
    {
        // Uses >= 4 rather than == 4, so a list that already holds more than four entries still
        // counts as full.
        return teamPlantIds.Count >= Settings.Team.maxTeamSize;
    }
    
    /// <summary>
    /// 是否包含某个植物
    /// </summary>
    public bool Contains(int plantId)
    {
        return teamPlantIds.Contains(plantId);
    }
    
    /// <summary>
    /// 添加植物到队伍
    /// </summary>
    public bool AddPlant(int plantId)
    {
        // Rejects duplicates so that each ID holds exactly one slot, and IndexOf in
        // GetPlantPosition stays unambiguous.
        if (IsFull() || Contains(plantId))
        {
            return false;
        }
        
        teamPlantIds.Add(plantId);
        return true;
    }
    
    /// <summary>
    /// 从队伍移除植物
    /// </summary>
    public bool RemovePlant(int plantId)
    {
        // Removing shifts later entries forward, so their 1-based positions drop by one.
        return teamPlantIds.Remove(plantId);
    }

    
    
    /// <summary>
    /// 获取植物在队伍中的位置（1-4），未选中返回-1
    /// </summary>
    public int GetPlantPosition(int plantId)
    {
        int index = teamPlantIds.IndexOf(plantId);
        // Converts to 1-based for display: index 0 becomes 1, and a missing ID (-1) stays -1.
        return index >= 0 ? index + 1 : -1;
    }
    
    /// <summary>
    /// 清空队伍
    /// </summary>
    public void Clear()
    {
        teamPlantIds.Clear();
    }
}
