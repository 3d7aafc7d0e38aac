/*
 * Runs the Elation path's mask summoning, its timed moment state and the mark debuff that masks
 * apply. Blessing and special-effect events set two unlock flags. While masks are unlocked and a
 * battle is active, Update ticks the cooldown and moment timers before the spawn timer.
 * Non-Elation plant damage on zombies builds up a pool that each spawned mask takes as its attack
 * base and then resets. A spawn past the configured count, with the moment unlocked and idle,
 * begins a moment that boosts masks; ending it despawns every tracked mask and starts cooldown.
 * Battle end clears per-battle state but keeps both unlock flags.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 欢愉之路管理器：阿哈面具召唤系统 + 阿哈时刻触发法则。
///
/// Inspector 配置：
///   - ahaMaskPoolName  : 对象池内阿哈面具条目名称（默认 "AhaMask"）
///   - spawnX/YMin/YMax : 面具生成区（世界坐标 X 固定，Y 随机）
///   - targetXMin/Max + targetYMin/Max : 目标随机区
///
/// 逻辑概述：
///
/// === 阿哈面具 ===
///   - 法则拥有：按属性配置的间隔召唤一个面具
///   - 面具攻击力 = 累积的非欢愉伤害 × 属性配置的百分比，召唤后累积值清零
///
/// === 阿哈时刻（触发需「阿哈时刻」法则）===
///   - 召唤数超过属性配置的阈值后，召唤时开启阿哈时刻
///   - 时刻中的面具：穿透与移速按属性提升、反弹运动
///   - 时刻持续时间结束后消除全部面具，并进入冷却，冷却结束后才能再次触发
///
/// === 阿哈印记（由 AhaMask 消耗）===
///   - Buff：易伤按层提高，持续时间与最大层数由属性配置
/// </summary>
public class ElationPathManager : Singleton<ElationPathManager>
{
    #region Inspector
    /// <summary>
    /// Path asset passed to the entry UI; if it is left unassigned, ShowPathEntryUI returns early
    /// and neither entry popup appears.
    /// </summary>
    [Header("UI 相关")]
    [SerializeField] private PathSO elationPathSO;
    #endregion

    /// <summary>
    /// Optional: BeginAhaMoment plays it through a null-conditional call, so leaving it empty only
    /// skips the splash.
    /// </summary>
    [Header("阿哈时刻立绘")]
    [Tooltip("挂有 AhaMomentSplash 组件的 GameObject（场景中预先放置，初始 inactive 即可）")]
    [SerializeField] private AhaMomentSplash ahaMomentSplash;

    /// <summary>
    /// Key passed to PoolHelper.Get; if the pool yields nothing, SpawnMask logs a warning and
    /// returns, while TrySpawnMask has already counted the spawn and still clears the damage pool.
    /// </summary>
    [Header("阿哈面具对象池名")]
    [SerializeField] private string ahaMaskPoolName = "AhaMask";

    /// <summary>
    /// TrySpawnMask places masks at this fixed X, with Y drawn by Random.Range between spawnYMin
    /// and spawnYMax.
    /// </summary>
    [Header("面具出生区域（左侧）")]
    [SerializeField] private float spawnX = -9f;
    [SerializeField] private float spawnYMin = -3.5f;
    [SerializeField] private float spawnYMax = 3.5f;

    /// <summary>
    /// Target and bound values are only forwarded to AhaMask.Initialize and OnMomentBegin; how
    /// masks move with them is decided there.
    /// </summary>
    [Header("面具目标区域（右侧终点）")]
    [SerializeField] private float targetXMin = 6f;
    [SerializeField] private float targetXMax = 8f;
    [SerializeField] private float targetYMin = -3.5f;
    [SerializeField] private float targetYMax = 3.5f;

    [Header("战场边界（面具移动 / 时刻反弹范围）")]
    [SerializeField] private float boundLeft = -8f;
    [SerializeField] private float boundRight = 8f;
    [SerializeField] private float boundBottom = -4f;
    [SerializeField] private float boundTop = 4f;

    // ---- 面具内部状态 ----
    private bool hasMaskEffect = false;
    /// <summary>
    /// Moment unlock flag; both removing the special effect and deactivating the mask effect clear
    /// it, so re-enabling masks alone does not restore it.
    /// </summary>
    private bool hasMomentEffect = false;
    /// <summary>
    /// Seconds since the last spawn; it is reset to 0 rather than reduced by the interval, so any
    /// overshoot in the spawning frame is dropped.
    /// </summary>
    private float maskSpawnTimer = 0f;
    /// <summary>
    /// Counts spawns since mask activation or battle end; ending a moment does not reset it, so
    /// once past the threshold the first spawn after cooldown can begin another moment.
    /// </summary>
    private int totalMasksSpawned = 0;
    /// <summary>
    /// Masks this manager despawns when a moment or battle ends; SpawnMask registers each one, and
    /// RegisterMask keeps each mask in the list once.
    /// </summary>
    private readonly List<AhaMask> activeMasks = new List<AhaMask>();

    // ---- 阿哈时刻状态 ----
    private bool momentOnCooldown = false;
    /// <summary>
    /// Counts down only inside Update, so cooldown stalls while masks are not unlocked or no battle
    /// is running.
    /// </summary>
    private float momentCooldownTimer = 0f;
    private bool isInMoment = false;
    private float momentTimer = 0f;

    // ---- 伤害累积 ----
    /// <summary>当前累积的非欢愉途径伤害（被下一次面具消耗后立即清零）。</summary>
    private int accumulatedNonElationDamage = 0;

    // ---- 公开只读属性 ----
    public float BoundLeft => boundLeft;
    public float BoundRight => boundRight;
    public float BoundBottom => boundBottom;
    public float BoundTop => boundTop;
    public float SpawnX => spawnX;
    public float SpawnYMin => spawnYMin;
    public float SpawnYMax => spawnYMax;
    public float TargetXMin => targetXMin;
    public float TargetXMax => targetXMax;
    public float TargetYMin => targetYMin;
    public float TargetYMax => targetYMax;
    public bool HasMaskEffect => hasMaskEffect;
    public bool HasMomentEffect => hasMomentEffect;
    public bool IsInMoment => isInMoment;
    public bool MomentOnCooldown => momentOnCooldown;

    public int TotalMasksSpawned => totalMasksSpawned;

    /// <summary>阿哈时刻冷却剩余秒数（0 表示未在冷却中）。</summary>
    public float MomentCooldownRemaining => momentOnCooldown ? momentCooldownTimer : 0f;

    /// <summary>阿哈时刻剩余秒数（0 表示时刻未进行中）。</summary>
    public float MomentTimeRemaining => isInMoment ? momentTimer : 0f;

    /// <summary>当前存活的阿哈面具数量。</summary>
    public int ActiveMaskCount => activeMasks.Count;

    /// <summary>当前累积的非欢愉途径伤害量。</summary>
    public float AccumulatedNonElationDamage => accumulatedNonElationDamage;

    /// <summary>调试用：原始累积时间（0 ~ spawnInterval）。</summary>
    public float MaskSpawnTimerRaw => maskSpawnTimer;

    /// <summary>0 ~ 1 的召唤进度（满 spawnInterval 时为 1）。</summary>
    public float MaskSpawnProgress
    {
        get
        {
            float interval = GetMaskInterval();
            // GetMaskInterval never returns less than 0.5, so the zero guard is only a fallback;
            // e.g. timer 1.5 with interval 3 gives progress 0.5.
            return interval > 0f ? Mathf.Clamp01(maskSpawnTimer / interval) : 0f;
        }
    }

    #region 属性读取

    private float GetMaskInterval()
    {
        // Clamped to at least 0.5 s, so spawns come at most about twice a second even if the
        // attribute is zero or negative.
        return Mathf.Max(0.5f, Singleton<AttributeManager>.Instance.GetFloatAttribute("ElationMaskInterval"));
    }

    private int GetMaskTrueDamage()
    {
        return Singleton<AttributeManager>.Instance.GetIntAttribute("ElationMaskTrueDamage");
    }

    private int GetMaskPenetration()
    {
        // Base penetration is at least 1 before any moment bonus is added in SpawnMask.
        return Mathf.Max(1, Singleton<AttributeManager>.Instance.GetIntAttribute("ElationMaskPenetration"));
    }

    private float GetMaskMoveSpeed()
    {
        return Singleton<AttributeManager>.Instance.GetFloatAttribute("ElationMaskMoveSpeed");
    }

    private float GetNonElationDamagePercent()
    {
        return Singleton<AttributeManager>.Instance.GetFloatAttribute("ElationMaskNonElationDamagePercent");
    }

    private float GetMomentDuration()
    {
        return Singleton<AttributeManager>.Instance.GetFloatAttribute("ElationMomentDuration");
    }

    private float GetMomentCooldown()
    {
        return Singleton<AttributeManager>.Instance.GetFloatAttribute("ElationMomentCooldown");
    }

    private int GetMomentExtraPenetration()
    {
        return Singleton<AttributeManager>.Instance.GetIntAttribute("ElationMomentExtraPenetration");
    }

    private float GetMomentSpeedMultiplier()
    {
        // The attribute is a percentage: 150 becomes a 1.5 multiplier on mask speed.
        return Singleton<AttributeManager>.Instance.GetFloatAttribute("ElationMomentMaskSpeedMultiplier") / 100f;
    }

    private int GetMomentRequiredMasks()
    {
        // TrySpawnMask compares against this threshold with a strict greater-than: with 5, the
        // sixth spawn is the first that can begin a moment.
        return Singleton<AttributeManager>.Instance.GetIntAttribute("ElationMomentRequiredMasks");
    }

    #endregion

    protected override void Awake()
    {
        base.Awake();
    }

    private void OnEnable()
    {
        // Paired with the removals in OnDisable, so a disabled manager stops accumulating damage
        // and stops reacting to unlocks and battle end.
        EventHandler.DamageCalculatorEvent += OnDamageResult;
        EventHandler.PathBlessingsCountChangedEvent += OnPathBlessingsCountChanged;
        BlessingEventHandler.OnSpecialEffectUnlocked += OnSpecialEffectUnlocked;
        BlessingEventHandler.OnSpecialEffectRemoved += OnSpecialEffectRemoved;
        BattleEventHandler.OnBattleEnd += OnBattleEnd;
    }

    private void OnDisable()
    {
        EventHandler.DamageCalculatorEvent -= OnDamageResult;
        EventHandler.PathBlessingsCountChangedEvent -= OnPathBlessingsCountChanged;
        BlessingEventHandler.OnSpecialEffectUnlocked -= OnSpecialEffectUnlocked;
        BlessingEventHandler.OnSpecialEffectRemoved -= OnSpecialEffectRemoved;
        BattleEventHandler.OnBattleEnd -= OnBattleEnd;
    }

    private void Update()
    {
        // Nothing ticks before the mask effect is unlocked, and that includes the moment cooldown.
        if (!hasMaskEffect)
            return;

        if (Singleton<BattleManager>.Instance == null || !Singleton<BattleManager>.Instance.IsBattleActive())
            return;

        // 冷却计时
        if (momentOnCooldown)
        {
            // Cooldown is handled before the moment and spawn steps, so a cooldown that ends this
            // frame already allows a moment on this frame's spawn.
            momentCooldownTimer -= Time.deltaTime;
            if (momentCooldownTimer <= 0f)
            {
                momentOnCooldown = false;
                momentCooldownTimer = 0f;
            }
        }

        // 阿哈时刻倒计时
        if (isInMoment)
        {
            // The moment ends before spawning, so a mask spawned in the frame the moment expires
            // is not marked; the cooldown EndAhaMoment sets also blocks a new moment in that
            // frame.
            momentTimer -= Time.deltaTime;
            if (momentTimer <= 0f)
                EndAhaMoment();
        }

        // 面具召唤
        maskSpawnTimer += Time.deltaTime;
        // The interval is read every frame, so attribute changes apply to the countdown already in
        // progress.
        if (maskSpawnTimer >= GetMaskInterval())
        {
            maskSpawnTimer = 0f;
            TrySpawnMask();
        }
    }

    #region 事件响应

    /// <summary>
    /// 欢愉路线效果开关：当玩家选择欢愉路线时激活整条效果链路，
    /// 首次激活时弹出欢愉之路的专属 UI（PathEntryMenu）向玩家展示路线说明与特殊效果。
    /// 数量降为 0 时停用效果。
    /// </summary>
    private void OnPathBlessingsCountChanged(PathBlessingsSO path, int newCount)
    {
        if (path == null || path.PathSO.PathEnum != Paths.欢愉)
            return;
        Debug.Log(newCount);
        if (newCount > 0)
        {
            // 仅在首次激活（非重置）时显示面具 UI
            if (!hasMaskEffect)
            {
                // The check runs before ActivateMaskEffect sets the flag, so a count change while
                // already active (for example 1 to 2) shows no popup again.
                ShowPathEntryUI(elationPathSO, "【阿哈面具】");
            }
            ActivateMaskEffect();
        }
        else
        {
            // A count of zero or less also clears the moment unlock and, if a moment is running,
            // ends it and despawns the tracked masks.
            DeactivateMaskEffect();
        }
    }

    /// <summary>「阿哈时刻」特殊效果（BlessingEffectType.阿哈时刻）解锁时激活时刻逻辑。</summary>
    private void OnSpecialEffectUnlocked(BlessingEffectType effectType)
    {
        if (effectType != BlessingEffectType.阿哈时刻)
            return;

        // Without the path asset the popup is skipped, but the moment is still unlocked.
        if (elationPathSO != null)
        {
            ShowPathEntryUI(elationPathSO, "【阿哈时刻】");
        }
        // This sets the flag even while masks are inactive; a moment can begin only from a spawn,
        // and spawns need the mask effect.
        ActivateMomentEffect();
    }

    /// <summary>「阿哈时刻」特殊效果被移除时停用时刻逻辑（面具效果保留）。</summary>
    private void OnSpecialEffectRemoved(BlessingEffectType effectType)
    {
        if (effectType != BlessingEffectType.阿哈时刻)
            return;

        DeactivateMomentEffect();
    }

    /// <summary>
    /// 接收正式伤害结算结果（复用全局 DamageCalculatorEvent，不额外订阅）。
    /// 判断条件：
    ///   1. 战斗进行中
    ///   2. 目标为丧尸（Zombie 阵营）
    ///   3. 伤害来源为植物阵营
    ///   4. 伤害类型不是欢愉
    /// 注意：0 伤害也会被记录。
    /// </summary>
    private void OnDamageResult(DamageResult result)
    {
        // Damage counts only while masks are unlocked and a battle is active, so damage dealt
        // earlier never feeds the first mask.
        if (!hasMaskEffect)
            return;
        if (Singleton<BattleManager>.Instance == null || !Singleton<BattleManager>.Instance.IsBattleActive())
            return;
        if (result.Target == null || result.Target.CurrentFaction != Faction.Zombie)
            return;
        if (result.Source == null || result.Source.CurrentFaction != Faction.Plant)
            return;
        // After this last filter, RawDamage is truncated to int per hit before summing, so
        // fractions are lost on each hit: 10.7 and 10.7 add 20.
        if (result.Type == DamageType.Elation)
            return;

        // 非欢愉途径的实际造成伤害（含 0 伤害）累加作为面具攻击力来源
        accumulatedNonElationDamage += (int)result.RawDamage;
    }

    /// <summary>
    /// Masks stay unlocked, so Update resumes from zero counters in the next battle.
    /// </summary>
    private void OnBattleEnd()
    {
        // 清理阿哈时刻运行状态（不清时刻解锁状态：hasMomentEffect 保留）
        if (isInMoment)
        {
            // The moment is cleared directly rather than through EndAhaMoment, so no cooldown
            // starts here.
            isInMoment = false;
            momentTimer = 0f;
        }

        // 清理活跃面具（仅战斗状态）
        for (int i = activeMasks.Count - 1; i >= 0; i--)
        {
            // Null entries are skipped, and the list is cleared afterwards in any case.
            if (activeMasks[i] != null)
                activeMasks[i].Despawn();
        }
        activeMasks.Clear();
        maskSpawnTimer = 0f;
        totalMasksSpawned = 0;
        accumulatedNonElationDamage = 0;

        // Cooldown is cleared so the next battle can begin a moment as soon as the threshold is
        // passed again.
        momentOnCooldown = false;
        momentCooldownTimer = 0f;

        Debug.Log($"[ElationPathManager] 战斗结束，已清理战斗状态");
    }

    #endregion

    #region 面具效果开关（词条激活）
    /// <summary>激活欢愉之路的阿哈面具效果（面具系统进入运行状态）。</summary>
    public void ActivateMaskEffect()
    {
        // Repeated calls are ignored, which keeps the counters intact when the blessing count
        // rises while masks are already active.
        if (hasMaskEffect)
            return;
        hasMaskEffect = true;
        totalMasksSpawned = 0;
        maskSpawnTimer = 0f;
        accumulatedNonElationDamage = 0;
        Debug.Log("[ElationPathManager] 面具效果已激活");
    }

    /// <summary>关闭欢愉之路的阿哈面具效果。</summary>
    public void DeactivateMaskEffect()
    {
        // EndAhaMoment runs while masks are still tracked so it can despawn them; the cooldown it
        // starts is then cleared two lines later.
        hasMaskEffect = false;
        if (isInMoment)
            EndAhaMoment();
        hasMomentEffect = false;
        momentOnCooldown = false;
        Debug.Log("[ElationPathManager] 面具效果已停用");
    }
    #endregion

    #region 阿哈时刻开关
    /// <summary>解锁阿哈时刻。</summary>
    public void ActivateMomentEffect()
    {
        hasMomentEffect = true;
        Debug.Log("[ElationPathManager] 阿哈时刻效果已解锁");
    }

    /// <summary>禁用阿哈时刻（面具效果不受影响）。</summary>
    public void DeactivateMomentEffect()
    {
        hasMomentEffect = false;
    }
    #endregion

    #region 面具系统
    /// <summary>
    /// 召唤一个新的阿哈面具（由定时器调用）。
    /// 读取当前累积的非欢愉伤害作为攻击力，然后清零累积值。
    /// 若满足条件（已解锁 + 召唤数够 + 不在冷却中），开启阿哈时刻。
    /// </summary>
    private void TrySpawnMask()
    {
        // The spawn is counted before the threshold check, so the mask being spawned counts toward
        // it.
        totalMasksSpawned++;

        // 阿哈时刻：满足条件且可用时开启
        if (hasMomentEffect && !momentOnCooldown && !isInMoment
            && totalMasksSpawned > GetMomentRequiredMasks())
        {
            // The moment begins before SpawnMask, so the new mask is built with moment stats; it
            // is not yet in activeMasks, so OnMomentBegin does not boost it a second time.
            BeginAhaMoment();
        }

        // 随机化 Y 位置
        Vector2 spawnPos = new Vector2(spawnX, Random.Range(spawnYMin, spawnYMax));

        // 攻击力来自累积的非欢愉伤害；召唤后立即清零
        SpawnMask(spawnPos, accumulatedNonElationDamage);
        // Cleared even when SpawnMask could not get a mask, so that damage is not carried over.
        accumulatedNonElationDamage = 0;
    }

    /// <summary>
    /// 从对象池获取一个阿哈面具并初始化。
    /// </summary>
    /// <param name="spawnPos">面具出生点</param>
    /// <param name="accumulatedDmg">当前累积的非欢愉伤害量（面具攻击力 = 此值 × 百分比）</param>
    public void SpawnMask(Vector2 spawnPos, int accumulatedDmg)
    {
        // The pooled object is activated before its component is checked; an object without
        // AhaMask goes straight back to the pool and nothing is registered.
        GameObject maskObj = PoolHelper.Get(ahaMaskPoolName);
        if (maskObj == null)
        {
            Debug.LogWarning($"[ElationPathManager] 对象池 '{ahaMaskPoolName}' 无法获取面具");
            return;
        }

        maskObj.SetActive(true);
        AhaMask mask = maskObj.GetComponent<AhaMask>();
        if (mask == null)
        {
            PoolHelper.Return(maskObj);
            Debug.LogWarning("[ElationPathManager] 预制体缺少 AhaMask 组件");
            return;
        }

        // 时刻中召唤的面具带时刻标记
        bool markAsMoment = isInMoment;
        // Moment status is read once, at spawn: penetration 2 plus extra 3 gives 5, and speed 4 ×
        // 1.5 gives 6 during a moment; otherwise 2 and 4.
        int effectivePenetration = GetMaskPenetration() + (markAsMoment ? GetMomentExtraPenetration() : 0);
        float effectiveSpeed = GetMaskMoveSpeed() * (markAsMoment ? GetMomentSpeedMultiplier() : 1f);
        // Attack example: accumulated 400 at percent 25 gives (int)(400 × 25 / 100) = 100; the
        // cast truncates, so 3 at 25% yields 0.
        int trueDamage = GetMaskTrueDamage();
        // 面具攻击力 = 累积非欢愉伤害 × 词条百分比
        int atkDamage = (int)(accumulatedDmg * GetNonElationDamagePercent() / 100f);

        mask.Initialize(
            effectivePenetration, trueDamage, atkDamage,
            effectiveSpeed, markAsMoment,
            spawnPos,
            targetXMin, targetXMax, targetYMin, targetYMax,
            boundLeft, boundRight, boundBottom, boundTop
        );

        // Registration follows Initialize, so only initialized masks are tracked for despawning.
        RegisterMask(mask);

    }

    /// <summary>将面具加入活跃列表。</summary>
    public void RegisterMask(AhaMask mask)
    {
        if (mask != null && !activeMasks.Contains(mask))
            activeMasks.Add(mask);
    }

    /// <summary>从活跃列表移除面具。</summary>
    public void UnregisterMask(AhaMask mask)
    {
        // List.Remove does nothing for a mask that is not in the list.
        activeMasks.Remove(mask);
    }
    #endregion

    #region 阿哈时刻控制

    /// <summary>
    /// 开始一个新的阿哈时刻：
    /// - 通知所有存活面具进入时刻模式（更新穿透 + 速度）
    /// - 播放立绘并广播 AhaMomentBegin 事件
    /// - 设置时刻计时器（持续时间由属性配置）
    /// </summary>
    public void BeginAhaMoment()
    {
        // Both guards log and return; ForceBeginAhaMoment clears these states first so that it can
        // start a moment.
        if (isInMoment)
        {
            Debug.LogWarning($"[ElationPathManager] BeginAhaMoment 忽略：已在阿哈时刻中");
            return;
        }

        if (momentOnCooldown)
        {
            Debug.LogWarning($"[ElationPathManager] BeginAhaMoment 忽略：阿哈时刻冷却中");
            return;
        }

        isInMoment = true;
        // Duration is read once at the start; Update counts down from this value.
        momentTimer = GetMomentDuration();

        // 通知已存活的面具进入时刻模式
        int extraPenetration = GetMomentExtraPenetration();
        float speedMult = GetMomentSpeedMultiplier();

        // Only masks already tracked are boosted here; masks spawned later get moment stats in
        // SpawnMask instead.
        foreach (AhaMask mask in activeMasks)
        {
            if (mask != null)
                mask.OnMomentBegin(extraPenetration, speedMult, boundLeft, boundRight, boundBottom, boundTop);
        }

        // 播放阿哈时刻全屏立绘（不影响正常召唤逻辑）
        ahaMomentSplash?.Play();

        // 广播开始事件
        ElationEventHandler.CallAhaMomentBegin();
        Debug.Log($"[ElationPathManager] 阿哈时刻开始！场上面具数：{activeMasks.Count}，持续：{GetMomentDuration()}s");
    }

    /// <summary>
    /// 调试用：立即强制开始阿哈时刻（跳过召唤计数检查）。
    /// </summary>
    public void ForceBeginAhaMoment()
    {
        // Ending a running moment starts cooldown, which is then cleared so that BeginAhaMoment
        // does not refuse.
        if (isInMoment)
            EndAhaMoment();
        momentOnCooldown = false;
        BeginAhaMoment();
    }

    /// <summary>
    /// 结束当前阿哈时刻：
    /// - 进入冷却
    /// - 全部面具被消除（通过对象池）
    /// - 广播 AhaMomentEnd 事件
    /// </summary>
    public void EndAhaMoment()
    {
        // Returns at once when no moment is running, so a second call has no effect and starts no
        // cooldown.
        if (!isInMoment)
            return;

        isInMoment = false;
        momentTimer = 0f;
        momentOnCooldown = true;
        // Cooldown length is read when the moment ends, so it follows the attribute value at that
        // time.
        momentCooldownTimer = GetMomentCooldown();

        // 面具被消除（通过对象池返回）
        for (int i = activeMasks.Count - 1; i >= 0; i--)
        {
            // Masks are despawned from the end of the list, and the list is then cleared so no
            // despawned mask stays tracked.
            activeMasks[i]?.Despawn();
        }
        activeMasks.Clear();

        // 广播结束事件
        ElationEventHandler.CallAhaMomentEnd();

        Debug.Log($"[ElationPathManager] 阿哈时刻结束");
    }
    #endregion

    #region 调试工具（仅编辑器 / DebugTools 调用，不影响正常逻辑）

    /// <summary>将召唤计数设为阈值，下次召唤触发阿哈时刻。</summary>
    public void DebugSetMaskCountToThreshold()
    {
        // The next TrySpawnMask raises the count to threshold + 1, which passes the strict check
        // if the moment is unlocked and off cooldown.
        totalMasksSpawned = GetMomentRequiredMasks();

        Debug.Log($"[ElationPathManager] 调试：面具计数设置为 {totalMasksSpawned}，下次召唤将触发阿哈时刻");
    }

    /// <summary>调试用：强制生成指定数量的阿哈面具（攻击力为 0）。</summary>
    public void DebugSpawnMasks(int count, Vector2 position)
    {
        for (int i = 0; i < count; i++)
        {
            // Debug spawns count toward the threshold but never begin a moment themselves, since
            // they bypass TrySpawnMask; they also leave the damage pool untouched.
            totalMasksSpawned++;
            Vector2 spawnPos = new Vector2(
                position.x + UnityEngine.Random.Range(-0.5f, 0.5f),
                position.y + UnityEngine.Random.Range(-0.5f, 0.5f)
            );
            // Zero accumulated damage gives zero attack; moment stats still apply if a moment is
            // running.
            SpawnMask(spawnPos, 0);
        }
        Debug.Log($"[ElationPathManager] 调试：生成了 {count} 个面具，当前总计：{totalMasksSpawned}");
    }

    /// <summary>调试用：重置召唤计数。</summary>
    public void DebugResetMaskCount()
    {
        totalMasksSpawned = 0;
        Debug.Log($"[ElationPathManager] 调试：面具计数已重置为 0");
    }

    /// <summary>调试用：重置阿哈时刻冷却。</summary>
    public void DebugResetCooldown()
    {
        momentOnCooldown = false;
        momentCooldownTimer = 0f;
        Debug.Log($"[ElationPathManager] 调试：阿哈时刻冷却已重置");
    }

    /// <summary>调试用：直接设置累积非欢愉伤害值（用于测试不同攻击力的面具）。</summary>
    public void DebugSetAccumulatedDamage(int value)
    {
        accumulatedNonElationDamage = value;
        Debug.Log($"[ElationPathManager] 调试：累积非欢愉伤害设为 {value}");
    }

    /// <summary>调试/策划工具：获取活跃面具快照（用于可视化编辑器）。</summary>
    public List<AhaMask> GetActiveMasksSnapshot()
    {
        // Returns a copy, so callers can iterate it while masks register or unregister.
        return new List<AhaMask>(activeMasks);
    }

    #endregion

    #region 入口 UI

    /// <summary>弹出路径入口提示 UI，向玩家展示欢愉之路及其特殊效果。</summary>
    private void ShowPathEntryUI(PathSO path, string effectName)
    {
        if (path == null)
        {
            return;
        }

        // Loads the entry menu prefab, then the callback looks up its PathEntryMenuUIManager; the
        // null-conditional calls make a missing prefab or component do nothing.
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.PathEntryMenu,
            () =>
            {
                Singleton<PrefabTransitionManager>.Instance.GetLoadedPrefab(PrefabSceneType.PathEntryMenu)?.GetComponent<PathEntryMenuUIManager>()?.OnPathEntryMenuRequest(path, effectName);
            }, null);
    }

    #endregion
    
    #region 阿哈印记（由 AhaMask 消耗）

    /// <summary>
    /// 为目标施加阿哈印记 Buff。
    /// 每层易伤、持续时间、最大层数由属性配置，ResetDuration 叠加。
    /// 调用方可在施加前决定 stackDelta。
    /// </summary>
    /// <param name="target">受击敌人</param>
    /// <param name="stackDelta">本次附加层数（默认 1）</param>
    /// <returns>当前层数（cap 后）</returns>
    public int ApplyAhaMark(Entity target, int stackDelta = 1)
    {
        // Limits and per-stack values are read on every application, so attribute changes take
        // effect on the next mark.
        int maxStacks = Singleton<AttributeManager>.Instance.GetIntAttribute("ElationMarkMaxStacks");
        float vulnerabilityPerStack = Singleton<AttributeManager>.Instance.GetFloatAttribute("ElationMarkVulnerabilityPerStack");
        float duration = Singleton<AttributeManager>.Instance.GetFloatAttribute("ElationMarkDuration");

        List<Buff> existing = target.GetBuffsByName("阿哈印记");
        // Only the first buff with this name is read; each application removes the named buff
        // before adding its replacement.
        int currentStacks = existing.Count > 0 ? existing[0].currentStacks : 0;
        int newStacks = Mathf.Min(currentStacks + stackDelta, maxStacks);

        // At the cap, a positive delta returns early without refreshing duration: max 5, current
        // 5, delta 1 gives min(6, 5) = 5, so 5 is returned. Below the cap, current 3 plus 1 gives
        // 4 and the buff is rebuilt.
        if (newStacks <= currentStacks && stackDelta > 0)
            return currentStacks;

        // The old buff is replaced rather than stacked, so the new one carries the full duration
        // and the new stack count.
        target.RemoveBuffByName("阿哈印记");

        Buff mark = new Buff
        {
            buffName = "阿哈印记",
            description = $"易伤提高 {vulnerabilityPerStack:F1}%",
            isStatic = false,
            duration = duration,
            remainingDuration = duration,
            currentStacks = newStacks,
            maxStacks = maxStacks,
            stackType = BuffStackType.ResetDuration,
            expireType = BuffExpireType.RemoveOneStack,
            buffType = BuffType.Negative,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.Vulnerability, ModifierType.FlatAdd, vulnerabilityPerStack, -1)
            }
        };

        target.ApplyBuff(mark);

        // Raised only when the buff was rebuilt, not on the capped early return.
        ElationEventHandler.CallAhaMarkStacked(target, newStacks);
        return newStacks;
    }

    /// <summary>查询目标当前阿哈印记层数。</summary>
    public int GetMarkStacks(Entity target)
    {
        List<Buff> existing = target.GetBuffsByName("阿哈印记");
        if (existing.Count <= 0) return 0;
        return existing[0].currentStacks;
    }

    #endregion
}
