/*
 * Moves, expires and hit-tests every registered bullet from one Update instead of per-bullet
 * callbacks. Bullets join through RegisterBullet and leave through UnregisterBullet. Each frame,
 * Update advances every live bullet, checks its lifetime and the rectangular world bounds, then
 * runs an overlap-circle query against the layers the bullet's faction may hit. Hits go through
 * cached ICanAttacked and IDamageable lookups. A per-bullet set of struck targets lets piercing
 * bullets pass through a target without hitting it again. Finished bullets are queued during the
 * pass and returned to their pool after it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 子弹管理器：统一管理场景中所有活跃子弹的运动更新与碰撞检测
/// 替代每颗子弹独立的 Update() 和 OnTriggerEnter2D()，大幅降低 CPU 开销。
///
/// 碰撞策略：
///   固定大小 Collider2D[] 数组 + OverlapCircle，彻底消除 GC 分配
///   数组大小可通过 maxHitsPerCheck 引用配置，建议设为视野内最大可能碰撞的目标数
/// </summary>
public class BulletManager : Singleton<BulletManager>
{
    /// <summary>
    /// Starting capacity of activeBullets and pierceHitTargets; both grow past it when needed.
    /// </summary>
    [SerializeField] private int initialCapacity = 256;

    /// <summary>
    /// Read once in Awake as the length of hitBuffer, so overlaps beyond this count in a single
    /// check are never seen.
    /// </summary>
    [SerializeField]
    private int maxHitsPerCheck = 10;

    [SerializeField]
    [Tooltip("中心坐标（世界坐标，X/Y）")]
    private Vector2 boundsCenter = Vector2.zero;

    /// <summary>
    /// Cached as boundsMin/boundsMax by RecalculateBounds; with the defaults of center (0,0) and
    /// size (50,50), bullets survive only while x and y stay within -25..25.
    /// </summary>
    [SerializeField]
    [Tooltip("范围大小（宽，高），超出该矩形将被回收")]
    private Vector2 boundsSize = new Vector2(50f, 50f);

    [SerializeField]
    private bool drawBoundsInEditor = true;

    /// <summary>
    /// Layers that plant-faction bullets can hit; when left empty, Start falls back to the "Zombie"
    /// layer.
    /// </summary>
    [SerializeField] private LayerMask plantTargetLayer;
    /// <summary>
    /// Layers that non-plant bullets can hit; when left empty, Start falls back to the "Plant"
    /// layer.
    /// </summary>
    [SerializeField] private LayerMask zombieTargetLayer;

    private List<Bullet> activeBullets;
    /// <summary>
    /// Cleared at the start of each Update, then filled both by the pass in Update and by
    /// CheckBulletCollision.
    /// </summary>
    private List<Bullet> bulletsToRemove;

    // 固定大小碰撞缓存数组，彻底消除 GC 分配
    private Collider2D[] hitBuffer;
    /// <summary>
    /// ContactFilter2D is a struct built in Awake from the masks, so a mask changed later must also
    /// be written into the filter, as Start does.
    /// </summary>
    private ContactFilter2D plantContactFilter;
    private ContactFilter2D zombieContactFilter;
    private Camera mainCamera;

    // 缓存：避免频繁 GetComponent
    private Dictionary<GameObject, IDamageable> damageableCache;
    /// <summary>
    /// Unlike damageableCache, this also stores null for objects without ICanAttacked, so those
    /// misses are remembered.
    /// </summary>
    private Dictionary<GameObject, ICanAttacked> canAttackedCache;
    // 穿透子弹已命中的目标，避免同一目标被重复伤害
    private Dictionary<Bullet, HashSet<GameObject>> pierceHitTargets;

    // 范围边界缓存
    private Vector2 boundsMin;
    private Vector2 boundsMax;

    protected override void Awake()
    {
        base.Awake();

        activeBullets = new List<Bullet>(initialCapacity);
        bulletsToRemove = new List<Bullet>(32);
        // All buffers are sized here, so editing maxHitsPerCheck after Awake has no effect.
        hitBuffer = new Collider2D[maxHitsPerCheck];

        damageableCache = new Dictionary<GameObject, IDamageable>(256);
        canAttackedCache = new Dictionary<GameObject, ICanAttacked>(256);
        pierceHitTargets = new Dictionary<Bullet, HashSet<GameObject>>(initialCapacity);

        plantContactFilter = new ContactFilter2D
        {
            useLayerMask = true,
            layerMask = plantTargetLayer,
            useTriggers = true
        };

        zombieContactFilter = new ContactFilter2D
        {
            useLayerMask = true,
            layerMask = zombieTargetLayer,
            useTriggers = true
        };

        mainCamera = Camera.main;
        RecalculateBounds();
    }

    /// <summary>
    /// Keeps the cached corners in step with inspector edits, including in edit mode.
    /// </summary>
    private void OnValidate()
    {
        RecalculateBounds();
    }

    private void RecalculateBounds()
    {
        Vector2 halfSize = boundsSize * 0.5f;
        boundsMin = boundsCenter - halfSize;
        boundsMax = boundsCenter + halfSize;
    }

    /// <summary>
    /// Start runs after Awake, so the filters already exist and need the fallback mask copied into
    /// them.
    /// </summary>
    private void Start()
    {
        // 未配置 LayerMask 时尝试自动获取
        if (plantTargetLayer == default(LayerMask))
        {
            plantTargetLayer = LayerMask.GetMask("Zombie");
            plantContactFilter.layerMask = plantTargetLayer;
        }

        if (zombieTargetLayer == default(LayerMask))
        {
            zombieTargetLayer = LayerMask.GetMask("Plant");
            zombieContactFilter.layerMask = zombieTargetLayer;
        }
    }

    /// <summary>
    /// Contains prevents a bullet from being listed twice; a newly listed bullet drops any pierce
    /// set left over from an earlier use.
    /// </summary>
    public void RegisterBullet(Bullet bullet)
    {
        if (!activeBullets.Contains(bullet))
        {
            activeBullets.Add(bullet);
            pierceHitTargets.Remove(bullet);
        }
    }

    /// <summary>
    /// For a bullet that is not listed, both removals do nothing.
    /// </summary>
    public void UnregisterBullet(Bullet bullet)
    {
        activeBullets.Remove(bullet);
        pierceHitTargets.Remove(bullet);
    }

    private void Update()
    {
        if (activeBullets.Count == 0) return;

        float deltaTime = Time.deltaTime;
        bulletsToRemove.Clear();

        for (int i = 0; i < activeBullets.Count; i++)
        {
            Bullet b = activeBullets[i];

            // Destroyed or disabled bullets are queued without being moved; a null entry is
            // skipped again when returning.
            if (b == null || !b.isActiveAndEnabled)
            {
                bulletsToRemove.Add(b);
                continue;
            }

            // Movement comes first, so the lifetime, bounds and collision checks all see this
            // frame's position.
            b.UpdatePosition(deltaTime);

            if (b.CheckLifetime(deltaTime))
            {
                bulletsToRemove.Add(b);
                continue;
            }

            if (!IsWithinWorldBounds(b.transform.position))
            {
                bulletsToRemove.Add(b);
                continue;
            }

            CheckBulletCollision(b);
        }

        // Queued bullets are returned only after every active bullet has been processed this
        // frame.
        for (int i = 0; i < bulletsToRemove.Count; i++)
        {
            if (bulletsToRemove[i] != null)
            {
                bulletsToRemove[i].ReturnToPool();
            }
        }
    }

    /// <summary>
    /// Edges are inclusive and only X and Y count: with bounds -25..25, x = 25 stays, x = 25.01 is
    /// removed, and Z never matters.
    /// </summary>
    private bool IsWithinWorldBounds(Vector3 worldPos)
    {
        float worldX = worldPos.x;
        float worldY = worldPos.y;

        if (worldX < boundsMin.x || worldX > boundsMax.x) return false;
        if (worldY < boundsMin.y || worldY > boundsMax.y) return false;

        return true;
    }

    /// <summary>
    /// 碰撞检测：使用固定大小数组 + OverlapCircle，彻底消除 GC 分配
    /// </summary>
    private void CheckBulletCollision(Bullet bullet)
    {
        // Only Faction.Plant picks plantContactFilter; every other faction value uses
        // zombieContactFilter.
        ContactFilter2D filter = bullet.CurrentFaction == Faction.Plant ?
            plantContactFilter : zombieContactFilter;

        // 固定数组填充，返回实际命中数量
        int hitCount = Physics2D.OverlapCircle(bullet.transform.position,
            bullet.CollisionRadius, filter, hitBuffer);

        if (hitCount > 0)
        {
            for (int i = 0; i < hitCount; i++)
            {
                GameObject target = hitBuffer[i].gameObject;
                // Targets this piercing bullet has already damaged are skipped, so each is hit at
                // most once while the bullet stays registered.
                if (pierceHitTargets.TryGetValue(bullet, out HashSet<GameObject> alreadyHit) &&
                    alreadyHit.Contains(target))
                {
                    continue;
                }

                ICanAttacked canAttacked = GetCachedCanAttacked(target);
                // A target is damaged only if it has ICanAttacked returning true and also has
                // IDamageable; otherwise the next overlap is tried.
                if (canAttacked != null && canAttacked.CanAttacked())
                {
                    IDamageable damageable = GetCachedDamageable(target);
                    if (damageable != null)
                    {
                        DamageInfo damageInfo = new DamageInfo
                        {
                            Source = bullet.SourcePlant,
                            Type = bullet.DamageType
                        };
                        var damageResult = damageable.TakeDamage(damageInfo);
                        // The cast truncates toward zero, so a raw 12.7 becomes 12 and -0.5
                        // becomes 0.
                        int finalDamage = (int)(damageResult.RawDamage);

                        bullet.OnHitTarget(finalDamage);
                        SpawnExplosionEffect(bullet);

                        // A piercing bullet records the target and stops checking, so it damages
                        // at most one new target per frame and stays active. A non-piercing bullet
                        // is queued for return.
                        if (bullet.CheckPierce())
                        {
                            if (!pierceHitTargets.TryGetValue(bullet, out HashSet<GameObject> hitSet))
                            {
                                hitSet = new HashSet<GameObject>();
                                pierceHitTargets[bullet] = hitSet;
                            }
                            hitSet.Add(target);
                            break;
                        }

                        bulletsToRemove.Add(bullet);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only successful lookups are stored, so an object without IDamageable is searched again on
    /// every hit.
    /// </summary>
    private IDamageable GetCachedDamageable(GameObject target)
    {
        if (damageableCache.TryGetValue(target, out IDamageable damageable))
        {
            return damageable;
        }

        if (target.TryGetComponent(out damageable))
        {
            damageableCache[target] = damageable;
            return damageable;
        }

        return null;
    }

    private ICanAttacked GetCachedCanAttacked(GameObject target)
    {
        if (canAttackedCache.TryGetValue(target, out ICanAttacked canAttacked))
        {
            return canAttacked;
        }

        if (target.TryGetComponent(out canAttacked))
        {
            canAttackedCache[target] = canAttacked;
            return canAttacked;
        }

        // Storing null makes later TryGetValue calls succeed and return null without calling
        // TryGetComponent.
        canAttackedCache[target] = null;
        return null;
    }

    /// <summary>
    /// Called for every damaging hit, piercing ones included; an empty pool name or a null pooled
    /// object spawns nothing.
    /// </summary>
    private void SpawnExplosionEffect(Bullet bullet)
    {
        if (string.IsNullOrEmpty(bullet.ExplosionEffectPoolName)) return;

        GameObject explosionEffect = PoolHelper.Get(bullet.ExplosionEffectPoolName);
        if (explosionEffect != null)
        {
            explosionEffect.transform.position = bullet.EffectPosition;
            explosionEffect.transform.rotation = Quaternion.identity;
            explosionEffect.SetActive(true);
        }
    }

    /// <summary>
    /// The two caches are keyed by GameObject and never shrink otherwise, so this is the only way
    /// to force fresh component lookups.
    /// </summary>
    public void ClearCache()
    {
        damageableCache.Clear();
        canAttackedCache.Clear();
    }

    public void ClearAllBullets()
    {
        // Walking from the end keeps the remaining indices valid even if returning a bullet
        // shrinks the list.
        for (int i = activeBullets.Count - 1; i >= 0; i--)
        {
            if (activeBullets[i] != null)
            {
                activeBullets[i].ReturnToPool();
            }
        }
        activeBullets.Clear();
        pierceHitTargets.Clear();
    }

    public int GetActiveBulletCount()
    {
        return activeBullets.Count;
    }

    /// <summary>
    /// Caches are emptied after the base teardown.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        ClearCache();
    }
}
