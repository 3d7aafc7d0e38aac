/*
 * A static hub for move, stop, show and hide events, where each Call method invokes its event's
 * subscribers and does nothing when there are none. Subscriptions are static, so they persist
 * across scenes until removed.
 */
using System;
using UnityEngine;

public static class MovementEventHandler
{
    public static event Action<Vector2> PlayerMoveEvent;

    public static void CallPlayerMoveEvent(Vector2 direction)
    {
        PlayerMoveEvent?.Invoke(direction);
    }
    
    public static event Action PlayerStopMoveEvent;
    
    public static void CallPlayerStopMoveEvent()
    {
        PlayerStopMoveEvent?.Invoke();
    }

    public static event Action ShowPlayerEvent;
    
    public static void CallShowPlayerEvent()
    {
        ShowPlayerEvent?.Invoke();
    }
    
    public static event Action HidePlayerEvent;
    
    public static void CallHidePlayerEvent()
    {
        HidePlayerEvent?.Invoke();
    }
}
