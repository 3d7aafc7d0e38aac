/*
 * Pairs a row and column with the object planted there; the cell counts as occupied exactly while
 * plantedObject is non-null.
 */
using UnityEngine;

/// <summary>
/// 网格格子（记录行列及种植的对象）
/// </summary>
[System.Serializable]
public class GridCell
{
    public int row;
    public int column;
    public GameObject plantedObject;   // 格子上种植的对象

    /// <summary>
    /// 格子是否已被占用
    /// </summary>
    public bool isOccupied => plantedObject != null;

    public GridCell(int row, int column)
    {
        this.row = row;
        this.column = column;
        plantedObject = null;
    }
}
