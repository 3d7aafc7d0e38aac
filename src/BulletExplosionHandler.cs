/*
 * While enabled, listens for bullet-hit-enemy events and answers each one with a small bomb
 * explosion owned by the bullet's faction, dealing half the hit's damage at the reported explosion
 * and visual positions.
 */
using UnityEngine;

public class BulletExplosionHandler : MonoBehaviour
{
    private void OnEnable()
    {
        // 订阅子弹事件
        BulletEventHandler.OnBulletHitEnemy += OnBulletHitEnemy;
    }

    private void OnDisable()
    {
        // 取消订阅
        BulletEventHandler.OnBulletHitEnemy -= OnBulletHitEnemy;
    }

    /// <summary>
    /// 响应子弹击中敌人事件
    /// </summary>
    private void OnBulletHitEnemy(Bullet bullet, int actualDamage, Vector2 explosionPosition, Vector2 visualPosition)
    {
        // Skips the hit when there is no bullet or no explosion manager. Damage is halved with
        // integer division, so an actual damage of 7 gives 3 and 1 gives 0.
        if (bullet == null || ExplosionEffectManager.Instance == null) return;

        // 从子弹对象获取阵营
        Faction attackerFaction = bullet.CurrentFaction;

        // 生成爆炸效果
        ExplosionEffectManager.Instance.SpawnExplosion(
            EffectType.Bomb_Small,
            actualDamage / 2,
            attackerFaction,
            explosionPosition,
            visualPosition
        );
    }
}
