/*
 * A singleton that turns an EffectType into a live explosion. It looks up the ExplosionEffectSO in
 * its database and takes an instance from the pool named by that SO, or by the enum name. It then
 * calls Initialize on the instance's ExplosionEffect, which deals damage and raises the explosion
 * event before this method returns. Awake builds the database's lookup table up front, and the
 * database also builds it on first lookup if it is still missing.
 */
using UnityEngine;

/// <summary>
/// 爆炸效果管理器
/// 负责从对象池生成和配置爆炸效果
/// </summary>
public class ExplosionEffectManager : Singleton<ExplosionEffectManager>
{
    [Header("数据库引用")]
    [SerializeField] private ExplosionEffectSODatabase explosionDatabase;

    protected override void Awake()
    {
        base.Awake();

        // 加载爆炸效果SO数据库
        if (explosionDatabase != null)
        {
            explosionDatabase.Initialize();
        }
        else
        {
            Debug.LogError("[ExplosionEffectManager] 爆炸效果数据库未设置！");
        }
    }

    /// <summary>
    /// 获取爆炸效果配置
    /// </summary>
    public ExplosionEffectSO GetExplosionEffectSO(EffectType effectType)
    {
        // Every lookup checks the database again, so a missing database logs an error on each call
        // as well as in Awake.
        if (explosionDatabase == null)
        {
            Debug.LogError("[ExplosionEffectManager] 爆炸效果数据库未设置！");
            return null;
        }

        return explosionDatabase.GetExplosionEffectSO(effectType);
    }

    /// <summary>
    /// 从对象池生成爆炸效果
    /// </summary>
    public ExplosionEffect SpawnExplosion(EffectType effectType, int damage, Faction faction,
                                          Vector2 explosionPosition, Vector2 visualPosition, Entity sourceEntity = null,
                                          DamageCalculator.AttributeOverride attributeOverride = null, 
                                          bool isTrueDamage = false)
    {
        // 获取爆炸效果SO
        ExplosionEffectSO effectSO = GetExplosionEffectSO(effectType);
        if (effectSO == null)
        {
            Debug.LogWarning($"[ExplosionEffectManager] 未找到爆炸效果: {effectType}");
            return null;
        }

        // 确定对象池名称（优先使用效果SO中指定的池名，否则使用效果类型）
        string poolToUse = string.IsNullOrEmpty(effectSO.poolName) ?
                          effectType.ToString() : effectSO.poolName;

        // 从对象池获取爆炸效果
        GameObject explosionObj = PoolHelper.Get(poolToUse);
        // The pool key is effectSO.poolName, or the enum value's name when that is empty.
        if (explosionObj == null)
        {
            Debug.LogError($"[ExplosionEffectManager] 无法从对象池获取爆炸效果: {poolToUse}");
            return null;
        }

        // 获取爆炸效果组件
        ExplosionEffect explosionEffect = explosionObj.GetComponent<ExplosionEffect>();
        if (explosionEffect == null)
        {
            Debug.LogError($"[ExplosionEffectManager] 爆炸效果对象缺少 ExplosionEffect 组件: {poolToUse}");
            // 归还到对象池
            try
            {
                // Returned without a pool name, and any exception is swallowed, so the spawn still
                // just returns null.
                PoolHelper.Return(explosionObj);
            }
            catch { }
            return null;
        }

        // 初始化爆炸效果（爆炸事件在Initialize内部触发）
        explosionEffect.Initialize(effectSO, damage, faction, explosionPosition, visualPosition, sourceEntity, attributeOverride, isTrueDamage);

        // The caller gets the explosion after Initialize, so its damage and event have already
        // happened.
        return explosionEffect;
    }
}
