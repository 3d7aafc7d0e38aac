/*
 * Per-navi-type battle settings: how many world entities to spawn, whether they are placed
 * randomly, and the battle type with its wave list. CreateDefault derives the count and the battle
 * type from the navi type, then fills waves according to that battle type. Waves built here carry
 * counts and delays but no zombie pools; WorldZombieSpawnConfig.GetBattleConfig supplies the pools
 * when it copies the waves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class NaviTypeBattleConfig
{
    [Header("基础配置")]
    public SceneNaviType naviType;

    [UnityEngine.Tooltip("在大世界刷新的实体数量")]
    public int worldEntityCount = 3;

    [UnityEngine.Tooltip("是否随机分布位置")]
    public bool randomPosition = true;

    [Header("战斗波次配置")]
    [UnityEngine.Tooltip("战斗类型")]
    public BattleType battleType = BattleType.Normal;

    [UnityEngine.Tooltip("波次配置列表")]
    public List<BattleWaveConfig> waveConfigs = new List<BattleWaveConfig>();

    /// <summary>
    /// 创建默认配置（用于自动生成）
    /// </summary>
    public static NaviTypeBattleConfig CreateDefault(SceneNaviType type)
    {
        // battleType must be set before CreateDefaultWaves runs, because that method switches on
        // config.battleType.
        var config = new NaviTypeBattleConfig
        {
            naviType = type,
            worldEntityCount = GetDefaultWorldEntityCount(type),
            randomPosition = true,
            battleType = GetDefaultBattleType(type),
            waveConfigs = new List<BattleWaveConfig>()
        };

        // 根据类型自动生成波次
        CreateDefaultWaves(config);

        return config;
    }

    private static int GetDefaultWorldEntityCount(SceneNaviType type)
    {
        // Only Foe spawns three world entities; every other type, including unlisted ones, spawns
        // one.
        return type switch
        {
            SceneNaviType.Foe => 3,
            SceneNaviType.Elite => 1,
            SceneNaviType.Boss => 1,
            _ => 1
        };
    }

    private static BattleType GetDefaultBattleType(SceneNaviType type)
    {
        // Unlisted navi types fall back to Normal, so CreateDefault always produces one of the
        // four types that CreateDefaultWaves handles.
        return type switch
        {
            SceneNaviType.Foe => BattleType.Normal,
            SceneNaviType.Elite => BattleType.Elite,
            SceneNaviType.Boss => BattleType.Boss,
            SceneNaviType.BossMini => BattleType.BossMini,
            _ => BattleType.Normal
        };
    }

    private static void CreateDefaultWaves(NaviTypeBattleConfig config)
    {
        // A battle type outside the four cases leaves waveConfigs empty. Default totals: Normal
        // has 3 waves of 8 (24 normal zombies), Elite 25 normal and 30 elite, BossMini 20 and 30,
        // and Boss 20 and 60 with 3 second delays.
        switch (config.battleType)
        {
            case BattleType.Normal:
                // 3波普通战斗
                for (int i = 0; i < 3; i++)
                {
                    config.waveConfigs.Add(new BattleWaveConfig
                    {
                        waveIndex = i,
                        zombieCount = 8,
                        eliteZombieCount = 0,
                        waveCompleteDelay = 2f
                    });
                }
                break;

            case BattleType.Elite:
                // 精英战
                config.waveConfigs.Add(new BattleWaveConfig
                {
                    waveIndex = 0,
                    zombieCount = 10,
                    eliteZombieCount = 10,
                    waveCompleteDelay = 2f
                });
                config.waveConfigs.Add(new BattleWaveConfig
                {
                    waveIndex = 1,
                    zombieCount = 15,
                    eliteZombieCount = 20,
                    waveCompleteDelay = 2f
                });
                break;

            case BattleType.BossMini:
                // 迷你Boss战
                config.waveConfigs.Add(new BattleWaveConfig
                {
                    waveIndex = 0,
                    zombieCount = 10,
                    eliteZombieCount = 15,
                    waveCompleteDelay = 2f
                });
                config.waveConfigs.Add(new BattleWaveConfig
                {
                    waveIndex = 1,
                    zombieCount = 10,
                    eliteZombieCount = 15,
                    waveCompleteDelay = 2f
                });
                break;

            case BattleType.Boss:
                // 2波Boss战
                config.waveConfigs.Add(new BattleWaveConfig
                {
                    waveIndex = 0,
                    zombieCount = 10,
                    eliteZombieCount = 20,
                    waveCompleteDelay = 3f
                });
                // The final Boss wave gets an empty boss list; no boss is chosen here.
                config.waveConfigs.Add(new BattleWaveConfig
                {
                    waveIndex = 1,
                    zombieCount = 10,
                    eliteZombieCount = 40,
                    bossZombies = new List<ZombieSO>(),
                    waveCompleteDelay = 3f
                });
                break;
        }
    }
}
