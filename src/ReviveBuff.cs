/*
 * A Buff with three extra serialized revive settings. By default it is a revive buff that is
 * removed after reviving, with no delay.
 */
using System;
using UnityEngine;

/// <summary>
/// 复活Buff - 扩展Buff类，添加复活机制相关字段
/// </summary>
[Serializable]
public class ReviveBuff : Buff
{
    [Header("复活设置")]
    [Tooltip("是否为复活Buff")]
    public bool isReviveBuff = true;
    
    [Tooltip("复活后是否移除此Buff")]
    public bool removeAfterRevive = true;
    
    [Tooltip("复活延迟（秒）")]
    public float reviveDelay = 0f;
}
