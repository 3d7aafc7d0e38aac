/*
 * Holds an entity's serialized base stats alongside a parallel set of non-serialized totals and a
 * dirty flag. UpdateTotalAttributes copies every base value into its total counterpart and clears
 * the flag. CopyFrom copies only the base values from another instance and sets the flag, so a
 * caller can check IsDirty and call UpdateTotalAttributes before relying on the totals. The
 * constructor runs one update, so a new instance starts clean with totals equal to its bases.
 */
using System;
using UnityEngine;

[System.Serializable]
public class EntityAttributes
{
    public int baseHealth;
    public int baseAttack;
    public float baseCritRate;
    public float baseCritDamage;
    public int baseDefense;
    
    public int level;
    public float baseSpeed;
    
    [Header("伤害属性")]
    [Tooltip("伤害类型")]
    public DamageType damageType;
    
    [Header("减伤与易伤")]
    [Tooltip("基础减伤百分比（0-100）")]
    public float baseDamageReduction;
    
    [Tooltip("基础易伤百分比（0-100）")]
    public float baseVulnerability;
    
    /// <summary>
    /// Totals are excluded from serialization, so they are never stored with the asset and have to
    /// be rebuilt from the base values at runtime.
    /// </summary>
    [NonSerialized]
    public int totalHealth;
    
    [NonSerialized]
    public int totalAttack;
    
    [NonSerialized]
    public float totalCritRate;
    
    [NonSerialized]
    public float totalCritDamage;
    
    [NonSerialized]
    public int totalDefense;
    
    [NonSerialized]
    public float totalSpeed;
    
    [NonSerialized]
    public float totalDamageReduction;
    
    [NonSerialized]
    public float totalVulnerability;
    
    [NonSerialized]
    public int totalLevel;
    
    /// <summary>
    /// Starts true, but the constructor's update clears it right away.
    /// </summary>
    private bool isDirty = true;
    
    public EntityAttributes()
    {
        UpdateTotalAttributes();
    }
    
    public void CopyFrom(EntityAttributes src)
    {
        // A null source leaves every field and the dirty flag unchanged.
        if (src == null) return;
        
        this.baseHealth = src.baseHealth;
        this.baseAttack = src.baseAttack;
        this.baseCritRate = src.baseCritRate;
        this.baseCritDamage = src.baseCritDamage;
        this.baseDefense = src.baseDefense;
        this.baseSpeed = src.baseSpeed;
        this.level = src.level;
        this.damageType = src.damageType;
        this.baseDamageReduction = src.baseDamageReduction;
        this.baseVulnerability = src.baseVulnerability;
        
        // The totals are not touched by the copy; the flag records that they now lag behind the
        // bases.
        MarkDirty();
    }
    
    public void MarkDirty()
    {
        isDirty = true;
    }
    
    public bool IsDirty()
    {
        return isDirty;
    }
    
    public void ClearDirty()
    {
        isDirty = false;
    }
    
    public void UpdateTotalAttributes()
    {
        totalHealth = baseHealth;
        totalAttack = baseAttack;
        totalCritRate = baseCritRate;
        totalCritDamage = baseCritDamage;
        totalDefense = baseDefense;
        totalSpeed = baseSpeed;
        totalDamageReduction = baseDamageReduction;
        totalVulnerability = baseVulnerability;
        // The level field feeds totalLevel even though it has no base prefix.
        totalLevel = level;
        
        // Totals are a plain copy here, with no modifiers applied to them.
        ClearDirty();
    }
}
