/*
 * Holds one blessing's data and its run-time effect state. ActivateEnhancements creates an
 * instance from each template that GetCurrentTemplates returns, hands it to EnhancementManager,
 * and keeps the instances it accepted so DeactivateEnhancements can remove exactly those. When
 * effects are live, Enhance deactivates them, sets the flag and reactivates them, which swaps in
 * the enhanced templates. ResetRuntimeState removes the effects and clears the flag.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 单个祝福的数据资产：名称（兼作ID与存档键）、描述、星级、所属命途、强化状态与特殊效果。
/// 被玩家拥有时，通过 EnhancementManager 激活其效果模板；强化后改用强化效果模板。
/// </summary>
[CreateAssetMenu(fileName = "New Blessing", menuName = "祝福/Blessing")]
public class BlessingSO : ScriptableObject
{
    [Header("祝福信息")]
    public string BlessingName;

    [TextArea(3, 10)]
    public string BlessingDescription;

    [TextArea(3, 10)]
    public string EnhancedDescription;

    public BlsRarity rarity;

    public PathSO PathSO;

    [Header("强化")]
    public bool CanBeEnhanced = true;

    /// <summary>
    /// Serialized, so the flag lives on the asset itself; ResetRuntimeState is the only shown path
    /// that sets it back to false.
    /// </summary>
    [SerializeField] private bool _isEnhanced;

    /// <summary>
    ///     是否已强化（运行时状态，每局开始时由 BlessingManager 重置）
    /// </summary>
    public bool IsEnhanced => _isEnhanced;

    [Header("特殊效果")]
    public BlessingEffectType SpecialEffectType = BlessingEffectType.无;

    [Header("效果模板")]
    public List<EnhancementSO> enhancementTemplates = new List<EnhancementSO>();

    /// <summary>
    ///     强化后使用的效果模板；为空时强化后仍使用普通模板
    /// </summary>
    public List<EnhancementSO> enhancedEnhancementTemplates = new List<EnhancementSO>();

    /// <summary>
    /// Holds only the instances EnhancementManager accepted; a null return from AddEnhancement is
    /// not stored.
    /// </summary>
    private List<Enhancement> _activeEnhancements = new List<Enhancement>();

    private bool _isActive;

    /// <summary>
    ///     强化祝福：标记为强化，若效果已激活则换用强化效果
    /// </summary>
    public void Enhance()
    {
        // A blessing that cannot be enhanced, or is already enhanced, is left unchanged, so a
        // second call does nothing.
        if (!CanBeEnhanced || _isEnhanced)
            return;

        // When effects are not active, only the flag changes, and the enhanced templates are used
        // at the next activation.
        bool wasActive = _isActive;
        if (wasActive)
            DeactivateEnhancements();

        _isEnhanced = true;

        if (wasActive)
            ActivateEnhancements();
    }

    /// <summary>
    ///     激活效果 - 通过 EnhancementManager 添加到玩家身上
    /// </summary>
    public void ActivateEnhancements()
    {
        // If EnhancementManager is missing, _isActive stays false, so a later call can still
        // activate the effects.
        if (_isActive || EnhancementManager.Instance == null)
            return;

        foreach (var template in GetCurrentTemplates())
        {
            if (template == null)
                continue;

            var added = EnhancementManager.Instance.AddEnhancement(template.CreateInstance());
            if (added != null)
                _activeEnhancements.Add(added);
        }

        _isActive = true;
    }

    /// <summary>
    ///     停用效果 - 从 EnhancementManager 中移除
    /// </summary>
    public void DeactivateEnhancements()
    {
        if (EnhancementManager.Instance != null)
        {
            foreach (var enhancement in _activeEnhancements)
                EnhancementManager.Instance.RemoveEnhancement(enhancement);
        }

        // The list is cleared even when the manager is gone, so a later activation starts from an
        // empty list.
        _activeEnhancements.Clear();
        _isActive = false;
    }

    /// <summary>
    ///     恢复为未拥有、未强化的初始状态
    /// </summary>
    public void ResetRuntimeState()
    {
        DeactivateEnhancements();
        _isEnhanced = false;
    }

    private List<EnhancementSO> GetCurrentTemplates()
    {
        // An empty enhanced list falls back to the normal templates, and a null normal list yields
        // an empty list, so the foreach above can always iterate.
        if (_isEnhanced && enhancedEnhancementTemplates != null && enhancedEnhancementTemplates.Count > 0)
            return enhancedEnhancementTemplates;
        return enhancementTemplates ?? new List<EnhancementSO>();
    }
}
