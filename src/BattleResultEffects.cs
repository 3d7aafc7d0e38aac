/*
 * Holds an ordered list of effect assets that Execute applies, optionally after a delay. The list
 * is copied before any delay, and DOVirtual.DelayedCall defaults to ignoring time scale, so the
 * delay is in real time. Null entries are skipped. An empty or null list does nothing.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 战斗结果效果：自定义战斗胜利或失败时按顺序执行的效果列表，可设置执行前的延时
/// </summary>
[Serializable]
public class BattleResultEffects
{
    [Tooltip("要执行的效果列表（按顺序执行，空项跳过）")]
    public List<EffectComponentSO> effects = new List<EffectComponentSO>();

    [Tooltip("执行前的延时（秒，真实时间）；<=0 立即执行")]
    public float delayBeforeExecution = 0f;

    /// <summary>
    /// 执行全部效果（有延时则延时后执行）
    /// </summary>
    public void Execute()
    {
        if (effects == null || effects.Count == 0)
        {
            return;
        }

        // 取快照，延时期间列表被修改也不影响本次执行
        var toExecute = new List<EffectComponentSO>(effects);

        if (delayBeforeExecution > 0f)
        {
            // The lambda captures the snapshot, not the live list.
            DOVirtual.DelayedCall(delayBeforeExecution, () => ExecuteEffects(toExecute));
        }
        else
        {
            ExecuteEffects(toExecute);
        }
    }

    private static void ExecuteEffects(List<EffectComponentSO> toExecute)
    {
        foreach (var effect in toExecute)
        {
            // Null entries are passed over without stopping the rest.
            if (effect != null)
            {
                effect.ApplyEffect();
            }
        }
    }
}
