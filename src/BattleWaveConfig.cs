/*
 * Serializable per-wave spawn settings, read by BattleManager and scaled on cloned copies by
 * BattleModifierSystem.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 戴夫战斗 - 波次配置
/// </summary>
[Serializable]
public class BattleWaveConfig
{
    [Tooltip("波次索引")]
    public int waveIndex;
    
    [Tooltip("本波次精英僵尸数量")]
    public int eliteZombieCount;
    
    [Tooltip("本波次普通僵尸数量")]
    public int zombieCount = 8;
    
    [Tooltip("本波次BOSS僵尸")]
    public List<ZombieSO> bossZombies = new List<ZombieSO>();
    
    [Tooltip("可能出现的普通僵尸及权重")]
    public List<ZombieSpawnWeight> possibleZombies = new List<ZombieSpawnWeight>();

    [Tooltip("可能出现的精英僵尸及权重")]
    public List<ZombieSpawnWeight> possibleEliteZombies = new List<ZombieSpawnWeight>();
    
    /// <summary>
    /// Seconds OnWaveComplete waits after the wave is cleared before spawning the next wave.
    /// </summary>
    [Tooltip("波次完成延迟时间(秒)")]
    public float waveCompleteDelay = 2f;
}
