/*
 * Re-applies the player's current blessings. It removes all of them and then adds the same list
 * back, both in Unified effect mode, so each blessing passes through removal and addition once
 * more.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 悖论咕呱钟增强的ScriptableObject定义
/// </summary>
[CreateAssetMenu(fileName = "悖论咕呱钟", menuName = "增强效果/奇物/悖论咕呱钟")]
public class ParadoxClockEnhancementSO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new ParadoxClockEnhancement(this);
    }
}

/// <summary>
/// 悖论咕呱钟实现
/// 重置本局获得的所有祝福，并重新抽选
/// </summary>
public class ParadoxClockEnhancement : CurioEnhancement
{
    public ParadoxClockEnhancement(EnhancementSO template) : base(template)
    {
    }
    
    public override void Activate()
    {
        // A separate list keeps the same blessings at hand for re-adding after they are removed
        // from the player.
        var blessingMgr = BlessingManager.Instance;
        // 获取所有当前祝福的副本
        var allBlessings = new List<BlessingSO>(blessingMgr.GetPlayerBlessings());
        
        // 从玩家身上移除所有祝福
        blessingMgr.RemoveBlessingsFromPlayer(allBlessings, BlessingEffectEvent.EffectMode.Unified);
        
        // 将它们添加回玩家身上
        blessingMgr.AddBlessingsToPlayer(allBlessings, BlessingEffectEvent.EffectMode.Unified);
        
        Debug.Log($"[悖论咕呱钟] 重置了 {allBlessings.Count} 个祝福");
    }
    
    /// <summary>
    /// Nothing to undo here, because the whole effect happens inside Activate.
    /// </summary>
    public override void Deactivate()
    {
    }
}
