/*
 * Serializable record of a saved run: world name, plane index, current cell coordinates, and start
 * and save times stored as strings.
 */
using System;

/// <summary>
/// 游戏进度存档数据
/// </summary>
[Serializable]
public class GameProgressData
{
    public string worldName;
    public int currentPlaneIndex;
    public int currentCellQ;
    public int currentCellR;
    // 游戏开始时间
    public string startTime;
    public string lastSaveTime;
}
