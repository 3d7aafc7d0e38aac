/*
 * Ties a chosen difficulty option to battles in two ways. InitializeDifficulty stores the option
 * and pushes its count and timing values into BattleModifierSystem as modifiers that all carry one
 * shared source tag. OnEntityInitialized later turns the option's enemy stat values into buffs on
 * each Zombie-faction entity as it finishes initializing, so InitializeDifficulty must run before
 * enemies spawn for them to be affected. OnBattleEnd grants the option's curios once, after the
 * first battle that follows initialization. CleanupDifficulty removes the tagged modifiers and
 * clears the stored option, and the query methods read those same fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 难度管理器（单例）
/// 负责难度的生命周期：初始化 → 应用修改器 → 监听实体初始化 → 应用Buff → 清理
/// </summary>
public class DifficultyManager : Singleton<DifficultyManager>
{
    /// <summary>
    /// Stays null until InitializeDifficulty receives a non-null option, and CleanupDifficulty sets
    /// it back to null. OnEntityInitialized and GetDifficultyInfo check it together with the active
    /// flag.
    /// </summary>
    private DifficultyOption currentDifficulty;  // 当前难度配置
    /// <summary>
    /// Gates both OnEntityInitialized and CleanupDifficulty; a cleanup call made while this is
    /// false does nothing.
    /// </summary>
    private bool isDifficultyActive = false;      // 是否激活（有难度时）
    /// <summary>
    /// Set by the first OnBattleEnd after each InitializeDifficulty so the curio reward is granted
    /// once per initialization. Only InitializeDifficulty resets it; CleanupDifficulty leaves it as
    /// it is.
    /// </summary>
    [SerializeField]
    private bool hasBattled = false;

    /// <summary>
    /// Tag written into every BattleModifier created here, so ClearModifiersBySource can remove
    /// exactly this group and leave modifiers from other sources in place.
    /// </summary>
    private const string DIFFICULTY_MODIFIER_SOURCE = "Difficulty";  // 修改器来源标识

    #region 生命周期

    /// <summary>
    /// Awake：单例初始化
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// OnEnable：添加事件监听
    /// </summary>
    private void OnEnable()
    {
        // Buffs reach enemies only through this event, so entities that finish initializing while
        // this component is disabled receive none.
        EventHandler.EntityFullyInitializedEvent += OnEntityInitialized;
        // Needed for the one-time first-battle curio reward.
        BattleEventHandler.OnBattleEnd += OnBattleEnd;
    }

    /// <summary>
    /// OnDisable：移除事件监听
    /// </summary>
    private void OnDisable()
    {
        // Mirrors OnEnable, so a disabled manager neither buffs entities nor grants curios.
        EventHandler.EntityFullyInitializedEvent -= OnEntityInitialized;
        BattleEventHandler.OnBattleEnd -= OnBattleEnd;
    }
    #endregion

    #region 难度初始化和清理

    /// <summary>
    /// 初始化难度（由GameLoopManager调用）
    /// 1. 保存难度配置
    /// 2. 应用战斗修改器
    /// 3. 等待实体初始化事件来应用Buff
    /// </summary>
    /// <param name="difficulty">难度配置</param>
    public void InitializeDifficulty(DifficultyOption difficulty)
    {
        // A null option returns before any state changes, so a previously initialized difficulty,
        // if there is one, stays active with its modifiers in place.
        if (difficulty == null)
        {
            Debug.LogWarning("[DifficultyManager] 难度配置为空，使用默认难度");
            return;
        }

        currentDifficulty = difficulty;
        isDifficultyActive = true;
        // Re-arms the one-time first-battle curio reward for this run.
        hasBattled = false;

        Debug.Log($"[DifficultyManager] ========== 初始化难度系统 ==========");
        Debug.Log($"[DifficultyManager] 难度: {difficulty.GetNameForUI()} (编号: {difficulty.difficultyNumber})");
        Debug.Log($"[DifficultyManager] 推荐等级: {difficulty.recommendedPlayerLevel}");
        

        // 1. 应用战斗修改器（直接修改BattleModifierSystem）
        ApplyBattleModifiers(difficulty);

        // 2. 实体Buff会在OnEntityInitialized中应用

        Debug.Log($"[DifficultyManager] ========== 难度系统初始化完成 ==========");
    }

    /// <summary>
    /// Grants the first-battle curios at most once per initialization. hasBattled is set before the
    /// emptiness checks, so a battle with no difficulty or with an empty curio list still uses up
    /// the one chance.
    /// </summary>
    public void OnBattleEnd()
    {
        if (hasBattled)
        {
            return;
        }

        hasBattled = true;

        if (currentDifficulty == null || currentDifficulty.modifiers.gainCuriosAfterFirstBattle.Count == 0)
        {
            return;
        }

        // The whole curio list goes through one call with EffectMode.Unified rather than one call
        // per curio.
        CurioManager.Instance.AddCuriosToPlayer(currentDifficulty.modifiers.gainCuriosAfterFirstBattle, CurioEffectEvent.EffectMode.Unified);
    }

    /// <summary>
    /// 应用战斗修改器到BattleModifierSystem
    /// </summary>
    private void ApplyBattleModifiers(DifficultyOption difficulty)
    {
        // Each of the seven settings below becomes at most one modifier. Multipliers are skipped
        // when within 0.001 of 1 and additions when within 0.001 of 0, so a zombie count
        // multiplier of 1.0005 or an addition of 0.0004 adds nothing.
        DifficultyModifiers modifiers = difficulty.modifiers;

        // 获取BattleModifierSystem实例
        BattleModifierSystem battleModifierSystem = BattleModifierSystem.Instance;
        // When the system is missing no modifiers are added, but InitializeDifficulty has already
        // marked the difficulty active, so enemy buffs still apply.
        if (battleModifierSystem == null)
        {
            Debug.LogError("[DifficultyManager] BattleModifierSystem 未找到！");
            return;
        }

        // 先清除之前可能残留的难度修改器
        battleModifierSystem.ClearModifiersBySource(DIFFICULTY_MODIFIER_SOURCE);

        // Earlier difficulty modifiers were cleared just above, so calling InitializeDifficulty
        // twice replaces the modifiers rather than stacking them.
        Debug.Log($"[DifficultyManager] 应用战斗修改器:");

        // 僵尸数量倍率
        if (Mathf.Abs(modifiers.zombieCountMultiplier - 1f) > 0.001f)
        {
            // A fresh GUID gives each modifier a unique id. Grouping for removal relies on the
            // source tag, not on this id.
            BattleModifier modifier = new BattleModifier(
                System.Guid.NewGuid().ToString(),
                BattleModifierType.ZombieCountMultiplier,
                modifiers.zombieCountMultiplier,
                $"难度调整: 僵尸数量 x{modifiers.zombieCountMultiplier:F2}",
                DIFFICULTY_MODIFIER_SOURCE
            );
            battleModifierSystem.AddModifier(modifier);
            Debug.Log($"  - 僵尸数量倍率: {modifiers.zombieCountMultiplier:F2}");
        }

        // 僵尸数量加成
        if (Mathf.Abs(modifiers.zombieCountAddition) > 0.001f)
        {
            // The plus sign is added by hand for non-negative values, while negatives print their
            // own minus sign, so 3 shows as +3 and -2 as -2.
            string sign = modifiers.zombieCountAddition >= 0 ? "+" : "";
            BattleModifier modifier = new BattleModifier(
                System.Guid.NewGuid().ToString(),
                BattleModifierType.ZombieCountAddition,
                modifiers.zombieCountAddition,
                $"难度调整: 僵尸数量 {sign}{modifiers.zombieCountAddition}",
                DIFFICULTY_MODIFIER_SOURCE
            );
            battleModifierSystem.AddModifier(modifier);
            Debug.Log($"  - 僵尸数量加成: {sign}{modifiers.zombieCountAddition}");
        }

        // 精英数量倍率
        if (Mathf.Abs(modifiers.eliteCountMultiplier - 1f) > 0.001f)
        {
            BattleModifier modifier = new BattleModifier(
                System.Guid.NewGuid().ToString(),
                BattleModifierType.EliteCountMultiplier,
                modifiers.eliteCountMultiplier,
                $"难度调整: 精英数量 x{modifiers.eliteCountMultiplier:F2}",
                DIFFICULTY_MODIFIER_SOURCE
            );
            battleModifierSystem.AddModifier(modifier);
            Debug.Log($"  - 精英数量倍率: {modifiers.eliteCountMultiplier:F2}");
        }

        // 精英数量加成
        if (Mathf.Abs(modifiers.eliteCountAddition) > 0.001f)
        {
            string sign = modifiers.eliteCountAddition >= 0 ? "+" : "";
            BattleModifier modifier = new BattleModifier(
                System.Guid.NewGuid().ToString(),
                BattleModifierType.EliteCountAddition,
                modifiers.eliteCountAddition,
                $"难度调整: 精英数量 {sign}{modifiers.eliteCountAddition}",
                DIFFICULTY_MODIFIER_SOURCE
            );
            battleModifierSystem.AddModifier(modifier);
            Debug.Log($"  - 精英数量加成: {sign}{modifiers.eliteCountAddition}");
        }

        // 波次数量加成
        if (Mathf.Abs(modifiers.waveCountAddition) > 0.001f)
        {
            string sign = modifiers.waveCountAddition >= 0 ? "+" : "";
            BattleModifier modifier = new BattleModifier(
                System.Guid.NewGuid().ToString(),
                BattleModifierType.WaveCountAddition,
                modifiers.waveCountAddition,
                $"难度调整: 波次数量 {sign}{modifiers.waveCountAddition}",
                DIFFICULTY_MODIFIER_SOURCE
            );
            battleModifierSystem.AddModifier(modifier);
            Debug.Log($"  - 波次数量加成: {sign}{modifiers.waveCountAddition}");
        }

        // 大世界实体数量倍率
        if (Mathf.Abs(modifiers.worldEntityCountMultiplier - 1f) > 0.001f)
        {
            // World entity counts are handled by the same battle modifier system as the in-battle
            // counts, under the same source tag.
            BattleModifier modifier = new BattleModifier(
                System.Guid.NewGuid().ToString(),
                BattleModifierType.WorldEntityCountMultiplier,
                modifiers.worldEntityCountMultiplier,
                $"难度调整: 大世界实体数量 x{modifiers.worldEntityCountMultiplier:F2}",
                DIFFICULTY_MODIFIER_SOURCE
            );
            battleModifierSystem.AddModifier(modifier);
            Debug.Log($"  - 大世界实体数量倍率: {modifiers.worldEntityCountMultiplier:F2}");
        }

        // 大世界实体数量加成
        if (Mathf.Abs(modifiers.worldEntityCountAddition) > 0.001f)
        {
            string sign = modifiers.worldEntityCountAddition >= 0 ? "+" : "";
            BattleModifier modifier = new BattleModifier(
                System.Guid.NewGuid().ToString(),
                BattleModifierType.WorldEntityCountAddition,
                modifiers.worldEntityCountAddition,
                $"难度调整: 大世界实体数量 {sign}{modifiers.worldEntityCountAddition}",
                DIFFICULTY_MODIFIER_SOURCE
            );
            battleModifierSystem.AddModifier(modifier);
            Debug.Log($"  - 大世界实体数量加成: {sign}{modifiers.worldEntityCountAddition}");
        }

        // 波次延迟倍率
        if (Mathf.Abs(modifiers.waveDelayMultiplier - 1f) > 0.001f)
        {
            BattleModifier modifier = new BattleModifier(
                System.Guid.NewGuid().ToString(),
                BattleModifierType.WaveDelayMultiplier,
                modifiers.waveDelayMultiplier,
                $"难度调整: 波次延迟 x{modifiers.waveDelayMultiplier:F2}",
                DIFFICULTY_MODIFIER_SOURCE
            );
            battleModifierSystem.AddModifier(modifier);
            Debug.Log($"  - 波次延迟倍率: {modifiers.waveDelayMultiplier:F2}");
        }
    }

    /// <summary>
    /// 实体初始化完成时回调（应用敌方属性修改Buff）
    /// </summary>
    private void OnEntityInitialized(Entity entity)
    {
        // 只有当难度系统激活时才处理
        if (!isDifficultyActive || currentDifficulty == null)
        {
            // Between CleanupDifficulty and the next InitializeDifficulty, newly initialized
            // entities get no difficulty buffs.
            return;
        }

        // 只处理敌方实体（阵营为Zombie）
        // 因为难度Buff专门针对敌方
        if (entity.CurrentFaction != Faction.Zombie)
        {
            // Entities of any other faction are left untouched.
            return;
        }

        // 应用难度Buff
        ApplyDifficultyBuffsToEntity(entity, currentDifficulty);
    }

    /// <summary>
    /// 为实体应用难度Buff（临时Buff，战斗结束清除）
    /// </summary>
    private void ApplyDifficultyBuffsToEntity(Entity entity, DifficultyOption difficulty)
    {
        // Builds up to two buffs: the level bonus as its own buff, applied at once, and then one
        // combined buff that holds every remaining stat change.
        DifficultyModifiers modifiers = difficulty.modifiers;
        // Collects the non-level stat changes so they reach the entity as a single buff rather
        // than one buff per stat.
        List<AttributeModifier> attributeModifiers = new List<AttributeModifier>();

        // 敌方等级加成（Level属性）
        if (Mathf.Abs(modifiers.enemyLevelAddition) > 0.001f)
        {
            string sign = modifiers.enemyLevelAddition >= 0 ? "+" : "";
            // Level is kept out of the combined buff and is applied even when no other stat
            // differs from its neutral value.
            Buff levelBuff = new Buff
            {
                buffName = $"难度等级加成",
                description = $"等级 {sign}{modifiers.enemyLevelAddition}",
                isStatic = true,
                duration = 0f,
                remainingDuration = 0f,
                currentStacks = 1,
                maxStacks = 1,
                stackType = BuffStackType.Independent,
                expireType = BuffExpireType.RemoveAll,
                buffType = BuffType.System,
                modifiers = new System.Collections.Generic.List<AttributeModifier>
                {
                    new AttributeModifier(
                        AttributeType.Level,
                        ModifierType.FlatAdd,
                        modifiers.enemyLevelAddition,
                        -1f
                    )
                }
            };
            // Applied before the other stats are gathered, so the entity always receives the level
            // buff first.
            entity.ApplyBuff(levelBuff);
            Debug.Log($"[DifficultyManager] {entity.name} 等级提升Buff: {sign}{modifiers.enemyLevelAddition}");
        }

        // 敌方生命倍率
        if (Mathf.Abs(modifiers.enemyHpMultiplier - 1f) > 0.001f)
        {
            // Multipliers become percent offsets from 1 and are passed with PercentMult: a health
            // multiplier of 1.5 gives 50, and 0.8 gives -20.
            float percentValue = (modifiers.enemyHpMultiplier - 1f) * 100f;
            attributeModifiers.Add(new AttributeModifier(
                AttributeType.Health,
                ModifierType.PercentMult,
                percentValue,
                -1f
            ));
        }

        // 敌方攻击倍率
        if (Mathf.Abs(modifiers.enemyAttackMultiplier - 1f) > 0.001f)
        {
            float percentValue = (modifiers.enemyAttackMultiplier - 1f) * 100f;
            attributeModifiers.Add(new AttributeModifier(
                AttributeType.Attack,
                ModifierType.PercentMult,
                percentValue,
                -1f
            ));
        }

        // 敌方防御倍率
        if (Mathf.Abs(modifiers.enemyDefenseMultiplier - 1f) > 0.001f)
        {
            float percentValue = (modifiers.enemyDefenseMultiplier - 1f) * 100f;
            attributeModifiers.Add(new AttributeModifier(
                AttributeType.Defense,
                ModifierType.PercentMult,
                percentValue,
                -1f
            ));
        }

        // 敌方速度倍率
        if (Mathf.Abs(modifiers.enemySpeedMultiplier - 1f) > 0.001f)
        {
            float percentValue = (modifiers.enemySpeedMultiplier - 1f) * 100f;
            attributeModifiers.Add(new AttributeModifier(
                AttributeType.Speed,
                ModifierType.PercentMult,
                percentValue,
                -1f
            ));
        }

        // 敌方暴击率加成
        if (Mathf.Abs(modifiers.enemyCritRateAddition) > 0.001f)
        {
            // Crit rate is passed through unchanged as a flat value, unlike the multipliers above,
            // which are converted to percentages.
            attributeModifiers.Add(new AttributeModifier(
                AttributeType.CritRate,
                ModifierType.FlatAdd,
                modifiers.enemyCritRateAddition,
                -1f
            ));
        }

        // 敌方暴击伤害倍率
        if (Mathf.Abs(modifiers.enemyCritDamageMultiplier - 1f) > 0.001f)
        {
            // Uses the same conversion as the other multipliers, so a crit damage multiplier of
            // 1.25 becomes 25.
            float percentValue = (modifiers.enemyCritDamageMultiplier - 1f) * 100f;
            attributeModifiers.Add(new AttributeModifier(
                AttributeType.CritDamage,
                ModifierType.PercentMult,
                percentValue,
                -1f
            ));
        }

        // 敌方减伤加成
        if (Mathf.Abs(modifiers.enemyDamageReductionAddition) > 0.001f)
        {
            // Damage reduction is also a flat addition passed through unchanged.
            attributeModifiers.Add(new AttributeModifier(
                AttributeType.DamageReduction,
                ModifierType.FlatAdd,
                modifiers.enemyDamageReductionAddition,
                -1f
            ));
        }

        // 只有当有属性修改时才创建Buff
        if (attributeModifiers.Count > 0)
        {
            // 创建难度Buff（静态Buff，战斗结束清除）
            Buff difficultyBuff = new Buff
            {
                buffName = $"难度调整 Lv.{difficulty.difficultyNumber}",
                description = BuildBuffDescription(difficulty),
                isStatic = true,              // 静态Buff（不随时间消失）
                duration = 0f,                // 永久
                remainingDuration = 0f,
                currentStacks = 1,
                maxStacks = 1,
                stackType = BuffStackType.Independent,
                expireType = BuffExpireType.RemoveAll,
                buffType = BuffType.System,   // 标记为系统Buff
                modifiers = attributeModifiers
            };

            // 应用Buff到实体
            entity.ApplyBuff(difficultyBuff);
            // The logged description comes from BuildBuffDescription, which names only health,
            // attack, defense and speed.
            Debug.Log($"[DifficultyManager] 为 {entity.name} 应用难度Buff: {difficultyBuff.description}");
        }
    }

    /// <summary>
    /// 构建Buff描述文本
    /// </summary>
    private string BuildBuffDescription(DifficultyOption difficulty)
    {
        // Names only the health, attack, defense and speed multipliers that differ from 1 by more
        // than 0.001, each to two decimals; health 1.5 and speed 0.9 give "生命 x1.50, 速度 x0.90".
        DifficultyModifiers m = difficulty.modifiers;
        List<string> parts = new List<string>();

        if (Mathf.Abs(m.enemyHpMultiplier - 1f) > 0.001f)
            parts.Add($"生命 x{m.enemyHpMultiplier:F2}");
        if (Mathf.Abs(m.enemyAttackMultiplier - 1f) > 0.001f)
            parts.Add($"攻击 x{m.enemyAttackMultiplier:F2}");
        if (Mathf.Abs(m.enemyDefenseMultiplier - 1f) > 0.001f)
            parts.Add($"防御 x{m.enemyDefenseMultiplier:F2}");
        if (Mathf.Abs(m.enemySpeedMultiplier - 1f) > 0.001f)
            parts.Add($"速度 x{m.enemySpeedMultiplier:F2}");

        // When none of those four apply, for example when the buff holds only crit or damage
        // reduction changes, the fixed fallback text is returned.
        return parts.Count > 0 ? string.Join(", ", parts) : "难度调整";
    }

    /// <summary>
    /// 清理难度系统（由GameLoopManager调用）
    /// </summary>
    public void CleanupDifficulty()
    {
        // With no active difficulty nothing is cleared, including any modifiers still tagged with
        // the difficulty source.
        if (!isDifficultyActive)
        {
            return;
        }

        Debug.Log($"[DifficultyManager] ========== 清理难度系统 ==========");

        // 1. 清除战斗修改器
        BattleModifierSystem battleModifierSystem = BattleModifierSystem.Instance;
        // If the modifier system is gone, the tagged modifiers are not removed, but the state
        // below is still reset.
        if (battleModifierSystem != null)
        {
            battleModifierSystem.ClearModifiersBySource(DIFFICULTY_MODIFIER_SOURCE);
            Debug.Log($"[DifficultyManager] 已清除战斗修改器");
        }



        // 2. 敌方Buff在战斗结束时会被RemoveAllBuff(Static)清除

        // 3. 重置状态
        currentDifficulty = null;
        // After this, OnEntityInitialized ignores new entities and GetDifficultyInfo returns the
        // inactive message.
        isDifficultyActive = false;

        Debug.Log($"[DifficultyManager] ========== 难度系统清理完成 ==========");
    }

    #endregion

    #region 查询方法

    /// <summary>获取当前难度配置</summary>
    public DifficultyOption GetCurrentDifficulty()
    {
        // Null before initialization and after cleanup.
        return currentDifficulty;
    }

    /// <summary>判断是否激活</summary>
    public bool IsDifficultyActive()
    {
        return isDifficultyActive;
    }

    /// <summary>获取当前激活难度的调试信息</summary>
    public string GetDifficultyInfo()
    {
        // Returns a fixed message instead of reading modifiers when nothing is active.
        if (!isDifficultyActive || currentDifficulty == null)
        {
            return "难度系统未激活";
        }

        DifficultyModifiers m = currentDifficulty.modifiers;
        // Multipliers print to two decimals. Additions print with a sign and fall back to 0 when
        // within 0.001 of zero, so a wave addition of 2 shows as +2 and one of 0.0005 shows as 0.
        // Crit rate and damage reduction additions also print to two decimals.
        return $"=== 难度信息 ===\n" +
               $"名称: {currentDifficulty.GetNameForUI()}\n" +
               $"编号: {currentDifficulty.difficultyNumber}\n" +
               $"推荐等级: {currentDifficulty.recommendedPlayerLevel}\n\n" +
               $"【战斗修改器】\n" +
               $"僵尸数量倍率: {m.zombieCountMultiplier:F2}\n" +
               $"僵尸数量加成: {(Mathf.Abs(m.zombieCountAddition) > 0.001f ? $"{(m.zombieCountAddition >= 0 ? "+" : "")}{m.zombieCountAddition}" : "0")}\n" +
               $"精英数量倍率: {m.eliteCountMultiplier:F2}\n" +
               $"精英数量加成: {(Mathf.Abs(m.eliteCountAddition) > 0.001f ? $"{(m.eliteCountAddition >= 0 ? "+" : "")}{m.eliteCountAddition}" : "0")}\n" +
               $"波次数量加成: {(Mathf.Abs(m.waveCountAddition) > 0.001f ? $"{(m.waveCountAddition >= 0 ? "+" : "")}{m.waveCountAddition}" : "0")}\n" +
               $"世界实体倍率: {m.worldEntityCountMultiplier:F2}\n" +
               $"世界实体加成: {(Mathf.Abs(m.worldEntityCountAddition) > 0.001f ? $"{(m.worldEntityCountAddition >= 0 ? "+" : "")}{m.worldEntityCountAddition}" : "0")}\n" +
               $"波次延迟倍率: {m.waveDelayMultiplier:F2}\n\n" +
               $"【敌方属性修改】\n" +
               $"等级加成: {(Mathf.Abs(m.enemyLevelAddition) > 0.001f ? $"{(m.enemyLevelAddition >= 0 ? "+" : "")}{m.enemyLevelAddition}" : "0")}\n" +
               $"生命倍率: {m.enemyHpMultiplier:F2}\n" +
               $"攻击倍率: {m.enemyAttackMultiplier:F2}\n" +
               $"防御倍率: {m.enemyDefenseMultiplier:F2}\n" +
               $"速度倍率: {m.enemySpeedMultiplier:F2}\n" +
               $"暴击率加成: {(Mathf.Abs(m.enemyCritRateAddition) > 0.001f ? $"{(m.enemyCritRateAddition >= 0f ? "+" : "")}{m.enemyCritRateAddition:F2}" : "0")}\n" +
               $"暴击伤害倍率: {m.enemyCritDamageMultiplier:F2}\n" +
               $"减伤加成: {(Mathf.Abs(m.enemyDamageReductionAddition) > 0.001f ? $"{(m.enemyDamageReductionAddition >= 0f ? "+" : "")}{m.enemyDamageReductionAddition:F2}" : "0")}\n" +
               $"备注: {m.specialNotes}";
    }
    #endregion
}
