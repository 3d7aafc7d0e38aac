/*
 * Per-type explosion settings read by the database, the manager and ExplosionEffect. effectType is
 * the lookup key. collisionRadius is used both as the CircleCollider2D radius and as the
 * OverlapCircle radius for damage.
 */
using UnityEngine;

/// <summary>
/// 爆炸效果配置数据
/// 定义爆炸特效的行为参数
/// </summary>
[CreateAssetMenu(fileName = "ExplosionEffectSO_", menuName = "爆炸/Explosion Effect SO")]
public class ExplosionEffectSO : ScriptableObject
{
    [Header("效果标识")]
    [Tooltip("效果类型")]
    public EffectType effectType;
    public ShakeIntensity shakeIntensity;

    [Header("对象池设置")]
    [Tooltip("对象池名称")]
    public string poolName;

    [Header("伤害设置")]
    [Tooltip("伤害类型")]
    public DamageType damageType = DamageType.Ash;

    [Header("碰撞检测")]
    [Tooltip("爆炸检测半径")]
    public float collisionRadius = 1f;
}
