/*
 * A serializable battle description: a name, a BattleType, victory and defeat callbacks, an
 * ordered list of BattleWaveConfig waves and a count of entities placed in the large world. Three
 * static factories build fallback configurations with fixed wave counts and empty spawn lists, and
 * each logs a message when it is called. GetTotalWaves and ValidateConfig read only the waves
 * list, and validation fails only when that list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 战斗配置（波次化架构）
/// 每个波次包含僵尸数量、僵尸生成权重、敌人等级等详细配置
/// </summary>	
[System.Serializable]
public class BattleConfig
{
    #region 数据结构
    [Header("基础配置")]
    public string battleName;
    public BattleType battleType;

    /// <summary>
    /// 战斗回调（由GameProgressManager注入）
    /// </summary>
    public System.Action OnVictory;
    /// <summary>
    /// These are public delegate fields rather than events, so any holder can invoke them directly,
    /// and assigning with = replaces every earlier subscriber.
    /// </summary>
    public System.Action OnDefeat;

    [Header("波次配置")]
    public List<BattleWaveConfig> waves = new List<BattleWaveConfig>();


    [Header("大世界实体配置")]
    [Tooltip("在大世界生成的实体数量")]
    public int worldEntityCount = 3;
    #endregion
    #region 快捷创建方法


    /// <summary>
    /// 创建默认普通战斗配置（3波，每波8僵尸）
    /// </summary>
    public static BattleConfig CreateDefaultNormal()
    {
        Debug.Log("错误地创建了普通战斗配置");

        var config = new BattleConfig
        {
            battleName = "普通战斗",
            battleType = BattleType.Normal,
            worldEntityCount = 3
        };
        // Builds three identical waves with indices 0 to 2, each with 8 regular zombies and a
        // 2-second completion delay. possibleZombies starts as an empty list rather than null.
        for (int i = 0; i < 3; i++)
        {
            config.waves.Add(new BattleWaveConfig()
            {
                waveIndex = i,
                zombieCount = 8,
                eliteZombieCount = 0,
                possibleZombies = new System.Collections.Generic.List<ZombieSpawnWeight>(),
                waveCompleteDelay = 2f
            });
        }
        return config;
    }

    /// <summary>
    /// 创建默认精英战斗配置（2波，第二波少量精英）
    /// </summary>
    public static BattleConfig CreateDefaultElite()
    {
        Debug.Log("错误地创建了精英战斗配置");

        // The waves = { ... } collection initializer calls Add on the list made by the field
        // initializer, so the result holds exactly these two waves. Only the second wave gets a
        // bossZombies list, and it is empty.
        return new BattleConfig
        {
            battleName = "精英战斗",
            battleType = BattleType.Elite,
            worldEntityCount = 1,
            waves =
            {
            new BattleWaveConfig
            {
                waveIndex = 0,
                zombieCount = 12,
                eliteZombieCount = 0,
                possibleZombies = new System.Collections.Generic.List<ZombieSpawnWeight>(),
                waveCompleteDelay = 2f
            },
            new BattleWaveConfig
            {
                waveIndex = 1,
                zombieCount = 8,
                eliteZombieCount = 1,
                bossZombies = new System.Collections.Generic.List<ZombieSO>(),
                possibleZombies = new System.Collections.Generic.List<ZombieSpawnWeight>(),
                waveCompleteDelay = 2f
            }
            }
        };
    }

    /// <summary>
    /// 创建默认BOSS战斗配置（2波，第2波有BOSS）
    /// </summary>
    public static BattleConfig CreateDefaultBoss()
    {
        Debug.Log("错误地创建了BOSS战斗配置");

        // Two waves of 18 and then 20 zombies, each with a 3-second delay. The second wave's
        // bossZombies list starts empty, so it holds no boss entry until someone fills it.
        return new BattleConfig
        {
            battleName = "BOSS战斗",
            battleType = BattleType.Boss,
            worldEntityCount = 1,
            waves =
            {
            new BattleWaveConfig
            {
                waveIndex = 0,
                zombieCount = 18,
                eliteZombieCount = 0,
                possibleZombies = new System.Collections.Generic.List<ZombieSpawnWeight>(),
                waveCompleteDelay = 3f
            },
            new BattleWaveConfig
            {
                waveIndex = 1,
                zombieCount = 20,
                eliteZombieCount = 0,
                bossZombies = new System.Collections.Generic.List<ZombieSO>(),
                possibleZombies = new System.Collections.Generic.List<ZombieSpawnWeight>(),
                waveCompleteDelay = 3f
            }
            }
        };
    }
    #endregion

    /// <summary>
    /// 获取总波次数
    /// </summary>
    public int GetTotalWaves()
    {
        return waves.Count;
    }

    /// <summary>
    /// 验证配置有效性
    /// </summary>
    public bool ValidateConfig()
    {
        // The only condition checked is an empty waves list, which logs an error naming the
        // battle. Any non-empty list passes, whatever its waves contain.
        if (waves.Count == 0)
        {
            Debug.LogError($"[BattleConfig] {battleName} 没有配置波次");
            return false;
        }

       

        return true;
    }
}
