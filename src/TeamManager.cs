/*
 * Owns the player's team as a single TeamData, created empty in Awake when none is set. Adding,
 * removing, toggling, clearing and swapping go through this singleton; each successful change
 * calls SaveTeamData, which writes the id list to the log, and every change except a swap raises
 * the static OnTeamChanged. Membership, slot and fullness queries are forwarded to TeamData.
 */
using UnityEngine;
using System;

/// <summary>
/// 队伍管理器 - 负责管理玩家的植物队伍
/// </summary>
public class TeamManager : Singleton<TeamManager>
{
    /// <summary>
    /// Null until Awake runs; every public method except SwapPlantPositions dereferences it without
    /// a check.
    /// </summary>
    private TeamData currentTeam;
    
    // 队伍变化事件
    public static event Action<int, bool> OnTeamChanged; // (PlantID, IsAdded)

    protected override void Awake()
    {
        base.Awake();
        LoadTeamData();
    }

    /// <summary>
    /// 加载队伍数据
    /// </summary>
    private void LoadTeamData()
    {
        // An existing team is kept; only a missing one is replaced by an empty TeamData.
        if (currentTeam == null)
        {
            currentTeam = new TeamData();
        }
    }
    
    /// <summary>
    /// 保存队伍数据
    /// </summary>
    public void SaveTeamData()
    {
        Debug.Log($"队伍数据已保存: {string.Join(", ", currentTeam.teamPlantIds)}");
    }
    
    /// <summary>
    /// 获取当前队伍
    /// </summary>
    public TeamData GetCurrentTeam()
    {
        return currentTeam;
    }
    
    /// <summary>
    /// 添加植物到队伍
    /// </summary>
    public bool AddPlantToTeam(int plantId)
    {
        // AddPlant refuses when the team is full or already holds the id; then nothing is saved
        // and no event fires.
        if (currentTeam.AddPlant(plantId))
        {
            SaveTeamData();
            OnTeamChanged?.Invoke(plantId, true);
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// 从队伍移除植物
    /// </summary>
    public bool RemovePlantFromTeam(int plantId)
    {
        // Removing an id that is not in the team returns false without saving or notifying.
        if (currentTeam.RemovePlant(plantId))
        {
            SaveTeamData();
            OnTeamChanged?.Invoke(plantId, false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 交换队伍中两个位置的植物
    /// </summary>
    /// <param name="index1">位置1的索引（0-3）</param>
    /// <param name="index2">位置2的索引（0-3）</param>
    public void SwapPlantPositions(int index1, int index2)
    {
        if (currentTeam == null || currentTeam.teamPlantIds == null)
        {
            Debug.LogWarning("当前队伍为空，无法交换位置");
            return;
        }
        
        // Indices here are 0-based list positions, unlike the 1-based GetPlantPosition. For ids
        // [5, 9, 2], swapping 0 and 2 gives [2, 9, 5].
        if (index1 < 0 || index1 >= currentTeam.teamPlantIds.Count ||
            index2 < 0 || index2 >= currentTeam.teamPlantIds.Count)
        {
            Debug.LogWarning($"索引越界：index1={index1}, index2={index2}, count={currentTeam.teamPlantIds.Count}");
            return;
        }
        
        // Equal indices change nothing, so no save or log follows.
        if (index1 == index2) return;
        
        // 交换两个植物ID
        int temp = currentTeam.teamPlantIds[index1];
        currentTeam.teamPlantIds[index1] = currentTeam.teamPlantIds[index2];
        currentTeam.teamPlantIds[index2] = temp;
        
        // 保存数据
        SaveTeamData();
        
        Debug.Log($"已交换植物位置：{index1} <-> {index2}");
    }
    
    /// <summary>
    /// 切换植物的选中状态
    /// </summary>
    public bool TogglePlant(int plantId)
    {
        // Returns false when the plant is absent and the team is full, because the add is refused.
        if (currentTeam.Contains(plantId))
        {
            return RemovePlantFromTeam(plantId);
        }
        else
        {
            return AddPlantToTeam(plantId);
        }
    }
    
    /// <summary>
    /// 检查植物是否在队伍中
    /// </summary>
    public bool IsPlantInTeam(int plantId)
    {
        return currentTeam.Contains(plantId);
    }
    
    /// <summary>
    /// 获取植物在队伍中的位置（1-4）
    /// </summary>
    public int GetPlantPosition(int plantId)
    {
        // Returns a 1-based slot, or -1 when the plant is not in the team.
        return currentTeam.GetPlantPosition(plantId);
    }
    
    /// <summary>
    /// 检查队伍是否已满
    /// </summary>
    public bool IsTeamFull()
    {
        return currentTeam.IsFull();
    }
    
    /// <summary>
    /// 清空队伍
    /// </summary>
    public void ClearTeam()
    {
        currentTeam.Clear();
        SaveTeamData();
        // -1 in place of a plant id tells listeners that the whole team was cleared.
        OnTeamChanged?.Invoke(-1, false);
    }
}
