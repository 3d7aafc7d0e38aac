/*
 * Maps EffectType to ExplosionEffectSO from a serialized list. Initialize builds the dictionary,
 * and both lookups call it when the dictionary is still null.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 爆炸效果SO数据库
/// 存储所有爆炸效果的配置数据
/// </summary>
[CreateAssetMenu(fileName = "ExplosionEffectSODatabase", menuName = "爆炸/Explosion Effect SO Database")]
public class ExplosionEffectSODatabase : ScriptableObject
{
    [SerializeField]
    private List<ExplosionEffectSO> explosionEffects = new List<ExplosionEffectSO>();

    // 用于快速查找的字典
    private Dictionary<EffectType, ExplosionEffectSO> effectDictionary;

    /// <summary>
    /// 初始化字典
    /// </summary>
    public void Initialize()
    {
        effectDictionary = new Dictionary<EffectType, ExplosionEffectSO>();

        foreach (var effect in explosionEffects)
        {
            // Null entries are skipped, and when two entries share a type the first in list order
            // wins; later ones are dropped without a warning.
            if (effect != null && !effectDictionary.ContainsKey(effect.effectType))
            {
                effectDictionary[effect.effectType] = effect;
            }
        }
    }

    /// <summary>
    /// 根据类型获取爆炸效果配置
    /// </summary>
    public ExplosionEffectSO GetExplosionEffectSO(EffectType effectType)
    {
        // Builds the table on demand if the manager's Awake has not done so; once built, it does
        // not follow later changes to the list.
        if (effectDictionary == null)
        {
            Initialize();
        }

        // Returns null for a type with no entry.
        return effectDictionary.TryGetValue(effectType, out var effect) ? effect : null;
    }

    /// <summary>
    /// 检查是否包含指定类型
    /// </summary>
    public bool ContainsEffectType(EffectType effectType)
    {
        if (effectDictionary == null)
        {
            Initialize();
        }

        return effectDictionary.ContainsKey(effectType);
    }
}
