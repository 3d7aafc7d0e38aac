/*
 * A grid plant that takes its settings from a PlantSO asset, copies the entity attributes into the
 * inherited attribute set and recalculates derived stats. In Interval attack mode a repeating
 * TimerManager timer fires the Animator "Attack" trigger. Death turns the plant into a ghost
 * rather than freeing it, and a ghost cannot be returned to the pool or be attacked. RevivePlant,
 * either called directly or set off by a revive buff during recalculation, brings it back to full
 * health. The pool hooks reset ghost state, the timer, the Animator and the sorting layer, and the
 * player settings can move the plant onto a foreground sorting layer.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(SortingGroup), typeof(SpriteRendererGroup))]
public class Plant : Entity, IGridInitializable, IPoolable, ICreateSun
{
    [SerializeField] private PlantSO plantData;
    [SerializeField] protected int gridRow;
    [SerializeField] protected int gridCol;
    
    // 虚影状态
    private bool isGhost = false;
    public bool IsGhost => isGhost;
    
    // 组件缓存
    private Animator _animator;
    private PlantAttributes _runtimePlantAttributes;
    private SpineProjectileLauncher _projectileLauncher;
    private SortingGroup _sortingGroup;
    /// <summary>
    /// Holds the SortingGroup layer from before any foreground override, so that
    /// RestoreOriginalSortingLayer can put it back. It is captured in Awake, or lazily when the
    /// override is first applied.
    /// </summary>
    private string _originalSortingLayerName;

    private const string PLANT_FOREGROUND_LAYER_NAME = "PlantForeground";
    
    /// <summary>
    /// A value of 0 means no timer is registered. StopAttackTimer only removes a timer when the id
    /// is nonzero, then sets it back to 0.
    /// </summary>
    private int attackTimerId = 0;

    /// <summary>
    /// The repeating attack timer may only run while the configured mode is Interval, the plant
    /// data marks the plant as attacking, and the plant is not a ghost.
    /// </summary>
    private bool IsIntervalAttackEnabled =>
        CurrentAttackMode == AttackMode.Interval && isAttack && !isGhost;

    public Animator Animator
    {
        get
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }
            return _animator;
        }
    }
    
    /// <summary>
    /// Taken lazily from plantData and stays null while plantData is null. If the asset has no
    /// PlantAttributes, an empty PlantAttributes is used in its place.
    /// </summary>
    private PlantAttributes RuntimePlantAttributes
    {
        get
        {
            if (_runtimePlantAttributes == null && plantData != null)
            {
                _runtimePlantAttributes = plantData.PlantAttributes ?? new PlantAttributes();
            }
            return _runtimePlantAttributes;
        }
    }
    
    public SpineProjectileLauncher ProjectileLauncher
    {
        get
        {
            if (_projectileLauncher == null)
            {
                _projectileLauncher = GetComponent<SpineProjectileLauncher>();
            }

            return _projectileLauncher;
        }
    }

    public SortingGroup SortingGroup
    {
        get
        {
            if (_sortingGroup == null)
            {
                _sortingGroup = GetComponent<SortingGroup>();
            }
            return _sortingGroup;
        }
    }

    public SpriteRendererGroup SpriteRendererGroup => this.spriteRendererGroup;

    #region 基础数据属性
    
    public int ID => plantData != null ? plantData.ID : 0;
    public string Name => plantData != null ? plantData.Name : string.Empty;
    public string ChineseName => plantData != null ? plantData.ChineseName : string.Empty;
    public string PoolName => plantData != null ? plantData.PoolName : string.Empty;
    public Sprite Icon => plantData != null ? plantData.Icon : null;
    public Sprite cardBG => plantData != null ? plantData.cardBG : null;
    public int Health => attributes.totalHealth;
    public int AttackPower => attributes.totalAttack;
    public float BaseAttackDuration => plantData != null ? plantData.BaseAttackDuration : 0f;
    public Height PlantHeight => plantData != null ? plantData.PlantHeight : Height.Short;
    public SunType CreateSunType => plantData != null ? plantData.SunType : SunType.Normal;
    public bool isEconomic => plantData != null ? plantData.IsEconomic : false;
    public bool isAttack => plantData != null ? plantData.IsAttack : false;
    public bool isAsh => plantData != null ? plantData.IsAsh : false;
    public bool isDefense => plantData != null ? plantData.IsDefense : false;
    public bool isAntiCrush => plantData != null ? plantData.IsAntiCrush : false;
    public string descripition => plantData != null ? plantData.descripition : string.Empty;
    
    public bool IsTallPlant => PlantHeight == Height.Tall;
    public bool IsShortPlant => PlantHeight == Height.Short;
    
    #endregion
    
    public PlantSO PlantData => plantData;
    public int GridRow => gridRow;
    public int GridCol => gridCol;
    /// <summary>
    /// The base duration from the runtime attributes is divided by totalSpeed, so a base of 1.5s at
    /// speed 2 gives 0.75s. A speed of 0 or less uses the base unchanged, and missing attributes
    /// give 0.
    /// </summary>
    public float AttackDuration => RuntimePlantAttributes != null ? ((attributes.totalSpeed <= 0) ? RuntimePlantAttributes.baseAttackDuration : (RuntimePlantAttributes.baseAttackDuration / attributes.totalSpeed)) : 0f;

    /// <summary>
    /// A speed of 0 or less falls back to 1, so a bad speed value does not freeze the Animator.
    /// </summary>
    public float AnimationSpeed => attributes.totalSpeed > 0 ? attributes.totalSpeed : 1f;

    public AttackMode CurrentAttackMode => RuntimePlantAttributes?.attackMode ?? AttackMode.None;
    
    /// <summary>
    /// The sorting layer is read here, before OnPoolGet can switch it to the foreground layer.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (SortingGroup != null)
        {
            _originalSortingLayerName = SortingGroup.sortingLayerName;
        }
    }
    
    protected override void Update()
    {
        base.Update();
    }
    
    /// <summary>
    /// A null argument only logs an error and leaves the plant's current data and attributes as
    /// they were. Otherwise it replaces the runtime attributes, overwrites the entity attributes
    /// and recalculates, which also restarts the attack timer.
    /// </summary>
    public void Initialize(PlantSO data)
    {
        if (data == null)
        {
            Debug.LogError("植物数据为空，无法初始化");
            return;
        }

        plantData = data;
        _runtimePlantAttributes = plantData.PlantAttributes ?? new PlantAttributes();
        attributes.CopyFrom(_runtimePlantAttributes.entityAttributes);
        RecalculateAttributes();
    }

    /// <summary>
    /// After the base recalculation this sets the Animator speed, restarts the attack timer and,
    /// for a ghost, looks for a revive buff.
    /// </summary>
    public override void RecalculateAttributes()
    {
        base.RecalculateAttributes();
        UpdateAttackSystem();
        CheckForReviveBuff();
    }
    
    private void UpdateAttackSystem()
    {
        if (RuntimePlantAttributes == null)
        {
            Debug.LogWarning("RuntimePlantAttributes 为空");
            return;
        }
        
        if (Animator != null)
        {
            // A ghost's Animator is held at speed 0, so a recalculation cannot restart the
            // animation of a dead plant.
            Animator.speed = isGhost ? 0f : AnimationSpeed;
        }
        else
        {
            Debug.LogWarning("Animator 组件为空，无法设置动画速度");
        }

        // The timer is stopped before the refresh because RefreshAttackTimer returns early when
        // interval attacks are disabled. Without this stop, a timer could outlive a switch out of
        // Interval mode or into ghost state.
        StopAttackTimer();
        RefreshAttackTimer();
    }
    
    /// <summary>
    /// Only ghosts are checked, and only the first qualifying buff revives the plant. RevivePlant
    /// calls RecalculateAttributes again, but by then isGhost is false, so this method returns at
    /// once and does not recurse.
    /// </summary>
    private void CheckForReviveBuff()
    {
        if (!isGhost) return;
        
        var activeBuffs = GetActiveBuffs();
        foreach (var buff in activeBuffs)
        {
            if (IsReviveBuff(buff))
            {
                RevivePlant();
                break;
            }
        }
    }

    /// <summary>
    /// The buff has to be a ReviveBuff and also have its isReviveBuff flag set.
    /// </summary>
    private bool IsReviveBuff(Buff buff)
    {
        var reviveBuff = buff as ReviveBuff;
        return reviveBuff != null && reviveBuff.isReviveBuff;
    }

    private void TriggerAttack()
    {
        if (Animator != null && !isGhost)
        {
            Animator.SetTrigger("Attack");
        }
    }
    
    /// <summary>
    /// Fires the attack animation on demand, separately from the interval timer.
    /// </summary>
    public void ManualTriggerAttack()
    {
        if (!isGhost)
        {
            TriggerAttack();
        }
    }
    
    public void InitializeGrid(int row, int col)
    {
        gridRow = row;
        gridCol = col;
    }
    
    /// <summary>
    /// The timer is stopped first so that no attack callback runs on the dead plant. The plant then
    /// stays on the grid as a ghost instead of going back to the pool.
    /// </summary>
    protected override void OnDeath()
    {
        base.OnDeath();
        StopAttackTimer();
        
        // 变成虚影而不是立即回收
        BecomeGhost();
    }
    
    /// <summary>
    /// 变成虚影状态（死亡但不回收）
    /// </summary>
    private void BecomeGhost()
    {
        // Repeated deaths do nothing once the plant is a ghost.
        if (isGhost) return;
        
        isGhost = true;
        
        // 虚影化渲染（通过 SpriteRendererGroup 管理）
        this.SpriteRendererGroup?.EnterGhostMode();
        
        // 停止动画
        if (Animator != null)
        {
            Animator.speed = 0f;
        }
        
        // 禁用攻击能力
        if (ProjectileLauncher != null)
        {
            ProjectileLauncher.enabled = false;
        }
        
        // 禁用碰撞
        DisableColliders();
        
        Debug.Log($"{ChineseName} 变成虚影状态");
    }
    
    /// <summary>
    /// 复活植物（回到正常状态，恢复满血）
    /// </summary>
    [ContextMenu("复活该植物")]
    public void RevivePlant()
    {
        if (!isGhost)
        {
            Debug.LogWarning($"{ChineseName} 不在虚影状态，无法复活");
            return;
        }
    
        // 创建复活特效
        gameObject.SpawnEffect(EffectType.PlantRevive);
    
        isGhost = false;
        isDead = false;
        currentHealth = attributes.totalHealth; // 恢复满血
    
        RecalculateAttributes();
        
        // 退出虚影化状态（通过 SpriteRendererGroup 管理）
        this.SpriteRendererGroup?.ExitGhostMode();
        
        // 恢复动画
        if (Animator != null)
        {
            Animator.speed = AnimationSpeed;
        }
        
        // 恢复攻击能力
        if (ProjectileLauncher != null && ProjectileLauncher.enabled == false)
        {
            ProjectileLauncher.enabled = true;
        }
        
        // 恢复碰撞
        EnableColliders();
        
        StopAttackTimer();
        RefreshAttackTimer();

        // Listeners are told only after the plant's state, rendering, launcher and colliders have
        // all been restored.
        EventHandler.CallPlantRevivedEvent(this);
        
        Debug.Log($"{ChineseName} 已复活！生命值: {currentHealth}/{attributes.totalHealth}");
    }
    
    /// <summary>
    /// 尝试复活植物（如果还在虚影状态）
    /// </summary>
    /// <returns>是否成功复活</returns>
    public bool TryRevive()
    {
        if (!isGhost) return false;
        
        RevivePlant();
        return true;
    }
    
    /// <summary>
    /// Ghost state is cleared before Initialize so that the recalculation inside it sets a normal
    /// Animator speed and allows the timer. Initialize reuses the plantData kept from the previous
    /// use, so a null plantData only logs an error here.
    /// </summary>
    public override void OnPoolGet()
    {
        base.OnPoolGet();
        StopAttackTimer();
        isGhost = false;
        Initialize(plantData);
        RefreshAttackTimer();
        ApplyPlantForegroundLayer();
    }
    
    /// <summary>
    /// 植物返回对象池时的特殊处理
    /// </summary>
    public override void OnPoolReturn()
    {
        // The returned event is raised before the base pool logic runs.
        EventHandler.CallPlantReturnedToPoolEvent(this);
        base.OnPoolReturn();
        
        RestoreOriginalSortingLayer();
        
        if (Animator != null)
        {
            // Rebind resets the Animator's state and bound values, so a reused plant does not
            // start mid-animation. Speed 1 clears a ghost's frozen speed.
            Animator.Rebind();
            Animator.speed = 1f;
        }
        
        StopAttackTimer();
        
        // 重置虚影状态
        isGhost = false;
        
        // 重新启用投射器组件（为下次使用做准备）
        if (ProjectileLauncher != null)
        {
            // The launcher may have been disabled by BecomeGhost, so it is re-enabled for the next
            // time the plant is taken from the pool.
            ProjectileLauncher.enabled = true;
        }
    }
    
    public override void OnPoolDestroy()
    {
        base.OnPoolDestroy();
    }
    
    /// <summary>
    /// A ghost stays on the grid until it is revived.
    /// </summary>
    public override bool CanReturn()
    {
        // 虚影状态不能直接回收，需要先复活
        return !isGhost && base.CanReturn();
    }
    
    public override bool CanAttacked()
    {
        // 虚影状态不能被攻击
        return !isGhost && base.CanAttacked();
    }
    
    [ContextMenu("创建阳光")]
    public void CreateSun()
    {
        // Ghosts produce no sun. The sun is created in the fade callback at the cell-adjusted
        // position, and if there is no SpriteRendererGroup no sun is created.
        if (isGhost) return;
        
        // 使用 SpriteRendererGroup 创建阳光，实现统一的消散特效
        this.SpriteRendererGroup?.CreateSunFade(() =>
        {
            SunManager.Instance.CreateSun(CreateSunType, (Vector3)this.GetCurrentPosition());
        }, null);
    }

    public Vector2 GetCurrentPosition()
    {
        // The transform position is shifted by the scene's cellOffset. CreateSun uses this point
        // to place new sun.
        return (Vector2)transform.position + PlantingManager.Instance.sceneConfig.cellOffset;
    }
    
    /// <summary>
    /// Returns without creating a timer unless interval attacks are enabled. A duration of 0 or
    /// less is clamped to 0.0001s so the timer always gets a positive period.
    /// </summary>
    private void RefreshAttackTimer()
    {
        if (!IsIntervalAttackEnabled)
        {
            return;
        }

        StopAttackTimer();

        float duration = AttackDuration;
        if (duration <= 0f)
        {
            duration = 0.0001f;
        }

        if (TimerManager.Instance != null)
        {
            attackTimerId = TimerManager.Instance.AddTimer(
                duration,
                () => 
                {
                    // UnityEngine.Object overloads equality so that a destroyed plant compares
                    // equal to null. This check keeps the timer callback from touching a destroyed
                    // plant.
                    if (this == null || this.Equals(null))
                    {
                        return;
                    }
                    
                    // 虚影状态不攻击
                    if (isGhost)
                    {
                        return;
                    }
                    
                    TriggerAttack();
                },
                true,
                duration,
                this
            );
        }
    }
    
    private void StopAttackTimer()
    {
        if (attackTimerId != 0 && TimerManager.Instance != null)
        {
            TimerManager.Instance.RemoveTimer(attackTimerId);
            attackTimerId = 0;
        }
    }

    /// <summary>
    /// The override is applied only when the player setting is enabled; otherwise the layer is left
    /// as it is. Exceptions are logged instead of being thrown to the caller.
    /// </summary>
    private void ApplyPlantForegroundLayer()
    {
        try
        {
            if (SortingGroup == null)
            {
                return;
            }

            if (_originalSortingLayerName == null)
            {
                _originalSortingLayerName = SortingGroup.sortingLayerName;
            }

            var playerSettings = SaveSystem.Instance?.playerSettings;
            if (playerSettings != null && playerSettings.plantForegroundLayerEnabled)
            {
                SortingGroup.sortingLayerName = PLANT_FOREGROUND_LAYER_NAME;
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    private void RestoreOriginalSortingLayer()
    {
        try
        {
            if (SortingGroup == null)
            {
                return;
            }

            // A null or empty recorded name leaves the current layer unchanged.
            if (!string.IsNullOrEmpty(_originalSortingLayerName))
            {
                SortingGroup.sortingLayerName = _originalSortingLayerName;
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Lets a settings change switch a live plant onto the foreground layer or back to its recorded
    /// layer.
    /// </summary>
    public void ApplyForegroundLayerSetting(bool enable)
    {
        if (enable)
        {
            ApplyPlantForegroundLayer();
        }
        else
        {
            RestoreOriginalSortingLayer();
        }
    }
}
