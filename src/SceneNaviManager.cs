/*
 * Runs navigation across the hex grid of a world config. It keeps a dictionary from coordinate to
 * cell that Awake builds from the serialized config and InitWorld rebuilds after filling the grid,
 * resetting the flags and placing currentCell on the starting cell. Each accepted move through
 * UpdateMovingUplockedCells marks the target visited, then relocks every unvisited cell and
 * unlocks only the current cell's unvisited links, announcing the change through
 * SceneNaviEventHandler. GetRandomUnlockedCell picks a uniformly random candidate that is not to
 * the left of the current cell, either among unlocked cells or, in omni mode, among cells that a
 * breadth-first search can reach. Step changes are totalled in pendingStepChange and forwarded to
 * GameProgressManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SceneNaviManager : Singleton<SceneNaviManager>
{
    [Header("配置")]
    public SceneNaviWorldConfig worldConfig;

    [Header("当前状态")]
    public SceneNaviGridCell currentCell;

    private Dictionary<Vector2Int, SceneNaviGridCell> cellDict;
    /// <summary>
    /// Net total of step changes: AddSteps(3) followed by ReduceSteps(1) leaves 2 here until
    /// GetAndClearPendingStepChange reads it and sets it back to zero.
    /// </summary>
    private int pendingStepChange = 0; // 待处理的步数变化
    private int currentStepCount = 0;  // 当前剩余步数
    

    protected override void Awake()
    {
        base.Awake();
        InitializeCellDictionary();
    }
    
    public void SetStepCount(int count)
    {
        currentStepCount = count;
    }
    
    /// <summary>
    /// Only moves the pointer; visited and unlocked flags are not touched and no state event is
    /// raised.
    /// </summary>
    public void SetCurrentCellDirect(SceneNaviGridCell cell)
    {
        currentCell = cell;
    }
    
    private void InitializeCellDictionary()
    {
        cellDict = new Dictionary<Vector2Int, SceneNaviGridCell>();
        // With no config or no cell list the dictionary stays empty, so GetCell returns null for
        // every coordinate.
        if (worldConfig != null && worldConfig.gridCells != null)
        {
            foreach (var cell in worldConfig.gridCells)
            {
                // When a coordinate repeats in the list, the later cell overwrites the earlier
                // one.
                cellDict[cell.GetCoordinate()] = cell;
            }
        }
    }
    
    public void CleanupSceneNaviData()
    {
        worldConfig = null;
        currentCell = null;
        
        pendingStepChange = 0;

        // Once cleared, GetCell returns null for every coordinate until InitWorld rebuilds the
        // dictionary.
        cellDict.Clear();
    }

    public void InitWorld(SceneNaviWorldConfig config)
    {
        worldConfig = config;

        if (worldConfig == null)
        {
            Debug.LogError("WorldConfig is null!");
            return;
        }

        // 如果网格未初始化，先自动生成空网格
        if (worldConfig.gridCells == null || worldConfig.gridCells.Count == 0)
        {
            worldConfig.GenerateEmptyGrid();
        }

        // 生成网格并赋值 ScriptableObject
        worldConfig.RandomFillGrid();

        // Only visited and unlocked are cleared here; isEndCell and the connections are kept.
        ResetAllCellStates();

        // Rebuilt after filling because the config can differ from the one Awake indexed.
        InitializeCellDictionary();

        // 起始格子
        currentCell = worldConfig.GetCell(worldConfig.startingCell.x, worldConfig.startingCell.y);
        // The starting cell is not marked visited; if the lookup gives null, UpdateUnlockedCells
        // returns without unlocking anything.
        UpdateUnlockedCells();
    }
    
    // 步数变化相关方法
    public void AddSteps(int amount)
    {
        // The sign is not checked, so a negative amount here works like ReduceSteps.
        pendingStepChange += amount;
        GameProgressManager gameMgr = GameProgressManager.Instance;
        if (gameMgr != null)
        {
            gameMgr.AddSteps(amount);
        }
    }

    public void ReduceSteps(int amount)
    {
        pendingStepChange -= amount;
        GameProgressManager gameMgr = GameProgressManager.Instance;
        if (gameMgr != null)
        {
            gameMgr.ConsumeSteps(amount);
        }
    }

    // 仅防老代码
    public int GetAndClearPendingStepChange()
    {
        int result = pendingStepChange;
        pendingStepChange = 0;
        return result;
    }
    
    private void ResetAllCellStates()
    {
        foreach (var cell in worldConfig.gridCells)
        {
            cell.isVisited = false;
            cell.isUnlocked = false;
        }
    }
    
    public void UpdateMovingUplockedCells(SceneNaviGridCell cell)
    {
        // Only an unlocked, unvisited cell is accepted; otherwise a warning is logged and no state
        // changes.
        if (cell == null) return;
        
        if (cell.isVisited)
        {
            Debug.LogWarning($"Cell ({cell.q}, {cell.r}) has already been visited!");
            return;
        }

        if (!cell.isUnlocked)
        {
            Debug.LogWarning($"Cell ({cell.q}, {cell.r}) is locked!");
            return;
        }

        currentCell = cell;
        cell.isVisited = true;

        // 更新解锁状态
        UpdateUnlockedCells();
    }

    /// <summary>
    /// Only logs and raises the event; visited and unlocked flags are left to
    /// UpdateMovingUplockedCells.
    /// </summary>
    public void OnCellReached(SceneNaviGridCell cell)
    {
        if (cell == null) return;

        Debug.Log($"Moved to cell ({cell.q}, {cell.r}) - {cell.sceneNaviData?.name}");

        // 触发事件
        SceneNaviEventHandler.CallCellReached(cell);
    }

    private void UpdateUnlockedCells()
    {
        if (currentCell == null) return;

        // Unvisited cells are relocked before unlocking, so the unlocked set shrinks to the
        // current cell's direct links; visited cells keep whatever flag they had.
        foreach (var cell in worldConfig.gridCells)
        {
            if (!cell.isVisited)
            {
                cell.isUnlocked = false; // 先全部锁上
            }
        }

        foreach (var connection in currentCell.connectedCells)
        {
            // Links pointing to coordinates with no cell are ignored.
            var targetCell = GetCell(connection.x, connection.y);
            if (targetCell != null && !targetCell.isVisited)
            {
                targetCell.isUnlocked = true;
            }
        }
        
        SceneNaviEventHandler.CallUpdateAllCellStates();
    }

   

    /// <summary>
    /// 简化逻辑：
    /// 1. 无论怎么打乱格子顺序，只判断单格的 xIndex
    /// 2. 如果已经访问过 → 不作为候选
    /// 3. 如果当前模式是「单向移动」：
    ///    - 格子必须已经解锁
    ///    - xIndex < 当前格子的 xIndex → 不能作为候选
    ///    - xIndex >= 当前格子的 xIndex → 候选
    /// 4. 如果当前模式是「全图移动」（由技能触发）：
    ///    - xIndex < 当前格子的 xIndex → 不能作为候选
    ///    - 其余格子用「判定伪代码解锁」BFS 判定是否可达（见 IsFuturePossibleFromCurrent）
    /// </summary>
    public SceneNaviGridCell GetRandomUnlockedCell()
    {
        if (currentCell == null)
        {
            Debug.LogError("[GetRandomUnlockedCell] currentCell 为 null");
            return null;
        }

        Debug.Log($"[GetRandomUnlockedCell] === 开始查找随机格子 ===");
        Debug.Log($"[GetRandomUnlockedCell] 当前位置: ({currentCell.q}, {currentCell.r}), isVisited={currentCell.isVisited}");

        SceneNaviGridCell startCell = worldConfig.GetCell(worldConfig.startingCell.x, worldConfig.startingCell.y);
        if (startCell != null)
        {
            Debug.Log($"[GetRandomUnlockedCell] 出生点 ({startCell.q}, {startCell.r}) isVisited={startCell.isVisited}");
        }

        List<SceneNaviGridCell> availableCells = new List<SceneNaviGridCell>();

        // xIndex is the horizontal position of a cell: (2, 3) gives 2 + 1.5 = 3.5, and (4, -1)
        // also gives 3.5, so those two share a column.
        float baseXIndex = currentCell.q + 0.5f * currentCell.r;
        // A single handler returning true is enough to switch to omni mode.
        bool isOmniMove = SceneNaviEventHandler.CallCheckOmniMoveIntercept();

        Debug.Log($"[GetRandomUnlockedCell] 全图移动模式: {isOmniMove}, baseXIndex={baseXIndex}");

        foreach (var cell in worldConfig.gridCells)
        {
            float xIndex = cell.q + 0.5f * cell.r;
            string cellInfo = $"格子({cell.q},{cell.r}) xIndex={xIndex:F2} visited={cell.isVisited} unlocked={cell.isUnlocked}";

            // 1) 已经访问过的单格肯定不要
            if (cell.isVisited)
            {
                Debug.Log($"[GetRandomUnlockedCell] {cellInfo} -> 已访问，跳过");
                continue;
            }

            if (isOmniMove)
            {
                // 2) 全图移动：格子本身还没访问，再满足「从当前位置通过
                //    "未访问 + xIndex >= 起点 xIndex" 的路径可以到达这一格」
                if (xIndex + 0.0001f < baseXIndex)
                {
                    Debug.Log($"[GetRandomUnlockedCell] {cellInfo} -> 在左侧 (targetX={xIndex:F2} < baseX={baseXIndex:F2})，跳过");
                    continue;
                }

                // This runs one breadth-first search per remaining candidate, so the cost grows
                // roughly with the square of the cell count.
                if (!IsFuturePossibleFromCurrent(currentCell, cell, baseXIndex))
                {
                    Debug.Log($"[GetRandomUnlockedCell] {cellInfo} -> 不可达，跳过");
                    continue;
                }

                Debug.Log($"[GetRandomUnlockedCell] {cellInfo} -> 可达，加入候选 ✓");
                availableCells.Add(cell);
                continue;
            }

            // 3) 非全图移动：格子必须已经解锁
            if (!cell.isUnlocked)
            {
                continue;
            }

            // 4) 只允许 xIndex >= baseXIndex 的格子
            if (xIndex + 0.0001f < baseXIndex)
            {
                Debug.Log($"[GetRandomUnlockedCell] {cellInfo} -> 已解锁但在左侧，跳过");
                continue;
            }

            Debug.Log($"[GetRandomUnlockedCell] {cellInfo} -> 已解锁且在右侧，加入候选 ✓");
            availableCells.Add(cell);
        }

        Debug.Log($"[GetRandomUnlockedCell] 候选格子总数: {availableCells.Count}");

        if (availableCells.Count == 0)
        {
            Debug.LogWarning($"[GetRandomUnlockedCell] 没有可用的候选格子！");
            return null;
        }

        // The integer overload excludes its maximum, so every index from 0 to Count-1 is equally
        // likely; candidate weights play no part here.
        int randomIndex = UnityEngine.Random.Range(0, availableCells.Count);
        var selected = availableCells[randomIndex];
        Debug.Log($"[GetRandomUnlockedCell] 随机选择第 {randomIndex} 个: ({selected.q}, {selected.r}) xIndex={selected.q + 0.5f * selected.r:F2}");
        Debug.Log($"[GetRandomUnlockedCell] === 查找完成 ===");
        return selected;
    }

    /// <summary>
    /// 「判定伪代码解锁」：从 current 出发做 BFS，
    /// - xIndex >= 起点 xIndex（任何路径都不会往 xIndex 更小的格子跳）
    /// - 每一步 xIndex 不减少，且变化不超过 1（⇒ 只允许同列或一格一格往右走）
    /// - 路径中间不能经过已访问的格子
    /// - 只要路径可以最终落到 targetCell 上，就返回 true
    /// </summary>
    private bool IsFuturePossibleFromCurrent(SceneNaviGridCell current, SceneNaviGridCell target, float baseXIndex)
    {
        if (current == null || target == null) return false;

        // 作为候选的「终点格子」本身在起点左侧，就不考虑
        if (target.q + 0.5f * target.r + 0.0001f < baseXIndex) return false;

        var visited = new System.Collections.Generic.HashSet<Vector2Int>();
        var queue = new System.Collections.Generic.Queue<Vector2Int>();

        Vector2Int start = current.GetCoordinate();
        Vector2Int goal = target.GetCoordinate();

        queue.Enqueue(start);
        // The start is marked as seen so the search never enqueues it again.
        visited.Add(start);

        while (queue.Count > 0)
        {
            var currentCoord = queue.Dequeue();
            var cell = GetCell(currentCoord.x, currentCoord.y);
            // Queued coordinates with no cell contribute no neighbours.
            if (cell == null) continue;

            // 当前格子自身的 xIndex
            float minXIndexHere = cell.q + 0.5f * cell.r;
            foreach (var neighborCoord in cell.connectedCells)
            {
                if (visited.Contains(neighborCoord)) continue;

                var neighborCell = GetCell(neighborCoord.x, neighborCoord.y);
                if (neighborCell == null) continue;

                float neighborXIndex = neighborCell.q + 0.5f * neighborCell.r;

                // 1) xIndex >= 起点 (baseXIndex)
                if (neighborXIndex + 0.0001f < baseXIndex) continue;

                // 2) xIndex < 当前格子的 xIndex 不行（禁止往左走）
                if (neighborXIndex + 0.0001f < minXIndexHere) continue;

                // 3) xIndex 变化不能超过 1
                if (Mathf.Abs(neighborXIndex - minXIndexHere) > 1.0001f) continue;

                // 除了终点格子，其他已访问的格子不能作为有效路径
                if (neighborCell.isVisited && neighborCoord != goal) continue;
    
                // 只要能落到 goal（targetCell）就说明可达
                if (neighborCoord.x == goal.x && neighborCoord.y == goal.y)
                    return true;
                if (!neighborCell.isVisited)
                {
                    // Marking on enqueue lets each coordinate enter the queue at most once.
                    visited.Add(neighborCoord);
                    queue.Enqueue(neighborCoord);
                }
            }
        }

        // The queue ran out without any path ending on the target.
        return false;
    }

    public SceneNaviGridCell GetCell(int q, int r)
    {
        Vector2Int key = new Vector2Int(q, r);
        // A coordinate absent from the dictionary yields null rather than an exception.
        if (!cellDict.ContainsKey(key))
        {
            return null;
        }
        return cellDict[key];
    }

    public SceneNaviGridCell GetCurrentCell()
    {
        return currentCell;
    }
}
