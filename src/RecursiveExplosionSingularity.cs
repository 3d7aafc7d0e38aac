/*
 * While active, listens to every explosion. For plant-faction explosions with both component and
 * effect data present, it may spawn one more explosion with the same effect type, damage, faction
 * and positions. The chance comes from the template and is capped at 0.9.
 */
using UnityEngine;

/// <summary>
/// 爆源递归奇点律增强（毁灭路径）
/// 我方爆炸时有概率在同一位置再次触发一次同样的爆炸
/// </summary>
[System.Serializable]
public class RecursiveExplosionSingularity : Enhancement
{
    /// <summary>
    /// 触发概率
    /// </summary>
    private float triggerChance;

    public RecursiveExplosionSingularity(EnhancementSO template) : base(template)
    {
        var so = template as RecursiveExplosionSingularitySO;
        // Capped at 0.9, so a larger template value still leaves a chance of no repeat. The value
        // is a 0–1 fraction, compared with Random.value directly.
        triggerChance = Mathf.Min(so.triggerChance, 0.9f);
    }

    public override void Activate()
    {
        EventHandler.OnExplosionEvent += OnExplosion;
        Debug.Log($"[爆源递归奇点律] 激活 - 触发概率: {triggerChance * 100}%");
    }

    public override void Deactivate()
    {
        EventHandler.OnExplosionEvent -= OnExplosion;
        Debug.Log("[爆源递归奇点律] 停用");
    }

    private void OnExplosion(ExplosionEventData data)
    {
        if (data.ExplosionComponent == null || data.EffectData == null)
            return;

        if (data.ExplosionFaction != Faction.Plant)
            return;

        // Random.value lies in [0,1]: with triggerChance 0.3, a roll above 0.3 returns without
        // spawning.
        if (Random.value > triggerChance)
            return;
        Debug.Log(data.Damage);
        // Passes the source explosion's damage and both positions unchanged, so the copy matches
        // the original in place and strength.
        Singleton<ExplosionEffectManager>.Instance.SpawnExplosion(
            data.EffectData.effectType,
            data.Damage,
            data.ExplosionFaction,
            data.Position,
            data.VisualPosition,
            null,
            null,
            true);

        Debug.Log($"[爆源递归奇点律] 触发递归爆炸 - 位置: {data.Position}");
    }
}
