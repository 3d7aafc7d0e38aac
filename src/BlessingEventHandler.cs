/*
 * Static relay for blessing special effects: each Call method raises its unlock or removal event
 * with the effect type, and does nothing when no handler is subscribed.
 */
using System;
using UnityEngine;

public static class BlessingEventHandler
{
    public static event Action<BlessingEffectType> OnSpecialEffectUnlocked;

    public static event Action<BlessingEffectType> OnSpecialEffectRemoved;

    public static void CallSpecialEffectUnlocked(BlessingEffectType effectType)
    {
        OnSpecialEffectUnlocked?.Invoke(effectType);
    }

    public static void CallSpecialEffectRemoved(BlessingEffectType effectType)
    {
        OnSpecialEffectRemoved?.Invoke(effectType);
    }
}
