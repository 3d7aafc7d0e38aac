/*
 * A pooled projectile. Initialize sets its direction, speed, faction and start position and
 * registers it with BulletManager, which then drives it through UpdatePosition and CheckLifetime,
 * and through OnHitTarget and CheckPierce on contact. The 2D collider is switched off in Awake and
 * is only read to derive a circular CollisionRadius. ReturnToPool sends the bullet back to the
 * pool named in its data or destroys it. The IPoolable hooks reset per-use counters, and the
 * isInitialized flag stops them from unregistering a bullet that ReturnToPool has already removed.
 */
using UnityEngine;

public class Bullet : MonoBehaviour, IPoolable
{
    [Header("组件引用")]
    [SerializeField] private BulletSO bulletData;
    private CustomPosition positionSystem;
    private Transform cachedTransform;
    private Collider2D cachedCollider;

    [Tooltip("用于校准Y位置的子物体")]
    public Transform alignmentChild;
    
    // 运行时数据
    private Faction currentFaction;
    private Vector2 direction;
    private float currentSpeed;
    private float lifetimeTimer;
    private int pierceCount;
    private Plant sourcePlant;
    private bool isInitialized;
    private float collisionRadius;
    
    public Faction CurrentFaction => currentFaction;
    
    public float CollisionRadius => collisionRadius;
    
    public Plant SourcePlant => sourcePlant;
    
    public string ExplosionEffectPoolName => bulletData?.attributes.explosionEffectPoolName;
    
    public Vector3 EffectPosition => alignmentChild != null ? alignmentChild.position : positionSystem.Position;
    
    public DamageType DamageType => bulletData != null ? bulletData.attributes.damageType : global::DamageType.None;
    
    private void Awake()
    {
        positionSystem = this.OffsetSystem();
        cachedTransform = transform;
        cachedCollider = GetComponent<Collider2D>();
        
        // With no Collider2D at all, collisionRadius stays 0. Each collider case uses the larger
        // scale axis, so non-uniform scaling never shrinks the radius below the bigger side.
        if (cachedCollider != null)
        {
            cachedCollider.enabled = false;
            
            switch (cachedCollider)
            {
                case CircleCollider2D circleCollider:
                    // Example: radius 0.2 with localScale (1.5, 1) gives 0.2 × 1.5 = 0.3.
                    collisionRadius = circleCollider.radius * Mathf.Max(cachedTransform.localScale.x, cachedTransform.localScale.y);
                    break;
                case BoxCollider2D boxCollider:
                    // Half the longer box side is used as the radius, so size (0.4, 0.2) at scale
                    // 2 gives 0.4 × 0.5 × 2 = 0.4.
                    collisionRadius = Mathf.Max(boxCollider.size.x, boxCollider.size.y) * 0.5f * Mathf.Max(cachedTransform.localScale.x, cachedTransform.localScale.y);
                    break;
                default:
                    collisionRadius = 0.5f;
                    break;
            }
        }
    }
    
    public void Initialize(BulletSO data, Plant plant, Vector2 launchDirection, Vector2 startPosition, Vector2 slotPosition)
    {
        // On null data nothing is reset or registered, and the bullet keeps whatever state it
        // already had.
        if (data == null)
        {
            Debug.LogError("子弹数据为空！");
            return;
        }
        
        bulletData = data;
        sourcePlant = plant;
        direction = launchDirection.normalized;
        // A source plant's faction takes priority over the faction configured in the bullet data.
        currentFaction = plant != null ? plant.CurrentFaction : data.attributes.faction;
        currentSpeed = data.attributes.speed;
        // Rotates the bullet to face its travel direction, so (0, 1) gives 90° and (-1, 0) gives
        // 180°. A zero launch direction stays zero after normalizing, so the bullet neither turns
        // nor moves.
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        cachedTransform.rotation = Quaternion.Euler(0f, 0f, angle);
        
        // 设置起始位置
        positionSystem.Position = startPosition;
        
        if (alignmentChild != null)
        {
            // alignmentChild is placed separately at slotPosition, so the visual height can differ
            // from the logical position used for movement.
            alignmentChild.position = slotPosition;
        }
        
        // 重置运行时状态
        lifetimeTimer = 0f;
        pierceCount = 0;
        // Until this point, UpdatePosition and CheckLifetime return without doing anything.
        isInitialized = true;
        
        // 注册到子弹管理器
        BulletManager.Instance.RegisterBullet(this);
    }
    
    /// <summary>
    /// 设置自定义速度
    /// </summary>
    public void SetCustomSpeed(float customSpeed)
    {
        currentSpeed = customSpeed;
    }
    
    /// <summary>
    /// 更新位置（由子弹管理器调用）
    /// </summary>
    public void UpdatePosition(float deltaTime)
    {
        if (!isInitialized) return;
        
        // Speed is in units per second, so speed 5 over a 0.02 s frame moves the bullet 0.1 units.
        Vector2 movement = direction * currentSpeed * deltaTime;
        positionSystem.Position += (Vector3)movement;
    }
    
    /// <summary>
    /// 检查生命周期（由子弹管理器调用）
    /// </summary>
    public bool CheckLifetime(float deltaTime)
    {
        // A lifetime of 0 or less never expires by time. Otherwise this returns true on the frame
        // the accumulated time reaches the lifetime, for example the 500th 0.02 s frame for a
        // lifetime of 10.
        if (!isInitialized || bulletData.attributes.lifetime <= 0) return false;
        
        lifetimeTimer += deltaTime;
        return lifetimeTimer >= bulletData.attributes.lifetime;
    }
    
    /// <summary>
    /// 伤害由 BulletManager 统一处理
    /// 当子弹击中敌人时，发送事件通知其他系统（如FlagEnemy）
    /// </summary>
    public void OnHitTarget(int actualDamage)
    {
        // The logical position is the explosion point, while the visual position comes from
        // alignmentChild when it exists. Both go out with the hit event.
        Vector2 explosionPosition = positionSystem.Position;
        Vector2 visualPosition = alignmentChild != null ? (Vector2)alignmentChild.position : explosionPosition;
        // 播放随机爆炸音效
        PlayRandomExplosionSound(visualPosition);
        BulletEventHandler.CallBulletHitEnemyEvent(this, actualDamage, explosionPosition, visualPosition);
    }
    
    /// <summary>
    /// 播放随机爆炸音效
    /// </summary>
    /// <param name="position">音效播放位置</param>
    private void PlayRandomExplosionSound(Vector3 position)
    {
        // No sound plays when the list is null or empty, or when AudioManager has no clip under
        // the picked name.
        if (bulletData?.attributes.explosionSoundNames != null && bulletData.attributes.explosionSoundNames.Count > 0)
        {
            // 随机选择一个音效名称
            int randomIndex = Random.Range(0, bulletData.attributes.explosionSoundNames.Count);
            string selectedSoundName = bulletData.attributes.explosionSoundNames[randomIndex];
            
            // 播放选中的音效
            if (AudioManager.Instance != null && AudioManager.Instance.HasAudioClip(selectedSoundName))
            {
                AudioManager.Instance.PlaySound(selectedSoundName, Vector3.zero);
            }
        }
    }
    
    /// <summary>
    /// 检查是否应该因穿透而继续
    /// </summary>
    public bool CheckPierce()
    {
        // The count includes this hit. With maxPierceCount 3, the first two hits return true and
        // the third returns false; with the default of 1, even a piercing bullet stops at its
        // first hit.
        if (!bulletData.attributes.isPiercing) return false;
        
        pierceCount++;
        return pierceCount < bulletData.attributes.maxPierceCount;
    }
    
    public void ReturnToPool()
    {
        // 优先使用SO配置的poolName
        if (!string.IsNullOrEmpty(bulletData.attributes.poolName))
        {
            // The flag is cleared before the bullet goes back to the pool, so OnPoolReturn does
            // not unregister it a second time.
            isInitialized = false;
            BulletManager.Instance.UnregisterBullet(this);
            
            PoolHelper.Return(bulletData.attributes.poolName, gameObject);
        }
        else
        {
            // Bullets whose data has no pool name are destroyed rather than pooled.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 改变子弹阵营
    /// </summary>
    /// <param name="newFaction">新阵营</param>
    public void ChangeFaction(Faction newFaction)
    {
        currentFaction = newFaction;
    }
    
    #region IPoolable Implementation
    
    public void OnPoolGet()
    {
        // Only the counters are reset here; isInitialized stays false until the next Initialize
        // call.
        lifetimeTimer = 0f;
        pierceCount = 0;
    }
    
    public void OnPoolReturn()
    {
        // The flag check skips unregistering when ReturnToPool has already done it.
        if (isInitialized)
        {
            isInitialized = false;
            BulletManager.Instance?.UnregisterBullet(this);
        }
    }
    
    public void OnPoolDestroy()
    {
    }
    
    public bool CanReturn()
    {
        return true;
    }
    
    public Entity GetSourceEntity()
    {
        // Returns the plant as the source Entity; this is null when the bullet was initialized
        // without a plant.
        return sourcePlant;
    }
    #endregion
}
