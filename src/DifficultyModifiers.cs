/*
 * Groups the per-difficulty tuning values that a DifficultyOption carries: spawn-count and wave
 * adjustments for battles and the overworld, scaling of enemy stats, and curios granted once the
 * first battle is over. It is plain serialized data with no logic of its own, edited in the
 * Inspector under three headed sections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 难度修改器：战斗数量/波次修改、敌方属性修改、首战后获得的奇物（默认值均为无影响）
/// </summary>
[Serializable]
public class DifficultyModifiers
{
    [Header("战斗修改器")]
    public float zombieCountMultiplier = 1f;        // 僵尸数量倍率
    public int zombieCountAddition = 0;             // 僵尸数量加成
    public float eliteCountMultiplier = 1f;         // 精英数量倍率
    public int eliteCountAddition = 0;              // 精英数量加成
    public int waveCountAddition = 0;               // 波次数量加成
    public float worldEntityCountMultiplier = 1f;   // 大世界实体数量倍率
    public int worldEntityCountAddition = 0;        // 大世界实体数量加成
    public float waveDelayMultiplier = 1f;          // 波次延迟倍率

    [Header("敌方属性修改")]
    public int enemyLevelAddition = 0;              // 敌方等级加成
    public float enemyHpMultiplier = 1f;            // 敌方生命倍率
    public float enemyAttackMultiplier = 1f;        // 敌方攻击倍率
    public float enemyDefenseMultiplier = 1f;       // 敌方防御倍率
    public float enemySpeedMultiplier = 1f;         // 敌方速度倍率
    public float enemyCritRateAddition = 0f;        // 敌方暴击率加成
    public float enemyCritDamageMultiplier = 1f;    // 敌方暴击伤害倍率
    public float enemyDamageReductionAddition = 0f; // 敌方减伤加成

    [Header("首场战斗后获得的奇物")]
    public List<CurioSO> gainCuriosAfterFirstBattle = new List<CurioSO>();

    [TextArea(2, 4)]
    public string specialNotes = "";                // 备注
}
