using UnityEngine;

/// <summary>
/// 初始角色数据
/// </summary>
[CreateAssetMenu(fileName = "TemporaryPlayerInfo", menuName = "玩家数据/TemporaryPlayerInfo", order = 1)]
public class TemporaryPlayerInfo : ScriptableObject
{
    /// <summary>
    /// 游戏世界数据
    /// </summary>
    public WorldConfig selectedWorld;
    
    /// <summary>
    /// 游戏难度数据
    /// </summary>
    public DifficultyOption selectedDifficulty;
    
    /// <summary>
    /// 数据清空
    /// </summary>
    public void Clear()
    {
        // Clearing drops both choices, so a run must pick a world and difficulty again.
        selectedWorld = null;
        selectedDifficulty = null;
    }
}
