/*
 * Serializable per-plant settings edited in the inspector: role flags, attack timing, cost,
 * cooldown, height and sun type, plus a nested EntityAttributes block that holds the combat stats.
 */
using UnityEngine;

[System.Serializable]
public class PlantAttributes
{
    [Header("植物专属属性")]
    [Tooltip("基础攻击间隔（秒）")]
    public float baseAttackDuration = 0f;
    [Tooltip("高度类型")]
    public Height height;
    [Tooltip("是否为经济类植物")]
    public bool isEconomic = false;
    [Tooltip("是否为攻击类植物")]
    public bool isAttack = false;
    [Tooltip("攻击模式")]
    public AttackMode attackMode;
    [Tooltip("是否为灰烬植物")]
    public bool isAsh = false;
    [Tooltip("是否为防御类植物")]
    public bool isDefense = false;
    [Tooltip("是否防碾压")]
    public bool isAntiCrush = false;
    [Tooltip("冷却时间")]
    public float cooldownTime = 0f;
    [Tooltip("阳光消耗")]
    public float sunCost; 
    [Tooltip("阳光生成类型")]
    public SunType createSunType = SunType.Normal;
    
    [Header("Entity属性")]
    public EntityAttributes entityAttributes=new EntityAttributes();
}
