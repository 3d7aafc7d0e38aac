/*
 * Runs effects picked at random from a pool, triggerCount times per application. Picks are made
 * with replacement, so the same entry can run repeatedly, and a failing effect does not stop the
 * draws after it.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "效果/随机效果触发", fileName = "RandomEffectTriggerSO")]
public class RandomEffectTriggerSO : EffectComponentSO
{
    [Header("随机效果池")]
    [Tooltip("可被随机触发的 EffectComponentSO 列表（允许重复触发同一个项）")]
    public List<EffectComponentSO> pool = new List<EffectComponentSO>();

    [Header("触发配置")]
    [Tooltip("每次 ApplyEffect 时要随机触发的次数（<=0 时自动视为 1）")]
    [Min(1)]
    public int triggerCount = 1;

    [Header("调试")]
    [Tooltip("是否在控制台打印每次触发的项（仅用于调试）")]
    public bool debugLogSelections = false;


    public override void ApplyEffect()
    {
        TriggerRandomWithReplacement(triggerCount);
    }


        public List<EffectComponentSO> TriggerRandomWithReplacement(int n)
    {
        var result = new List<EffectComponentSO>();
        // A null or empty pool returns an empty list and triggers nothing.
        if (pool == null || pool.Count == 0)
        {
            Debug.LogWarning("[RandomEffectTriggerSO] 池为空，未触发任何效果。", this);
            return result;
        }

        // A count of zero or less is treated as one draw.
        if (n <= 0) n = 1;

        for (int i = 0; i < n; i++)
        {
            // Each draw is uniform over the pool; with 3 entries and n = 2, index 1 can come up
            // twice.
            int idx = Random.Range(0, pool.Count); // Unity Random.Range(int,int) -> [min, max)
            var provider = pool[idx];
            // The pick is recorded before it runs, so the returned list holds one entry per draw,
            // including null picks and effects that failed.
            result.Add(provider);

            if (provider != null)
            {
                // 调用被选中的效果
                try
                {
                    provider.ApplyEffect();
                }
                catch (System.Exception ex)
                {
                    // The exception is logged and the loop continues with the next draw.
                    Debug.LogError($"[RandomEffectTriggerSO] 调用子效果 ApplyEffect 时发生异常，索引 {idx}，效果名 {(provider != null ? provider.name : "null")}。\n{ex}", this);
                }
            }
            else
            {
                Debug.LogWarning($"[RandomEffectTriggerSO] 随机选择到了 null（索引 {idx}），跳过触发。", this);
            }
        }

        return result;
    }

    #region Editor GUI / Validation
    private void OnValidate()
    {
        // Keeps Inspector values usable: a triggerCount below 1 becomes 1, and a null pool becomes
        // an empty list.
        if (triggerCount < 1)
        {
            triggerCount = 1;
        }

        if (pool == null) pool = new List<EffectComponentSO>();
    }
    #endregion
}
