/*
 * Base class for equipment that holds a one-way completed flag and drives its InteractionPoint.
 * MarkAsCompleted sets the flag once, disables interaction and calls the OnCompleted hook;
 * ResetEquipment clears the flag, re-enables interaction and calls OnReset. Subclasses extend
 * Awake, Start and the two hooks, and SceneNaviEquipment reads IsCompleted to decide whether to
 * unlock.
 */
using UnityEngine;

/// <summary>
/// 模拟宇宙设备基类
/// 抽象化设备的IsCompleted标记和玩家交互组件
/// 所有模拟宇宙设备都继承此类
/// </summary>
[RequireComponent(typeof(InteractionPoint))]
public abstract class SimulatedUniverseEquipment : MonoBehaviour
{
    [Header("设备信息")]
    [SerializeField] protected string equipmentName = "未命名设备";
    [SerializeField] protected string equipmentDescription = "";
    
    [Header("依赖组件")]
    [SerializeField] protected InteractionPoint interactionPoint;
    
    [SerializeField] private bool isCompleted = false;

    public bool IsCompleted => isCompleted;

    public string EquipmentName => equipmentName;

    public string EquipmentDescription => equipmentDescription;

    public InteractionPoint InteractionPoint => interactionPoint;

    protected virtual void Awake()
    {
        // A point assigned in the inspector takes priority; otherwise the one on this GameObject
        // is used.
        if (interactionPoint == null)
        {
            interactionPoint = GetComponent<InteractionPoint>();
        }

        if (interactionPoint == null)
        {
            Debug.LogError($"[{equipmentName}] 缺少 InteractionPoint 组件");
        }
    }

    protected virtual void Start()
    {
    }

    /// <summary>
    /// 标记设备为已完成
    /// </summary>
    public virtual void MarkAsCompleted()
    {
        // Repeated calls return here, so OnCompleted and the log run at most once until
        // ResetEquipment clears the flag.
        if (isCompleted)
        {
            return;
        }
        
        isCompleted = true;
        
        // Interaction is disabled before OnCompleted runs, so a subclass hook already sees it
        // turned off.
        if (interactionPoint != null)
        {
            interactionPoint.SetCanInteract(false);
        }
        
        OnCompleted();
        
        Debug.Log($"[{equipmentName}] 设备已标记为完成 (IsCompleted = true)");
    }

    /// <summary>
    /// 重置设备（仅在调试或特定需求时使用）
    /// </summary>
    public virtual void ResetEquipment()
    {
        // Clearing the flag lets a later MarkAsCompleted run its full sequence again.
        isCompleted = false;
        
        if (interactionPoint != null)
        {
            interactionPoint.SetCanInteract(true);
        }
        
        OnReset();
        
        Debug.Log($"[{equipmentName}] 设备已重置 (IsCompleted = false)");
    }

    /// <summary>
    /// 设置玩家是否可以交互（不影响IsCompleted标记和具体逻辑）
    /// </summary>
    public virtual void SetPlayerInteractable(bool canInteract)
    {
        // Changes only the interaction point; IsCompleted keeps its value, so a later
        // MarkAsCompleted still runs and disables interaction.
        if (interactionPoint != null)
        {
            interactionPoint.SetCanInteract(canInteract);
        }
    }

    /// <summary>
    /// 设备完成时触发（子类实现具体逻辑）
    /// </summary>
    protected virtual void OnCompleted()
    {
    }

    /// <summary>
    /// 设备重置时触发（子类实现具体逻辑）
    /// </summary>
    protected virtual void OnReset()
    {
    }
}
