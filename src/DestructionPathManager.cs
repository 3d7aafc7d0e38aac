/*
 * Turns the destruction path's blessings into two combat effects driven by global events. The
 * explosion effect is on while the destruction path has any blessing; each hit by a Plant-faction
 * bullet during an active battle then spawns a pooled explosion at the hit point. The grenade
 * effect is switched on by the 掷弹 special effect: raw non-Ash damage that Plant units deal to
 * Zombies builds up as charge, and every full threshold throws a grenade bullet at a random
 * battlefield point. Two enhancement flags, set from outside through the public Enhance and
 * DisEnhance methods, select the stronger explosion type and bullet data. Battle end clears only
 * the charge.
 */
using UnityEngine;
using System;

/// <summary>
/// 毁灭途径管理器
/// 
/// 【核心机制】
/// 1. 爆破——UI显示，効果已存在，等待后续生效
/// 2. 掷弹——UI显示，効果已存在，等待后续生效
/// 
/// 【爆破效果机制】
/// 爆破效果已存在，T0 UI显示立即激活。
/// 监听EventHandler.DamageCalculatorEvent，触发爆破爆炸。
/// 爆炸图层 = 子弹图层（继承攻击单位阵营）
/// 
/// 【掷弹效果机制】
/// 掷弹效果已存在，T0 UI显示立即激活。
/// 监听EventHandler.DamageCalculatorEvent，累计伤害至阈值时发射自爆炸子弹。
/// 
/// 【T2 增强效果】
/// - 强化爆破（T2切换爆炸效果）
/// - 强化掷弹（T2切换子弹数据）
/// - 切换到 baseExplosionType 或 enhancedExplosionType
/// </summary>
public class DestructionPathManager : Singleton<DestructionPathManager>
{
    /// <summary>
    /// Used only when the grenade unlock shows the entry menu; the explosion entry menu uses the
    /// PathSO carried by the blessing-count event instead.
    /// </summary>
    [Header("UI 相关")]
    [SerializeField] private PathSO destructionPathSO;

    /// <summary>
    /// These two types apply to bullet-hit explosions only; grenades choose Bomb_Small or
    /// Bomb_Medium inside ThrowGrenade.
    /// </summary>
    [Header("爆破效果配置")]
    [SerializeField] private EffectType baseExplosionType = EffectType.Bomb_Small;  // 基础爆炸效果（T1 UI显示时使用）
    [SerializeField] private EffectType enhancedExplosionType = EffectType.Bomb_Medium;  // 强化爆炸效果（T2 强化后切换）
    
    [Header("掷弹效果配置")]
    [SerializeField] private int grenadeChargeThreshold = 10000;  // 充能阈值（实际伤害10000触发）
    [SerializeField] private BulletSO baseGrenadeBullet;  // 基础掷弹子弹数据（T1 UI显示即可发射）
    [SerializeField] private BulletSO enhancedGrenadeBullet;  // 强化掷弹子弹数据（T2 强化后切换）
    /// <summary>
    /// Base value before the GrenadeEffectDamageMultiplier percentage is applied in ThrowGrenade.
    /// </summary>
    [SerializeField] private int grenadeDamage = 1800;  // 掷弹子弹伤害
    
    // 效果状态
    private bool hasExplosionEffect = false;
    /// <summary>
    /// hasGrenadeEffect gates only OnDamageResultEvent; ChargeGrenade does not check it, so direct
    /// callers still charge and throw.
    /// </summary>
    private bool hasGrenadeEffect = false;
    /// <summary>
    /// The enhanced flags are not cleared by battle end or by deactivating the effects; only the
    /// DisEnhance methods reset them.
    /// </summary>
    private bool isExplosionEnhanced = false;  // 爆破效果是否已强化
    private bool isGrenadeEnhanced = false;     // 掷弹效果是否已强化
    
    // 充能状态
    private int currentGrenadeCharge = 0;     // 当前累计实际伤害
    
    protected override void Awake()
    {
        base.Awake();
    }
    
    /// <summary>
    /// 当物体激活时调用
    /// </summary>
    private void OnEnable()
    {
        // Subscriptions follow the enable state; OnDisable removes the same six handlers, so a
        // disabled manager receives none of these events.
        BulletEventHandler.OnBulletHitEnemy += OnBulletHitEnemy;
        EventHandler.DamageCalculatorEvent += OnDamageResultEvent;
        EventHandler.PathBlessingsCountChangedEvent += OnPathBlessingsCountChanged;
        BlessingEventHandler.OnSpecialEffectUnlocked += OnSpecialEffectUnlocked;
        BlessingEventHandler.OnSpecialEffectRemoved += OnSpecialEffectRemoved;
        BattleEventHandler.OnBattleEnd += OnBattleEnd;
    }
    
    /// <summary>
    /// 当物体禁用时调用
    /// </summary>
    private void OnDisable()
    {
        BulletEventHandler.OnBulletHitEnemy -= OnBulletHitEnemy;
        EventHandler.DamageCalculatorEvent -= OnDamageResultEvent;
        EventHandler.PathBlessingsCountChangedEvent -= OnPathBlessingsCountChanged;
        BlessingEventHandler.OnSpecialEffectUnlocked -= OnSpecialEffectUnlocked;
        BlessingEventHandler.OnSpecialEffectRemoved -= OnSpecialEffectRemoved;
        BattleEventHandler.OnBattleEnd -= OnBattleEnd;
    }
    
    #region 祝福数量变化处理
    
    /// <summary>
    /// 路径祝福数量变化回调
    /// </summary>
    private void OnPathBlessingsCountChanged(PathBlessingsSO path, int newCount)
    {
        // Null paths and paths other than 毁灭 are ignored; for the destruction path, newCount
        // decides whether the explosion effect is on.
        if (path == null) return;
        
        // 检查是否是毁灭途径
        if (path.PathSO.PathEnum != Paths.毁灭) return;
        
        // 检查是否有任意毁灭祝福
        if (newCount > 0)
        {
            // The entry menu appears only on the change from inactive to active, so later count
            // increases reactivate silently; setting the flag again has no further effect.
            if (!hasExplosionEffect)
            {
                ShowPathEntryUI(path.PathSO, "【爆破】");
            }
            ActivateExplosionEffect();
        }
        else // 所有毁灭祝福都被移除
        {
            // At zero the explosion effect turns off, and the next positive count shows the menu
            // again.
            DeactivateExplosionEffect();
        }
    }
    
    /// <summary>
    /// 特殊效果解锁回调
    /// </summary>
    private void OnSpecialEffectUnlocked(BlessingEffectType effectType)
    {
        if (effectType == BlessingEffectType.掷弹)
        {
            // 复用路径条目菜单 UI：显示掷弹解锁提示
            var pathSo = destructionPathSO;
            // A missing PathSO only skips the menu; the grenade effect is still activated below.
            if (pathSo == null)
            {
                Debug.LogWarning("[DestructionPathManager] destructionPathSO 未设置，无法显示 PathEntryMenu（掷弹）");
            }
            else
            {
                ShowPathEntryUI(pathSo, "【掷弹】");
            }
            // This also resets the charge to 0, so a repeated unlock restarts accumulation.
            ActivateGrenadeEffect();
        }
    }
    
    /// <summary>
    /// 显示路径条目UI（复用PathEntryMenu）
    /// </summary>
    private void ShowPathEntryUI(PathSO path, string effectName)
    {
        if (path == null) return;
        Debug.Log($"ShowPathEntryUI{effectName}");
        // The menu is filled in a callback after the prefab scene has loaded. The loaded instance
        // is fetched from PrefabTransitionManager; if it has no PathEntryMenuUIManager, nothing is
        // shown.
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.PathEntryMenu, () =>
        {
            var prefabInstance = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.PathEntryMenu);
            Debug.Log($"ShowPathEntryUI{effectName}{prefabInstance}");
            var pathEntryUI = prefabInstance.GetComponent<PathEntryMenuUIManager>();
            if (pathEntryUI != null)
            {
                pathEntryUI.OnPathEntryMenuRequest(path, effectName);
            }
        });
    }
    
    /// <summary>
    /// 特殊效果移除回调
    /// </summary>
    private void OnSpecialEffectRemoved(BlessingEffectType effectType)
    {
        // Removing 掷弹 turns the grenade effect off and drops any partial charge.
        if (effectType == BlessingEffectType.掷弹)
        {
            DeactivateGrenadeEffect();
        }
    }
    
    /// <summary>
    /// 战斗结束时仅清理战斗状态（不修改PathBlessingSO）
    /// </summary>
    private void OnBattleEnd()
    {
        // 只清理战斗状态，不清理任何的 Path 类型祝福数据。
        currentGrenadeCharge = 0;

        // Effect and enhancement flags survive into the next battle; only the partial grenade
        // charge is discarded.
        Debug.Log("[DestructionPathManager] 战斗结束，已清理战斗状态");
    }
    
    #endregion

    #region 爆破效果逻辑
    
    /// <summary>
    /// 激活爆破效果（原子操作）
    /// </summary>
    public void ActivateExplosionEffect()
    {
        // These four setters only flip flags. They show no UI, touch no charge, and calling one
        // repeatedly changes nothing.
        hasExplosionEffect = true;
    }
    
    /// <summary>
    /// 停用爆破效果（原子操作）
    /// </summary>
    public void DeactivateExplosionEffect()
    {
        hasExplosionEffect = false;
    }
    
    /// <summary>
    /// 强化爆破效果（T2增强）
    /// </summary>
    public void EnhanceExplosionEffect()
    {
        isExplosionEnhanced = true;
    }

    /// <summary>
    /// 取消强化爆破效果（移除增强效果）
    /// </summary>
    public void DisEnhanceExplosionEffect()
    {
        isExplosionEnhanced = false;
    }
    
    /// <summary>
    /// 子弹命中敌人回调（触发爆破效果）
    /// </summary>
    private void OnBulletHitEnemy(Bullet bullet, int actualDamage, Vector2 explosionPosition, Vector2 visualPosition)
    {
        // 如果没有爆破效果，直接返回
        if (!hasExplosionEffect)
            return;
        
        // 检查战斗是否进行中
        if (Singleton<BattleManager>.Instance == null || !Singleton<BattleManager>.Instance.IsBattleActive())
            return;
        
        // 验证子弹来源：只有玩家方（Plant阵营）的子弹才会触发爆破
        if (bullet == null || bullet.CurrentFaction != Faction.Plant)
            return;
        
        // 获取子弹所有者实体
        Entity sourceEntity = bullet.GetSourceEntity();
        // A source entity is required because the explosion takes its faction and damage from that
        // entity. The hit then triggers a true-damage Ash explosion at half the source's attack,
        // using enhancedExplosionType while enhanced.
        if (sourceEntity == null)
            return;
        
        // 选择当前激活的爆炸效果类型（基础或强化）
        EffectType currentExplosionType = isExplosionEnhanced ? enhancedExplosionType : baseExplosionType;
        
        // 创建伤害属性覆盖：攻击力倍率0.5，火焰伤害
        DamageCalculator.AttributeOverride attributeOverride = new DamageCalculator.AttributeOverride
        {
            attackMultiplier = 0.5f,
            damageTypeOverride = DamageType.Ash
        };
        
        // 触发实际爆炸（真实伤害计算）
        TriggerRealExplosion(sourceEntity, currentExplosionType, explosionPosition, visualPosition, attributeOverride, true);
    }
    
    /// <summary>
    /// 触发真实爆炸（直接调用爆炸特效从池获取）
    /// </summary>
    /// <param name="sourceEntity">爆炸来源实体</param>
    /// <param name="effectType">爆炸类型</param>
    /// <param name="explosionPosition">爆炸坐标</param>
    /// <param name="visualPosition">爆炸视觉位置（屏幕世界坐标）</param>
    /// <param name="attributeOverride">属性覆盖（攻击力倍率等）</param>
    /// <param name="isTrueDamage">是否为真实伤害（不受伤害减免影响，但可被伤害免疫穿透）</param>
    private void TriggerRealExplosion(Entity sourceEntity, EffectType effectType, Vector2 explosionPosition, Vector2 visualPosition, DamageCalculator.AttributeOverride attributeOverride, bool isTrueDamage = false)
    {
        // 获取爆炸效果数据
        ExplosionEffectSO effectSO = ExplosionEffectManager.Instance.GetExplosionEffectSO(effectType);
        // Missing effect data, a missing pooled object or a missing ExplosionEffect component each
        // end the call without an explosion.
        if (effectSO == null)
        {
            return;
        }
        
        // 创建爆炸实例（直接从对象池获取，不经过GameObjectManager）
        string poolName = string.IsNullOrEmpty(effectSO.poolName) ? effectType.ToString() : effectSO.poolName;
        // The pool key is the effect's poolName, or the enum name such as Bomb_Small when poolName
        // is empty.
        GameObject explosionObj = PoolHelper.Get(poolName);
        
        if (explosionObj == null)
        {
            return;
        }
        
        // 获取爆炸效果组件
        ExplosionEffect explosionEffect = explosionObj.GetComponent<ExplosionEffect>();
        if (explosionEffect == null)
        {
            // The object goes back to the pool before returning, so an instance without
            // ExplosionEffect is not kept out of the pool.
            PoolHelper.Return(explosionObj);
            return;
        }
        
        // 【图层规则】爆破自爆图层 = 子弹图层（继承攻击单位阵营）
        Faction explosionFaction = sourceEntity.CurrentFaction;
        
        // 初始化爆炸效果（传入属性覆盖确保正确的伤害计算）
        explosionEffect.Initialize(
            effectData: effectSO,
            explosionDamage: 0, // 有攻击单位时伤害按其属性计算
            explosionFaction: explosionFaction,  // 使用攻击单位的阵营
            centerPosition: explosionPosition,
            visualPos: visualPosition, // 传递视觉位置（屏幕世界坐标）
            sourceEntity: sourceEntity,
            attributeOverride: attributeOverride,
            isTrueDamage: isTrueDamage
        );
    }
    
    #endregion
    
    #region 掷弹效果逻辑
    
    
    /// <summary>
    /// 激活掷弹效果
    /// </summary>
    public void ActivateGrenadeEffect()
    {
        // Charge restarts from 0 on both activation and deactivation.
        hasGrenadeEffect = true;
        currentGrenadeCharge = 0;
    }
    
    /// <summary>
    /// 停用掷弹效果
    /// </summary>
    public void DeactivateGrenadeEffect()
    {
        hasGrenadeEffect = false;
        currentGrenadeCharge = 0;
    }
    
    /// <summary>
    /// 强化掷弹效果（T2增强）
    /// </summary>
    public void EnhanceGrenadeEffect()
    {
        isGrenadeEnhanced = true;
    }

    public void DisEnhanceGrenadeEffect()
    {
        isGrenadeEnhanced = false;
    }   

    /// <summary>
    /// 伤害事件回调
    /// </summary>
    private void OnDamageEvent(Entity attacker, Entity target, float damage)
    {
        if (!hasGrenadeEffect) return;
        if (target.CurrentFaction == Faction.Plant) return;
    }

    /// <summary>
    /// DamageCalculator 结果回调
    /// </summary>
    private void OnDamageResultEvent(DamageResult damageResult)
    {
        if (!hasGrenadeEffect) return;
        if (Singleton<BattleManager>.Instance == null || !Singleton<BattleManager>.Instance.IsBattleActive()) return;
        // Only damage from a Plant source to a Zombie target counts, and Ash damage is excluded.
        // The explosions and grenades here use the Ash override, so their own damage cannot feed
        // the charge.
        if (damageResult.Type == DamageType.Ash || damageResult.Target == null || damageResult.Target.CurrentFaction != Faction.Zombie || damageResult.Source == null || damageResult.Source.CurrentFaction != Faction.Plant) return;
        // RawDamage is truncated to an int, so 1234.9 becomes 1234.
        ChargeGrenade((int)damageResult.RawDamage);
    }

    /// <summary>
    /// 充能掷弹（攻击单位统一调用此方法）
    /// </summary>
    /// <param name="damage">实际伤害量</param>
    public void ChargeGrenade(int damage)
    {
        // Adds the damage, then throws one grenade per whole threshold reached and keeps the
        // remainder. With threshold 10000, a charge of 9500 plus 25000 gives 34500: three grenades
        // are thrown and 4500 is left. The threshold > 0 test stops the loop from running forever.
        currentGrenadeCharge += damage;
        Debug.Log("充能" + damage.ToString());
        // 充能未满则不触发
        while (grenadeChargeThreshold > 0 && currentGrenadeCharge >= grenadeChargeThreshold)
        {
            currentGrenadeCharge -= grenadeChargeThreshold;
            ThrowGrenade();
        }
    }
    
    /// <summary>
    /// 投掷掷弹（发射自爆炸子弹）
    /// </summary>
    private void ThrowGrenade()
    {
        // Picks enhanced or base bullet data and scales grenadeDamage by
        // GrenadeEffectDamageMultiplier / 100, or by 1.0 without an AttributeManager. An attribute
        // of 120 gives 1800 × 1.2 = 2160. It then launches a true-damage Ash grenade as the Plant
        // faction toward a random point with x in [-8, 8] and y in [-4, 4]. The threshold is
        // already subtracted, so a throw that returns early here loses that charge.
        if (Singleton<BattleManager>.Instance == null)
            return;

        // 选择当前激活的子弹数据（基础或强化）
        BulletSO currentBullet = isGrenadeEnhanced ? enhancedGrenadeBullet : baseGrenadeBullet;
        if (currentBullet == null)
        {
            return;
        }

        // 创建掷弹实例
        GameObject bulletObj = PoolHelper.Get(currentBullet.attributes.poolName);
        if (bulletObj == null)
            return;
        
        GrenadeBullet grenadeBullet = bulletObj.GetComponent<GrenadeBullet>();
        if (grenadeBullet == null)
        {
            // Returned to the pool when it lacks a GrenadeBullet component, so the pooled object
            // is not held.
            PoolHelper.Return(bulletObj);
            return;
        }
        
        // 设置掷弹器伤害倍率
        float bulletDamageMultiplier = AttributeManager.Instance != null 
            ? AttributeManager.Instance.GetFloatAttribute("GrenadeEffectDamageMultiplier") / 100f
            : 1.0f;
        
        // 调整掷弹子弹伤害
        int adjustedGrenadeDamage = Mathf.RoundToInt(grenadeDamage * bulletDamageMultiplier);
        
        // 创建属性覆盖：火焰伤害
        DamageCalculator.AttributeOverride attributeOverride = new DamageCalculator.AttributeOverride
        {
            damageTypeOverride = DamageType.Ash
        };
        
        // 设置自爆炸效果类型（盆投下来再爆炸）
        // 如果强化了，设置为强化爆炸效果
        EffectType selfExplosionType = isGrenadeEnhanced 
            ? EffectType.Bomb_Medium  // 强化后的爆炸效果
            : EffectType.Bomb_Small;  // 基础爆炸效果
        
        // 使用随机战场位置作为目标点
        grenadeBullet.Initialize(
            currentBullet,
            Faction.Plant,
            GetRandomBattlePosition(),
            adjustedGrenadeDamage,  // 使用调整后的伤害
            selfExplosionType,  // 使用新的自爆炸字段
            null,  // 自爆炸效果已包含在selfExplosionType中
            attributeOverride,
            true  // 真实伤害（掷弹爆炸忽略防御）
        );
    }
    
    /// <summary>
    /// 获取随机战场位置
    /// </summary>
    private Vector2 GetRandomBattlePosition()
    {
        // 随机位置，范围可根据实际战场调整
        return new Vector2(UnityEngine.Random.Range(-8f, 8f), UnityEngine.Random.Range(-4f, 4f));
    }
    
    #endregion
    
    #region 公开属性
    
    /// <summary>
    /// GetChargeProgress divides charge by threshold, so 4500 / 10000 = 0.45. After ChargeGrenade
    /// runs with a positive threshold, the charge is below the threshold, so progress stays under
    /// 1.
    /// </summary>
    public bool HasExplosionEffect => hasExplosionEffect;
    public bool HasGrenadeEffect => hasGrenadeEffect;
    public bool IsExplosionEnhanced => isExplosionEnhanced;
    public bool IsGrenadeEnhanced => isGrenadeEnhanced;
    
    /// <summary>
    /// 获取当前掷弹充能值
    /// </summary>
    public int GetCurrentCharge() => currentGrenadeCharge;
    
    /// <summary>
    /// 获取充能阈值
    /// </summary>
    public int GetChargeThreshold() => grenadeChargeThreshold;
    
    /// <summary>
    /// 获取充能进度（0-1）
    /// </summary>
    public float GetChargeProgress() => grenadeChargeThreshold > 0 ? (float)currentGrenadeCharge / grenadeChargeThreshold : 0f;
    
    #endregion
}
