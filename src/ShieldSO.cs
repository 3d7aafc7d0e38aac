/*
 * A shield definition asset. Shield reads maxShieldHP as the HP cap, followOffset as the position
 * offset from its owner, and priority through its Priority property.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ShieldSO", menuName = "护盾/ShieldSO")]
public class ShieldSO : ScriptableObject
{
    [Tooltip("护盾类型枚举")]
    public ShieldType shieldType;

    [Tooltip("在对象池中对应的预制池名称（用于 PoolHelper.GetComponent(...)）")]
    public string poolName;

    [Tooltip("护盾优先级，数值越大优先被攻击（available highest priority first）")]
    public int priority;

    [Tooltip("护盾最大生命值")]
    public int maxShieldHP = 100;

    [Tooltip("护盾相对于宿主实体的位置偏移（世界坐标偏移量）")]
    public Vector3 followOffset = Vector3.zero;
}
