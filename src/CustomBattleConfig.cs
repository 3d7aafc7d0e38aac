/*
 * Builds a BattleConfig subtype that also carries victory and defeat effect lists and two extra
 * callbacks. Instances come from CreateCustom, which starts with no waves, or from
 * CreateFromBattleConfig, which copies another config's waves. They are then filled through
 * chainable Add and Set methods that each return the same instance. ExecuteVictory and
 * ExecuteDefeat run the matching effect list, then the custom callback, then the inherited
 * OnVictory or OnDefeat. The pool setters only touch waves already present, so add waves before
 * calling SetZombiePool or SetEliteZombiePool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class CustomBattleConfig : BattleConfig
{
    [Header("自定义战斗配置")]
    [Tooltip("是否反转胜负判定")]
    public bool reverseVictoryDefeat = false;

    [Tooltip("失败是否结算游戏")]
    public bool defeatEndsGame = true;

    [Header("胜利效果")]
    [Tooltip("胜利时执行的效果列表")]
    public BattleResultEffects victoryEffects = new BattleResultEffects();

    [Header("失败效果")]
    [Tooltip("失败时执行的效果列表")]
    public BattleResultEffects defeatEffects = new BattleResultEffects();

    [Tooltip("额外的胜利回调")]
    public Action OnCustomVictory;

    [Tooltip("额外的失败回调")]
    public Action OnCustomDefeat;

    /// <summary>
    /// 创建自定义战斗配置
    /// </summary>
    public static CustomBattleConfig CreateCustom(string battleName, BattleType battleType, 
        bool reverseVictoryDefeat = false, bool defeatEndsGame = true)
    {
        // Starts with one world entity and an empty wave list, so waves have to be added
        // afterwards with AddWave or AddSimpleWave.
        var config = new CustomBattleConfig
        {
            battleName = battleName,
            battleType = battleType,
            reverseVictoryDefeat = reverseVictoryDefeat,
            defeatEndsGame = defeatEndsGame,
            worldEntityCount = 1,
            waves = new List<BattleWaveConfig>()
        };

        return config;
    }

    /// <summary>
    /// 复制现有BattleConfig并转换为可自定义的版本
    /// </summary>
    public static CustomBattleConfig CreateFromBattleConfig(BattleConfig baseConfig, 
        bool reverseVictoryDefeat = false, bool defeatEndsGame = true)
    {
        // Only name, type and world entity count are taken from baseConfig. Other BattleConfig
        // members, such as its OnVictory and OnDefeat, are not carried over. A null baseConfig or
        // a null baseConfig.waves makes this throw.
        var config = new CustomBattleConfig
        {
            battleName = baseConfig.battleName,
            battleType = baseConfig.battleType,
            worldEntityCount = baseConfig.worldEntityCount,
            reverseVictoryDefeat = reverseVictoryDefeat,
            defeatEndsGame = defeatEndsGame,
            waves = new List<BattleWaveConfig>()
        };

        // 复制波次配置
        foreach (var wave in baseConfig.waves)
        {
            // Each wave is rebuilt with new lists, so adding to or removing from this config's
            // pools leaves baseConfig's lists untouched. A null source list becomes an empty one.
            var newWave = new BattleWaveConfig
            {
                waveIndex = wave.waveIndex,
                zombieCount = wave.zombieCount,
                eliteZombieCount = wave.eliteZombieCount,
                waveCompleteDelay = wave.waveCompleteDelay,
                possibleZombies = wave.possibleZombies != null ? 
                    new List<ZombieSpawnWeight>(wave.possibleZombies) : new List<ZombieSpawnWeight>(),
                possibleEliteZombies = wave.possibleEliteZombies != null ? 
                    new List<ZombieSpawnWeight>(wave.possibleEliteZombies) : new List<ZombieSpawnWeight>(),
                bossZombies = wave.bossZombies != null ? 
                    new List<ZombieSO>(wave.bossZombies) : new List<ZombieSO>()
            };
            config.waves.Add(newWave);
        }

        return config;
    }

    /// <summary>
    /// 添加胜利效果
    /// </summary>
    public CustomBattleConfig AddVictoryEffect(EffectComponentSO effect)
    {
        // The list is created on demand in case it is null. Returning this lets calls chain, as in
        // AddVictoryEffect(a).AddDefeatEffect(b).
        if (victoryEffects.effects == null)
        {
            victoryEffects.effects = new List<EffectComponentSO>();
        }
        victoryEffects.effects.Add(effect);
        return this;
    }

    /// <summary>
    /// 添加多个胜利效果
    /// </summary>
    public CustomBattleConfig AddVictoryEffects(params EffectComponentSO[] effects)
    {
        if (victoryEffects.effects == null)
        {
            victoryEffects.effects = new List<EffectComponentSO>();
        }
        // Calling with no arguments adds nothing, because params then passes an empty array.
        victoryEffects.effects.AddRange(effects);
        return this;
    }

    /// <summary>
    /// 添加失败效果
    /// </summary>
    public CustomBattleConfig AddDefeatEffect(EffectComponentSO effect)
    {
        if (defeatEffects.effects == null)
        {
            defeatEffects.effects = new List<EffectComponentSO>();
        }
        defeatEffects.effects.Add(effect);
        return this;
    }

    /// <summary>
    /// 添加多个失败效果
    /// </summary>
    public CustomBattleConfig AddDefeatEffects(params EffectComponentSO[] effects)
    {
        if (defeatEffects.effects == null)
        {
            defeatEffects.effects = new List<EffectComponentSO>();
        }
        defeatEffects.effects.AddRange(effects);
        return this;
    }

    /// <summary>
    /// 添加波次配置
    /// </summary>
    public CustomBattleConfig AddWave(BattleWaveConfig waveConfig)
    {
        // The caller's object is changed: its waveIndex is overwritten with its position in the
        // list. With two waves already present, the new wave gets index 2.
        waveConfig.waveIndex = waves.Count;
        waves.Add(waveConfig);
        return this;
    }

    /// <summary>
    /// 快速添加简单波次
    /// </summary>
    public CustomBattleConfig AddSimpleWave(int zombieCount, int eliteCount = 0, 
        List<ZombieSO> bossZombies = null, float delay = 2f)
    {
        // No zombie pools are set here, so SetZombiePool and SetEliteZombiePool must run after all
        // waves are added. A null bossZombies becomes an empty list.
        var wave = new BattleWaveConfig
        {
            waveIndex = waves.Count,
            zombieCount = zombieCount,
            eliteZombieCount = eliteCount,
            bossZombies = bossZombies ?? new List<ZombieSO>(),
            waveCompleteDelay = delay
        };
        waves.Add(wave);
        return this;
    }

    /// <summary>
    /// 设置僵尸池权重
    /// </summary>
    public CustomBattleConfig SetZombiePool(List<ZombieSpawnWeight> zombiePool)
    {
        foreach (var wave in waves)
        {
            // Each wave gets its own copy of zombiePool, so later edits to the passed list do not
            // reach the waves. Waves added after this call keep whatever pool they already had.
            wave.possibleZombies = new List<ZombieSpawnWeight>(zombiePool);
        }
        return this;
    }

    /// <summary>
    /// 设置精英僵尸池权重
    /// </summary>
    public CustomBattleConfig SetEliteZombiePool(List<ZombieSpawnWeight> elitePool)
    {
        foreach (var wave in waves)
        {
            wave.possibleEliteZombies = new List<ZombieSpawnWeight>(elitePool);
        }
        return this;
    }

    /// <summary>
    /// 执行胜利效果
    /// </summary>
    public void ExecuteVictory()
    {
        ExecuteVictoryEffects();
    }

    /// <summary>
    /// 执行失败效果
    /// </summary>
    public void ExecuteDefeat()
    {
        ExecuteDefeatEffects();
    }

    /// <summary>
    /// 执行胜利效果
    /// </summary>
    private void ExecuteVictoryEffects()
    {
        // Steps run in a fixed order: the effect list, then OnCustomVictory, then the inherited
        // OnVictory. Each step is skipped when it is null. ExecuteDefeatEffects mirrors this with
        // the defeat members.
        Debug.Log($"[CustomBattle] 执行胜利效果");

        victoryEffects?.Execute();

        OnCustomVictory?.Invoke();
        OnVictory?.Invoke();
    }

    /// <summary>
    /// 执行失败效果
    /// </summary>
    private void ExecuteDefeatEffects()
    {
        Debug.Log($"[CustomBattle] 执行失败效果");

        defeatEffects?.Execute();

        OnCustomDefeat?.Invoke();
        OnDefeat?.Invoke();
    }
}
