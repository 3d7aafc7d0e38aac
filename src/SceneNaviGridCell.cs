/*
 * Serializable hex-grid node holding its coordinate pair, the area finally assigned to it, an
 * optional preset or per-cell weighted candidates, runtime visited/unlocked/end flags, and a list
 * of coordinates it links to. Links are stored only in this cell's own list, so a connection from
 * A to B says nothing about B to A unless B's list holds it too.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 网格单元数据（用于编辑器）
/// </summary>
[System.Serializable]
public class SceneNaviGridCell
{
    [Header("网格坐标 (Axial Coordinates)")]
    public int q;
    public int r;

    [Header("最终区域（编辑后或填充后）")]
    public SceneNaviData sceneNaviData;

    [Header("应用的预设（如果设置，则按预设填充）")]
    public SceneNaviCellPreset appliedPreset;

    [Header("单格候选权重（可选，若 appliedPreset 不为空则忽略）")]
    public bool usePerCellWeights = false;
    public List<SceneNaviDataWeight> possibleSceneNaviDataWeights = new List<SceneNaviDataWeight>();

    [Header("运行时状态")]
    public bool isVisited;      // 是否已访问
    public bool isUnlocked;     // 是否已解锁（可访问）
    public bool isEndCell;      // 是否是终点格子

    [Header("连接关系")]
    public List<Vector2Int> connectedCells = new();

    public SceneNaviGridCell(int q, int r)
    {
        this.q = q;
        this.r = r;
    }

    public Vector2Int GetCoordinate() => new Vector2Int(q, r);

    public void AddConnection(int targetQ, int targetR)
    {
        Vector2Int connection = new Vector2Int(targetQ, targetR);
        // The linear Contains check keeps the list free of duplicates, so adding the same link
        // twice leaves one entry.
        if (!connectedCells.Contains(connection))
        {
            connectedCells.Add(connection);
        }
    }

    public void RemoveConnection(int targetQ, int targetR)
    {
        Vector2Int connection = new Vector2Int(targetQ, targetR);
        // Removing a link that is not present leaves the list unchanged.
        connectedCells.Remove(connection);
    }

    public bool IsConnectedTo(int targetQ, int targetR)
    {
        Vector2Int target = new Vector2Int(targetQ, targetR);
        return connectedCells.Contains(target);
    }
}
