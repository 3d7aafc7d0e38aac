/*
 * Serialized data for one health-threshold drop; HealthSkinConfigSO.GetTriggeredDropItems compares
 * triggerHealthPercent against a fall in health to choose which entries fire.
 */
using System;
using UnityEngine;

/// <summary>
/// 掉落物配置：怪物生命值降过阈值时，从指定对象池取出掉落物，
/// 从对应皮肤部件（插槽/骨骼）的位置加偏移处落下
/// </summary>
[Serializable]
public class DropItemConfig
{
    [Tooltip("生命值百分比（0~1）降到此值及以下时触发掉落")]
    [Range(0f, 1f)]
    public float triggerHealthPercent = 0.5f;

    [Tooltip("掉落物对象池名称")]
    public string dropItemPoolName;

    [Tooltip("掉落起点的皮肤/插槽/骨骼名称，为空时从怪物位置掉落")]
    public string targetSkinName;

    [Tooltip("掉落位置偏移")]
    public Vector2 positionOffset;

    [Tooltip("掉落物图片")]
    public Sprite dropSprite;
}
