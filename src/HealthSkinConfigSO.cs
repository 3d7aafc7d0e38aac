/*
 * ScriptableObject asset that maps a monster's health fraction to Spine skin names and to drops
 * that fire when health falls past thresholds. GetActiveSkins merges every interval that contains
 * the current fraction. GetTriggeredDropItems compares the previous and current fractions, so each
 * threshold fires once per crossing. Both return a shared buffer that the next call of the same
 * method clears, so a result must be used before calling again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 生命值皮肤配置：按怪物生命值百分比（0~1）决定显示的 Spine 皮肤组合，
/// 以及生命值降过阈值时触发的掉落物
/// </summary>
[CreateAssetMenu(fileName = "HealthSkinConfig", menuName = "僵尸/Health Skin Config")]
public class HealthSkinConfigSO : ScriptableObject
{
    [Header("生命值区间 → 皮肤")]
    public List<HealthSkinConfig> configs = new List<HealthSkinConfig>();

    [Header("掉落物")]
    public List<DropItemConfig> dropItems = new List<DropItemConfig>();

    // 返回的列表复用，调用方只读取、不保存
    [NonSerialized] private List<string> activeSkinsBuffer;
    [NonSerialized] private List<DropItemConfig> triggeredDropsBuffer;

    /// <summary>
    /// 获取该生命值百分比下应显示的皮肤（所有命中区间的皮肤按配置顺序合并去重）
    /// </summary>
    public List<string> GetActiveSkins(float healthPercent)
    {
        if (activeSkinsBuffer == null)
        {
            activeSkinsBuffer = new List<string>(8);
        }
        activeSkinsBuffer.Clear();

        if (configs == null)
        {
            return activeSkinsBuffer;
        }

        foreach (HealthSkinConfig config in configs)
        {
            if (config == null || config.skinNames == null || !config.Contains(healthPercent))
            {
                continue;
            }

            foreach (string skinName in config.skinNames)
            {
                // The linear Contains check keeps first-seen order, so intervals giving [a, b] and
                // [b, c] merge to [a, b, c].
                if (!string.IsNullOrEmpty(skinName) && !activeSkinsBuffer.Contains(skinName))
                {
                    activeSkinsBuffer.Add(skinName);
                }
            }
        }

        return activeSkinsBuffer;
    }

    /// <summary>
    /// 获取生命值从 previousPercent 降到 currentPercent 时越过阈值的掉落物（一次跨过多个阈值时全部触发）
    /// </summary>
    public List<DropItemConfig> GetTriggeredDropItems(float previousPercent, float currentPercent)
    {
        if (triggeredDropsBuffer == null)
        {
            triggeredDropsBuffer = new List<DropItemConfig>(4);
        }
        triggeredDropsBuffer.Clear();

        // Rising or unchanged health returns an empty list, so healing never fires drops.
        if (dropItems == null || currentPercent >= previousPercent)
        {
            return triggeredDropsBuffer;
        }

        foreach (DropItemConfig drop in dropItems)
        {
            // Fires when the threshold lies in [current, previous): with threshold 0.5, going from
            // 0.6 to 0.5 fires, while going from 0.5 to 0.3 does not because 0.5 was already
            // crossed.
            if (drop != null && previousPercent > drop.triggerHealthPercent && currentPercent <= drop.triggerHealthPercent)
            {
                triggeredDropsBuffer.Add(drop);
            }
        }

        return triggeredDropsBuffer;
    }
}

/// <summary>
/// 一个生命值区间（minHealthPercent, maxHealthPercent] 内显示的皮肤；下限为 0 时包含 0
/// </summary>
[Serializable]
public class HealthSkinConfig
{
    [Tooltip("区间下限（不含），0 表示包含 0")]
    [Range(0f, 1f)]
    public float minHealthPercent = 0f;

    [Tooltip("区间上限（含）")]
    [Range(0f, 1f)]
    public float maxHealthPercent = 1f;

    [Tooltip("该区间显示的皮肤名称")]
    public List<string> skinNames = new List<string>();

    public bool Contains(float healthPercent)
    {
        if (healthPercent > maxHealthPercent)
        {
            return false;
        }
        // A lower bound of zero or below also admits the bound itself, so (0, 0.5] matches 0,
        // while (0.2, 0.5] rejects 0.2 and accepts 0.5.
        return healthPercent > minHealthPercent || minHealthPercent <= 0f;
    }
}
