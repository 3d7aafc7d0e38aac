/*
 * Buff is the runtime buff instance, with its own timer and stack count. BuffTemplate is a
 * ScriptableObject asset that holds the design-time values. CreateBuff turns a template into a new
 * Buff at one stack with a full timer, and Clone copies an existing Buff. Both give the new
 * instance its own modifier list, so adding or removing modifiers on one instance leaves the
 * source's list as it was.
 */
using UnityEngine;

public class Buff
{
    public string buffName;
    public string description;
    public float duration;
    public float remainingDuration;
    public bool isStatic;
    public int currentStacks = 1;
    public int maxStacks = 1;
    public BuffStackType stackType;
    public BuffExpireType expireType;
    public System.Collections.Generic.List<AttributeModifier> modifiers = new System.Collections.Generic.List<AttributeModifier>();
    public BuffType buffType;

    public Buff Clone()
    {
        // The copy keeps the source's current stack count but restarts the timer, because
        // remainingDuration is set from duration rather than from the source's remaining time.
        return new Buff
        {
            buffName = buffName,
            description = description,
            duration = duration,
            remainingDuration = duration,
            isStatic = isStatic,
            currentStacks = currentStacks,
            maxStacks = maxStacks,
            stackType = stackType,
            expireType = expireType,
            modifiers = new System.Collections.Generic.List<AttributeModifier>(modifiers),
            buffType = buffType
        };
    }
}
public class BuffTemplate : ScriptableObject
{
    public string buffName;
    public float duration;
    public bool isStatic;
    public int maxStacks = 1;
    public BuffStackType stackType;
    public BuffExpireType expireType;
    public System.Collections.Generic.List<AttributeModifier> modifiers = new System.Collections.Generic.List<AttributeModifier>();

    /// <summary>把模板转成运行时实例</summary>
    public Buff CreateBuff()
    {
        return new Buff
        {
            buffName = buffName,
            duration = duration,
            remainingDuration = duration,
            isStatic = isStatic,
            currentStacks = 1,
            maxStacks = maxStacks,
            stackType = stackType,
            expireType = expireType,
            modifiers = new System.Collections.Generic.List<AttributeModifier>(modifiers)
        };
    }
}
