/*
 * Implements a zombie entity whose stats come from a ZombieSO passed to Initialize and whose look
 * is driven by one or more Animators, cached once and then given speed, Walk/Attack bools and a
 * Die trigger. For biting zombies, trigger enter and exit events keep a list of touching entities
 * of another faction. The first attackable one becomes the target, and Update prunes dead or
 * unattackable entries while an attack is running. PerformAttack or its multiplier variant, called
 * from outside, bites the current target with a random sound and optional camera shake. The pool
 * and death hooks reset or tear down this state, and death without a Die trigger fades the zombie
 * out and returns it to its pool.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// 僵尸类 - 实现了新的伤害系统接口
/// </summary>
[RequireComponent(typeof(SortingGroup))]
[RequireComponent(typeof(SpriteRendererGroup))]
[RequireComponent(typeof(HealthSkinController))]
public class Zombie : Entity, IGridInitializable, IPoolable, ICreateSun
{
    /// <summary>
    /// Names of bite sounds handed to AudioManager.PlaySound; with several entries the min/max
    /// values below pick which one plays.
    /// </summary>
    [Header("啃咬音效设置")]
    [SerializeField] private string[] biteAudioClips = new string[] { "chompsoft" };
    /// <summary>
    /// Upper end of the 0–1 range that GetRandomBiteAudio samples to choose a clip index; clamped
    /// to at most 1 in Awake.
    /// </summary>
    [SerializeField] private float biteAudioMaxProbability = 1f;

    /// <summary>
    /// Set by Initialize and reused by OnPoolGet, so a pooled zombie comes back with the same data
    /// it had before.
    /// </summary>
    [SerializeField] private ZombieSO zombieData;

    /// <summary>
    /// Only the row is stored; InitializeGrid ignores the column.
    /// </summary>
    [SerializeField] private int gridRow; // 网格行坐标

    /// <summary>
    /// Source for _cachedAnimators; null entries are dropped when the cache is built.
    /// </summary>
    [SerializeField] private Animator[] _animators;

    /// <summary>
    /// Lower end of the sampled range; defaults to 0 and is raised to 0 if negative.
    /// </summary>
    [SerializeField] private float biteAudioMinProbability;

    [Header("啃咬屏幕抖动设置")]
    [SerializeField] private ShakeIntensity biteShakeIntensity = ShakeIntensity.None;

    // 缓存的 Animator 列表（由 _animators 转换而来或编辑器填充）
    private List<Animator> _cachedAnimators = null;

    // 运行时僵尸属性（每个僵尸实例独有）
    private ZombieAttributes runtimeZombieAttributes = null;

    // 碰撞检测变量
    private List<Entity> collidingEntities = new List<Entity>();  // 碰撞的实体（包括所有阵营）
    /// <summary>
    /// Set with isAttacking in StartAttackingEntity and cleared with it in StopAttackingEntity;
    /// SwitchAttackTarget changes only this.
    /// </summary>
    private Entity currentTargetEntity = null;              // 当前攻击目标
    private bool isAttacking = false;                       // 是否正在攻击

    // 标记和层
    private const string tagName = "Zombie";
    private const string layerName = "Zombie";

    #region 僵尸属性（代理）

    /// <summary>僵尸 ID（从 SO 获取）</summary>
    public int ID => zombieData ? zombieData.ID : 0;

    /// <summary>僵尸名称（从 SO 获取）</summary>
    public string Name => zombieData ? zombieData.Name : string.Empty;

    /// <summary>僵尸中文名称（从 SO 获取）</summary>
    public string ChineseName => zombieData ? zombieData.ChineseName : string.Empty;

    /// <summary>对象池名称（从 SO 获取）</summary>
    public string PoolName => zombieData ? zombieData.PoolName : string.Empty;

    /// <summary>僵尸图标（从 SO 获取）</summary>
    public Sprite Icon => zombieData ? zombieData.Icon : null;

    /// <summary>僵尸卡牌背景图（从 SO 获取）</summary>
    public Sprite cardBG => zombieData ? zombieData.CardBG : null;

    /// <summary>总生命值（从运行时属性获取）</summary>
    public int TotalHealth => attributes.totalHealth;

    /// <summary>攻击力（从运行时属性获取）</summary>
    public int AttackPower => attributes.totalAttack;

    /// <summary>僵尸体型分类（从 SO 获取）</summary>
    public Height ZombieHeight => zombieData ? zombieData.Height : Height.Short;

    /// <summary>僵尸创建阳光类型（从 SO 获取）</summary>
    public SunType CreateSunType => zombieData ? zombieData.SunType : SunType.Small;

    /// <summary>描述（从 SO 获取）</summary>
    public string descripition => zombieData != null ? zombieData.Description : string.Empty;

    /// <summary>是否为巨人僵尸</summary>
    public bool IsTallZombie => ZombieHeight == Height.Tall;

    /// <summary>是否为矮僵尸</summary>
    public bool IsShortZombie => ZombieHeight == Height.Short;

    public ZombieSO ZombieData => zombieData;

    #endregion

    /// <summary>获取僵尸所在行</summary>
    public int GridRow => gridRow;

    /// <summary>是否为啃咬僵尸（从运行时属性获取）</summary>
    public bool IsBitingZombie => runtimeZombieAttributes?.isBitingZombie ?? false;

    /// <summary>当前攻击目标实体</summary>
    public Entity CurrentTargetEntity => currentTargetEntity;

    /// <summary>是否正在攻击</summary>
    public bool IsAttacking => isAttacking;

    /// <summary>动画播放速度（从运行时属性计算）</summary>
    public float AnimationSpeed => attributes.totalSpeed > 0 ? attributes.totalSpeed : 1f;

    // 私有辅助：获取或缓存首个动画控制器（用于兼容性）
    private Animator GetOrCacheFirstAnimator()
    {
        // Returns null rather than throwing when no Animator was found.
        EnsureAnimatorsCached();
        return (_cachedAnimators != null && _cachedAnimators.Count > 0) ? _cachedAnimators[0] : null;
    }

    /// <summary>
    /// 获取僵尸的动画控制器（若未缓存则执行缓存）
    /// </summary>
    /// <remarks>兼容旧代码的单控制器字段；背后缓存多个控制器</remarks>
    public Animator Animator { get => GetOrCacheFirstAnimator(); set { if (value != null) { EnsureAnimatorsCached(); if (_cachedAnimators == null) _cachedAnimators = new List<Animator>(); if (_cachedAnimators.Count == 0) _cachedAnimators.Add(value); else _cachedAnimators[0] = value; } } }

    /// <summary>获取所有子物体的 Animator 列表（只读）</summary>
    public IReadOnlyList<Animator> Animators { get { EnsureAnimatorsCached(); return _cachedAnimators; } }

    // 确保 _cachedAnimators 被初始化（合并空值检查并从 _animators 填充）
    protected void EnsureAnimatorsCached()
    {
        // The cache is built once, so later edits to _animators are not picked up; an empty list,
        // not null, is kept when there are none, so callers can loop without a null check.
        if (_cachedAnimators != null) return;
        _cachedAnimators = new List<Animator>();
        if (_animators != null && _animators.Length > 0)
        {
            foreach (var a in _animators)
            {
                if (a != null) _cachedAnimators.Add(a);
            }
        }
    }

    #region Unity 生命周期

    /// <summary>
    /// UpdateAnimationSpeed runs here before Initialize, so the speed it applies comes from
    /// whatever attributes exist at this point, falling back to 1 when totalSpeed is not positive.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        EnsureAnimatorsCached();

        // 应用动画速度（基于运行时属性）
        UpdateAnimationSpeed();

        // 校验啃咬音效设置
        ValidateBiteAudioSettings();
    }

    protected override void Update()
    {
        base.Update();

        // 如果是啃咬僵尸且正在攻击，持续检查当前攻击目标的状态
        if (IsBitingZombie && !IsDead && isAttacking)
        {
            // Only runs while an attack is in progress, so entries are cleaned up only then.
            CheckCollidingEntitiesStatus();
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
    }

    #endregion

    /// <summary>
    /// 使用 ZombieSO 数据初始化僵尸（新方法）
    /// </summary>
    public void Initialize(ZombieSO data)
    {
        // A null data logs an error and leaves every earlier state untouched, including
        // runtimeZombieAttributes.
        if (data == null)
        {
            Debug.LogError("[Zombie] 数据为空，无法初始化");
            return;
        }

        // 保存 SO 引用
        zombieData = data;

        // 获取运行时属性（基于 SO 数据）
        runtimeZombieAttributes = zombieData.ZombieAttributes ?? new ZombieAttributes();

        // 从运行时属性复制实体属性
        this.attributes.CopyFrom(runtimeZombieAttributes.entityAttributes);

        // Runs after CopyFrom so totals are derived from the freshly copied base values, and the
        // override below then pushes the new speed to every Animator.
        RecalculateAttributes();
    }

    /// <summary>
    /// 重新计算所有派生属性（扩展方法）
    /// </summary>
    /// <remarks>
    /// 当运行时属性被临时修改时调用此方法重新计算
    /// 会导致 totalHealth、totalAttack、totalSpeed 等属性更新
    /// </remarks>
    public override void RecalculateAttributes()
    {
        base.RecalculateAttributes();
        UpdateAnimationSpeed();
    }


    /// <summary>
    /// 应用动画速度到所有 Animator（基于运行时属性）
    /// </summary>
    private void UpdateAnimationSpeed()
    {
        // Sets each Animator's speed to AnimationSpeed; for example totalSpeed 1.5 plays
        // animations at 1.5x, while 0 or a negative value plays them at 1x.
        EnsureAnimatorsCached();

        if (_cachedAnimators == null || _cachedAnimators.Count == 0)
        {
            Debug.LogWarning($"没有找到 Animator，无法设置动画速度");
            return;
        }

        foreach (var anim in _cachedAnimators)
        {
            if (anim != null)
            {
                anim.speed = AnimationSpeed;
            }
        }
    }

    #region 实现 IGridInitializable 接口

    /// <summary>
    /// 初始化僵尸所在网格行。
    /// </summary>
    public void InitializeGrid(int row, int col)
    {
        // Called through IGridInitializable; col is not stored.
        this.gridRow = row;
    }

    #endregion

    #region 碰撞检测

    /// <summary>
    /// 碰撞进入 - 自动检测阻挡的实体（啃咬僵尸会自动攻击阻挡的植物）
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {

        // 只有啃咬僵尸才有碰撞攻击功能
        if (!IsBitingZombie || IsDead) return;

        // Only entities of another faction are tracked; a second enemy entering while already
        // attacking is just queued in the list for later.
        Entity entity = collision.GetComponent<Entity>();
        if (entity != null && IsEnemyEntity(entity))
        {
            // 添加到碰撞列表
            if (!collidingEntities.Contains(entity))
                collidingEntities.Add(entity);

            // 检查是否可以攻击
            if (entity.CanAttacked() && !isAttacking)
            {
                StartAttackingEntity(entity);
            }
        }
    }

    /// <summary>
    /// 碰撞退出
    /// </summary>
    private void OnTriggerExit2D(Collider2D collision)
    {
        // 只有啃咬僵尸才有碰撞攻击功能
        if (!IsBitingZombie || IsDead) return;

        // Removal is not limited to enemies; List.Remove on an entity never added does nothing.
        Entity entity = collision.GetComponent<Entity>();
        if (entity != null)
        {
            collidingEntities.Remove(entity);

            // 如果当前攻击的实体离开碰撞范围，寻找下一个目标
            if (entity == currentTargetEntity)
            {
                // The leaving entity is already removed, so it cannot be picked again as the next
                // target.
                Entity nextTarget = FindNextValidTarget();
                if (nextTarget != null)
                {
                    SwitchAttackTarget(nextTarget);
                }
                else
                {
                    StopAttackingEntity();
                }
            }
        }
    }

    /// <summary>
    /// 检查碰撞列表中实体的状态，清理无效目标
    /// </summary>
    private void CheckCollidingEntitiesStatus()
    {
        // Walks backwards so RemoveAt does not shift entries that are still to be checked.
        for (int i = collidingEntities.Count - 1; i >= 0; i--)
        {
            Entity entity = collidingEntities[i];

            // 检查实体是否仍然有效
            if (entity == null || !entity.CanAttacked())
            {
                collidingEntities.RemoveAt(i);

                // 如果当前攻击目标无效了，寻找下一个
                if (entity == currentTargetEntity)
                {
                    // Removal happens first, so FindNextValidTarget cannot return the invalid
                    // target again.
                    Entity nextTarget = FindNextValidTarget();
                    if (nextTarget != null)
                    {
                        SwitchAttackTarget(nextTarget);
                    }
                    else
                    {
                        StopAttackingEntity();
                    }
                }
            }
        }
    }

    /// <summary>
    /// 寻找下一个有效的攻击目标
    /// </summary>
    private Entity FindNextValidTarget()
    {
        // Returns the earliest-added entity still attackable, so targets are bitten in the order
        // they arrived.
        foreach (Entity entity in collidingEntities)
        {
            if (entity != null && entity.CanAttacked())
            {
                return entity;
            }
        }
        return null;
    }

    /// <summary>
    /// 判断实体是否为敌方实体(基于阵营系统)
    /// </summary>
    private bool IsEnemyEntity(Entity entity)
    {
        // 使用新的阵营系统：只要阵营不同就是敌人
        return entity.CurrentFaction != this.CurrentFaction;
    }

    /// <summary>
    /// 设置行走状态
    /// </summary>
    public void SetWalkState(bool isWalk)
    {
        // Animators with no "Walk" bool are skipped, so Unity's warning about a missing parameter
        // is avoided.
        EnsureAnimatorsCached();

        foreach (var anim in _cachedAnimators)
        {
            if (anim == null) continue;
            if (!AnimatorHasBool(anim, "Walk"))
            {
                continue;
            }
            anim.SetBool("Walk", isWalk);
        }
    }

    /// <summary>
    /// 开始攻击实体
    /// </summary>
    private void StartAttackingEntity(Entity entity)
    {
        // Repeating a start on the same target does not reset the animation.
        if (currentTargetEntity == entity) return;

        currentTargetEntity = entity;
        isAttacking = true;

        // 设置攻击动画
        SetAttackAnimation(true);
    }

    /// <summary>
    /// 切换攻击目标
    /// </summary>
    private void SwitchAttackTarget(Entity newTarget)
    {
        // Only the reference changes; isAttacking and the Attack animation stay on, so biting goes
        // on without restarting.
        if (currentTargetEntity == newTarget) return;

        currentTargetEntity = newTarget;
    }

    /// <summary>
    /// 停止攻击
    /// </summary>
    private void StopAttackingEntity()
    {
        // Safe to call when not attacking; it just clears the state and sets Attack to false
        // again.
        currentTargetEntity = null;
        isAttacking = false;

        // 停止攻击动画
        SetAttackAnimation(false);
    }

    /// <summary>
    /// 设置攻击动画状态
    /// </summary>
    private void SetAttackAnimation(bool attacking)
    {
        EnsureAnimatorsCached();
        foreach (var anim in _cachedAnimators)
        {
            if (anim == null) continue;
            // An Animator whose "Attack" parameter is a Trigger, or that has none, is left alone.
            if (!AnimatorHasBool(anim, "Attack"))
            {
                continue;
            }
            anim.SetBool("Attack", attacking);
        }
    }

    #endregion

    /// <summary>
    /// 执行攻击 - 对当前目标实体造成伤害
    /// </summary>
    public void PerformAttack()
    {
        // 只有啃咬僵尸才执行攻击
        if (!IsBitingZombie || !isAttacking || currentTargetEntity == null)
            return;

        // 检查目标是否仍然可以被攻击
        if (!currentTargetEntity.CanAttacked())
        {
            // 目标已死亡，寻找下一个目标
            Entity nextTarget = FindNextValidTarget();
            // This call deals no damage; the new target is bitten on the next call.
            if (nextTarget != null)
            {
                SwitchAttackTarget(nextTarget);
            }
            else
            {
                StopAttackingEntity();
            }
            return;
        }

        // 播放随机啃咬音效
        string biteAudioAssetPath = GetRandomBiteAudio();
        // When biteAudioClips is empty the path passed here is null.
        AudioManager.Instance.PlaySound(biteAudioAssetPath, Vector3.zero);

        // 啃咬时触发屏幕抖动
        if (biteShakeIntensity != ShakeIntensity.None && Singleton<CameraShakeManager>.Instance != null)
        {
            Singleton<CameraShakeManager>.Instance.Shake(biteShakeIntensity);
        }

        // 对当前目标造成伤害
        var dmg = DamageInfo.FromSource(this, attributes.damageType, false);
        // Damage goes through DamageInfo built from this zombie and its damageType, with no
        // override, so the base attack is used.
        currentTargetEntity?.TakeDamage(dmg);
    }

    /// <summary>
    /// 执行攻击，并为本次伤害指定单次攻击倍率。
    /// </summary>
    public void PerformAttackWithAttackMultiplier(float attackMultiplier = 1f)
    {
        // Same flow as PerformAttack; only the damage step differs.
        if (!IsBitingZombie || !isAttacking || currentTargetEntity == null)
            return;

        if (!currentTargetEntity.CanAttacked())
        {
            Entity nextTarget = FindNextValidTarget();
            if (nextTarget != null)
            {
                SwitchAttackTarget(nextTarget);
            }
            else
            {
                StopAttackingEntity();
            }
            return;
        }

        string biteAudioAssetPath = GetRandomBiteAudio();
        AudioManager.Instance.PlaySound(biteAudioAssetPath, Vector3.zero);

        if (biteShakeIntensity != ShakeIntensity.None && Singleton<CameraShakeManager>.Instance != null)
        {
            Singleton<CameraShakeManager>.Instance.Shake(biteShakeIntensity);
        }

        var dmg = DamageInfo.FromSource(this, attributes.damageType, false);
        // The override is attached only when the multiplier differs from 1, so a call with 1 deals
        // exactly the same damage as PerformAttack; for example 1.5 attaches attackMultiplier 1.5
        // for this hit only.
        if (!Mathf.Approximately(attackMultiplier, 1f))
        {
            dmg.attributeOverride = new DamageCalculator.AttributeOverride
            {
                attackMultiplier = attackMultiplier
            };
        }

        currentTargetEntity?.TakeDamage(dmg);
    }

    /// <summary>
    /// Puts the sampling range in order; for example min 0.8 and max 0.3 are swapped to 0.3 and
    /// 0.8.
    /// </summary>
    private void ValidateBiteAudioSettings()
    {
        if (biteAudioMinProbability < 0f)
        {
            biteAudioMinProbability = 0f;
        }

        if (biteAudioMaxProbability > 1f)
        {
            biteAudioMaxProbability = 1f;
        }

        if (biteAudioMinProbability > biteAudioMaxProbability)
        {
            float temp = biteAudioMinProbability;
            biteAudioMinProbability = biteAudioMaxProbability;
            biteAudioMaxProbability = temp;
        }
    }

    /// <summary>
    /// Turns a random value from the min/max range into a clip index. With three clips and the
    /// default 0–1 range, a sample of 0.7 gives floor(2.1) = 2, and a sample of exactly 1 gives 3,
    /// which the clamp brings back to 2.
    /// </summary>
    private string GetRandomBiteAudio()
    {
        if (biteAudioClips == null || biteAudioClips.Length == 0)
        {
            return null;
        }

        // A single clip skips the random draw.
        if (biteAudioClips.Length == 1)
        {
            return biteAudioClips[0];
        }

        int clipIndex = Mathf.FloorToInt(UnityEngine.Random.Range(biteAudioMinProbability, biteAudioMaxProbability) * biteAudioClips.Length);
        clipIndex = Mathf.Clamp(clipIndex, 0, biteAudioClips.Length - 1);
        return biteAudioClips[clipIndex];
    }

    #region 重写基类方法

    /// <summary>
    /// Shields and the attack are cleared before the death animation, so no bite runs on a dead
    /// zombie.
    /// </summary>
    protected override void OnDeath()
    {
        base.OnDeath();

        ClearAllShields();

        // 停止攻击
        if (isAttacking)
        {
            StopAttackingEntity();
        }

        // 清空碰撞列表
        collidingEntities.Clear();

        EnsureAnimatorsCached();
        foreach (var anim in _cachedAnimators)
        {
            if (anim == null) continue;
            // With a Die trigger the animation plays; without one the Animator is frozen and the
            // fade starts, which ends with a return to the pool.
            if (AnimatorHasTrigger(anim, "Die"))
            {
                anim.SetTrigger("Die");
            }
            else
            {
                anim.enabled = false;
                DisappearFade();
            }
        }
    }
    public void DisappearFade()
    {
        // Fades every sprite to zero alpha using the Settings timing, then returns this object to
        // the pool named by zombieData; OnPoolGet kills this tween so an old fade cannot send a
        // reused zombie back.
        spriteRendererGroup.FadeOutToZero(duration: Settings.Zombie.zombieDisappearDuration, delay: Settings.Zombie.zombieDisappearDelayTime, onComplete: () =>
        {
            // 返回到对象池
            PoolHelper.Return(zombieData.PoolName, this.gameObject);
        });
    }
    /// <summary>
    /// Initialize recomputes attributes and speed from the saved ZombieSO, then the attack state
    /// and Animators are reset, since a death may have disabled them or left Attack on.
    /// </summary>
    public override void OnPoolGet()
    {
        base.OnPoolGet();

        // 停止上次死亡的淡出，免得它把重新取出的僵尸送回对象池
        DOTween.Kill(spriteRendererGroup);

        // 使用保存的僵尸数据重新初始化
        Initialize(zombieData);

        // 重置攻击相关状态
        currentTargetEntity = null;
        isAttacking = false;
        collidingEntities.Clear();

        EnsureAnimatorsCached();
        foreach (var anim in _cachedAnimators)
        {
            if (anim == null) continue;
            anim.enabled = true;
            if (AnimatorHasBool(anim, "Attack"))
            {
                anim.SetBool("Attack", false);
            }
            // Reapplied after re-enabling the Animator so it matches the freshly initialised
            // attributes.
            anim.speed = AnimationSpeed;
        }
    }

    /// <summary>
    /// Rebind puts each Animator back to its default pose and parameters, and speed goes back to 1
    /// until the next OnPoolGet sets it.
    /// </summary>
    public override void OnPoolReturn()
    {
        base.OnPoolReturn();

        // 停止攻击
        StopAttackingEntity();

        // 清理碰撞状态
        collidingEntities.Clear();

        EnsureAnimatorsCached();
        foreach (var anim in _cachedAnimators)
        {
            if (anim == null) continue;
            anim.Rebind();
            anim.speed = 1f;
        }
    }
    public override void OnPoolDestroy()
    {
        base.OnPoolDestroy();
    }

    public override bool CanReturn()
    {
        return base.CanReturn();
    }

    #endregion

    #region 阳光创建接口

    /// <summary>
    /// 创建阳光
    /// </summary>
    [ContextMenu("创建阳光")]
    public void CreateSun()
    {

        // If spriteRendererGroup is null nothing fades and no sun is created; otherwise the sun
        // spawns only once the fade finishes.
        spriteRendererGroup?.CreateSunFade(onComplete: () =>
        {
            // The sun type comes from the ZombieSO (Small when none is set) and the spawn point
            // from GetCurrentPosition.
            Singleton<SunManager>.Instance.CreateSun(CreateSunType, GetCurrentPosition());
        });

    }

    /// <summary>
    /// 获取当前坐标
    /// </summary>
    public Vector2 GetCurrentPosition()
    {
        // The x position is kept as is, while y gets the cell offset added on top of the
        // current height.
        return (Vector2)transform.position + new Vector2(0f, Singleton<PlantingManager>.Instance.sceneConfig.cellOffset.y);
    }
    #endregion

    #region 还原容器与层

    /// <summary>
    /// 组件重置值 右键组件 Reset
    /// </summary>
    /// <remarks>RectTransform还有一个右键Reset能将位置归零</remarks>
    void Reset()
    {
        // Unity calls Reset when the component is added or reset in the Inspector, so new zombies
        // get the tag and layer right away.
        ApplyToHierarchy();
    }
    /// <summary>
    /// 把标记应用到自身，把层应用到自身及所有子物体
    /// </summary>
    public void ApplyToHierarchy()
    {
        // NameToLayer returns -1 when no "Zombie" layer is defined, and then layers are left
        // unchanged.
        int layerIndex = LayerMask.NameToLayer(layerName);

        // The tag is set only on this object; the layer goes to every child as well.
        this.gameObject.tag = tagName;

        // Passing true also includes inactive children.
        Transform[] all = GetComponentsInChildren<Transform>(true);
        foreach (Transform t in all)
        {
            if (layerIndex != -1) t.gameObject.layer = layerIndex;
        }
    }

    /// <summary>
    /// 检查 Animator 中是否存在指定名称与类型的参数
    /// </summary>
    private bool AnimatorHasBool(Animator animator, string name)
    {
        // Linear scan that needs both the name and the Bool type to match, so a Trigger named
        // "Attack" counts as absent.
        if (animator == null || string.IsNullOrEmpty(name)) return false;
        var parameters = animator.parameters;
        if (parameters == null) return false;
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].type == AnimatorControllerParameterType.Bool && parameters[i].name == name)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Same scan as AnimatorHasBool but for Trigger parameters; used by OnDeath to decide between
    /// the Die animation and the fade.
    /// </summary>
    protected bool AnimatorHasTrigger(Animator animator, string name)
    {
        if (animator == null || string.IsNullOrEmpty(name)) return false;
        var parameters = animator.parameters;
        if (parameters == null) return false;
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].type == AnimatorControllerParameterType.Trigger && parameters[i].name == name)
                return true;
        }
        return false;
    }

    #endregion
}
