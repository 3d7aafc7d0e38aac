/*
 * Static event hub between interaction points and the UI manager: each Call method raises its
 * matching event and does nothing when no handler is subscribed. A static event holds its handlers
 * until they are removed, so each subscriber has to unsubscribe itself when it is destroyed.
 */
using System;
using UnityEngine;

public static class InteractionEventHandler
{
    public static event Action<InteractionPoint> PlayerEnterInteractionRange;
    public static void CallPlayerEnterInteractionRange(InteractionPoint interactionPoint)
    {
        PlayerEnterInteractionRange?.Invoke(interactionPoint);
    }

    public static event Action<InteractionPoint> PlayerExitInteractionRange;
    public static void CallPlayerExitInteractionRange(InteractionPoint interactionPoint)
    {
        PlayerExitInteractionRange?.Invoke(interactionPoint);
    }

    public static event Action<InteractionPoint, bool> InteractionStateChanged;
    public static void CallInteractionStateChanged(InteractionPoint interactionPoint, bool canInteract)
    {
        InteractionStateChanged?.Invoke(interactionPoint, canInteract);
    }

    public static event Action<InteractionPoint> InteractionTriggeredEvent;
    public static void CallInteractionTriggered(InteractionPoint interactionPoint)
    {
        InteractionTriggeredEvent?.Invoke(interactionPoint);
    }
}
