/*
 * Abstract base for enhancements that depend on the player's blessings on the Paths.毁灭 path.
 * Subclasses call GetDestructionBlessingCount, which counts those blessings from BlessingManager
 * each time it is called.
 */
using UnityEngine;
using System;

[Serializable]
public abstract class DestructionEnhancement : Enhancement
{
    protected int destructionBlessingCount = 0;
    
    protected DestructionEnhancement(EnhancementSO template) : base(template) { }
    
    protected int GetDestructionBlessingCount()
    {
        // With no BlessingManager the count is 0. A null blessing, or one without a PathSO, is
        // skipped rather than counted.
        if (BlessingManager.Instance == null) return 0;
        var blessings = BlessingManager.Instance.GetPlayerBlessings();
        int count = 0;
        foreach (var blessing in blessings)
        {
            if (blessing != null && blessing.PathSO != null && 
                blessing.PathSO.PathEnum == Paths.毁灭)
            {
                count++;
            }
        }
        return count;
    }
}
