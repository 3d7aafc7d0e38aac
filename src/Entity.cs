/*
 * Shared base MonoBehaviour for game actors: it holds health, faction, buffs, shields, weighted
 * random skills, colliders and audio, and drives them each frame. Update ticks buff timers,
 * rebuilds attribute totals from base values and buff modifiers whenever the attribute set is
 * flagged dirty, then picks and times at most one skill at a time. TakeDamage passes a hit through
 * DamageCalculator, then through attached shields in priority order, then a fatal-damage veto, and
 * finally into health, death and event dispatch. The pool callbacks reset health, colliders, buffs
 * and shields and register or unregister with EntityManager, so the entity is only alive and
 * registered after OnPoolGet has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 实体类 - 作为所有游戏对象的基类
/// 包括玩家、敌人、Boss、友军实体等
/// </summary>
[RequireComponent(typeof(SpriteRendererGroup), typeof(CustomPosition))]
public class Entity : MonoBehaviour, IDamageable, IPoolable, ICanAttacked
{
    /// <summary>
    /// Used for the highlight on non-lethal hits and for leaving ghost mode. OnPoolGet and
    /// OnPoolReturn call it without a null check, so it has to be set before the object is pooled.
    /// </summary>
    [Header("渲染 / 位置")]
    public SpriteRendererGroup spriteRendererGroup;

    /// <summary>
    /// Holds both base and total values. The totals are only rebuilt by RecalculateAttributes,
    /// which Update calls whenever IsDirty reports a pending change.
    /// </summary>
    [Header("属性系统")]
    public EntityAttributes attributes = new EntityAttributes();

    /// <summary>
    /// Holds the same Buff instances as buffsByName. Each add and remove in this class updates both
    /// collections, and a change to one without the other would desync removal and stacking.
    /// </summary>
    private List<Buff> activeBuffs = new List<Buff>();
    /// <summary>
    /// Maps a buff name to its live instances. A list is removed as soon as it empties, so a
    /// present key always has at least one buff.
    /// </summary>
    private Dictionary<string, List<Buff>> buffsByName = new Dictionary<string, List<Buff>>();

    /// <summary>
    /// Clip names go to AudioManager.PlaySound. One name is picked at random per event, and empty
    /// or null entries are skipped silently.
    /// </summary>
    [Header("音效设置")]
    [SerializeField] private string[] spawnAudioClips = new string[0];
    [SerializeField] private string[] hitAudioClips = new string[0];
    [SerializeField] private string[] deathAudioClips = new string[0];
    /// <summary>
    /// A sound plays when Random.value is at or below this value. At 1 a sound always plays; at 0
    /// one plays only when the roll is exactly 0.
    /// </summary>
    [Range(0f, 1f)]
    [SerializeField] private float audioPlayProbability = 1f;

    /// <summary>
    /// If left empty in the inspector, this is filled from this object and its children, including
    /// inactive ones, the first time it is needed.
    /// </summary>
    [Header("碰撞箱管理")]
    [SerializeField]
    protected Collider2D[] colliders;

    /// <summary>
    /// 实体当前血量，使用属性封装是为了让子类能够重写血量修改逻辑
    /// </summary>
    [SerializeField]
    protected int currentHealth = -1;

    /// <summary>
    /// Kept separately from health. TakeDamage, ForceKill and SetHealth set it, while Heal with
    /// revive, SetHealth and OnPoolGet clear it. currentHealth starts at -1, so the first
    /// RecalculateHealth in Awake treats it as uninitialised and fills it to totalHealth.
    /// </summary>
    protected bool isDead = false;

    [Header("阵营设置")]
    [SerializeField]
    private Faction currentFaction;

    /// <summary>
    /// Last values pushed to the skin controller. The -1 start always differs from post-Awake
    /// health, because totals are clamped to at least 0, so the first LateUpdate always pushes.
    /// </summary>
    private int lastCurrentHealth = -1;
    private int lastMaxHealth = -1;

    /// <summary>
    /// Falls back to GetComponent in Awake and may stay null; each use checks for null first.
    /// </summary>
    [Header("血量皮肤控制")]
    [SerializeField]
    protected HealthSkinController healthSkinController;

    /// <summary>
    /// AddShield keeps this sorted by priority, highest first. TakeDamage still sorts its own copy
    /// before absorbing.
    /// </summary>
    [Header("护盾系统")]
    [SerializeField] private List<Shield> attachedShields = new List<Shield>();

    /// <summary>
    /// While set, TakeDamage returns a null result with no events and Update makes no new skill
    /// choice. ForceKill clears it.
    /// </summary>
    [Header("无敌状态")]
    [SerializeField] private bool isInvincibleState = false;

    /// <summary>
    /// Filled through AddSkill, normally from InitializeSkills during Awake.
    /// </summary>
    [SerializeField]
    [Header("技能系统")]
    protected List<EntitySkillData> skills = new List<EntitySkillData>();

    /// <summary>
    /// While true, HandleSkillDecision picks nothing. currentSkillCastRemaining counts down, scaled
    /// by speed, and the skill's action fires when it reaches zero.
    /// </summary>
    private bool isPerformingSkill = false;
    private EntitySkillData currentExecutingSkill;
    private float currentSkillCastRemaining = 0f;

    // 防止技能长时间锁定的保护计数器（秒）
    private float skillTimeoutCounter = 0f;
    /// <summary>
    /// A ceiling in real seconds, independent of speed. For example, castTime 30 at speed 1 would
    /// fire through the timeout after about 10 s instead of after 30 s.
    /// </summary>
    private const float SKILL_MAX_DURATION = 10f;

    /// <summary>
    /// 公共只读访问当前血量
    /// </summary>
    public int CurrentHealth => currentHealth;

    /// <summary>
    /// 是否存活 - 便捷属性
    /// </summary>
    public bool IsDead => isDead;

    // ==================== 阵营变更事件系统 ====================
    public event Action<Faction> OnFactionChanged;

    /// <summary>
    /// 当前阵营属性 - 带阵营变更事件通知
    /// </summary>
    public Faction CurrentFaction
    {
        get => currentFaction;
        set
        {
            // Assigning the faction the entity already has does nothing, so OnFactionChanged fires
            // only on a real change.
            if (currentFaction != value)
            {
                currentFaction = value;
                OnFactionChanged?.Invoke(currentFaction);
                Debug.Log($"{gameObject.name} 阵营更改为: {currentFaction}");
            }
        }
    }

    #region 静态和全局事件

    /// <summary>
    /// Because this event is static, its handlers are shared by all entities and stay attached
    /// until removed. It fires together with the EventHandler relay from OnFullyInitialized.
    /// </summary>
    public static event Action<Entity> EntityFullyInitializedEvent;
    private void CallEntityFullyInitializedEvent(Entity entity)
    {
        EntityFullyInitializedEvent?.Invoke(entity);
        EventHandler.CallEntityFullyInitializedEvent(this);
    }

    /// <summary>
    /// Raised from OnDeath, which runs from TakeDamage, ForceKill and SetHealth.
    /// </summary>
    public event Action<Entity> OnEntityDeath;

    /// <summary>
    /// 是否处于无敌状态 (Read-only access for external systems/AI)
    /// </summary>
    public bool IsInvincible => isInvincibleState;
    #endregion

    #region Unity生命周期

    /// <summary>
    /// Attributes are recalculated before InitializeSkills runs, so totals and current health are
    /// already set when subclasses register their skills.
    /// </summary>
    protected virtual void Awake()
    {
        if (healthSkinController == null)
        {
            healthSkinController = GetComponent<HealthSkinController>();
        }
        CacheColliders();
        RecalculateAttributes();

        // 调用InitializeSkills()让子类配置技能
        InitializeSkills();
    }

    /// <summary>
    /// Buffs tick first, so an expiry that marks the attributes dirty is reflected in the totals
    /// this same frame. The skill decision runs before the cast progress below, so a skill started
    /// this frame is also advanced this frame; a castTime of 0 fires in the same Update it is
    /// chosen.
    /// </summary>
    protected virtual void Update()
    {
        UpdateBuffs(Time.deltaTime);

        if (attributes.IsDirty())
        {
            RecalculateAttributes();
        }

        // 如果实体处于无敌状态或已死亡，就不进行技能决策
        if (!IsDead && !IsInvincible)
        {
            HandleSkillDecision();
        }

        // 实时更新持续时间累加器（与 CastTime 一致）
        if (isPerformingSkill)
        {
            // The timeout counter uses unscaled deltaTime, while the cast timer is scaled by
            // speed. For example, castTime 2 at speed 2 loses 2×deltaTime per frame and fires
            // after about 1 s. A cast already running keeps counting down while the entity is
            // invincible, because only the choice of a new skill is gated.
            skillTimeoutCounter += Time.deltaTime;
            // 使用 totalSpeed 乘子（下限为 0.0001）
            float speedMultiplier = Mathf.Max(0.0001f, attributes.totalSpeed);
            currentSkillCastRemaining -= Time.deltaTime * speedMultiplier;

            // 检查时间是否到了或超出保护时长
            if (currentSkillCastRemaining <= 0f || skillTimeoutCounter > SKILL_MAX_DURATION)
            {
                // 时间到/超时：在完成前触发实际效果
                if (currentExecutingSkill != null)
                {
                    // Exceptions from the skill action are logged instead of propagating, so
                    // CompleteSkillExecution below still runs and the skill lock is always
                    // released.
                    try { currentExecutingSkill.skillAction?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
                }

                // 完成技能执行（清理状态）
                CompleteSkillExecution();
            }
        }
    }

    /// <summary>
    /// Runs after every Update, so the skin sees the health changes made during this frame.
    /// </summary>
    protected virtual void LateUpdate()
    {
        UpdateHealthSkinController();
    }

    protected virtual void OnDestroy()
    {
        // 基类不做额外清理
    }

    /// <summary>
    /// Called from OnPoolGet. Raises the static event and the EventHandler relay first, then rolls
    /// the spawn sound.
    /// </summary>
    protected virtual void OnFullyInitialized()
    {
        CallEntityFullyInitializedEvent(this);

        // 播放生成音效
        PlaySpawnAudio();
    }

    /// <summary>
    /// Pushes to the controller only when current or max health changed since the last push, so a
    /// steady state costs two comparisons per frame.
    /// </summary>
    protected virtual void UpdateHealthSkinController()
    {
        if (healthSkinController != null)
        {
            // 直接检查属性是否有变化，避免不必要的方法调用
            if (lastCurrentHealth != CurrentHealth || lastMaxHealth != attributes.totalHealth)
            {
                lastCurrentHealth = CurrentHealth;
                lastMaxHealth = attributes.totalHealth;
                healthSkinController.UpdateHealth(CurrentHealth, attributes.totalHealth);
            }
        }
    }
    #endregion

    #region 碰撞箱管理方法

    /// <summary>
    /// 缓存所有碰撞箱组件引用
    /// </summary>
    protected virtual void CacheColliders()
    {
        // Only fills an empty array, so colliders assigned in the inspector are kept as they are.
        if (colliders == null || colliders.Length == 0)
        {
            colliders = GetComponentsInChildren<Collider2D>(true); // 包含未激活的子对象
        }
    }

    /// <summary>
    /// 启用所有碰撞箱
    /// </summary>
    public virtual void EnableColliders()
    {
        // Caches lazily, so calls made before Awake still work. Null entries, such as destroyed
        // colliders, are skipped.
        if (colliders == null || colliders.Length == 0)
        {
            CacheColliders();
        }

        foreach (var collider in colliders)
        {
            if (collider != null)
            {
                collider.enabled = true;
            }
        }
    }

    /// <summary>
    /// 禁用所有碰撞箱
    /// </summary>
    public virtual void DisableColliders()
    {
        // Mirrors EnableColliders. OnPoolReturn uses this to make a pooled entity unhittable.
        if (colliders == null || colliders.Length == 0)
        {
            CacheColliders();
        }

        foreach (var collider in colliders)
        {
            if (collider != null)
            {
                collider.enabled = false;
            }
        }
    }

    /// <summary>
    /// 设置碰撞箱状态
    /// </summary>
    public virtual void SetCollidersEnabled(bool enabled)
    {
        if (enabled)
            EnableColliders();
        else
            DisableColliders();
    }

    /// <summary>
    /// 检查碰撞箱是否启用
    /// </summary>
    public virtual bool AreCollidersEnabled()
    {
        // Returns false on the call that had to fill the cache, even if the colliders it found are
        // enabled. Otherwise it returns true when at least one collider is enabled.
        if (colliders == null || colliders.Length == 0)
        {
            CacheColliders();
            return false;
        }

        foreach (var collider in colliders)
        {
            if (collider != null && collider.enabled)
                return true;
        }
        return false;
    }
    #endregion

    #region 音效方法

    private void PlaySpawnAudio()
    {
        PlayRandomAudio(spawnAudioClips);
    }

    private void PlayHitAudio()
    {
        PlayRandomAudio(hitAudioClips);
    }

    private void PlayDeathAudio()
    {
        PlayRandomAudio(deathAudioClips);
    }

    private void PlayRandomAudio(string[] audioClips)
    {
        // The probability roll comes only after the clips and the AudioManager are confirmed
        // present, so no random number is drawn when nothing could play.
        if (audioClips == null || audioClips.Length == 0) return;
        if (AudioManager.Instance == null) return;
        
        if (UnityEngine.Random.value > audioPlayProbability) return;
        
        // The integer Random.Range excludes its upper bound, so the index always stays within the
        // array.
        int index = UnityEngine.Random.Range(0, audioClips.Length);
        string clipName = audioClips[index];
        
        if (!string.IsNullOrEmpty(clipName))
        {
            AudioManager.Instance.PlaySound(clipName);
        }
    }
    #endregion

    #region 技能系统实现
    /// <summary>
    /// Called once from Awake. The base implementation registers no skills, and an entity with an
    /// empty skill list never starts a cast.
    /// </summary>
    protected virtual void InitializeSkills()
    {
        // 由子类选择性实现
    }

    /// <summary>
    /// 注册技能
    /// </summary>
    protected void AddSkill(string skillName, float weight, float castTime, float cooldown, Action skillAction)
    {
        // Setting lastUsedTime to -cooldown makes the skill ready at time 0 when speed is 1. At
        // speed 0.5 with cooldown 4, the effective cooldown is 8, so the skill first becomes ready
        // at Time.time 4.
        skills.Add(new EntitySkillData
        {
            skillName = skillName,
            weight = weight,
            castTime = castTime,
            cooldown = cooldown,
            lastUsedTime = -cooldown,
            skillAction = skillAction,
        });
    }

    /// <summary>
    /// Rebuilds the ready list every frame while idle, so a change in speed takes effect on the
    /// cooldowns immediately.
    /// </summary>
    private void HandleSkillDecision()
    {
        // 如果当前正在进行技能，则直接返回
        if (isPerformingSkill)
        {
            return;
        }

        // 收集冷却完成的技能及其总权重
        List<EntitySkillData> availableSkills = new List<EntitySkillData>();
        float totalWeight = 0f;

        // 使用速度作为倍率来加速/减速技能CD（速度快则CD减少），防止除以0或负数
        float speedMultiplier = Mathf.Max(0.0001f, attributes.totalSpeed);

        // 收集冷却已完成的技能
        foreach (var skill in skills)
        {
            // Speed divides the cooldown. For example, cooldown 6 at speed 1.5 gives an effective
            // cooldown of 4 s.
            float effectiveCooldown = skill.cooldown / speedMultiplier;
            if (Time.time >= skill.lastUsedTime + effectiveCooldown)
            {
                availableSkills.Add(skill);
                totalWeight += skill.weight;
            }
        }

        // 如果没有可用技能，直接返回
        if (availableSkills.Count == 0)
        {
            return;
        }

        // 随机选择一个技能，采用"权重区间"算法
        float roll = UnityEngine.Random.Range(0f, totalWeight);
        float cumulative = 0f;

        foreach (var skill in availableSkills)
        {
            cumulative += skill.weight;
            if (roll <= cumulative)
            {
                StartSkillExecution(skill);
                break;
            }
        }
    }

    /// <summary>
    /// Records lastUsedTime at the start, so the cooldown runs in parallel with the cast. A
    /// negative castTime is clamped to 0 and fires on the next progress check.
    /// </summary>
    private void StartSkillExecution(EntitySkillData skill)
    {
        // 锁定当前技能
        isPerformingSkill = true;
        skillTimeoutCounter = 0f;
        currentExecutingSkill = skill;
        // 初始化施法进度（CastTime）
        currentSkillCastRemaining = Mathf.Max(0f, skill.castTime);

        // 记录技能使用时间（用于冷却计算）
        skill.lastUsedTime = Time.time;
    }

    /// <summary>
    /// Public, so other code can end a cast early. Only Update invokes skillAction, so a skill
    /// ended through this call never fires. The guard makes repeat calls no-ops.
    /// </summary>
    public virtual void CompleteSkillExecution()
    {
        // 防止重复调用
        if (!isPerformingSkill && currentExecutingSkill == null)
        {
            return;
        }

        // 解除锁定
        isPerformingSkill = false;
        skillTimeoutCounter = 0f;
        currentExecutingSkill = null;
        currentSkillCastRemaining = 0f;
    }

    #endregion

    #region Buff管理
    /// <summary>
    /// 检查此实体是否能接受给定的增益
    /// </summary>
    /// <param name="buff">要检查的增益</param>
    /// <returns>如果可以接受该增益返回true，否则返回false</returns>
    public virtual bool AcceptsBuff(Buff buff)
    {
        // 默认情况下接受所有增益，子类可以重写此方法来实现自定义逻辑
        return true;
    }

    /// <summary>
    /// 应用增益到实体
    /// </summary>
    /// <param name="buff">要应用的增益</param>
    public void ApplyBuff(Buff buff)
    {
        // 首先检查是否接受此增益
        if (!AcceptsBuff(buff))
        {
            return;
        }

        // 添加到名称分类字典
        if (!buffsByName.ContainsKey(buff.buffName))
        {
            // The list is created before the stacking check, so the lookup that follows never
            // fails.
            buffsByName[buff.buffName] = new List<Buff>();
        }

        List<Buff> sameNameBuffs = buffsByName[buff.buffName];

        // 标记属性需要重新计算
        attributes.MarkDirty();

        // 根据叠加类型处理
        if (sameNameBuffs.Count > 0)
        {
            // Stacking compares only with the first instance of that name and follows the incoming
            // buff's stackType. MarkDirty has already run, so even a duration-only refresh
            // triggers a recalculation. For AddStack with 2 existing stacks, max 3 and 2 incoming,
            // the result is min(4, 3) = 3.
            Buff existingBuff = sameNameBuffs[0];
            switch (buff.stackType)
            {
                case BuffStackType.ResetDuration: // 重置持续时间
                    existingBuff.remainingDuration = buff.duration;
                    return;
                case BuffStackType.AddStack: // 叠加层数
                    existingBuff.currentStacks = Mathf.Min(existingBuff.currentStacks + buff.currentStacks, existingBuff.maxStacks);
                    return;
                case BuffStackType.AddStackAndResetDuration: // 叠加层数并重置持续时间
                    existingBuff.currentStacks = Mathf.Min(existingBuff.currentStacks + buff.currentStacks, existingBuff.maxStacks);
                    existingBuff.remainingDuration = buff.duration;
                    return;
                case BuffStackType.KeepLongest: // 保持持续时间更长的那个
                    // Compares the time left on the existing buff with the full duration of the
                    // incoming one.
                    existingBuff.remainingDuration = Mathf.Max(existingBuff.remainingDuration, buff.duration);
                    return;
            }
        }

        // 创建新的Buff实例添加到列表
        var newBuff = buff.Clone();
        // Reached when no instance exists yet, or when stackType has no case above (such as
        // Independent), so same-named instances can coexist. The clone is what gets stored, so
        // later changes never touch the caller's object.
        activeBuffs.Add(newBuff);
        sameNameBuffs.Add(newBuff);

        // 触发Buff应用事件
        EventHandler.CallBuffAppliedEvent(this, newBuff);
    }

    /// <summary>
    /// 移除指定的增益
    /// </summary>
    private void RemoveBuff(Buff buff)
    {
        // Matches by instance. Passing the template given to ApplyBuff, rather than the stored
        // clone, removes nothing and raises no event.
        if (activeBuffs.Remove(buff))
        {
            // 从分类字典中移除
            if (buffsByName.ContainsKey(buff.buffName))
            {
                buffsByName[buff.buffName].Remove(buff);
                if (buffsByName[buff.buffName].Count == 0)
                {
                    buffsByName.Remove(buff.buffName);
                }
            }

            attributes.MarkDirty();

            // 触发Buff移除事件
            EventHandler.CallBuffRemovedEvent(this, buff);
        }
    }

    public void RemoveBuffByName(string name)
    {
        if (buffsByName.TryGetValue(name, out var buffs))
        {
            // 复制列表以避免在遍历时修改
            foreach (var buff in buffs.ToArray())
            {
                RemoveBuff(buff);
            }
        }
    }

    /// <summary>
    /// Iterates backwards because RemoveBuff removes from activeBuffs during the loop.
    /// </summary>
    private void UpdateBuffs(float deltaTime)
    {
        // 从后向前遍历，这样删除元素不会影响索引
        for (int i = activeBuffs.Count - 1; i >= 0; i--)
        {
            Buff buff = activeBuffs[i];

            // 静态buff不会过期
            if (buff.isStatic)
                continue;

            buff.remainingDuration -= deltaTime;

            // Any overshoot past zero is discarded. For RemoveOneStack with 3 stacks and duration
            // 5, the buff drops to 2 stacks at 5 s with the timer reset to 5, drops to 1 stack at
            // 10 s, and is removed at 15 s.
            if (buff.remainingDuration <= 0)
            {
                // 处理到期类型
                if (buff.expireType == BuffExpireType.RemoveOneStack && buff.currentStacks > 1)
                {
                    // 减少一层叠加并重置时间
                    buff.currentStacks--;
                    buff.remainingDuration = buff.duration;
                    attributes.MarkDirty();
                }
                else
                {
                    RemoveBuff(buff);
                }
            }
        }
    }
    #endregion

    #region 属性系统

    /// <summary>
    /// 重新计算实体属性 - 基于基础属性和当前生效的增益
    /// 子类可以重写此方法以实现特定于实体类型的属性计算逻辑
    /// </summary>
    public virtual void RecalculateAttributes()
    {
        // 重置所有属性到基础值
        attributes.totalHealth = attributes.baseHealth;
        attributes.totalAttack = attributes.baseAttack;
        attributes.totalCritRate = attributes.baseCritRate;
        attributes.totalCritDamage = attributes.baseCritDamage;
        attributes.totalDefense = attributes.baseDefense;
        attributes.totalSpeed = attributes.baseSpeed;
        attributes.totalDamageReduction = attributes.baseDamageReduction;
        attributes.totalVulnerability = attributes.baseVulnerability;
        attributes.totalLevel = attributes.level;

        // 记录每种属性的修改
        var flatModifiers = new Dictionary<AttributeType, float>();
        // Flat and percent-add modifiers are summed from 0. Percent-mult modifiers multiply from 1
        // as (1 + v/100), so two +50 mult modifiers give 2.25.
        var percentAddModifiers = new Dictionary<AttributeType, float>();
        var percentMultModifiers = new Dictionary<AttributeType, float>();

        // 遍历所有激活的Buff
        foreach (var buff in activeBuffs)
        {
            foreach (var modifier in buff.modifiers)
            {
                // 计算这个修改器的具体数值
                float value = modifier.CalculateValue(GetBaseAttribute(modifier.attributeType), buff.currentStacks);

                switch (modifier.modifierType)
                {
                    case ModifierType.FlatAdd:
                        if (!flatModifiers.ContainsKey(modifier.attributeType))
                            flatModifiers[modifier.attributeType] = 0;
                        flatModifiers[modifier.attributeType] += value;
                        break;
                    case ModifierType.PercentAdd:
                        if (!percentAddModifiers.ContainsKey(modifier.attributeType))
                            percentAddModifiers[modifier.attributeType] = 0;
                        percentAddModifiers[modifier.attributeType] += value;
                        break;
                    case ModifierType.PercentMult:
                        if (!percentMultModifiers.ContainsKey(modifier.attributeType))
                            percentMultModifiers[modifier.attributeType] = 1f;
                        percentMultModifiers[modifier.attributeType] *= (1f + value / 100f);
                        break;
                }
            }
        }

        // 应用修改器
        ApplyModifiers(AttributeType.Health, ref attributes.totalHealth, flatModifiers, percentAddModifiers, percentMultModifiers);
        // Each total becomes (base × (1 + percentAdd/100) + flat) × percentMult. For example, base
        // attack 100 with +20 percent-add, +10 flat and one +50 mult gives (120 + 10) × 1.5 = 195.
        ApplyModifiers(AttributeType.Attack, ref attributes.totalAttack, flatModifiers, percentAddModifiers, percentMultModifiers);
        ApplyModifiersFloat(AttributeType.CritRate, ref attributes.totalCritRate, flatModifiers, percentAddModifiers, percentMultModifiers);
        ApplyModifiersFloat(AttributeType.CritDamage, ref attributes.totalCritDamage, flatModifiers, percentAddModifiers, percentMultModifiers);
        ApplyModifiers(AttributeType.Defense, ref attributes.totalDefense, flatModifiers, percentAddModifiers, percentMultModifiers);
        ApplyModifiersFloat(AttributeType.Speed, ref attributes.totalSpeed, flatModifiers, percentAddModifiers, percentMultModifiers);
        ApplyModifiersFloat(AttributeType.DamageReduction, ref attributes.totalDamageReduction, flatModifiers, percentAddModifiers, percentMultModifiers);
        ApplyModifiersFloat(AttributeType.Vulnerability, ref attributes.totalVulnerability, flatModifiers, percentAddModifiers, percentMultModifiers);
        ApplyModifiers(AttributeType.Level, ref attributes.totalLevel, flatModifiers, percentAddModifiers, percentMultModifiers);

        // 清除属性脏标记（因为我们已经重新计算了所有属性）
        attributes.ClearDirty();

        // 计算当前血量（根据最大血量调整当前血量）
        RecalculateHealth();

        // 触发属性重新计算事件
        EventHandler.CallAttributesRecalculatedEvent(this);
    }

    /// <summary>
    /// 获取基础属性值
    /// </summary>
    private float GetBaseAttribute(AttributeType type)
    {
        // Returns 0 for any type not listed here.
        switch (type)
        {
            case AttributeType.Health: return attributes.baseHealth;
            case AttributeType.Attack: return attributes.baseAttack;
            case AttributeType.CritRate: return attributes.baseCritRate;
            case AttributeType.CritDamage: return attributes.baseCritDamage;
            case AttributeType.Defense: return attributes.baseDefense;
            case AttributeType.Speed: return attributes.baseSpeed;
            case AttributeType.DamageReduction: return attributes.baseDamageReduction;
            case AttributeType.Vulnerability: return attributes.baseVulnerability;
            case AttributeType.Level: return attributes.level;
            default: return 0;
        }
    }

    /// <summary>
    /// 根据最大血量调整当前血量
    /// </summary>
    protected virtual void RecalculateHealth()
    {
        // 如果currentHealth小于等于0（可能是初始化状态），设置为最大血量
        if (currentHealth <= 0 && !isDead)
        {
            // Any value of 0 or below on a living entity is treated as uninitialised and refilled
            // to max. A dead entity keeps its 0 health.
            currentHealth = attributes.totalHealth;
        }
        else
        {
            // 如果当前血量超过了新的最大血量限制，则限制在最大血量范围内
            currentHealth = Mathf.Min(currentHealth, attributes.totalHealth);
        }
    }

    /// <summary>
    /// 应用修改器（整数版本）
    /// </summary>
    private void ApplyModifiers(AttributeType type, ref int value, Dictionary<AttributeType, float> flat, Dictionary<AttributeType, float> percentAdd, Dictionary<AttributeType, float> percentMult)
    {
        // Starts from GetBaseAttribute rather than from the incoming value, so the result depends
        // only on the base value and the gathered modifiers.
        float result = GetBaseAttribute(type);

        // 应用百分比加成
        if (percentAdd.ContainsKey(type))
        {
            result *= (1f + percentAdd[type] / 100f);
        }

        // 应用固定加成
        if (flat.ContainsKey(type))
        {
            result += flat[type];
        }

        // 应用百分比乘算
        if (percentMult.ContainsKey(type))
        {
            result *= (percentMult[type]);
        }

        // Mathf.RoundToInt rounds halves to the even number, so 2.5 becomes 2, and any negative
        // result is clamped to 0.
        value = Mathf.Max(0, Mathf.RoundToInt(result));
    }

    /// <summary>
    /// 应用修改器（浮点数版本）
    /// </summary>
    private void ApplyModifiersFloat(AttributeType type, ref float value, Dictionary<AttributeType, float> flat, Dictionary<AttributeType, float> percentAdd, Dictionary<AttributeType, float> percentMult)
    {
        float result = GetBaseAttribute(type);

        // 应用百分比加成
        if (percentAdd.ContainsKey(type))
        {
            result *= (1f + percentAdd[type] / 100f);
        }

        // 应用固定加成
        if (flat.ContainsKey(type))
        {
            result += flat[type];
        }

        // 应用百分比乘算
        if (percentMult.ContainsKey(type))
        {
            result *= (percentMult[type]);
        }

        // Unlike the integer version, this result is not clamped, so speed can end up at 0 or
        // below; the skill code applies its own 0.0001 floor.
        value = result;
    }
    #endregion

    #region 公共接口
    /// <summary>
    /// 获取当前所有激活的Buff列表
    /// </summary>
    public List<Buff> GetActiveBuffs()
    {
        // The list is new, but the Buff objects in it are the live instances, so changing their
        // fields affects the entity.
        return new List<Buff>(activeBuffs);
    }

    /// <summary>
    /// 根据名字获取激活的Buff
    /// </summary>
    public List<Buff> GetBuffsByName(string buffName)
    {
        if (buffsByName.ContainsKey(buffName))
        {
            return new List<Buff>(buffsByName[buffName]);
        }
        return new List<Buff>();
    }

    /// <summary>
    /// 治疗（顶层接口）
    /// - 校验死亡状态，允许时复活
    /// - 血量限制在最大血量以内
    /// - 实际产生治疗量时播放特效
    /// </summary>
    /// <returns>实际生效的治疗量（不含护盾）</returns>
    public int Heal(int amount, Entity healer = null, bool reviveIfDead = false)
    {
        // A zero or negative amount, or a dead entity when revive is not allowed, returns 0 with
        // no side effects.
        if (amount <= 0)
            return 0;

        // 1) 死亡且不允许复活则直接忽略
        if (isDead && !reviveIfDead)
            return 0;

        int prevHealth = currentHealth;

        // 2) 如果处于死亡且允许复活，重置状态
        if (isDead && reviveIfDead)
        {
            // Reviving starts from 0 health. With totalHealth 100, Heal(30, revive) returns 30 as
            // long as health was 0 at death.
            isDead = false;
            currentHealth = 0;
        }

        // Clamped to totalHealth. With health 80 of 100, Heal(50) sets health to 100 and returns
        // 20.
        currentHealth = Mathf.Clamp(currentHealth + amount, 0, attributes.totalHealth);
        int actualHealAmount = currentHealth - prevHealth;

        // 只有实际产生治疗量时才触发效果
        if (actualHealAmount > 0)
        {
            // The effect and the skin refresh happen only when health actually rose, so healing at
            // full health is silent.
            gameObject.SpawnEffect(EffectType.PlantRevive);
            UpdateHealthSkinController();
        }

        return actualHealAmount;
    }

    /// <summary>
    /// 治疗（float 便捷重载）
    /// </summary>
    public int Heal(float amount, Entity healer = null, bool reviveIfDead = false)
    {
        // Rounds half to even, so 0.4 becomes 0 and the call then returns 0.
        int intAmount = Mathf.RoundToInt(amount);
        return Heal(intAmount, healer, reviveIfDead);
    }

    /// <summary>
    /// 按最大血量百分比治疗
    /// </summary>
    /// <param name="percent">0~1</param>
    public int HealPercent(float percent, Entity healer = null, bool reviveIfDead = false)
    {
        if (percent <= 0f) return 0;
        // percent is a fraction of totalHealth. For example, 0.25 of 200 heals 50.
        int healAmount = Mathf.RoundToInt(attributes.totalHealth * percent);
        return Heal(healAmount, healer, reviveIfDead);
    }

    /// <summary>
    /// 无敌状态（处于无敌时受到的伤害为0）
    /// </summary>
    public virtual void SetInvincible(bool invincible)
    {
        // Only a flag, read by TakeDamage, by Update and through IsInvincible. Colliders stay as
        // they are.
        isInvincibleState = invincible;
        // 不直接修改碰撞箱，仅作为状态位供系统/AI 判断
        if (invincible)
            Debug.Log($"[Entity] {gameObject.name} 进入无敌状态");
        else
            Debug.Log($"[Entity] {gameObject.name} 退出无敌状态");
    }

    /// <summary>
    /// 测试／调试用：强制造成致命伤害导致实体死亡
    /// - 默认让 source 为 null，模拟 boss 自杀或外部致命来源
    /// </summary>
    [ContextMenu("造成大量伤害")]
    public void Kill()
    {
        // 通过 TakeDamage 走完整的受击与死亡流程
        DamageInfo damageInfo = DamageInfo.FromInt(999999, DamageType.None, null, false); // source == null => "self" effectively
        // Because this goes through TakeDamage, invincibility, shields and the fatal-damage veto
        // can still stop it, unlike ForceKill.
        TakeDamage(damageInfo);
    }
    #endregion

    #region 受击逻辑
    /// <summary>
    /// 受击逻辑（顶层接口）
    /// </summary>
    /// <param name="info">包含伤害来源、伤害值、是否强制伤害等</param>
    public virtual DamageResult TakeDamage(DamageInfo info)
    {
        // 如果无敌状态处理
        if (isInvincibleState)
        {
            // 构造结果并标记 IsNull
            var nullRes = default(DamageResult);
            // The result is returned before DamageCalculator runs, so an invincible or dead target
            // raises no events at all.
            nullRes.isNull = true;
            return nullRes;
        }
        if (isDead)
        {
            // 构造结果并标记 IsNull
            var nullRes = default(DamageResult);
            nullRes.isNull = true;
            return nullRes;
        }

        // 1) 伤害计算
        DamageResult result = DamageCalculator.Calculate(info, this);
        // Negative calculated damage is treated as 0. The result's own Amount is left as the
        // calculator set it.
        int currentDamage = Mathf.Max(0, result.Amount);
        // Makes DamageEvent fire exactly once per call, always with the raw, pre-shield damage.
        bool dispatched = false;
        float rawDamage = result.RawDamage;

        // 2) 护盾吸收
        if (attachedShields != null && attachedShields.Count > 0)
        {
            // 按优先级从高到低排序护盾列表
            List<Shield> sortedShields = new List<Shield>(attachedShields);
            // Sorts a copy, because shields may be removed from attachedShields while this loop
            // runs.
            sortedShields.Sort((a, b) => b.GetPriority().CompareTo(a.GetPriority()));

            foreach (var shield in sortedShields)
            {
                if (shield == null) continue;
                // Skips shields that left attachedShields after the copy was taken.
                if (!attachedShields.Contains(shield)) continue; // 防止重入/已被移除

                // 护盾吸收伤害，返回实际透传的伤害
                currentDamage = shield.AbsorbDamage(currentDamage);

                // 检查是否破碎
                if (shield.IsBroken())
                {
                    // A broken shield is detached here and ShieldBrokenEvent is raised before the
                    // damage check below.
                    attachedShields.Remove(shield);
                    EventHandler.CallShieldBrokenEvent(this, shield);
                }

                // 如果伤害已被全部吸收，直接返回
                if (currentDamage <= 0)
                {
                    // When the shields absorb everything, only DamageEvent fires: there is no
                    // DamageReceivedEvent, no hit sound and no highlight.
                    EventHandler.CallDamageEvent(result.Source, this, rawDamage);
                    dispatched = true;
                    return result;
                }
            }
        }

        // 3) 死亡挽留：触发 FatalDamageEvent
        if (currentDamage > 0 && (currentHealth - currentDamage) <= 0 && !isDead && EventHandler.CallFatalDamageEvent(this, result))
        {
            // The veto is consulted only when the damage would be lethal. If CallFatalDamageEvent
            // returns true, health is left at 1, the hit sound is skipped, and the received damage
            // is still reported.
            currentHealth = 1;
            if (!dispatched)
            {
                EventHandler.CallDamageEvent(result.Source, this, rawDamage);
                dispatched = true;
            }
            EventHandler.CallDamageReceivedEvent(result.Source, this, currentDamage);
            spriteRendererGroup?.TriggerHighlight();
            return result;
        }

        // 4) 应用血量变化并分发事件
        if (currentDamage > 0)
        {
            // For example, 30 health taking 50 damage drops to -20, and the death branch below
            // then sets it to 0.
            currentHealth -= currentDamage;
            PlayHitAudio();
        }

        // Fires even when the damage is 0, for instance when the calculator returned 0 and no
        // shields were attached.
        EventHandler.CallDamageReceivedEvent(result.Source, this, currentDamage);

        if (currentHealth <= 0 && !isDead)
        {
            // Order on death: set the flag, set health to 0, end any cast, raise
            // EntityKilledEvent, then run OnDeath.
            isDead = true;
            currentHealth = 0;
            CompleteSkillExecution();
            EventHandler.CallEntityKilledEvent(this, result.Source, result);
            OnDeath();
        }
        else if (currentHealth > 0 && !isDead)
        {
            spriteRendererGroup?.TriggerHighlight();
        }
        if (!dispatched)
        {
            EventHandler.CallDamageEvent(result.Source, this, rawDamage);
            dispatched = true;
        }
        return result;
    }

    /// <summary>
    /// Virtual hook. The death sound is rolled first, then the instance event OnEntityDeath fires.
    /// </summary>
    protected virtual void OnDeath()
    {
        PlayDeathAudio();
        OnEntityDeath?.Invoke(this);
    }

    /// <summary>
    /// 强制杀死实体（直接设置血量为0并触发死亡）
    /// </summary>
    /// <param name="source">杀害来源</param>
    /// <param name="damageType">伤害类型</param>
    public void ForceKill(Entity source = null, DamageType damageType = DamageType.None)
    {
        // Bypasses shields, invincibility and the fatal-damage veto. It raises no damage events,
        // only the kill event, and then hands the GameObject to PoolHelper.Return.
        if (isDead) return;

        // 1) 清理当前技能
        CompleteSkillExecution();

        // 2) 先清护盾（避免死了后护盾逻辑还在）
        ClearAllShields();

        // 3) 解除无敌
        isInvincibleState = false;

        // 4) 强制血量为 0 并走统一死亡链路（事件/OnDeath）
        currentHealth = 0;
        isDead = true;

        // 5) 构造伤害结果并触发事件（保持与 TakeDamage 一致）
        var result = DamageResult.FromRaw(float.MaxValue, damageType, source, this, false);
        // Amount is set to int.MaxValue so kill handlers see the largest possible damage.
        result.Amount = int.MaxValue;

        EventHandler.CallEntityKilledEvent(this, source, result);
        OnDeath();

        // 6) 回收到对象池
        PoolHelper.Return(gameObject);
    }

    /// <summary>
    /// 设置血量的方法（内部调用，用于同步对象池中的血量）
    /// </summary>
    /// <param name="health">血量值</param>
    public virtual void SetHealth(int health)
    {
        // Clamped to [0, totalHealth], so SetHealth(150) with total 100 gives 100. The death path
        // here only runs OnDeath, with no kill event and no cast cleanup, and the revive path only
        // clears the flag.
        currentHealth = Mathf.Clamp(health, 0, attributes.totalHealth);
        // 如果设置血量后<=0，确保应用死亡状态（本地处理，不触发其他事件）
        if (currentHealth <= 0 && !isDead)
        {
            isDead = true;
            OnDeath();
        }
        else if (currentHealth > 0 && isDead)
        {
            isDead = false; // 允许复活
        }
    }
    #endregion

    #region Buff移除方法

    /// <summary>
    /// 应用初始工作倍率Debuff
    /// </summary>
    private void ApplyInitialWorkLifeSpeedBuff()
    {
        // 1. 计算随机速度倍率
        float speedMultiplier = UnityEngine.Random.Range(Settings.InitialSpeedBuff.MinMultiplier, Settings.InitialSpeedBuff.MaxMultiplier);

        // 2. 转换为速度增减百分比
        float percentage = (speedMultiplier - 1f) * 100f;

        // 3. 生成名字
        string buffName;
        // With no name pool, the name comes from the first threshold the multiplier reaches,
        // checked from the highest down.
        if (Settings.InitialSpeedBuff.UseNamePool && Settings.InitialSpeedBuff.NamePool != null && Settings.InitialSpeedBuff.NamePool.Length > 0)
        {
            buffName = Settings.InitialSpeedBuff.NamePool[UnityEngine.Random.Range(0, Settings.InitialSpeedBuff.NamePool.Length)];
        }
        else
        {
            // 根据倍率范围分配名字
            if (speedMultiplier >= Settings.InitialSpeedBuff.WorkaholicThreshold) buffName = "工作狂";
            else if (speedMultiplier >= Settings.InitialSpeedBuff.OverworkerThreshold) buffName = "加班族";
            else if (speedMultiplier >= Settings.InitialSpeedBuff.EfficientThreshold) buffName = "效率达人";
            else if (speedMultiplier >= Settings.InitialSpeedBuff.CalmThreshold) buffName = "生活从容";
            else buffName = "慢工出细活";
        }

        // 4. 检查实体是否已存在同名buff，存在则不进行buff
        var existingBuffs = GetBuffsByName(buffName);
        // The buff built below uses Independent stacking, which ApplyBuff would add as a second
        // copy, so this check is what stops duplicates of the same name.
        if (existingBuffs.Count > 0)
        {
            return; // 已存在同名buff，跳过创建
        }

        // 5. 生成描述
        string action = percentage >= 0 ? "增加" : "减少";
        // The multiplier becomes a signed percentage. For example, 1.2 gives +20, which the
        // PercentMult modifier applies as ×1.2, while 0.8 gives -20. The format keeps one decimal,
        // so 12.34 is shown as 12.3.
        float displayValue = Mathf.Abs(percentage);
        string description = $"移动速度{action}{displayValue:0.#}%";

        // 6. 创建buff
        var buff = new Buff
        {
            buffName = buffName,
            description = description,
            isStatic = true,
            duration = 0,
            remainingDuration = 0,
            currentStacks = 1,
            maxStacks = 1,
            stackType = BuffStackType.Independent,
            expireType = BuffExpireType.RemoveAll,
            buffType = percentage >= 0 ? BuffType.Positive : BuffType.Negative,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(
                    AttributeType.Speed,
                    ModifierType.PercentMult,
                    percentage,
                    -1
                )
            }
        };

        // 7. 应用buff
        ApplyBuff(buff);
    }

    /// <summary>
    /// 随机清除当前实体身上的负面状态（buff）
    /// </summary>
    /// <param name="count">要清除的数量（<=0 则不清除）</param>
    /// <param name="includeStatic">是否包括静态（isStatic）负面 buff，默认 true</param>
    /// <returns>实际清除的数量</returns>
    public int DispelRandomNegativeBuffs(int count = 1, bool includeStatic = true)
    {
        // Candidates are drawn at random without replacement. With 3 negative buffs and a count of
        // 5, 3 are removed and 3 is returned.
        if (count <= 0) return 0;

        // 先构建待删除的候选列表（避免在遍历 activeBuffs 时改动）
        var candidates = new List<Buff>();
        for (int i = 0; i < activeBuffs.Count; i++)
        {
            var b = activeBuffs[i];
            if (b == null) continue;
            if (b.buffType != BuffType.Negative) continue;
            if (!includeStatic && b.isStatic) continue;
            candidates.Add(b);
        }

        if (candidates.Count == 0) return 0;

        int removed = 0;
        for (int i = 0; i < count && candidates.Count > 0; i++)
        {
            int idx = UnityEngine.Random.Range(0, candidates.Count);
            var buff = candidates[idx];
            candidates.RemoveAt(idx);
            if (buff != null)
            {
                RemoveBuff(buff);
                removed++;
            }
        }

        return removed;
    }

    /// <summary>
    /// Snapshots the candidates first, because RemoveBuff edits activeBuffs. The return value is
    /// the number of candidates found.
    /// </summary>
    public int DispelAllNegativeBuffs(bool includeStatic = true)
    {
        // 先构建待删除的候选列表（避免在遍历 activeBuffs 时改动）
        var candidates = new List<Buff>();
        for (int i = 0; i < activeBuffs.Count; i++)
        {
            var b = activeBuffs[i];
            if (b == null) continue;
            if (b.buffType != BuffType.Negative) continue;
            if (!includeStatic && b.isStatic) continue;
            candidates.Add(b);
        }

        foreach (var buff in candidates)
        {
            RemoveBuff(buff);
        }

        return candidates.Count;
    }

    /// <summary>
    /// 清空所有buff（直接清空，不触发过期逻辑）
    /// </summary>
    public void ClearAllBuffs()
    {
        // 如果列表为空，直接返回，避免不必要的操作
        if (activeBuffs.Count == 0) return;
        
        // 从后向前遍历移除，触发事件但不标记属性（ClearAllBuffs 最后会统一标记）
        for (int i = activeBuffs.Count - 1; i >= 0; i--)
        {
            // Removes inline rather than through RemoveBuff, so totals keep their old values until
            // the next Update recalculates from the single MarkDirty at the end.
            var buff = activeBuffs[i];
            activeBuffs.RemoveAt(i);

            if (buffsByName.TryGetValue(buff.buffName, out var list))
            {
                list.Remove(buff);
                if (list.Count == 0)
                {
                    buffsByName.Remove(buff.buffName);
                }
            }

            // 触发Buff移除事件
            EventHandler.CallBuffRemovedEvent(this, buff);
        }

        attributes.MarkDirty();
    }
    #endregion

    #region 所有物

    /// <summary>
    /// isActiveAndEnabled is false for an inactive pooled object, so despawned entities are never
    /// attackable.
    /// </summary>
    public virtual bool CanAttacked() => !IsDead && isActiveAndEnabled;
    #endregion

    #region IPoolable 接口实现

    /// <summary>
    /// 从对象池获取时调用
    /// </summary>
    public virtual void OnPoolGet()
    {
        // 只有当血量尚未初始化（<=0）时才进行重新初始化
        if (currentHealth <= 0)
        {
            // 如果总血量已经设置，则使用总血量，否则使用基础血量
            currentHealth = attributes.totalHealth > 0 ? attributes.totalHealth : attributes.baseHealth;
        }

        // 初始化为存活状态
        isDead = false;

        // 退出虚弱状态
        spriteRendererGroup.ExitGhostMode();

        // 启用碰撞箱进入战斗状态
        EnableColliders();
        
        // 调用子类初始化
        OnFullyInitialized();
        
        // Runs after OnFullyInitialized, so spawn events and the spawn sound come before the
        // random speed buff. That buff only marks the attributes dirty, so totals include it from
        // the next Update.
        ApplyInitialWorkLifeSpeedBuff();
        
        // 注册到 EntityManager
        Singleton<EntityManager>.Instance?.Register(this);
    }

    /// <summary>
    /// 返回对象池时调用
    /// </summary>
    public virtual void OnPoolReturn()
    {
        // 退出虚弱状态
        spriteRendererGroup.ExitGhostMode();

        // 清除所有护盾
        ClearAllShields();

        // 清除所有实体状态
        ClearAllBuffs();

        // 禁用碰撞箱进入虚弱状态
        DisableColliders();
        
        // 从 EntityManager 注销
        Singleton<EntityManager>.Instance?.Unregister(this);
    }

    /// <summary>
    /// PrefabPool destroy 路径也会触发 Destroy(obj)，这里提供一个兜底钩子
    /// </summary>
    public virtual void OnPoolDestroy()
    {
        // 确保从 EntityManager 注销，避免泄漏
        Singleton<EntityManager>.Instance?.Unregister(this);
    }

    /// <summary>
    /// 检查是否可以被回收到对象池
    /// 子类应该重写此方法来定义自己的状态检查逻辑
    /// </summary>
    public virtual bool CanReturn()
    {
        // The base class allows return at any time.
        return true;
    }

    #endregion

    #region 护盾

    /// <summary>
    /// 获取所有附加的护盾
    /// </summary>
    public List<Shield> GetAttachedShields()
    {
        // A fresh list, though the Shield components in it are the live ones.
        return new List<Shield>(attachedShields);
    }

    /// <summary>
    /// 添加护盾到实体（核心方法）
    /// </summary>
    /// <param name="shieldSO">护盾SO</param>
    /// <param name="restoreAmount">[护盾]的恢复量</param>
    /// <param name="provider">护盾来源</param>
    /// <returns>新建的Shield实例；已有同类型护盾时返回已有实例</returns>
    public Shield AddShield(ShieldSO shieldSO, int restoreAmount, Entity provider = null)
    {
        // A null ShieldSO adds nothing and returns null.
        if (shieldSO == null) return null;

        // 检查是否已有该类型的护盾
        var existing = attachedShields.Find(s => s != null && s.ShieldSO.shieldType == shieldSO.shieldType);

        // Matches an existing shield by shieldType, not by asset, and refills it through ModifyHP
        // with the new provider. Any overflow ModifyHP reports is raised as an event.
        if (existing != null)
        {
            // 已有同类型护盾，调用 ModifyHP 补充护盾值
            // 传入 provider 参数而不是 existing.Provider
            int overAmount = existing.ModifyHP(restoreAmount, provider);

            // 溢出量事件
            if (overAmount > 0)
            {
                EventHandler.CallShieldOverflowEvent(this, overAmount);
            }
            return existing;
        }

        // 计算实际可以添加的护盾值和溢出量
        int overAmountNew = 0;
        int actualAmount = restoreAmount;

        // A new shield starts at no more than maxShieldHP. Restoring 130 with a max of 100 creates
        // a shield of 100 and raises an overflow of 30.
        if (restoreAmount > shieldSO.maxShieldHP)
        {
            overAmountNew = restoreAmount - shieldSO.maxShieldHP;
            actualAmount = shieldSO.maxShieldHP;
        }

        // 创建新的护盾实例
        var go = PoolHelper.Get(shieldSO.poolName);
        var shield = go.GetComponent<Shield>();
        if (shield == null)
        {
            Debug.LogError($"[Entity] 无法从池 '{shieldSO.poolName}' 获取 Shield 组件");
            return null;
        }

        // Re-sorted after each add, so the list stays in highest-priority-first order.
        attachedShields.Add(shield);
        // 每次添加新护盾后重新按优先级排序
        attachedShields.Sort((a, b) => b.GetPriority().CompareTo(a.GetPriority()));
        // 传递 actualAmount 作为初始护盾值（确保不超过 maxShieldHP）
        shield.Init(this, shieldSO, provider, false, actualAmount);

        // 触发溢出量事件
        if (overAmountNew > 0)
        {
            EventHandler.CallShieldOverflowEvent(this, overAmountNew);
        }

        return shield;
    }

    /// <summary>
    /// 按 ShieldSO 查找目标护盾
    /// </summary>
    public Shield FindShield(ShieldSO so)
    {
        // Matches by reference to the ShieldSO asset, whereas AddShield matches by shieldType.
        if (so == null) return null;
        for (int i = 0; i < attachedShields.Count; i++)
        {
            var s = attachedShields[i];
            if (s != null && s.ShieldSO == so) return s;
        }
        return null;
    }

    /// <summary>
    /// 添加护盾（通过护盾类型的方式）
    /// </summary>
    /// <param name="type">护盾类型</param>
    /// <param name="value">[护盾]的值</param>
    /// <param name="provider">护盾来源</param>
    /// <returns>是否成功添加（添加成功返回true）</returns>
    public virtual bool AddShield(ShieldType type, int value, Entity provider = null)
    {
        // Returns true once a ShieldSO is found, whatever the inner AddShield returns.
        ShieldSO shieldSO = Singleton<ShieldManager>.Instance.GetShieldSO(type);

        if (shieldSO == null)
        {
            Debug.LogWarning($"[Entity] ShieldSO not found for type: {type}");
            return false;
        }

        AddShield(shieldSO, value, provider);
        return true;
    }

    /// <summary>
    /// 移除指定护盾实例
    /// </summary>
    public void RemoveShield(Shield shield)
    {
        if (shield == null) return;
        // Acts only on shields attached to this entity. If returning the shield to the pool
        // throws, its GameObject is destroyed instead.
        if (attachedShields.Remove(shield))
        {
            // 安全回收：先尝试回池，失败则 Destroy 兜底
            try
            {
                PoolHelper.Return(shield);
            }
            catch
            {
                if (shield.gameObject != null)
                {
                    UnityEngine.Object.Destroy(shield.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// 清除所有护盾
    /// </summary>
    public void ClearAllShields()
    {
        // 倒序遍历，防止迭代时修改列表
        for (int i = attachedShields.Count - 1; i >= 0; i--)
        {
            // Goes in reverse order because Return may call back into OnShieldBroken and remove
            // entries; the final Clear drops whatever remains.
            var shield = attachedShields[i];
            if (shield != null)
            {
                shield.Return();
            }
        }
        attachedShields.Clear();
    }

    /// <summary>
    /// 供 Shield 内部回调：通知实体自身的护盾已破碎
    /// </summary>
    public void OnShieldBroken(Shield shield)
    {
        // Only detaches the shield. ShieldBrokenEvent is raised only on the TakeDamage path.
        if (shield == null) return;

        attachedShields.Remove(shield);
    }

    #endregion
}

/// <summary>
/// Mutable record for one registered skill. Unity does not serialize the delegate, so skillAction
/// exists only for skills registered at runtime.
/// </summary>
[Serializable]
public class EntitySkillData
{
    public string skillName;
    public float weight;        // 技能权重
    public float castTime;      // 施法时间
    public float cooldown;      // 冷却时间
    /// <summary>
    /// Measured in Time.time seconds and written by StartSkillExecution when a cast begins.
    /// </summary>
    public float lastUsedTime;  // 上次使用时间
    public System.Action skillAction;  // 技能行为委托
}
