using UnityEngine;

/// <summary>
/// 子弹事件处理类
/// </summary>
public static class BulletEventHandler
{
    /// <summary>
    /// 子弹击中敌人事件委托（传递实际伤害值）
    /// </summary>
    /// <param name="bullet">击中的子弹</param>
    /// <param name="actualDamage">实际伤害值（已经过防御计算）</param>
    /// <param name="explosionPosition">爆炸特效位置（物理碰撞位置）</param>
    /// <param name="visualPosition">视觉效果位置（对齐子物体位置）</param>
    public static event System.Action<Bullet, int, Vector2, Vector2> OnBulletHitEnemy;
    
    /// <summary>
    /// 触发子弹击中敌人事件
    /// </summary>
    /// <param name="bullet">子弹</param>
    /// <param name="actualDamage">实际伤害值</param>
    /// <param name="explosionPosition">爆炸特效位置</param>
    /// <param name="visualPosition">视觉效果位置（对齐子物体位置）</param>
    public static void CallBulletHitEnemyEvent(Bullet bullet, int actualDamage, Vector2 explosionPosition, Vector2 visualPosition)
    {
        // The event does nothing when nothing is subscribed.
        OnBulletHitEnemy?.Invoke(bullet, actualDamage, explosionPosition, visualPosition);
    }
}
