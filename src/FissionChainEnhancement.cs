/*
 * Adds an Ash damage multiplier that scales with the number of destruction blessings, up to a
 * maximum stack count. The runtime instance derives from DestructionEnhancement, which supplies
 * GetDestructionBlessingCount. It recomputes the bonus on activation and on each destruction
 * blessing count change, and removes it on deactivation.
 */
using UnityEngine;

/// <summary>
/// 裂变链增数据 (T2增强)
/// </summary>
[CreateAssetMenu(fileName = "FissionChainEnhancementSO", menuName = "增强效果/毁灭/裂变链增")]
public class FissionChainEnhancementSO : EnhancementSO
{
    [Header("裂变链增配置")]
    [Tooltip("每层增加的爆炸伤害百分比")]
    public float damageIncreasePerStack = 8f;
    
    [Tooltip("最大叠加层数")]
    public int maxStacks = 6;
    
    public override Enhancement CreateInstance()
    {
        return new FissionChainEnhancement(this);
    }
}

/// <summary>
/// 裂变链增运行时实现
/// </summary>
[System.Serializable]
public class FissionChainEnhancement : DestructionEnhancement
{
    private float damageIncreasePerStack;
    private int maxStacks;
    private string modifierId;
    
    public FissionChainEnhancement(EnhancementSO template) : base(template)
    {
        FissionChainEnhancementSO so = template as FissionChainEnhancementSO;
        damageIncreasePerStack = so.damageIncreasePerStack;
        maxStacks = so.maxStacks;
        // Keying the multiplier by uniqueId lets each update replace only this instance's entry.
        modifierId = this.uniqueId;
    }
    
    public override void Activate()
    {
        // 监听祝福数量变化，每次变化都重新计算增益
        EventHandler.PathBlessingsCountChangedEvent += OnPathBlessingsCountChanged;
        
        // 立即计算一次
        UpdateExplosionDamageBonus();
        
        Debug.Log($"[裂变链增] 激活 - 每层+{damageIncreasePerStack}%，最大{maxStacks}层");
    }
    
    public override void Deactivate()
    {
        EventHandler.PathBlessingsCountChangedEvent -= OnPathBlessingsCountChanged;
        
        // 移除AttributeManager增益
        if (AttributeManager.Instance != null)
        {
            AttributeManager.Instance.RemoveFloatMultiplier("AshDamageMultiplier", modifierId);
        }
        
        Debug.Log($"[裂变链增] 停用");
    }
    
    /// <summary>
    /// The event's newCount is not used; the count is read again through
    /// GetDestructionBlessingCount.
    /// </summary>
    private void OnPathBlessingsCountChanged(PathBlessingsSO path, int newCount)
    {
        // 只处理毁灭途径祝福的变化
        if (path.PathSO.PathEnum != Paths.毁灭) return;
        
        // 重新计算爆炸伤害增益
        UpdateExplosionDamageBonus();
    }
    
    /// <summary>
    /// Stacks are min(blessing count, maxStacks). With the defaults, 9 blessings give 6 stacks, and
    /// 6 × 8 = 48% becomes a factor of 1.48.
    /// </summary>
    private void UpdateExplosionDamageBonus()
    {
        // 计算有效层数（不超过最大层数，只有祝福总数 >= 层数时才激活）
        int effectiveStacks = Mathf.Min(GetDestructionBlessingCount(), maxStacks);
        
        // 计算爆炸伤害增益
        // 有效层数 = 0 → 0%（效果未激活）
        // 有效层数 = 1 → 8%
        // 有效层数 = 2 → 16%
        // 有效层数 = 3 → 24%
        // 有效层数 = 4 → 32%
        // 有效层数 = 5 → 40%
        // 有效层数 = 6 → 48%
        float bonusDamage = effectiveStacks * damageIncreasePerStack;
        
        // 使用AttributeManager管理增益
        if (AttributeManager.Instance != null)
        {
            // Removing before adding keeps one multiplier per id, so repeated updates replace each
            // other instead of piling up. At 0 stacks a factor of 1 is still registered.
            AttributeManager.Instance.RemoveFloatMultiplier("AshDamageMultiplier", modifierId);
            AttributeManager.Instance.AddFloatMultiplier("AshDamageMultiplier", bonusDamage / 100f + 1f, modifierId);
        }
        
        Debug.Log($"[裂变链增] 毁灭祝福数={GetDestructionBlessingCount()}，有效层数={effectiveStacks}，爆炸伤害：{bonusDamage}%");
    }
}
