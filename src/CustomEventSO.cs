/*
 * Base for scripted events: subclasses initialize, run against an EventUIManager and clean up, and
 * may switch off default input handling.
 */
using UnityEngine;

public abstract class CustomEventSO : EventSO
{
    public abstract void InitializeCustomEvent();

    public abstract void ExecuteCustomEvent(EventUIManager eventUIManager);

    public abstract void CleanupCustomEvent();

    public bool AllowDefaultInputHandling { get; protected set; }

    protected void SetAllowDefaultInputHandling(bool allow)
    {
        AllowDefaultInputHandling = allow;
    }
}
