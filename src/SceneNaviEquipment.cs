/*
 * A navigation point that stays locked until every listed SimulatedUniverseEquipment reports
 * IsCompleted, and then enables its InteractionPoint. The lock state is checked again in Start,
 * whenever the list is replaced, and every second while the component is enabled. Once the player
 * uses it, isUsed stops all further checks, and OnNavigationUsed tells the progress manager that
 * the island is finished and raises the scene-navigation confirm event.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 场景导航设备
/// 玩家交互时解锁下一岛屿序列码
/// 需要依赖设备列表全部完成后才能解锁
/// </summary>
[RequireComponent(typeof(InteractionPoint))]
public class SceneNaviEquipment : MonoBehaviour
{
    /// <summary>
    /// Destroyed entries are removed from this list during each completion check.
    /// </summary>
    [Header("依赖设备")]
    [Tooltip("需要完成的设备列表（检查它们的 IsCompleted 状态）")]
    [SerializeField] private List<SimulatedUniverseEquipment> requiredEquipments = new();

    [Header("依赖组件")]
    [SerializeField] private InteractionPoint interactionPoint;
    [SerializeField] private bool autoDisableAfterInteraction = true;

    [Header("状态")]
    [SerializeField] private bool isUnlocked = false;
    /// <summary>
    /// Once true, CheckAndUpdateUnlockState returns at once; ResetNavigation does not clear it.
    /// </summary>
    [SerializeField] private bool isUsed = false;

    public bool IsUnlocked => isUnlocked;
    public bool IsUsed => isUsed;

    private void Awake()
    {
        if (interactionPoint == null)
        {
            interactionPoint = GetComponent<InteractionPoint>();
        }
    }

    private void Start()
    {
        CheckAndUpdateUnlockState();
    }

    private void OnEnable()
    {
        // The first call runs at once and then every second after that; Start also calls the check
        // itself.
        InvokeRepeating(nameof(CheckAndUpdateUnlockState), 0f, 1f);
    }

    private void OnDisable()
    {
        CancelInvoke(nameof(CheckAndUpdateUnlockState));
    }

    /// <summary>
    /// 检查所有依赖设备是否都已完成
    /// 通过检查设备的 IsCompleted 属性确定完成状态
    /// 同时清理自动过滤已销毁的设备
    /// </summary>
    private bool CheckAllRequiredEquipmentsCompleted()
    {
        // A null or empty list counts as completed, so the point unlocks straight away.
        if (requiredEquipments == null || requiredEquipments.Count == 0)
        {
            return true;
        }

        // Unity's == null also matches destroyed objects, so this drops equipment destroyed since
        // the last check.
        requiredEquipments.RemoveAll(e => e == null);

        if (requiredEquipments.Count == 0)
        {
            return true;
        }
        
        return requiredEquipments.All(equipment => equipment.IsCompleted);
    }
    
    /// <summary>
    /// 设置依赖设备列表
    /// </summary>
    public void SetRequiredEquipments(List<SimulatedUniverseEquipment> equipments)
    {
        requiredEquipments = equipments ?? new List<SimulatedUniverseEquipment>();
        CheckAndUpdateUnlockState();
    }

    /// <summary>
    /// 检查是否应该解锁，自动处理解锁/锁定
    /// </summary>
    public void CheckAndUpdateUnlockState()
    {
        if (IsUsed) return;
        
        bool shouldUnlock = CheckAllRequiredEquipmentsCompleted();
        
        if (shouldUnlock)
        {
            if (!isUnlocked || !interactionPoint.CanInteract)
            {
                Unlock();
            }
        }
        else
        {
            // Lock runs when either the flag or the point's own CanInteract is still on, so
            // interaction enabled elsewhere is turned back off while the requirements are unmet.
            if (isUnlocked || interactionPoint.CanInteract)
            {
                Lock();
            }
        }
    }

    /// <summary>
    /// 解锁导航设备
    /// </summary>
    private void Unlock()
    {
        // Repeat calls while already unlocked change nothing and log nothing.
        if (!isUnlocked)
        {
            isUnlocked = true;
            
            if (interactionPoint != null)
            {
                interactionPoint.SetCanInteract(true);
            }
            
            Debug.Log($"[{gameObject.name}] 场景导航设备已解锁");
        }
    }

    /// <summary>
    /// 锁定导航设备
    /// </summary>
    private void Lock()
    {
        // Unlike Unlock, this always applies and logs; CheckAndUpdateUnlockState calls it only
        // while something is still unlocked, so the one-second check does not repeat it.
        isUnlocked = false;
        
        if (interactionPoint != null)
        {
            interactionPoint.SetCanInteract(false);
        }
        
        Debug.Log($"[{gameObject.name}] 场景导航设备已锁定");
    }

    /// <summary>
    /// 触发导航（互动完成后调用）
    /// </summary>
    public void OnInteractionTriggered()
    {
        // Refused while locked; a successful use sets isUsed, which freezes the lock state from
        // then on.
        if (!isUnlocked)
        {
            Debug.LogWarning($"[{gameObject.name}] 导航点未解锁，无法交互");
            return;
        }
        
        isUsed = true;
        Debug.Log($"[{gameObject.name}] 导航点已被使用");
        
        if (autoDisableAfterInteraction && interactionPoint != null)
        {
            interactionPoint.SetCanInteract(false);
        }
        
        OnNavigationUsed();
    }
    
    /// <summary>
    /// 导航使用事件（子类可重写）
    /// </summary>
    protected virtual void OnNavigationUsed()
    {
        // A subclass that overrides this replaces both notifications unless it calls base.
        Singleton<GameProgressManager>.Instance.NotifyIslandFinished(null);
        SceneNaviEventHandler.CallSceneNaviEquipmentConfirm();
    }
    
    /// <summary>
    /// 获取未完成的依赖设备列表
    /// </summary>
    public List<SimulatedUniverseEquipment> GetIncompleteEquipments()
    {
        // Skips destroyed entries without removing them from the list.
        return requiredEquipments.Where(e => e != null && !e.IsCompleted).ToList();
    }
    
    /// <summary>
    /// 获取依赖设备完成进度（0-1）
    /// </summary>
    public float GetCompletionProgress()
    {
        if (requiredEquipments == null || requiredEquipments.Count == 0)
        {
            return 0f;
        }

        // Destroyed entries still count in the denominator: 2 completed out of 4 entries, one of
        // them destroyed, gives 0.5. An empty list returns 0 here even though it counts as
        // completed for unlocking.
        int completedCount = requiredEquipments.Count(e => e != null && e.IsCompleted);
        return (float)completedCount / requiredEquipments.Count;
    }
    
    /// <summary>
    /// 重置导航状态
    /// </summary>
    public void ResetNavigation()
    {
        // Locks the point but leaves isUsed unchanged; if isUsed is false and the requirements are
        // still met, the next one-second check unlocks it again.
        if (interactionPoint != null)
        {
            interactionPoint.SetCanInteract(false);
        }
        
        isUnlocked = false;
        Debug.Log($"[{gameObject.name}] 导航点已重置");
    }
}
