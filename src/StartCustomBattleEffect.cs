/*
 * Starts a battle when applied, building a CustomBattleConfig in one of three ways chosen by
 * startMode: from the fields on this asset, from the world's spawn configuration for the current
 * plane, or from a BattleConfig set in code. The victory and defeat effect lists are then copied
 * onto the config, and BattleManager starts it. If a builder returns null or no case matches the
 * mode, the call ends with an error before BattleManager is used.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// 自定义战斗效果 - 支持多种配置方式
/// </summary>
[CreateAssetMenu(fileName = "Effect_StartCustomBattle", menuName = "效果/Start Custom Battle")]
public class StartCustomBattleEffect : EffectComponentSO
{
    [Header("战斗启动模式")]
    [Tooltip("选择战斗内容的来源")]
    public BattleStartMode startMode = BattleStartMode.FromGameConfig;

    [Header("基础配置")]
    [Tooltip("战斗名称（可选，留空则使用默认）")]
    public string battleNameOverride = "";
    [Tooltip("失败是否结束游戏")]
    public bool defeatEndsGame = true;
    [Tooltip("是否反转胜负判定")]
    public bool reverseVictoryDefeat = false;

    [Header("游戏配置模式设置")]
    [Tooltip("使用的NaviType（Foe/Elite/Boss）")]
    public SceneNaviType naviType = SceneNaviType.Elite;

    [Header("现有配置模式设置")]
    [Tooltip("参考的战斗配置（可在代码中设置）")]
    [HideInInspector]
    public BattleConfig referenceBattleConfig;

    [Header("完全自定义模式设置")]
    [Tooltip("战斗类型")]
    public BattleType customBattleType = BattleType.Elite;
    [Tooltip("普通僵尸数量")]
    public int zombieCount;
    [Tooltip("精英僵尸数量")]
    public int eliteZombieCount = 0;
    [Tooltip("BOSS僵尸列表")]
    public List<ZombieSO> bossZombies = new List<ZombieSO>();
    [Tooltip("波次完成延迟")]
    public float waveCompleteDelay = 2f;
    [Tooltip("普通僵尸池")]
    public List<ZombieSpawnWeight> zombiePool = new List<ZombieSpawnWeight>();
    [Tooltip("精英僵尸池")]
    public List<ZombieSpawnWeight> eliteZombiePool = new List<ZombieSpawnWeight>();

    [Tooltip("大世界实体数量")]
    public int worldEntityCount = 1;

    [Header("胜利效果")]
    [Tooltip("胜利时执行的效果列表")]
    public List<EffectComponentSO> victoryEffects = new List<EffectComponentSO>();
    [Tooltip("胜利效果延迟执行时间")]
    public float victoryEffectsDelay;

    [Header("失败效果")]
    [Tooltip("失败时执行的效果列表")]
    public List<EffectComponentSO> defeatEffects = new List<EffectComponentSO>();
    [Tooltip("失败效果延迟执行时间")]
    public float defeatEffectsDelay;

    public override void ApplyEffect()
    {
        Debug.Log($"[StartCustomBattleEffect] 启动自定义战斗，模式: {startMode}");

        // Stays null for a mode that no case handles, and the check below reports that as a
        // failure.
        CustomBattleConfig config = null;

        switch (startMode)
        {
            case BattleStartMode.FullyCustom:
                config = CreateFullyCustomConfig();
                break;
            case BattleStartMode.FromGameConfig:
                config = CreateFromGameConfig();
                break;
            case BattleStartMode.FromExistingConfig:
                config = CreateFromExistingConfig();
                break;
        }

        if (config == null)
        {
            Debug.LogError("[StartCustomBattleEffect] 创建战斗配置失败！");
            return;
        }

        // 应用效果配置
        ApplyEffectsToConfig(config);

        // 启动战斗
        if (BattleManager.Instance != null)
        {
            // By this point the config already carries the victory and defeat effects; without a
            // BattleManager the config is built and then discarded.
            BattleManager.Instance.StartBattle(config);
        }
        else
        {
            Debug.LogError("[StartCustomBattleEffect] BattleManager 未找到！");
        }
    }

    /// <summary>
    /// 创建完全自定义的战斗配置
    /// </summary>
    private CustomBattleConfig CreateFullyCustomConfig()
    {
        // An empty override gives a name built from customBattleType; the reverse and defeat flags
        // are passed straight through.
        var config = CustomBattleConfig.CreateCustom(
            string.IsNullOrEmpty(battleNameOverride) ? $"自定义{customBattleType}战斗" : battleNameOverride,
            customBattleType,
            reverseVictoryDefeat,
            defeatEndsGame);

        config.worldEntityCount = worldEntityCount;
        // All the counts and bosses go into a single wave, with waveCompleteDelay as its
        // completion delay.
        config.AddSimpleWave(zombieCount, eliteZombieCount, bossZombies, waveCompleteDelay);

        // Null or empty pools are skipped, and SetZombiePool is not called for them.
        if (zombiePool != null && zombiePool.Count > 0)
            config.SetZombiePool(zombiePool);

        if (eliteZombiePool != null && eliteZombiePool.Count > 0)
            config.SetEliteZombiePool(eliteZombiePool);

        return config;
    }

    /// <summary>
    /// 从游戏配置创建战斗
    /// </summary>
    private CustomBattleConfig CreateFromGameConfig()
    {
        // The ?. operator turns a missing SceneNaviManager into a null worldConfig, which takes
        // the same error path.
        var worldConfig = SceneNaviManager.Instance?.worldConfig;
        if (worldConfig == null || worldConfig.zombieSpawnConfig == null)
        {
            Debug.LogError("[StartCustomBattleEffect] 游戏配置未找到！");
            return null;
        }

        // 获取当前平面索引
        int currentPlaneIndex =GameProgressManager.Instance.GetCurrentPlaneIndex();

        // 获取对应类型的战斗配置
        var gameConfig = worldConfig.zombieSpawnConfig.GetBattleConfig(naviType, currentPlaneIndex, battleNameOverride);
        // The lookup uses naviType, the current plane index and battleNameOverride; a null result
        // aborts the battle.
        if (gameConfig == null)
        {
            Debug.LogError($"[StartCustomBattleEffect] 无法从游戏配置创建 {naviType} 战斗！");
            return null;
        }

        // 将 BattleConfig 转换为 CustomBattleConfig
        return CustomBattleConfig.CreateFromBattleConfig(gameConfig, reverseVictoryDefeat, defeatEndsGame);
    }

    /// <summary>
    /// 从现有 BattleConfig 创建战斗
    /// </summary>
    private CustomBattleConfig CreateFromExistingConfig()
    {
        // referenceBattleConfig is hidden in the Inspector, so this mode needs
        // SetReferenceBattleConfig to have been called before ApplyEffect.
        if (referenceBattleConfig == null)
        {
            Debug.LogError("[StartCustomBattleEffect] 未设置参考战斗配置！");
            return null;
        }

        var config = CustomBattleConfig.CreateFromBattleConfig(referenceBattleConfig, reverseVictoryDefeat, defeatEndsGame);

        // 应用名称覆盖
        if (!string.IsNullOrEmpty(battleNameOverride))
        {
            // The override is applied after conversion, replacing the name taken from the
            // reference config.
            config.battleName = battleNameOverride;
        }

        return config;
    }

    /// <summary>
    /// 应用效果配置到战斗配置
    /// </summary>
    private void ApplyEffectsToConfig(CustomBattleConfig config)
    {
        // 设置胜利效果
        if (victoryEffects != null && victoryEffects.Count > 0)
        {
            // A copy of the list is stored, so later edits to this asset's list do not reach the
            // config. An empty list leaves the config's existing effects and delay untouched.
            config.victoryEffects.effects = new List<EffectComponentSO>(victoryEffects);
            config.victoryEffects.delayBeforeExecution = victoryEffectsDelay;
        }

        // 设置失败效果
        if (defeatEffects != null && defeatEffects.Count > 0)
        {
            config.defeatEffects.effects = new List<EffectComponentSO>(defeatEffects);
            config.defeatEffects.delayBeforeExecution = defeatEffectsDelay;
        }
    }

    // 可以在代码中直接设置参考战斗配置的方法
    public void SetReferenceBattleConfig(BattleConfig config)
    {
        // Only stores the reference; it is read when ApplyEffect runs in FromExistingConfig mode.
        referenceBattleConfig = config;
    }
}
