/*
 * Starts a configured EventSO through EventManager.Instance, either automatically on Start or
 * OnEnable when those flags are set, or when outside code calls TriggerEvent. The hasTriggered
 * flag blocks repeat starts unless multiple triggers are allowed, and ResetTrigger clears it.
 */
using UnityEngine;

public class EventTrigger : MonoBehaviour
{
    [SerializeField][Header("事件配置")] private EventSO targetEvent;

    [SerializeField] private string eventId = "";

    [Header("触发设置")] [SerializeField] private bool triggerOnStart;
    [SerializeField] private bool triggerOnEnable;
    [SerializeField] private bool canTriggerMultipleTimes;

    private bool hasTriggered;

    private void Start()
    {
        if (triggerOnStart) TriggerEvent();
    }

    private void OnEnable()
    {
        if (triggerOnEnable && enabled) TriggerEvent();
    }

    public void TriggerEvent()
    {
        // The repeat guard runs before the null check, so a spent single-use trigger logs a
        // warning rather than an error.
        if (hasTriggered && !canTriggerMultipleTimes)
        {
            Debug.LogWarning("[EventTrigger] " + gameObject.name + " 已经触发过事件，且不允许多次触发");
            return;
        }

        if (targetEvent == null)
        {
            Debug.LogError("[EventTrigger] " + gameObject.name + " 没有设置目标事件");
            return;
        }

        Debug.Log("[EventTrigger] " + gameObject.name + " 触发事件: " + targetEvent.eventName);

        EventManager.Instance.StartEvent(targetEvent, null);

        // This is set only after StartEvent is called, so an early return on a missing event
        // leaves the trigger usable.
        hasTriggered = true;
    }

    public void SetTargetEvent(EventSO eventSO)
    {
        targetEvent = eventSO;
    }

    public void ResetTrigger()
    {
        hasTriggered = false;
    }

    public bool CanTrigger()
    {
        // Applies the same two guards as TriggerEvent, so callers can test readiness without
        // logging anything.
        return targetEvent != null && (canTriggerMultipleTimes || !hasTriggered);
    }
}
