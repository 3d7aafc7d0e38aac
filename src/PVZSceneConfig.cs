/*
 * Asset describing a lawn grid as separate lists of row y values and column x values, so any row
 * combines with any column. A cell's world position is the column's x and the row's y plus
 * cellOffset. The methods differ only in how they treat bad indexes: GetCellPosition throws, the
 * Try methods return false with Vector2.zero, and GetZombieSpawnPosition logs a warning and
 * returns Vector2.zero.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PVZSceneConfig", menuName = "PVZ场景/PVZSceneConfig")]
public class PVZSceneConfig : ScriptableObject
{
    [Header("网格行")]
    public List<RowInfo> rows = new List<RowInfo>();

    [Header("网格列")]
    public List<ColumnInfo> columns = new List<ColumnInfo>();

    //额外的偏移量
    public Vector2 cellOffset = Vector2.zero;
    public Vector2 cellSize = Vector2.one;

    [Tooltip("世界地图背景")] public Sprite background;
    public GameObject backgroundGameObject;//世界地图背景的游戏对象

    public Rect cancelRect = new Rect(0, 0, 100, 100);

    /// <summary>
    /// 一行网格的信息
    /// </summary>
    [System.Serializable]
    public class RowInfo
    {
        public string name;
        public float y;

        [Header("僵尸刷新配置")]
        [Tooltip("僵尸刷新的X坐标")]
        public float zombieSpawnX = 10f;

        /// <summary>
        /// 获取僵尸刷新位置
        /// </summary>
        public Vector2 GetZombieSpawnPosition()
        {
            // Uses the row's y unchanged and adds no cellOffset, so when the offset has a non-zero
            // y, spawn points are not level with offset cell positions.
            return new Vector2(zombieSpawnX, y);
        }
    }

    /// <summary>
    /// 一列网格的信息
    /// </summary>
    [System.Serializable]
    public class ColumnInfo
    {
        public string name;
        public float x;
    }

    /// <summary>
    /// 获取某个格子的位置
    /// </summary>
    public Vector2 GetCellPosition(int rowIndex, int columnIndex)
    {
        if (rowIndex < 0 || rowIndex >= rows.Count) throw new System.IndexOutOfRangeException($"rowIndex {rowIndex} out of range (0..{rows.Count - 1})");
        if (columnIndex < 0 || columnIndex >= columns.Count) throw new System.IndexOutOfRangeException($"columnIndex {columnIndex} out of range (0..{columns.Count - 1})");
        // Example: columns[2].x = 3, rows[1].y = -1 and cellOffset (0.5, 0.2) give (3.5, -0.8).
        return new Vector2(columns[columnIndex].x, rows[rowIndex].y) + cellOffset;
    }

    /// <summary>
    /// 尝试安全获取某个格子的位置。返回 false 并在 pos 返回 Vector2.zero 如果索引非法。
    /// </summary>
    public bool TryGetCellPosition(int rowIndex, int columnIndex, out Vector2 pos)
    {
        pos = Vector2.zero;
        if (rowIndex < 0 || rowIndex >= rows.Count) return false;
        if (columnIndex < 0 || columnIndex >= columns.Count) return false;
        pos = new Vector2(columns[columnIndex].x, rows[rowIndex].y) + cellOffset;
        return true;
    }

    /// <summary>
    /// 尝试安全获取某个格子的位置(不带Offfset)。返回 false 并在 pos 返回 Vector2.zero 如果索引非法。
    /// </summary>
    public bool TryGetCellPositionWithOutOffset(int rowIndex, int columnIndex, out Vector2 pos)
    {
        pos = Vector2.zero;
        if (rowIndex < 0 || rowIndex >= rows.Count) return false;
        if (columnIndex < 0 || columnIndex >= columns.Count) return false;
        // Same lookup as TryGetCellPosition without adding cellOffset, so the two results differ
        // by exactly that offset.
        pos = new Vector2(columns[columnIndex].x, rows[rowIndex].y);
        return true;
    }

    /// <summary>
    /// 获取某行的僵尸刷新坐标
    /// </summary>
    public Vector2 GetZombieSpawnPosition(int rowIndex)
    {
        if (rowIndex < 0 || rowIndex >= rows.Count)
        {
            Debug.LogWarning($"[PVZSceneConfig] 行索引 {rowIndex} 越界");
            // This Vector2.zero can't be told apart from a real spawn point at the origin;
            // TryGetZombieSpawnPosition reports failure separately.
            return Vector2.zero;
        }
        return rows[rowIndex].GetZombieSpawnPosition();
    }

    /// <summary>
    /// 尝试安全获取某行的僵尸刷新位置
    /// </summary>
    public bool TryGetZombieSpawnPosition(int rowIndex, out Vector2 pos)
    {
        pos = Vector2.zero;
        if (rowIndex < 0 || rowIndex >= rows.Count) return false;
        pos = rows[rowIndex].GetZombieSpawnPosition();
        return true;
    }
}
