/*
 * A pooled explosion that deals its area damage once, while it is being initialized, and returns
 * to its pool when its particle callback reports that it has finished. The root transform and
 * collider sit at the center position used for the overlap test, while visualTransform can be
 * placed elsewhere for the particles. A hit object takes damage only if it is attackable, has an
 * Entity whose faction differs from the explosion's, and has an IDamageable. After the loop, one
 * ExplosionEventData carrying both entity lists is raised. Initialize and both pool hooks reset
 * hasDealtDamage and damagedTargets, so a reused instance starts fresh.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 爆炸效果（对象池版本）
/// 碰撞体在节点位置，视觉特效在目标位置
/// </summary>
public class ExplosionEffect : MonoBehaviour, IPoolable , IPositionInitializable, IPoolNameInitializable
{
    [Header("组件引用")]
    [SerializeField] private Transform visualTransform; // 视觉特效Transform
    [SerializeField] private Collider2D explosionCollider; // 碰撞体（挂在节点同一层）
    [SerializeField] private ParticleCallback particleCallback; // 粒子回调
    

    [SerializeField]
    private AudioClip explosionAudio; //爆炸音效

    //  私有字段
    private ExplosionEffectSO effectSO;
    private int damage;
    private Faction faction; // 发射方的单位敌我阵营
    private Faction attackFaction; // 来源Entity的实际阵营（用于判断反应堆节点的视觉显示）
    private Vector2 explosionPosition; // 碰撞体位置
    /// <summary>
    /// Guards DealExplosionDamage so that one activation damages at most once.
    /// </summary>
    private bool hasDealtDamage;
    private HashSet<GameObject> damagedTargets; // 记录已受伤的目标
    private Entity damageSourceEntity;
    /// <summary>
    /// When not null, this same object is handed to every damaged target in an explosion and then
    /// to the event, so values written to it in DealExplosionDamage carry across targets.
    /// </summary>
    private DamageCalculator.AttributeOverride attributeOverride;

    // IPoolable 接口实现
    public string poolName { get; set; }

    private void Awake()
    {
        // 如果没有手动指定引用，尝试自动获取
        if (particleCallback == null)
            particleCallback = GetComponent<ParticleCallback>();

        if (explosionCollider == null)
            explosionCollider = GetComponent<Collider2D>();

        // 初始化HashSet
        damagedTargets = new HashSet<GameObject>();
    }

    private void OnEnable()
    {
        // 订阅事件
        if (particleCallback != null)
        {
            // The finish handler is attached only while the object is active, so a pooled instance
            // does not collect a second handler each time it is reused.
            particleCallback.OnFinished += OnExplosionFinished;
        }
    }

    private void OnDisable()
    {
        // 取消事件订阅
        if (particleCallback != null)
        {
            particleCallback.OnFinished -= OnExplosionFinished;
        }
    }

    /// <summary>
    /// 初始化爆炸效果
    /// </summary>
    public void Initialize(ExplosionEffectSO effectData, int explosionDamage, Faction explosionFaction,
                          Vector2 centerPosition, Vector2 visualPos, Entity sourceEntity = null,
                          DamageCalculator.AttributeOverride attributeOverride = null, bool isTrueDamage = false)
    {
        effectSO = effectData;
        damage = explosionDamage;
        faction = explosionFaction;
        damageSourceEntity = sourceEntity;
        this.attributeOverride = attributeOverride;

        // 如果是真实伤害，设置 attributeOverride
        if (isTrueDamage)
        {
            // A true-damage request creates an override when none was passed in; when one was
            // passed, the flag is set on the caller's own object.
            if (this.attributeOverride == null)
            {
                this.attributeOverride = new DamageCalculator.AttributeOverride();
            }
            this.attributeOverride.isTrueDamage = true;
        }

        // 计算攻击方阵营（对SourceEntity逻辑无影响，仅用于事件数据传递和视觉显示）
        attackFaction = damageSourceEntity != null ?
            damageSourceEntity.CurrentFaction :
            BattleManager.Instance != null ? BattleManager.Instance.GetAttackFaction(explosionFaction) : explosionFaction;

        // 设置碰撞体位置（在正常位置）
        explosionPosition = centerPosition;

        // 设置爆炸状态
        hasDealtDamage = false;
        // Clearing here as well as in the pool hooks lets a re-initialized instance damage the
        // same targets again, even if it was not pooled.
        damagedTargets.Clear();

        // 设置位置
        transform.position = centerPosition;
        if (visualTransform != null)
        {
            visualTransform.position = visualPos;
        }

        // 调整碰撞体大小
        if (explosionCollider != null && effectSO != null)
        {
            // Only a CircleCollider2D is resized to collisionRadius; other shapes keep their size,
            // although the damage query below always uses the radius.
            if (explosionCollider is CircleCollider2D circleCollider)
            {
                circleCollider.radius = effectSO.collisionRadius;
            }
        }

        // 爆炸时立即造成伤害
        DealExplosionDamage();
    }

    /// <summary>
    /// 初始化爆炸效果（仅位置初始化，用于位置调试等场景）
    /// </summary>
    public void Initialize(Vector2 worldPosition, float groundYValue)
    {
        // 将位置设置到地面高度
        explosionPosition = new Vector2(worldPosition.x, groundYValue);
        // This overload snaps the position to the ground height and leaves effectSO, damage and
        // targets untouched, so no damage is dealt.
        transform.position = explosionPosition;
        
        // 不造成伤害，只设置位置
    }

    /// <summary>
    /// 造成爆炸伤害（在碰撞体位置）
    /// </summary>
    private void DealExplosionDamage()
    {
        // When effectSO is missing, for example after the position-only Initialize, it returns
        // before any sound, camera shake or event.
        if (hasDealtDamage || effectSO == null)
            return;

        if (explosionAudio != null)
        {
            AudioManager.Instance.PlaySoundByClip(explosionAudio);
        }

        // The event reads RawDamage from this result: it holds the last TakeDamage call's value,
        // or this fresh instance's value if no target was damaged.
        DamageResult result = new DamageResult();

        // 使用碰撞体位置进行碰撞检测
        var hits = new Collider2D[32];
        // The buffer has room for 32 colliders, so at most 32 hits are examined; further colliders
        // in range are not seen.
        int hitCount = Physics2D.OverlapCircleNonAlloc(explosionPosition, effectSO.collisionRadius, hits);

        // 爆炸瞬间通知CameraShakeManager震动相机
        CameraShakeManager.Instance.Shake(effectSO.shakeIntensity);

        // 收集所有受影响的实体和受伤的实体
        List<Entity> affectedEntities = new List<Entity>();
        List<Entity> damagedEntities = new List<Entity>();

        for (int i = 0; i < hitCount; i++)
        {
            var hit = hits[i];
            GameObject hitObject = hit.gameObject;

            // 检查是否可以被攻击且未被爆炸过
            if (!damagedTargets.Contains(hitObject) && hitObject.TryGetComponent<ICanAttacked>(out ICanAttacked canAttacked) && canAttacked.CanAttacked())
            {
                // 获取实体信息（传递给事件的数据）
                if (hitObject.TryGetComponent<Entity>(out Entity entity))
                {
                    // Every attackable entity counts as affected, including same-faction ones,
                    // before the faction check decides who is damaged.
                    affectedEntities.Add(entity);

                    // 检查是否是敌对阵营，如果是则造成伤害
                    if (entity.CurrentFaction != faction)
                    {
                        if (hitObject.TryGetComponent<IDamageable>(out IDamageable damageable))
                        {
                            // 构建攻击力覆盖器
                            var baseOverride = attributeOverride ?? new DamageCalculator.AttributeOverride();
                            // 对于自伤/真实伤害，设置攻击力和阵营覆盖
                            if (damageSourceEntity == null)
                            {
                                //如果发射者Entity为null则说明是自伤，将设置为ExplosionEffect的内部计算数据
                                baseOverride.attackOverride = damage;
                                // With no source entity, the explosion's own damage and its
                                // derived attack faction are written into the override in place of
                                // an attacker.
                                baseOverride.attackerFactionOverride = attackFaction;
                            }
                            var damageInfo = new DamageInfo
                            {
                                Source = damageSourceEntity,
                                Type = effectSO.damageType,
                                attributeOverride = baseOverride
                            };

                            // 执行伤害
                            result = damageable.TakeDamage(damageInfo);

                            // Recording the GameObject skips it if more of its colliders come
                            // later in the same hit list.
                            damagedTargets.Add(hitObject); // 记录为已受伤
                            damagedEntities.Add(entity); // 记录为被伤害的实体
                        }
                    }
                }
            }
        }


        // 获取视觉位置用于事件
        Vector2 visualPos = visualTransform != null ? (Vector2)visualTransform.position : explosionPosition;

        // 触发爆炸事件（包含原始伤害、最终伤害、碰撞体位置和视觉位置）
        EventHandler.CallExplosionEvent(new ExplosionEventData(explosionPosition, visualPos, (int)result.RawDamage, damage, faction, attackFaction, effectSO, affectedEntities, damagedEntities, this, damageSourceEntity, attributeOverride));

        hasDealtDamage = true;
    }

    /// <summary>
    /// 爆炸完成回调
    /// </summary>
    private void OnExplosionFinished()
    {
        // 爆炸结束，返回对象池
        ReturnToPool();
    }

    /// <summary>
    /// 归还到对象池
    /// </summary>
    private void ReturnToPool()
    {
        // 优先使用设置的池名进行归还
        if (!string.IsNullOrEmpty(poolName))
        {
            // Pool name priority: the name set through SetPoolName, then effectSO.poolName; if
            // neither is set, the object is destroyed instead.
            PoolHelper.Return(poolName, gameObject);
        }
        else if (effectSO != null && !string.IsNullOrEmpty(effectSO.poolName))
        {
            // 备选方案：使用效果SO中的池名
            PoolHelper.Return(effectSO.poolName, gameObject);
        }
        else
        {
            // 最后备选：直接销毁
            Destroy(gameObject);
        }
    }

    // IPoolable 接口实现方法
    public void SetPoolName(string targetPoolName)
    {
        poolName = targetPoolName;
    }

    public void OnPoolGet()
    {
        // 重置状态
        hasDealtDamage = false;
        // Cleared on get as well as on return, so state left by Initialize before an earlier
        // return cannot leak into the next use.
        damagedTargets.Clear();
        // 确保对象激活
        gameObject.SetActive(true);
    }

    public void OnPoolReturn()
    {
        // 重置状态
        hasDealtDamage = false;
        damagedTargets.Clear();
        // 清理引用
        damageSourceEntity = null;
        // Drops the source entity and override so a pooled instance keeps no references between
        // uses.
        attributeOverride = null;
    }

    public void OnPoolDestroy()
    {
    }

    public bool CanReturn()
    {
        // Always allows return to the pool.
        return true;
    }
}
