/*
 * Adds, removes, removes all, or repairs curios through CurioManager. ApplyEffect sends Gain with
 * the probabilistic flag to ApplyProbabilisticGain and everything else to
 * ApplyDeterministicEffect. Both build candidates through GetFilteredCandidates, draw distinct
 * curios with SelectRandom, and hand them to CurioManager. In probabilistic mode a roll against
 * positiveProbability picks the positive or negative pool, or nothing, with optional fallback to
 * the other pool when the chosen one is empty. The generator is seeded from SeedManager using the
 * currently available curio names when a SeedManager exists, otherwise unseeded.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[CreateAssetMenuAttribute(fileName = "DirectCurioModificationSO", menuName = "效果/Direct Curio Modification")]
public class DirectCurioModificationSO : EffectComponentSO
{
    public enum ModType
    {
        Gain,           // 获得
        Lose,           // 失去（随机移除指定数量）
        LoseAll,        // 失去全部
        Repair          // 修复破损
    }

    public enum ProbSelectionMode
    {
        PositiveVsNegative,  // 正/负各 p0 概率
        PositiveOrNothing    // 正 p0，空 1-p0
    }

    [Header("行为模式")]
    public ModType modificationType = ModType.Gain;

    /// <summary>
    /// Upper bound on how many curios are affected; it is capped by the candidate count and ignored
    /// by LoseAll.
    /// </summary>
    [Min(1)] public int count = 1;

    [Header("效果展示")]
    public CurioEffectEvent.EffectMode effectMode = CurioEffectEvent.EffectMode.Unified;

    [Header("筛选条件")]
    public bool filterByType = false;
    public CurioType specificType = CurioType.Positive;

    [Header("属性筛选")]
    public bool filterByAttribute = false;
    /// <summary>
    /// Has effect only together with filterByAttribute. Both must be true to keep just curios whose
    /// attribute has isGuGuaZhong set.
    /// </summary>
    public bool requireIsGuGuaZhong = false;

    [Header("概率模式 (仅对 Gain 生效)")]
    public bool enableProbabilisticMode = false;
    [Tooltip("正面奇物的概率。另一个选项的概率自动为 1 - positiveProbability")]
    [Range(0f, 1f)]
    public float positiveProbability = 0.6f;
    /// <summary>
    /// PositiveVsNegative: roll &lt; p gives Positive, else Negative. PositiveOrNothing: roll &lt;
    /// p gives Positive, else nothing is granted.
    /// </summary>
    public ProbSelectionMode probSelectionMode = ProbSelectionMode.PositiveVsNegative;
    /// <summary>
    /// Never consulted for PositiveOrNothing's empty outcome, because that branch returns before
    /// any candidates are built.
    /// </summary>
    public bool allowFallbackToOtherPool;

    [Header("随机设置")]
    public string seedKey = "DirectCurioModification";
    public bool verbose = true;

    public override void ApplyEffect()
    {
        CurioManager cm = CurioManager.Instance;
        if (cm == null)
        {
            Debug.LogError("[DirectCurioModification] CurioManager.Instance 为空");
            return;
        }

        // 概率模式（仅 Gain）
        if (modificationType == ModType.Gain && enableProbabilisticMode)
        {
            // This path ignores filterByType and specificType, since the roll decides the type.
            ApplyProbabilisticGain(cm);
            return;
        }

        // 确定型修改
        ApplyDeterministicEffect(cm);
    }

    /// <summary>
    /// 概率性 Gain：按概率选择池，然后从该池随机挑選
    /// </summary>
    private void ApplyProbabilisticGain(CurioManager cm)
    {
        System.Random rng = CreateRandom(cm);

        // 裁决实际目标池
        float roll = (float)rng.NextDouble();
        CurioType? resolvedTargetType = null;
        
        // With positiveProbability 0.6, a roll of 0.42 gives Positive and 0.75 gives Negative (or
        // nothing in PositiveOrNothing). NextDouble lies in [0,1), so p = 0 never picks Positive
        // and p = 1 always does.
        if (probSelectionMode == ProbSelectionMode.PositiveVsNegative)
        {
            resolvedTargetType = (roll < positiveProbability) 
                ? CurioType.Positive 
                : CurioType.Negative;
        }
        else // PositiveOrNothing
        {
            if (roll < positiveProbability)
            {
                resolvedTargetType = CurioType.Positive;
            }
            else
            {
                if (verbose)
                {
                    Debug.Log($"[DirectCurioModification] 概率判定：无结果 (roll={roll:F3} >= {positiveProbability:F3})");
                }
                return;
            }
        }

        // 获取候选池
        List<CurioSO> candidates = GetFilteredCandidates(cm, ModType.Gain, resolvedTargetType.Value, true);

        // 回退机制
        if (candidates.Count == 0 && allowFallbackToOtherPool)
        {
            // The fallback flips the type and rebuilds with the same filters, once only. If both
            // pools are empty, the method stops below.
            CurioType fallbackType = resolvedTargetType.Value == CurioType.Positive 
                ? CurioType.Negative 
                : CurioType.Positive;
            
            candidates = GetFilteredCandidates(cm, ModType.Gain, fallbackType, true);
            
            if (verbose && candidates.Count > 0)
            {
                Debug.Log($"[DirectCurioModification] 目标池 {resolvedTargetType} 为空，回退到 {fallbackType}");
            }
        }

        if (candidates.Count == 0)
        {
            if (verbose)
            {
                Debug.Log($"[DirectCurioModification] 概率模式：无可用奇物");
            }
            return;
        }

        // 直接从候选池随机选择
        int selectCount = Mathf.Min(count, candidates.Count);
        List<CurioSO> selected = SelectRandom(candidates, selectCount, rng);

        if (verbose)
        {
            Debug.Log($"[DirectCurioModification] 概率模式获得 {resolvedTargetType} 奇物 (roll={roll:F3}): " +
                      string.Join(", ", selected.Select(c => c.CurioName)));
        }

        cm.AddCuriosToPlayer(selected, effectMode);
    }

    /// <summary>
    /// 确定型修改
    /// </summary>
    private void ApplyDeterministicEffect(CurioManager cm)
    {
        // filterByType decides whether specificType narrows the pool. Repair ignores the type
        // entirely, because GetFilteredCandidates does not use it for that mode.
        List<CurioSO> pool = GetFilteredCandidates(cm, modificationType, specificType, filterByType);

        if (pool.Count == 0)
        {
            if (verbose)
            {
                Debug.Log($"[DirectCurioModification] 筛选后无可用奇物 (Type: {modificationType})");
            }
            return;
        }

        // LoseAll 特殊处理
        if (modificationType == ModType.LoseAll)
        {
            // LoseAll removes the whole filtered pool, so with filterByType set only the player's
            // curios of that type go. count is not used here.
            if (verbose)
            {
                Debug.Log($"[DirectCurioModification] 移除所有奇物 ({pool.Count}个): " + 
                          string.Join(", ", pool.Select(c => c.CurioName)));
            }
            cm.RemoveCuriosFromPlayer(pool, effectMode);
            return;
        }

        // 其他模式：随机选择
        System.Random rng = CreateRandom(cm);
        // count 3 with 2 candidates affects both.
        int selectCount = Mathf.Min(count, pool.Count);
        List<CurioSO> selected = SelectRandom(pool, selectCount, rng);

        // Reached only when count is 0 or less (possible if set from code), which makes
        // SelectRandom return nothing.
        if (selected.Count == 0)
        {
            if (verbose)
            {
                Debug.Log("[DirectCurioModification] 未选中任何奇物");
            }
            return;
        }

        // 执行相应的修改
        ExecuteModification(cm, selected);
    }

    /// <summary>
    /// 获取过滤后的候选池（统一方法）
    /// </summary>
    private List<CurioSO> GetFilteredCandidates(CurioManager cm, ModType modType, CurioType curioType, bool useTypeFilter)
    {
        List<CurioSO> sourcePool;

        // 根据修改类型获取基础池
        switch (modType)
        {
            case ModType.Gain:
                // The type filter is delegated to the manager's overloads. Gain draws from the
                // available curios; Lose and LoseAll draw from the player's curios.
                sourcePool = useTypeFilter ? cm.GetAvailableCurios(curioType) : cm.GetAvailableCurios();
                break;

            case ModType.Repair:
                sourcePool = cm.GetRepairableCurios();
                break;

            case ModType.Lose:
            case ModType.LoseAll:
                sourcePool = useTypeFilter ? cm.GetPlayerCurios(curioType) : cm.GetPlayerCurios();
                break;

            // Catches values outside the four declared members and returns an empty pool.
            default:
                return new List<CurioSO>();
        }

        if (sourcePool == null || sourcePool.Count == 0)
        {
            return new List<CurioSO>();
        }

        // Gain 模式下过滤掉不可随机抽取的奇物
        if (modType == ModType.Gain)
        {
            int originalCount = sourcePool.Count;
            // Only Gain drops nulls and curios flagged cannotBeRandomlySelected; Lose, LoseAll and
            // Repair pools keep them.
            sourcePool = sourcePool.Where(c => c != null && !c.cannotBeRandomlySelected).ToList();
            
            if (verbose && originalCount != sourcePool.Count)
            {
                Debug.Log($"[DirectCurioModification] 过滤掉 {originalCount - sourcePool.Count} 个不可随机抽取的奇物");
            }
        }

        // 属性筛选
        if (filterByAttribute && requireIsGuGuaZhong)
        {
            // Applied in every mode, including LoseAll and Repair.
            sourcePool = sourcePool.Where(c => c != null && c.curioAttribute != null && c.curioAttribute.isGuGuaZhong).ToList();
        }

        return sourcePool;
    }

    /// <summary>
    /// 执行具体的修改操作
    /// </summary>
    private void ExecuteModification(CurioManager cm, List<CurioSO> selectedCurios)
    {
        if (verbose)
        {
            Debug.Log($"[DirectCurioModification] {modificationType} 奇物: " + 
                      string.Join(", ", selectedCurios.Select(c => c.CurioName)));
        }

        // There is no LoseAll case, because ApplyDeterministicEffect returns before reaching this
        // method for that mode.
        switch (modificationType)
        {
            case ModType.Gain:
                cm.AddCuriosToPlayer(selectedCurios, effectMode);
                break;

            case ModType.Repair:
                cm.RepairCurios(selectedCurios, effectMode);
                break;

            case ModType.Lose:
                cm.RemoveCuriosFromPlayer(selectedCurios, effectMode);
                break;
        }
    }

    /// <summary>
    /// 创建随机数生成器
    /// </summary>
    private System.Random CreateRandom(CurioManager cm)
    {
        if (SeedManager.Instance != null)
        {
            // The seed depends on the available curio names. The same available set and key
            // reproduce the same draws, and the available list is used even for Lose and Repair.
            int stateHash = SeedManager.Instance.GetListHash(
                cm.GetAvailableCurios(), c => c.CurioName);
            return SeedManager.Instance.CreateSystemRandom(seedKey, stateHash);
        }
        // Without SeedManager the result is not reproducible between runs.
        return new System.Random();
    }

    /// <summary>
    /// 从源列表随机选择指定数量
    /// </summary>
    private List<CurioSO> SelectRandom(List<CurioSO> source, int selectCount, System.Random rng)
    {
        // rng must not be null; CreateRandom always returns an instance. The copy keeps the
        // caller's list intact.
        List<CurioSO> pool = new List<CurioSO>(source);
        List<CurioSO> selected = new List<CurioSO>();
        
        // Stops early once the copy is exhausted, so no curio is picked twice.
        for (int i = 0; i < selectCount && pool.Count > 0; i++)
        {
            int idx = rng.Next(pool.Count);
            selected.Add(pool[idx]);
            pool.RemoveAt(idx);
        }
        
        return selected;
    }
}
