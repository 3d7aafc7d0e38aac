/*
 * ScriptableObject asset that stores a hex world map as a flat list of cells keyed by axial (q,
 * r), plus references to the battle and zombie spawn configs. GenerateEmptyGrid builds a
 * rectangular block of cells and links each one to the neighbors that exist. RandomFillGrid then
 * writes sceneNaviData into cells: fixed presets copy their data, while weighted presets and
 * per-cell weights are drawn either independently per cell or, with useQuotaBasedDistribution,
 * from a shuffled pool whose counts follow the weights. GetCellRuntimeData reports which cells
 * already know their data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[CreateAssetMenu(fileName = "SceneNaviWorldConfig", menuName = "SceneNavi/World Config")]
public class SceneNaviWorldConfig : ScriptableObject
{
    [Header("战斗场景配置")]
    [Tooltip("关联的PVZ场景配置")]
    public PVZSceneConfig pvzSceneConfig;
    
    [Tooltip("大世界僵尸刷新配置")]
    public WorldZombieSpawnConfig zombieSpawnConfig;
    
    [Header("世界网格配置")]
    [Tooltip("网格的列数")]
    public int gridColumns = 7;
    [Tooltip("网格的行数")]
    public int gridRows = 10;
    
    /// <summary>
    /// With the default 7 columns, q 3 is the middle column of row 0.
    /// </summary>
    [Header("初始区域")]
    [Tooltip("初始区域的坐标 (q, r)")]
    public Vector2Int startingCell = new Vector2Int(3, 0);
    
    /// <summary>
    /// GetCell searches this list linearly and returns the first match; SetCell keeps one entry per
    /// (q, r) by replacing matches.
    /// </summary>
    [Header("网格数据")]
    [Tooltip("所有网格格子的数据")]
    public List<SceneNaviGridCell> gridCells = new List<SceneNaviGridCell>();
    
    [Header("分布均匀度设置")]
    [Tooltip("是否启用全局配额分配（更均匀的分布）")]
    public bool useQuotaBasedDistribution = true;
    
    /// <summary>
    /// This is the fraction of each quota that can be randomly added or removed in
    /// AssignDataWithQuota; 0.1 on a quota of 9 rounds to a spread of ±1.
    /// </summary>
    [Tooltip("允许的偏差比例(0-1)，0表示严格按权重，1表示完全随机")]
    [Range(0f, 0.3f)]
    public float distributionVariance = 0.1f;
    
    /// <summary>
    /// 获取关联的PVZ场景配置
    /// </summary>
    public PVZSceneConfig GetPVZSceneConfig()
    {
        return pvzSceneConfig;
    }
    
    /// <summary>
    /// 获取大世界僵尸刷新配置
    /// </summary>
    public WorldZombieSpawnConfig GetZombieSpawnConfig()
    {
        return zombieSpawnConfig;
    }
    
    /// <summary>
    /// 获取指定坐标的网格数据
    /// </summary>
    public SceneNaviGridCell GetCell(int q, int r)
    {
        // Returns null when no cell has these coordinates, which GenerateDefaultConnections treats
        // as having no neighbor there.
        return gridCells.Find(cell => cell.q == q && cell.r == r);
    }
    
    /// <summary>
    /// 设置或添加网格格子
    /// </summary>
    public void SetCell(SceneNaviGridCell cell)
    {
        var existing = GetCell(cell.q, cell.r);
        if (existing != null)
        {
            // The old entry is removed and the new one appended, so a replaced cell moves to the
            // end of the list.
            gridCells.Remove(existing);
        }
        gridCells.Add(cell);
    }
    
    /// <summary>
    /// 删除指定坐标的格子
    /// </summary>
    public void RemoveCell(int q, int r)
    {
        var cell = GetCell(q, r);
        if (cell != null)
        {
            gridCells.Remove(cell);
        }
    }
    
    /// <summary>
    /// 从权重列表中概率随机选择一个场景数据
    /// </summary>
    public SceneNaviData GetRandomSceneNaviDataFromList(List<SceneNaviDataWeight> dataWeights)
    {
        // A null or empty list yields null.
        if (dataWeights == null || dataWeights.Count == 0)
        {
            return null;
        }
        
        float totalWeight = 0f;
        foreach (var dw in dataWeights)
        {
            // Negative weights count as zero here and in the cumulative walk below.
            totalWeight += Mathf.Max(0, dw.weight);
        }
        // When every weight is zero or negative, the first non-null data is returned without any
        // randomness.
        if (totalWeight <= 0)
        {
            foreach (var dw in dataWeights)
            {
                if (dw.sceneNaviData != null) return dw.sceneNaviData;
            }
            return null;
        }
        
        // The float Random.Range gives a value in [0, totalWeight]. With weights 1 and 3 it lies
        // in [0, 4]: values up to 1 pick the first entry and the rest pick the second.
        float randomValue = UnityEngine.Random.Range(0, totalWeight);
        float currentWeight = 0f;
        foreach (var dw in dataWeights)
        {
            currentWeight += Mathf.Max(0, dw.weight);
            if (randomValue <= currentWeight)
            {
                return dw.sceneNaviData;
            }
        }
        
        // 兜底返回第一个非空数据
        foreach (var dw in dataWeights)
        {
            if (dw.sceneNaviData != null) return dw.sceneNaviData;
        }
        return null;
    }
    
    /// <summary>
    /// 随机填充整个网格（支持配额分配）
    /// </summary>
    public void RandomFillGrid()
    {
        // The flag chooses between one quota pool per group and an independent draw per cell.
        if (useQuotaBasedDistribution)
        {
            RandomFillGridWithQuota();
        }
        else
        {
            RandomFillGridLegacy();
        }
    }
    
    /// <summary>
    /// 旧版随机填充（独立随机）
    /// </summary>
    private void RandomFillGridLegacy()
    {
        // A cell with no preset and no usable per-cell weights keeps its existing sceneNaviData,
        // as does a cell whose preset mode is neither Fixed nor Weight.
        foreach (var cell in gridCells)
        {
            if (cell.appliedPreset != null)
            {
                var preset = cell.appliedPreset;
                if (preset.mode == CellPresetMode.Fixed)
                {
                    cell.sceneNaviData = preset.fixedSceneNaviData;
                    continue;
                }
                else if (preset.mode == CellPresetMode.Weight)
                {
                    // Each weighted cell draws on its own, so nothing stops many cells of one
                    // preset from landing on the same data.
                    cell.sceneNaviData = GetRandomSceneNaviDataFromList(preset.weights);
                    continue;
                }
            }
            else if (cell.usePerCellWeights && cell.possibleSceneNaviDataWeights != null && cell.possibleSceneNaviDataWeights.Count > 0)
            {
                cell.sceneNaviData = GetRandomSceneNaviDataFromList(cell.possibleSceneNaviDataWeights);
                continue;
            }
        }
    }
    
    /// <summary>
    /// 新版配额随机填充（确保更均匀的分布）
    /// </summary>
    private void RandomFillGridWithQuota()
    {
        // 1. 收集固定分配的格子
        var fixedCells = new List<SceneNaviGridCell>();
        
        // 2. 按预设分组收集非固定模式的格子
        var presetGroups = new Dictionary<SceneNaviCellPreset, List<SceneNaviGridCell>>();
        
        // 3. 收集自定义权重的格子
        var customWeightCells = new List<SceneNaviGridCell>();
        
        // 分类所有格子
        foreach (var cell in gridCells)
        {
            // Non-Fixed presets are grouped by preset reference, so all cells sharing one preset
            // asset draw from one pool, and any non-Fixed mode is handled as weighted. Cells with
            // neither a preset nor usable per-cell weights join no list and keep their data.
            if (cell.appliedPreset != null)
            {
                if (cell.appliedPreset.mode == CellPresetMode.Fixed)
                {
                    fixedCells.Add(cell);
                    continue;
                }
                else
                {
                    if (!presetGroups.ContainsKey(cell.appliedPreset))
                    {
                        presetGroups[cell.appliedPreset] = new List<SceneNaviGridCell>();
                    }
                    presetGroups[cell.appliedPreset].Add(cell);
                    continue;
                }
            }
            else if (cell.usePerCellWeights && cell.possibleSceneNaviDataWeights != null && cell.possibleSceneNaviDataWeights.Count > 0)
            {
                customWeightCells.Add(cell);
                continue;
            }
        }
        
        // 处理固定格子
        foreach (var cell in fixedCells)
        {
            cell.sceneNaviData = cell.appliedPreset.fixedSceneNaviData;
        }
        
        // 处理预设组（基于配额的分配）
        foreach (var kvp in presetGroups)
        {
            var preset = kvp.Key;
            var cellsInGroup = kvp.Value;
            // Each pool is sized to its own group's cell count, so groups do not affect each
            // other's proportions.
            AssignDataWithQuota(cellsInGroup, preset.weights);
        }
        
        // 处理自定义权重组
        if (customWeightCells.Count > 0)
        {
            // 为自定义权重格子创建虚拟权重（基于它们各自的权重）
            var combinedWeights = MergePerCellWeights(customWeightCells);
            // All custom-weight cells share one merged pool, so a cell can receive data that only
            // another cell listed.
            AssignDataWithQuota(customWeightCells, combinedWeights);
        }
    }
    
    /// <summary>
    /// 基于配额分配数据（核心算法）
    /// </summary>
    private void AssignDataWithQuota(List<SceneNaviGridCell> cells, List<SceneNaviDataWeight> weights)
    {
        // Nothing is written on empty input, so the cells keep their previous data.
        if (cells == null || cells.Count == 0 || weights == null || weights.Count == 0)
        {
            return;
        }
        
        // 1. 计算总权重（用于归一化）
        float totalWeight = 0f;
        var validWeights = new List<SceneNaviDataWeight>();
        foreach (var dw in weights)
        {
            // Entries with null data or a non-positive weight are excluded from both the quotas
            // and the fallback pick.
            if (dw.sceneNaviData != null && dw.weight > 0)
            {
                totalWeight += dw.weight;
                validWeights.Add(dw);
            }
        }
        
        if (totalWeight <= 0 || validWeights.Count == 0)
        {
            Debug.LogWarning("没有有效的权重配置");
            return;
        }
        
        // 2. 计算每种数据的理想配额
        var quotas = new Dictionary<SceneNaviData, int>();
        foreach (var dw in validWeights)
        {
            float idealRatio = dw.weight / totalWeight;
            // Example with 12 cells and weights 9 and 3: the ratios 0.75 and 0.25 give base quotas
            // 9 and 3. The variance 0.1 gives RoundToInt(0.9)=1 and RoundToInt(0.3)=0, so the
            // first quota becomes 8, 9 or 10 and the second stays 3.
            int baseQuota = Mathf.RoundToInt(cells.Count * idealRatio);
            
            // 加入随机偏差（控制均匀度）
            int maxVariance = Mathf.RoundToInt(baseQuota * distributionVariance);
            baseQuota += UnityEngine.Random.Range(-maxVariance, maxVariance + 1);
            // The clamp keeps a negative offset from producing a negative count.
            baseQuota = Mathf.Max(0, baseQuota);
            
            quotas[dw.sceneNaviData] = baseQuota;
        }
        
        // 3. 调整配额，确保总和等于格子数
        AdjustQuotasToMatchTotal(quotas, cells.Count);
        
        // 4. 创建数据池
        var dataPool = new List<SceneNaviData>();
        // The pool repeats each key by its quota in consecutive runs; the shuffle after it spreads
        // those runs across the cells.
        foreach (var kvp in quotas)
        {
            for (int i = 0; i < kvp.Value; i++)
            {
                dataPool.Add(kvp.Key);
            }
        }
        
        // 5. 随机打乱数据池
        ShuffleList(dataPool);
        
        // 6. 分配给格子
        for (int i = 0; i < cells.Count; i++)
        {
            // The fallback picks uniformly among valid entries and ignores their weights.
            if (i < dataPool.Count)
            {
                cells[i].sceneNaviData = dataPool[i];
            }
            else
            {
                // 如果数据不够，随机选择
                cells[i].sceneNaviData = validWeights[UnityEngine.Random.Range(0, validWeights.Count)].sceneNaviData;
            }
        }
        
        Debug.Log($"配额分配完成: 总格子{cells.Count}, 数据池{dataPool.Count}, 配额详情: {string.Join(", ", quotas.Select(k => $"{k.Key.name}={k.Value}"))}");
    }
    
    /// <summary>
    /// 调整配额总和以匹配目标数量
    /// </summary>
    private void AdjustQuotasToMatchTotal(Dictionary<SceneNaviData, int> quotas, int targetTotal)
    {
        // The random offsets in AssignDataWithQuota usually leave the sum off by a few, and this
        // corrects it; in the 12-cell example, quotas of 10 and 3 sum to 13, which is one over.
        int currentTotal = quotas.Values.Sum();
        int difference = targetTotal - currentTotal;
        
        if (difference == 0) return;
        
        // 分配剩余的额度
        var keys = quotas.Keys.ToList();
        if (difference > 0)
        {
            // 缺少，随机增加
            for (int i = 0; i < difference; i++)
            {
                // A shortfall is filled one unit at a time on uniformly chosen keys, regardless of
                // weight.
                var randomKey = keys[UnityEngine.Random.Range(0, keys.Count)];
                quotas[randomKey]++;
            }
        }
        else
        {
            // 超出，减少配额最高的
            difference = -difference;
            for (int i = 0; i < difference; i++)
            {
                // A surplus is removed one unit at a time from the current largest quota, and the
                // strict comparison lets the earliest key win ties; 10 and 3 become 9 and 3.
                var maxKey = keys[0];
                foreach (var key in keys)
                {
                    if (quotas[key] > quotas[maxKey])
                        maxKey = key;
                }
                if (quotas[maxKey] > 0)
                    quotas[maxKey]--;
            }
        }
    }
    
    /// <summary>
    /// 合并每个格子的自定义权重
    /// </summary>
    private List<SceneNaviDataWeight> MergePerCellWeights(List<SceneNaviGridCell> cells)
    {
        // Weights for the same data are summed across all cells, so data listed by many cells
        // gains share, and cell order does not matter.
        var dataWeights = new Dictionary<SceneNaviData, float>();
        
        foreach (var cell in cells)
        {
            if (cell.possibleSceneNaviDataWeights != null)
            {
                foreach (var dw in cell.possibleSceneNaviDataWeights)
                {
                    if (dw.sceneNaviData == null) continue;
                    if (!dataWeights.ContainsKey(dw.sceneNaviData))
                        dataWeights[dw.sceneNaviData] = 0;
                    dataWeights[dw.sceneNaviData] += dw.weight;
                }
            }
        }
        
        // 归一化权重
        float totalWeight = dataWeights.Values.Sum();
        var result = new List<SceneNaviDataWeight>();
        foreach (var kvp in dataWeights)
        {
            // Shares are rescaled to total 100. For example, cells listing A=1, B=1 and A=2 merge
            // to A=3, B=1, giving 75 and 25; AssignDataWithQuota only uses the ratios.
            result.Add(new SceneNaviDataWeight
            {
                sceneNaviData = kvp.Key,
                weight = (kvp.Value / totalWeight) * 100
            });
        }
        
        return result;
    }
    
    /// <summary>
    /// Fisher-Yates 洗牌算法
    /// </summary>
    private void ShuffleList<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            // The integer Random.Range excludes its maximum, so j falls in [0, i], which gives
            // every ordering the same chance.
            int j = UnityEngine.Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }
    
    /// <summary>
    /// 获取格子的实际场景数据
    /// </summary>
    public SceneNaviData GetCellRuntimeData(SceneNaviGridCell cell)
    {
        if (cell == null) return null;
        
        // 有预设的，返回预设应用后的数据
        if (cell.appliedPreset != null)
        {
            // Fixed presets are known without a fill. Weighted presets and per-cell weights only
            // get data from RandomFillGrid, so null here means the fill decides. Cells with
            // neither return whatever data was set on them directly.
            if (cell.appliedPreset.mode == CellPresetMode.Fixed)
            {
                return cell.appliedPreset.fixedSceneNaviData;
            }
            // 非固定模式的格子没有运行时数据，需要通过配额分配
            return null;
        }
        
        // 有自定义权重的，返回null（需要通过配额分配）
        if (cell.usePerCellWeights && cell.possibleSceneNaviDataWeights != null && cell.possibleSceneNaviDataWeights.Count > 0)
        {
            return null;
        }
        
        // 否则返回格子上已有的数据
        return cell.sceneNaviData;
    }
    
    /// <summary>
    /// 生成默认的六边形连接（自动创建相邻连接）
    /// </summary>
    public void GenerateDefaultConnections()
    {
        // axial六边形邻居方向（qrs系统）
        // q + dq, r + dr, s = -q-r+dq+dr
        // dq, dr, ds = -dq-dr
        var directions = new Vector2Int[]
        {
            new Vector2Int(1, 0),    // 右
            new Vector2Int(1, -1),   // 右下
            new Vector2Int(0, -1),   // 下
            new Vector2Int(-1, 0),   // 左
            new Vector2Int(-1, 1),   // 左上
            new Vector2Int(0, 1)     // 上
        };
        
        // Every cell's links are cleared first, so links added by hand are lost.
        foreach (var cell in gridCells)
        {
            cell.connectedCells.Clear();
            
            // Each offset keeps dq + dr + ds = 0, so these are the six axial hex neighbors; edge
            // cells find fewer than six existing neighbors.
            foreach (var dir in directions)
            {
                int neighborQ = cell.q + dir.x;
                int neighborR = cell.r + dir.y;
                
                // 检查邻居是否存在
                if (GetCell(neighborQ, neighborR) != null)
                {
                    // Both cells of a neighboring pair are visited, so each one records its own
                    // link to the other.
                    cell.AddConnection(neighborQ, neighborR);
                }
            }
        }
    }
    
    /// <summary>
    /// 生成空网格
    /// </summary>
    public void GenerateEmptyGrid()
    {
        // This clears all existing cells, including their presets and assigned data.
        gridCells.Clear();
        
        // The loops produce gridRows × gridColumns cells with q in [0, gridColumns) and r in [0,
        // gridRows); the defaults give 70 cells, with q 0–6 and r 0–9.
        for (int r = 0; r < gridRows; r++)
        {
            for (int q = 0; q < gridColumns; q++)
            {
                var cell = new SceneNaviGridCell(q, r);
                gridCells.Add(cell);
            }
        }
        
        // Linking runs only after the whole list is built, because GetCell can find a neighbor
        // only among cells already in gridCells.
        GenerateDefaultConnections();
    }
}
