/*
 * ScriptableObject asset holding the list of spawn rules and the lookups over it. GetSpawnConfig
 * picks the rule for a navi type and plane index, and the other methods read from that rule:
 * per-type settings, random normal, elite or boss picks, and GetBattleConfig. GetBattleConfig
 * turns a rule plus its per-type settings into a new BattleConfig whose waves carry copies of the
 * rule's pools. GetSpawnConfig, GetNaviTypeBattleConfig and the random pickers return null when
 * data is missing. GetNaviTypeSpawnCount and GetBattleConfig build defaults instead.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// 世界僵尸刷新配置表（首页格子游戏专用）
/// 配置在不同类型的格子中可以刷新的僵尸类型
/// </summary>
[CreateAssetMenu(fileName = "WorldZombieSpawnConfig", menuName = "战斗/世界僵尸刷新配置")]
public class WorldZombieSpawnConfig : ScriptableObject
{
    [Header("刷新配置列表")]
    [UnityEngine.Tooltip("不同类型格子的刷新配置")]
    public List<GridTypeZombieSpawnInfo> spawnConfigs = new List<GridTypeZombieSpawnInfo>();

    /// <summary>
    /// 根据格子类型和当前位面索引查找刷新配置
    /// 使用大于查找方式 + 最大下限：查找下限小于等于当前位面的最大下限配置
    /// </summary>
    public GridTypeZombieSpawnInfo GetSpawnConfig(SceneNaviType naviType, int currentPlaneIndex)
    {
        // Example: rules starting at 0, 2 and 5 that list the type leave 0 and 2 at plane 3, and
        // the rule starting at 2 is returned. OrderByDescending is stable, so on equal start
        // indexes the earlier list entry wins. No match gives null.
        if (spawnConfigs == null)
            return null;
        
        // 查找所有满足条件的配置，找到下限最大的那个
        return spawnConfigs
            .Where(c => c != null && c.spawnInNaviTypes != null && 
                c.startFromPlaneIndex <= currentPlaneIndex &&  // 使用小于等于，匹配"大于等于"的需求
                c.spawnInNaviTypes.Contains(naviType))
            .OrderByDescending(c => c.startFromPlaneIndex)  // 按下限降序排序
            .FirstOrDefault();
    }
    
     /// <summary>
    /// 获取指定类型对应的配置
    /// </summary>
    public NaviTypeBattleConfig GetNaviTypeSpawnCount(GridTypeZombieSpawnInfo config, SceneNaviType naviType)
    {
        // Never returns null: both a null rule and a missing type produce a freshly built default,
        // which is not stored back into the rule.
        if (config == null)
        {
            return NaviTypeBattleConfig.CreateDefault(naviType);
        }

        foreach (var naviConfig in config.naviTypeBattleConfigs)
        {
            if (naviConfig != null && naviConfig.naviType == naviType)
            {
                return naviConfig;
            }
        }

        // 这里返回个默认配置
        return NaviTypeBattleConfig.CreateDefault(naviType);
    }

    /// <summary>
    /// 从刷新配置中随机选择一个僵尸
    /// </summary>
    public ZombieSO GetRandomZombie(GridTypeZombieSpawnInfo config)
    {
        if (config == null || config.zombieSpawns.Count == 0)
            return null;

        return GetRandomZombieFromWeights(config.zombieSpawns);
    }

    /// <summary>
    /// 从刷新配置中随机选择一个精英僵尸
    /// </summary>
    public ZombieSO GetRandomEliteZombie(GridTypeZombieSpawnInfo config)
    {
        if (config == null || config.eliteZombieSpawns.Count == 0)
            return null;

        return GetRandomZombieFromWeights(config.eliteZombieSpawns);
    }

    /// <summary>
    /// 根据权重随机选择僵尸
    /// </summary>
    private ZombieSO GetRandomZombieFromWeights(List<ZombieSpawnWeight> weights)
    {
        if (weights == null || weights.Count == 0)
            return null;

        // 计算总权重
        float totalWeight = 0f;
        // Entries with a null zombieSO add no weight and are skipped in the selection loop, so
        // they are never chosen.
        foreach (var w in weights)
        {
            if (w.zombieSO != null)
                totalWeight += w.weight;
        }

        if (totalWeight <= 0)
            return null;

        // 根据权重随机选择
        float randomValue = Random.Range(0f, totalWeight);
        float currentWeight = 0f;

        foreach (var w in weights)
        {
            if (w.zombieSO == null)
                continue;
            
            currentWeight += w.weight;
            if (randomValue <= currentWeight)
            {
                return w.zombieSO;
            }
        }

        // Fallback for when no running sum reaches the roll; the first entry's zombieSO is
        // returned as it stands.
        return weights[0].zombieSO;
    }

    /// <summary>
    /// 获取指定NaviType的战斗配置
    /// </summary>
    public NaviTypeBattleConfig GetNaviTypeBattleConfig(
        GridTypeZombieSpawnInfo config, 
        SceneNaviType naviType)
    {
        if (config == null)
            return null;

        // Unlike GetNaviTypeSpawnCount, this returns null when the type is missing.
        // GetBattleConfig turns that null into a default normal battle.
        foreach (var naviConfig in config.naviTypeBattleConfigs)
        {
            if (naviConfig.naviType == naviType)
            {
                return naviConfig;
            }
        }

        return null;
    }

    /// <summary>
    /// 从刷新配置中随机选择一个BOSS僵尸
    /// </summary>
    public ZombieSO GetRandomBossZombie(GridTypeZombieSpawnInfo config)
    {
        if (config == null || config.bossZombies.Count == 0)
            return null;

        // The integer Range excludes its maximum, so each index from 0 to Count-1 is equally
        // likely.
        return config.bossZombies[Random.Range(0, config.bossZombies.Count)];
    }

    /// <summary>
    /// 根据 SceneNaviType 从刷新配置获取战斗配置
    /// </summary>
    public BattleConfig GetBattleConfig(SceneNaviType naviType, int currentPlaneIndex, string battleName = "")
    {
        // An empty battleName makes the battle take the navi type's name instead.
        GridTypeZombieSpawnInfo spawnConfig = GetSpawnConfig(naviType, currentPlaneIndex);
        if (spawnConfig == null)
        {
            Debug.LogWarning($"[WorldZombieSpawnConfig] 未找到 {naviType} 的刷新配置");
            return BattleConfig.CreateDefaultNormal();
        }

        NaviTypeBattleConfig naviConfig = GetNaviTypeBattleConfig(spawnConfig, naviType);
        if (naviConfig == null)
        {
            Debug.LogWarning($"[WorldZombieSpawnConfig] 未找到 {naviType} 的战斗配置");
            return BattleConfig.CreateDefaultNormal();
        }

        // 构造 BattleConfig
        var battleConfig = new BattleConfig
        {
            battleName = string.IsNullOrEmpty(battleName) ? naviType.ToString() : battleName,
            battleType = naviConfig.battleType,
            worldEntityCount = naviConfig.worldEntityCount,
            waves = new List<BattleWaveConfig>()
        };

        // 复制波次配置，并填充僵尸列表
        foreach (var waveConfig in naviConfig.waveConfigs)
        {
            // Pools always come from the rule, never from the per-type wave, so pools set on
            // waveConfigs do not reach the battle. Each wave gets its own list copies.
            var waveCopy = new BattleWaveConfig
            {
                waveIndex = waveConfig.waveIndex,
                zombieCount = waveConfig.zombieCount,
                eliteZombieCount = waveConfig.eliteZombieCount,
                waveCompleteDelay = waveConfig.waveCompleteDelay,
                possibleZombies = new List<ZombieSpawnWeight>(spawnConfig.zombieSpawns),
                possibleEliteZombies = new List<ZombieSpawnWeight>(spawnConfig.eliteZombieSpawns),
                bossZombies = new List<ZombieSO>()
            };

            // 如果波次配置中已有Boss配置，也填充
            if (waveConfig.bossZombies != null && waveConfig.bossZombies.Count > 0)
            {
                // Bosses listed on the per-type wave are appended; otherwise the wave keeps an
                // empty boss list.
                waveCopy.bossZombies.AddRange(waveConfig.bossZombies);
            }

            battleConfig.waves.Add(waveCopy);
        }

        return battleConfig;
    }
}
