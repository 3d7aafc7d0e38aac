/*
 * Drives a 2D world entity that, when its config is hostile, fills a perception meter while the
 * player stays inside a circular trigger detector, then dashes in a straight line to where the
 * player stood. On touching the Player layer it fires onHitPlayer and goes back to its pool or is
 * destroyed. Update picks between a chase started from outside, which overrides everything, and
 * the hostile perception cycle. Facing is done by yawing the transform 180 degrees with DOTween.
 * SetActivity and the IPoolable callbacks reset the shared flags and kill tweens so a reused
 * instance starts clean.
 */
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// 世界实体主类
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class WorldEntity_G : MonoBehaviour, IPoolable
{
    [Header("实体配置")]
    [SerializeField] private WorldEntitySO entityConfig;
    
    [Header("视觉组件")]
    [SerializeField] private SpriteRendererGroup spriteGroup;
    
    [Header("感知设置")]
    [Tooltip("感知范围（半径）")]
    [SerializeField] private float perceptionRange = 5f;
    [Tooltip("初始朝向")]
    [SerializeField] private EntityDirection_G initialDirection = EntityDirection_G.Right;
    
    [Header("感知视觉效果")]
    [SerializeField] private GameObject perceptionVisual;
    [SerializeField] private SpriteRendererGroup perceptionFillRenderer;
    [Tooltip("感知积累总时间（秒）")]
    [SerializeField] private float perceptionDuration = 2f;
    
    [Header("碰撞设置")]
    [SerializeField] private Collider2D bodyCollider;
    
    [Header("检测器引用")]
    [SerializeField] private GameObject perceptionDetector;
    private CircleCollider2D perceptionCollider;

    private bool isActive = true;
    private bool isChasingPlayer = false;
    private EntityDirection_G currentDirection = EntityDirection_G.Right;
    /// <summary>
    /// Captured in Awake before any turn; Right faces this angle and Left adds 180, so repeated
    /// turns never accumulate.
    /// </summary>
    private float originalYRotation;
    private bool isPlayerInRange = false;
    private Transform playerTransform = null;
    /// <summary>
    /// Accumulated perception in seconds, clamped to 0..perceptionDuration.
    /// </summary>
    private float currentPerception = 0f;
    /// <summary>
    /// True while the DOMove dash runs; HandleHostileBehavior does nothing in that time and
    /// StartCharge will not start a second dash.
    /// </summary>
    private bool isCharging = false;

    /// <summary>
    /// Invoked with this entity just before it is pooled or destroyed on contact with the Player
    /// layer.
    /// </summary>
    public System.Action<WorldEntity_G> onHitPlayer;

    private void Awake()
    {
        CreatePerceptionDetector();
        
        if (bodyCollider == null)
        {
            bodyCollider = GetComponent<Collider2D>();
        }
        if (bodyCollider != null)
        {
            // The body is forced to be a solid collider; the perception circle is the trigger.
            bodyCollider.isTrigger = false;
        }
        
        if (spriteGroup == null)
        {
            spriteGroup = GetComponent<SpriteRendererGroup>();
        }
        if (perceptionVisual != null)
        {
            perceptionVisual.SetActive(false);
        }
        
        // Read in Awake, before Start applies the initial direction, so the baseline is the
        // authored rotation.
        originalYRotation = transform.localEulerAngles.y;
    }
    
    private void CreatePerceptionDetector()
    {
        if (perceptionDetector == null) return;
        
        perceptionCollider = perceptionDetector.GetComponent<CircleCollider2D>();
        // Reuses an existing circle or adds one, so the detector object needs no collider set up
        // beforehand.
        if (perceptionCollider == null) perceptionCollider = perceptionDetector.AddComponent<CircleCollider2D>();
        perceptionCollider.isTrigger = true;
        perceptionCollider.radius = perceptionRange;
        
        var trigger = perceptionDetector.GetComponent<EntityPerceptionTrigger_G>();
        if (trigger == null) trigger = perceptionDetector.AddComponent<EntityPerceptionTrigger_G>();
        trigger.Initialize(this);
    }

    private void Start()
    {
        Initialize();
    }

    private void Initialize()
    {
        // Without a config nothing is reset, and Update stays idle too because it checks
        // entityConfig as well.
        if (entityConfig == null) return;
        
        currentDirection = initialDirection;
        // instant snaps the rotation instead of tweening, so a fresh or pooled entity starts
        // already facing the right way.
        ApplyDirection(currentDirection, true);
        
        isActive = true;
        isChasingPlayer = false;
        isCharging = false;
        currentPerception = 0f;
        isPlayerInRange = false;
        playerTransform = null;
    }
    
    /// <summary>
    /// 设置实体激活状态
    /// </summary>
    public void SetActivity(bool active)
    {
        // Deactivating the GameObject also stops Update and physics callbacks; the flags below are
        // reset either way.
        gameObject.SetActive(active);
        isActive = active;
        isChasingPlayer = false;
        isCharging = false;
        
        // 清理可能进行中的Tween动画
        transform.DOKill();

        // 碰撞设置
        if (bodyCollider != null)
        {
            bodyCollider.enabled = active;
        }
        if (perceptionCollider != null)
        {
            perceptionCollider.enabled = active;
        }

        // 检测器开关
        if (perceptionDetector != null)
        {
            perceptionDetector.SetActive(active);
        }
        
        // 重置感知状态
        if (!active)
        {
            // Perception is cleared only on deactivation, so a reused entity does not resume a
            // half-filled meter.
            currentPerception = 0f;
            isPlayerInRange = false;
            playerTransform = null;
            if (perceptionVisual != null)
            {
                perceptionVisual.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// 设置朝向（生成时调用），之后的初始化也从此朝向开始
    /// </summary>
    public void SetDirection(EntityDirection_G direction)
    {
        // Stored as initialDirection so Initialize, run again from OnPoolGet, keeps this facing.
        initialDirection = direction;
        currentDirection = direction;
        ApplyDirection(direction, true);
    }

    /// <summary>
    /// 开启持续追打
    /// </summary>
    public void StartContinuousChase(Transform target)
    {
        if (!isActive) return;
        
        // Killing tweens stops any dash or turn in progress, and clearing isCharging hands
        // movement over to HandleContinuousChase.
        transform.DOKill();
        
        isCharging = false;
        playerTransform = target;
        // From here the chase branch in Update wins while playerTransform is set, and perception
        // enter/exit calls are ignored.
        isChasingPlayer = true;
        
        if (perceptionVisual != null)
        {
            perceptionVisual.SetActive(false);
        }
    }

    #region Update and AI
    private void Update()
    {
        if (!isActive || entityConfig == null) return;
        
        // A chase takes priority over the perception cycle; a non-hostile entity with no chase
        // does nothing.
        if (isChasingPlayer && playerTransform != null)
        {
            HandleContinuousChase();
        }
        else if (entityConfig.entityType == WorldEntityType_G.Hostile)
        {
            HandleHostileBehavior();
        }
    }
    
    private void HandleContinuousChase()
    {
        FaceTowardsPlayer();
        // Moves at MoveSpeed units per second without overshooting; e.g. speed 4 at 60 fps
        // advances about 0.067 units per frame.
        transform.position = Vector3.MoveTowards(
            transform.position, 
            playerTransform.position, 
            entityConfig.MoveSpeed * Time.deltaTime
        );
    }
    
    private void HandleHostileBehavior()
    {
        if (isCharging) return;
        
        if (isPlayerInRange && playerTransform != null)
        {
            // Fills one unit per second; with perceptionDuration 2 the dash starts after 2 seconds
            // in range.
            currentPerception += Time.deltaTime;
            currentPerception = Mathf.Min(currentPerception, perceptionDuration);
            UpdatePerceptionVisual(currentPerception / perceptionDuration);
            FaceTowardsPlayer();
            
            if (currentPerception >= perceptionDuration)
            {
                StartCharge();
            }
        }
        else if (currentPerception > 0)
        {
            // Drains at half the fill rate, so a full 2 second meter takes 4 seconds to empty once
            // the player leaves.
            currentPerception -= Time.deltaTime * 0.5f;
            currentPerception = Mathf.Max(currentPerception, 0f);
            UpdatePerceptionVisual(currentPerception / perceptionDuration);
            if (currentPerception <= 0 && perceptionVisual != null)
            {
                perceptionVisual.SetActive(false);
            }
        }
    }
    
    private void FaceTowardsPlayer()
    {
        if (playerTransform == null) return;
        
        float directionX = playerTransform.position.x - transform.position.x;
        // A 0.1 unit dead zone stops flip-flopping when the player is almost straight above or
        // below.
        if (Mathf.Abs(directionX) > 0.1f)
        {
            EntityDirection_G newDirection = directionX > 0 ? EntityDirection_G.Right : EntityDirection_G.Left;
            // A turn tween starts only on an actual change of side, so a player staying on one
            // side does not restart the 0.2 second turn each frame.
            if (newDirection != currentDirection)
            {
                currentDirection = newDirection;
                ApplyDirection(currentDirection, false); // 平滑转向
            }
        }
    }

    private void ApplyDirection(EntityDirection_G direction, bool instant = false)
    {
        // 外部场景贴图旋转规则：Right时保持原始Y旋转，Left时反转180度
        float targetYRotation = direction == EntityDirection_G.Right ? originalYRotation : originalYRotation + 180f;
        // Keeps the current X and Z angles; e.g. originalYRotation 30 gives 30 for Right and 210
        // for Left.
        Vector3 targetRotation = new Vector3(transform.localEulerAngles.x, targetYRotation, transform.localEulerAngles.z);
        
        if (instant)
        {
            transform.localEulerAngles = targetRotation;
        }
        else
        {
            // 使用 OutQuad 让转向更自然，`SetUpdate(true)` 无视慢动作等 TimeScale 变化
            transform.DOLocalRotate(targetRotation, 0.2f)
                     .SetEase(Ease.OutQuad)
                     .SetUpdate(true);
        }
    }
    
    private void UpdatePerceptionVisual(float progress)
    {
        if (perceptionVisual != null)
        {
            if (!perceptionVisual.activeSelf && progress > 0)
            {
                perceptionVisual.SetActive(true);
            }
            if (perceptionFillRenderer != null)
            {
                // Alpha and scale both follow progress, e.g. 0.5 gives half opacity at half size;
                // without the fill renderer neither changes.
                perceptionFillRenderer.Alpha = progress;
                perceptionVisual.transform.localScale = new Vector3(progress, progress, 1f);
            }
        }
    }
    
    private void StartCharge()
    {
        if (isCharging || playerTransform == null) return;
        isCharging = true;
        
        if (perceptionVisual != null)
        {
            perceptionVisual.SetActive(false);
        }
        
        Vector3 targetPos = playerTransform.position; // 锁死发射时刻的坐标进行直线飞行
        
        // 以直线冲向锁定的位置
        float dashTime = Vector3.Distance(transform.position, targetPos) / entityConfig.MoveSpeed;
        
        transform.DOMove(targetPos, dashTime)
            .SetEase(Ease.Linear)
            .OnComplete(() => {
                // currentPerception is still full here, so a player still in range sets off
                // another dash on the next frame.
                isCharging = false;
                // 强制撞击穿身更新一次由于 trigger 过滤留下的漏判
                bodyCollider.enabled = false;
                bodyCollider.enabled = true;
            });
    }
    
    private void ExplodeAndReturn()
    {
        // 加载或激活非持久型场景(如 BattleScene)中不要触发 HP！
        if (Singleton<SceneLayerManager>.Instance.IsAnyOverlaySceneLoadingOrActive()) return;
        
        onHitPlayer?.Invoke(this);
        // With no poolName the object is destroyed rather than returned.
        if (!string.IsNullOrEmpty(entityConfig.poolName))
        {
            PoolHelper.Return(entityConfig.poolName, gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    #endregion

    #region Perception
    public void OnPlayerEnterPerception(Transform player)
    {
        // Only active, non-chasing hostile entities track the player; the null-conditional treats
        // a missing config as non-hostile.
        if (!isActive || isChasingPlayer || entityConfig?.entityType != WorldEntityType_G.Hostile) return;
        
        isPlayerInRange = true;
        playerTransform = player;
    }

    public void OnPlayerExitPerception(Transform player)
    {
        if (!isActive || isChasingPlayer || entityConfig?.entityType != WorldEntityType_G.Hostile) return;
        
        isPlayerInRange = false;
        // Clearing the target sends HandleHostileBehavior into its draining branch.
        playerTransform = null;
    }
    #endregion

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!isActive) return;
        
        if (collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            ExplodeAndReturn();
        }
    }
    
    public void OnPoolGet()
    {
        // Initialize resets facing and flags, then SetActivity re-enables colliders and the
        // detector.
        Initialize();
        gameObject.SetActive(true);
        SetActivity(true);
    }


    public void OnPoolReturn()
    {
        // Disables colliders, detector and perception before unregistering from the entity
        // manager.
        SetActivity(false);
        gameObject.SetActive(false);
        Singleton<WorldEntityManager_G>.Instance.UnregisterEntity(this);
    }

    public void OnPoolDestroy()
    {
        transform.DOKill();
    }

    public bool CanReturn()
    {
        return true;
    }
    
    #region Editor & Helpers
    private void OnValidate()
    {
        // Applies only in play mode and once Awake has built the collider; otherwise Awake applies
        // the range.
        if (Application.isPlaying && perceptionCollider != null)
        {
            perceptionCollider.radius = perceptionRange;
        }
    }

    private void OnDrawGizmosSelected()
    {
        // Red for hostile, green otherwise.
        Gizmos.color = entityConfig != null && entityConfig.entityType == WorldEntityType_G.Hostile 
            ? new Color(1, 0, 0, 0.2f) 
            : new Color(0, 1, 0, 0.2f);
        Gizmos.DrawWireSphere(transform.position, perceptionRange);
        
        Gizmos.color = Color.yellow;
        Vector3 dirVec = currentDirection == EntityDirection_G.Right ? Vector3.right : Vector3.left;
        // Yellow 1.5 unit ray shows the current facing.
        Gizmos.DrawRay(transform.position, dirVec * 1.5f);

        if (bodyCollider != null)
        {
            Gizmos.color = Color.cyan;
            // Only box and circle bodies are drawn, at unscaled size.
            if (bodyCollider is BoxCollider2D box)
            {
                Gizmos.DrawWireCube(transform.position + (Vector3)box.offset, box.size);
            }
            else if (bodyCollider is CircleCollider2D circle)
            {
                Gizmos.DrawWireSphere(transform.position + (Vector3)circle.offset, circle.radius);
            }
        }
    }
    
    public WorldEntitySO GetConfig() => entityConfig;
    /// <summary>
    /// Falls back to Friendly when no config is assigned.
    /// </summary>
    public WorldEntityType_G GetEntityType() => entityConfig?.entityType ?? WorldEntityType_G.Friendly;
    #endregion
}
