/*
 * Holds one curio as a ScriptableObject asset: display text, icon, type, rarity and a
 * random-selection opt-out, plus runtime state made of an active flag and a remaining usage count.
 * Activation builds an instance from each non-null enhancement template, registers it with
 * EnhancementManager and keeps the returned instances so deactivation removes exactly those. A
 * usage limit exists only when MaxUsageCount is zero or more, so the default of -1 means
 * unlimited. Changes to the count notify CurioManager; running out deactivates the enhancements
 * and repairing an inactive curio activates them again.
 */
using UnityEngine;

/// <summary>
///     代表单个奇物的数据容器。使用 ScriptableObject 可以方便地在 Unity 编辑器中创建和管理不同的奇物资产。
/// </summary>
[CreateAssetMenu(fileName = "New Curio", menuName = "奇物/Curio")]
public class CurioSO : ScriptableObject
{
    // --- 在 Inspector 中可见的公共字段 ---

    public string CurioName;
    public string CurioDescription;

    [TextArea(5, 10)] public string BackstoryDescription;

    public CurioType curioType;
    public Sprite CurioIcon;

    public CurioRarity rarity;

    /// <summary>
    ///     提供随机抽取的机会，避免可选池过小
    /// </summary>
    [Header("随机抽取设置")]
    [Tooltip("如果为true，此奇物不能被随机抽取到")]
    public bool cannotBeRandomlySelected;

    // --- 运行时状态字段 ---

    [SerializeField] private bool _isActive;

    /// <summary>
    ///     获取或设置奇物激活状态。运行时可通过此属性修改。
    /// </summary>
    public bool IsActive
    {
        get => _isActive;
        set => _isActive = value;
    }

    /// <summary>
    ///     使用次数管理
    /// </summary>
    public int MaxUsageCount = -1;

    /// <summary>
    ///     效果模板列表
    /// </summary>
    public System.Collections.Generic.List<EnhancementSO> enhancementTemplates = new System.Collections.Generic.List<EnhancementSO>();

    /// <summary>
    ///     运行时创建的 Enhancement 实例引用
    /// </summary>
    private System.Collections.Generic.List<Enhancement> _activeEnhancements = new System.Collections.Generic.List<Enhancement>();

    /// <summary>
    ///     奇物属性，用于消耗次数的奇物（如体力药剂有15点体力）
    /// </summary>
    public CurioAttribute curioAttribute = new CurioAttribute();

    /// <summary>
    /// Starts at -1 like MaxUsageCount, so an unlimited curio never reads as exhausted or
    /// repairable.
    /// </summary>
    [SerializeField] private int _currentUsageCount = -1;

    /// <summary>
    ///     获取当前剩余使用次数
    /// </summary>
    public int CurrentUsageCount => _currentUsageCount;

    /// <summary>
    ///     是否是有限次数奇物（MaxUsageCount >= 0）
    /// </summary>
    public bool HasUsageLimit => MaxUsageCount >= 0;

    /// <summary>
    ///     是否用完（有限次数且剩余次数 <= 0）
    /// </summary>
    public bool IsUsageExhausted => HasUsageLimit && _currentUsageCount <= 0;

    /// <summary>
    ///     是否可修复（有限次数且当前次数小于最大次数）
    /// </summary>
    public bool IsRepairable => HasUsageLimit && _currentUsageCount < MaxUsageCount;

    /// <summary>
    ///     消耗一次使用次数，用完返回 false
    /// </summary>
    public bool ConsumeUsage()
    {
        // Unlimited curios always succeed without changing the count or notifying CurioManager.
        if (!HasUsageLimit)
            return true;

        if (IsUsageExhausted)
            return false;

        // With MaxUsageCount 3 and a count of 1, the count drops to 0, the enhancements are
        // removed and this call still returns true; the next call returns false.
        _currentUsageCount--;

        // 通知 CurioManager 可修复状态已改变
        CurioManager.Instance?.UpdateRepairableState(this);

        // 用完后注销增强效果，但不切换场景，也不删除奇物
        if (IsUsageExhausted)
        {
            DeactivateEnhancements();
        }

        return true;
    }

    /// <summary>
    ///     恢复到最大使用次数
    /// </summary>
    public void Repair()
    {
        if (!IsRepairable)
            return;

        // This step is skipped when the count is already full or the curio is unlimited, so
        // CurioManager is notified only when the count actually changes.
        _currentUsageCount = MaxUsageCount;

        // 修复后重新注册增强效果
        if (!IsActive) ActivateEnhancements();

        CurioManager.Instance?.UpdateRepairableState(this);
    }

    /// <summary>
    ///     激活效果 - 通过 EnhancementManager 添加到玩家身上
    /// </summary>
    public void ActivateEnhancements()
    {
        // 如果已经激活，先刷新使用次数再返回
        if (IsActive)
        {
            // An active curio only gets its count refreshed, so templates are not instantiated a
            // second time; CurioManager is not notified here.
            _currentUsageCount = MaxUsageCount;
            return;
        }

        // Without a manager, the method returns before the count changes or IsActive is set, so a
        // later call can still activate.
        if (EnhancementManager.Instance == null)
            return;

        // 激活时刷新使用次数
        _currentUsageCount = MaxUsageCount;

        foreach (var template in enhancementTemplates)
        {
            if (template == null)
                continue;

            // 从模板创建实例
            var enhancement = template.CreateInstance();

            // 如果是增强奇物，设置指向此奇物的引用
            if (enhancement is CurioEnhancement curioEnhancement) curioEnhancement.SetOwner(this);

            // 添加到管理器
            var addedInstance = EnhancementManager.Instance.AddEnhancement(enhancement);

            // Only instances the manager returns are tracked for removal. IsActive still becomes
            // true when every template is null or rejected.
            if (addedInstance != null)
                _activeEnhancements.Add(addedInstance);
        }

        IsActive = true;
    }

    /// <summary>
    ///     停用效果 - 从 EnhancementManager 中移除
    /// </summary>
    public void DeactivateEnhancements()
    {
        // 从 EnhancementManager 中移除所有此奇物创建的增强效果
        RemoveAllEnhancements();

        // 清空引用
        _activeEnhancements.Clear();

        // The count is left unchanged, so an exhausted curio stays exhausted until Repair,
        // ResetUsageCount or reactivation.
        IsActive = false;
    }

    /// <summary>
    ///     移除所有由此奇物创建的增强效果
    /// </summary>
    private void RemoveAllEnhancements()
    {
        // Without a manager nothing is removed, but DeactivateEnhancements still clears the
        // tracked list afterwards.
        if (EnhancementManager.Instance != null)
            foreach (var enhancement in _activeEnhancements)
                EnhancementManager.Instance.RemoveEnhancement(enhancement);
    }

    /// <summary>
    ///     重置使用次数（用于场景切换时）
    /// </summary>
    public void ResetUsageCount()
    {
        // Only the count is restored; enhancements removed on exhaustion stay removed until
        // ActivateEnhancements runs.
        _currentUsageCount = MaxUsageCount;
        CurioManager.Instance?.UpdateRepairableState(this);
    }

    /// <summary>
    ///     手动设置当前次数（用于从存档恢复）
    /// </summary>
    public void SetUsageCount(int count)
    {
        // The value is stored as given, and exhaustion and repairability are worked out from it on
        // each read.
        _currentUsageCount = count;
        CurioManager.Instance?.UpdateRepairableState(this);
    }

    /// <summary>
    ///     手动设置激活状态（仅用于数据恢复，不触发效果）
    /// </summary>
    public void SetActiveState(bool active)
    {
        // This bypasses activation, so no enhancements are added or removed. Setting it to true
        // makes ActivateEnhancements only refresh the count.
        _isActive = active;
    }
}

/// <summary>
///     效果组件基类 - 任何有数值的效果组件都应该继承此类
/// </summary>
public abstract class EffectComponentSO : ScriptableObject
{
    /// <summary>
    ///     应用效果
    /// </summary>
    public abstract void ApplyEffect();
}
