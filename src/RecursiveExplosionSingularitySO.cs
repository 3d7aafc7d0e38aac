/*
 * Holds a trigger chance, limited to 0 to 0.9 in the Inspector, and creates the runtime
 * enhancement instance from this asset.
 */
using UnityEngine;
using System;

/// <summary>
/// 爆源递归奇点律数据 (T3增强)
/// </summary>
[CreateAssetMenu(fileName = "RecursiveExplosionSingularitySO", menuName = "增强效果/毁灭/爆源递归奇点律")]
public class RecursiveExplosionSingularitySO : EnhancementSO
{
    [Header("爆源递归奇点律配置")]
    [Range(0f, 0.9f)] public float triggerChance = 0.2f;
    public override Enhancement CreateInstance()
    {
        return new RecursiveExplosionSingularity(this);
    }
}
