/*
 * Drives a boss zombie fixed to one spot that uses three skills, a screen-cracking stomp, a
 * grenade barrage and summoning, whose cast times and cooldowns are retuned whenever its health
 * band changes or it revives. The skill callbacks only fire animator triggers; the effects start
 * in the public methods SkillStomp, SkillExplosion and ActualSummonZombie, and the stomp and
 * barrage timelines advance each frame in Update until they call CompleteSkillExecution. The first
 * fatal hit is cancelled through EventHandler.OnFatalDamageEvent: the boss turns invincible and
 * plays a revive animation, and CompleteRevive restores full health, ghost visuals and a speed
 * buff. hasRevived, the stage and the crack counter are shared by these paths and reset in
 * OnPoolGet.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;

/// <summary>
/// 三阶段Boss僵尸 (召唤师)
/// 阶段1 (66-100%血量): 只召唤普通僵尸
/// 阶段2 (33-66%血量): 召唤普通和精英僵尸
/// 阶段3 (0-33%血量): 随机召唤所有类型僵尸
/// 第一条命踩地累计裂纹，达到次数后碎屏；复活后每次踩地都碎屏
/// </summary>
public class ZombieBoss : Zombie
{
    /// <summary>
    /// When set, InitializeSkills replaces zombieBossBulletSO and summonableZombies with its
    /// values, and per-stage skill timing and summon counts come from it; without it the skills
    /// keep the values given to AddSkill.
    /// </summary>
    [Header("Boss基础配置")]
    [SerializeField] private ZombieBossSO bossData;
    /// <summary>
    /// Grenade template for the barrage; its pool name fetches each projectile, and when it is null
    /// the barrage spawns nothing but still finishes.
    /// </summary>
    [SerializeField] private BulletSO zombieBossBulletSO;
    /// <summary>
    /// Source list that GetRandomZombieByStage filters by zombie type for the current stage.
    /// </summary>
    [SerializeField] private List<ZombieSO> summonableZombies = new List<ZombieSO>();
    
    // Boss的固定位置
    private static readonly Vector3 LOCKED_BOSS_POSITION = new Vector3(9.14f, -2.12f, 0);
    
    /// <summary>
    /// The count includes the shattering stomp itself, so with 3 the first-life pattern is crack,
    /// crack, shatter, repeating.
    /// </summary>
    [Header("碎屏机制（第一条命）")]
    [SerializeField] private int crackCountForShatter = 3; // 需要3个裂纹才能触发碎屏
    
    /// <summary>
    /// Indexes the three-entry stage settings arrays; UpdateHealthStage changes it and reapplies
    /// skill settings only when the band changes.
    /// </summary>
    private BossHealthStage currentStage = BossHealthStage.Stage1;
    
    // 动画相关的常数和标志
    private bool hasRevived = false;
    /// <summary>
    /// First-life stomps since the last shatter; CompleteRevive and OnPoolGet reset it.
    /// </summary>
    private int currentCrackCount = 0;
    private StompPhase stompPhase = StompPhase.Idle;
    /// <summary>
    /// Counts down in ProcessStompState toward the current phase's next step.
    /// </summary>
    private float stompTimer = 0f;
    /// <summary>
    /// Zero makes the stomp crack-only; a positive value means a full shatter followed by plant
    /// damage after that many seconds.
    /// </summary>
    private float stompDamageDelay = 0f;

    // Explosion 持续生成控制
    private bool explosionPending = false;
    /// <summary>
    /// explosionTimer is the wind-up before the first batch and is only decremented while
    /// explosionPending is set.
    /// </summary>
    private float explosionTimer = 0f;
    /// <summary>
    /// Total grenades for the current barrage, rolled when the first batch starts.
    /// </summary>
    private int explosionSpawnCount = 0;
    /// <summary>
    /// Grenades spawned so far; zero also marks that the total has not been rolled yet.
    /// </summary>
    private int explosionSpawnIndex = 0;
    /// <summary>
    /// Caps grenades per frame: a barrage of 23 spawns over five frames as 5, 5, 5, 5, 3.
    /// </summary>
    private const int explosionBatchPerFrame = 5;

    /// <summary>
    /// WaitingToCrack counts down to the screen effect; WaitingToDamage counts down to the plant
    /// damage that only full shatters reach.
    /// </summary>
    private enum StompPhase
    {
        Idle,
        WaitingToCrack,
        WaitingToDamage
    }

    /// <summary>
    /// Position is locked before the first frame, and the fatal-damage handler added here is
    /// removed again in OnDestroy.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        LockPosition();
        // 订阅致命伤害事件（实现复活机制）
        EventHandler.OnFatalDamageEvent += OnFatalDamage;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        EventHandler.OnFatalDamageEvent -= OnFatalDamage;
    }

    /// <summary>
    /// Registers the three skills by name and then overrides their timing from bossData for the
    /// current stage.
    /// </summary>
    protected override void InitializeSkills()
    {
        base.InitializeSkills();
        if (bossData == null) return;

        // 直接读取SO中的数值
        zombieBossBulletSO = bossData.bossBulletSO;

        // 同步可召唤的僵尸列表
        summonableZombies = bossData.summonableZombies;

        // 添加技能到列表（使用现有的EntitySkillData）
        AddSkill("Stomp", 3f, 0.3f, 40f, () => { TriggerAnimation("stomp");});
        // This callback only fires the animator trigger; the grenades themselves are spawned by
        // SkillExplosion.
        AddSkill("Explosion", 2f, 0.5f, 20f, () => { TriggerAnimation("bungee");});;
        // Integer Random.Range excludes 5, so c is 0 to 4 and the trigger is one of spawn_1 to
        // spawn_5.
        AddSkill("Summon", 1f, 0f, 12f,
            () => { int c = UnityEngine.Random.Range(0, 5); string animName = $"spawn_{5 - c}";
            TriggerAnimation(animName);});

        // Runs after AddSkill so ApplySettingsToSkill can find the skills by name.
        UpdateSkillsForStageAndLife();
    }

    protected override void Update()
    {
        base.Update();
        // Position is re-locked after base.Update and again in LateUpdate, so movement applied by
        // the base class is undone each frame.
        LockPosition(); // 强制锁定位置
        // The stage is recomputed every frame, but skills are retuned only when the band changes.
        UpdateHealthStage();
        // Both timelines count down with Time.deltaTime, so they follow scaled game time.
        ProcessStompState();
        ProcessExplosionState();
    }
    
    /// <summary>
    /// 在 LateUpdate 中强制锁定位置（优先级更高）
    /// </summary>
    protected override void LateUpdate()
    {
        base.LateUpdate();
        LockPosition();
    }
    
    /// <summary>
    /// 强制锁定位置到 LOCKED_BOSS_POSITION
    /// </summary>
    private void LockPosition()
    {
        // Vector3 inequality in Unity uses a small tolerance, so only offsets beyond it cause a
        // write.
        if (transform.position != LOCKED_BOSS_POSITION)
        {
            transform.position = LOCKED_BOSS_POSITION;
        }
    }

    /// <summary>
    /// 更新血量阶段
    /// </summary>
    private void UpdateHealthStage()
    {
        // No stage change or retune happens while IsDead is set.
        if (IsDead) return;
        
        // The float cast avoids integer division. Example: 500 of 1000 health is 0.5, Stage2;
        // exactly 0.66 is already Stage2 and exactly 0.33 is Stage3, because both tests are
        // strict.
        float healthPercent = (float)CurrentHealth / attributes.totalHealth;
        BossHealthStage newStage = healthPercent > 0.66f ? BossHealthStage.Stage1 : 
                           healthPercent > 0.33f ? BossHealthStage.Stage2 : BossHealthStage.Stage3;
        
        if (newStage != currentStage)
        {
            currentStage = newStage;
            UpdateSkillsForStageAndLife();
        }
    }

    #region Animator 触发函数
    private void TriggerAnimation(string triggerName)
    {
        // Exceptions from the animator lookup are swallowed, and the trigger is still attempted on
        // whatever Animators holds.
        try
        {
            EnsureAnimatorsCached();
        }
        catch { }
        if (Animators != null && Animators.Count > 0)
        {
            foreach (var animator in Animators)
            {
                if (animator == null) continue;
                // Only animators that declare a Trigger parameter of this name are fired; the
                // others are skipped rather than set blindly.
                if (animator.parameters.Any(p => p.name == triggerName && p.type == AnimatorControllerParameterType.Trigger))
                    animator.SetTrigger(triggerName);
            }
        }
    }

    #endregion

    #region 动态技能数据设置
    /// <summary>
    /// 根据当前阶段更新技能数据
    /// </summary>
    private void UpdateSkillsForStageAndLife()
    {
        // Without bossData the skills keep the timings given to AddSkill.
        if (bossData == null) return;

        // Second-life arrays are used only after revival and only when the asset turns them on.
        bool useSecondLife = hasRevived && bossData.useSecondLifeOverrides;

        // Falls back to the first-life array whenever the second-life one is null or not exactly
        // three entries long.
        SkillStageSettings[] pickSettings(System.Func<ZombieBossSO, SkillStageSettings[]> selectorSecond, SkillStageSettings[] defaultArr)
        {
            if (useSecondLife)
            {
                var sec = selectorSecond(bossData);
                if (sec != null && sec.Length == 3) return sec;
            }
            return defaultArr;
        }

        ApplySettingsToSkill("Stomp", pickSettings(b => b.shatterStageSettingsSecondLife, bossData.shatterStageSettings));
        ApplySettingsToSkill("Explosion", pickSettings(b => b.explosionStageSettingsSecondLife, bossData.explosionStageSettings));
        ApplySettingsToSkill("Summon", pickSettings(b => b.summonStageSettingsSecondLife, bossData.summonStageSettings));
    }
    
    /// <summary>
    /// 将设置应用到技能数据
    /// </summary>
    private void ApplySettingsToSkill(string skillName, SkillStageSettings[] settings)
    {
        // Arrays must hold exactly one entry per stage; anything else leaves the skill unchanged.
        if (settings == null || settings.Length != 3) return;
        
        var skill = skills.FirstOrDefault(s => s.skillName == skillName);
        if (skill == null) return;
        int stageIndex = (int)currentStage;
        // The clamp keeps an enum value outside 0 to 2 from indexing past the array.
        var currentSetting = settings[Mathf.Clamp(stageIndex, 0, 2)];
        
        if (currentSetting.enabled)
        {
            skill.castTime = currentSetting.castTime;
            skill.cooldown = currentSetting.cooldown;
        }
        else
        {
            skill.castTime = currentSetting.castTime;
            // A disabled stage keeps its cast time but gets a cooldown of 999999 seconds, about
            // 11.5 days, so the skill does not come off cooldown within a fight.
            skill.cooldown = 999999f;
        }
    }
    #endregion

    #region 技能实现

    // 碎屏技能与踩地共用同一流程
    public void SkillShatter()
    {
        SkillStomp();
    }

    // 踩地 (Stomp)
    public void SkillStomp()
    {
        // Before revival each stomp advances the crack counter and only every
        // crackCountForShatter-th one shatters; after revival every stomp shatters.
        if (!hasRevived)
        {
            currentCrackCount++;
            if (currentCrackCount >= crackCountForShatter)
            {
                currentCrackCount = 0;
                StartStompSequence(true);
            }
            else
            {
                StartStompSequence(false);
            }
        }
        else
        {
            StartStompSequence(false, true);
        }
    }

    /// <summary>
    /// Either flag gives the one-second damage delay; with both false the stomp only cracks the
    /// screen.
    /// </summary>
    private void StartStompSequence(bool fullShatter = false, bool directFull = false)
    {

        stompPhase = StompPhase.WaitingToCrack;
        stompTimer = 0.3f; // 在技能起始后0.3秒触发手机裂纹
        if (directFull || fullShatter)
        {
            stompDamageDelay = 1f; // 碎屏1秒后伤害
        }
        else
        {
            stompDamageDelay = 0f;  // 只有裂纹，不伤害
        }
    }

    private void ProcessStompState()
    {
        if (stompPhase == StompPhase.Idle) return;
        
        stompTimer -= Time.deltaTime;
        
        if (stompTimer <= 0f)
        {
            // Example, shattering stomp: 0.3 s after the start the full shatter plays, then after
            // 1 s more every living plant is hit, 1.3 s in total.
            if (stompPhase == StompPhase.WaitingToCrack)
            {
                // 阶段1: 触发视觉反馈
                if (stompDamageDelay > 0f)
                {
                    // 需要延迟伤害的情况，触发完全碎屏
                    if (Singleton<ScreenShatterEffect>.Instance != null)
                    {
                        Singleton<ScreenShatterEffect>.Instance.TriggerFullShatterWithExtendedTiming();
                    }
                    
                    // 转入伤害等待阶段
                    stompPhase = StompPhase.WaitingToDamage;
                    stompTimer = stompDamageDelay;
                }
                else
                {
                    // 只触发裂纹，不伤害植物
                    if (Singleton<ScreenShatterEffect>.Instance != null)
                    {
                        // currentCrackCount is already incremented at this point, so the effect
                        // gets a zero-based index: the first crack is 0, the second 1.
                        Singleton<ScreenShatterEffect>.Instance.TriggerCrackOnly(Mathf.Max(0, currentCrackCount - 1));
                    }

                    // 直接结束
                    stompPhase = StompPhase.Idle;
                    // Crack-only stomps end the cast here without dealing damage.
                    CompleteSkillExecution();
                }
            }
            else if (stompPhase == StompPhase.WaitingToDamage)
            {
                // 阶段2: 伤害所有植物并完成技能
                DamageAllPlants();

                stompPhase = StompPhase.Idle;
                CompleteSkillExecution();
            }
        }
    }

    /// <summary>
    /// Each living plant takes one physical hit from the boss with a 1.5 attack multiplier; null or
    /// dead entries are skipped.
    /// </summary>
    private void DamageAllPlants()
    {
        if (Singleton<PlantingManager>.Instance != null)
        {
            var allPlants = Singleton<PlantingManager>.Instance.GetAllActivePlants();
            foreach (var plant in allPlants)
            {
                if (plant != null && !plant.IsDead)
                {
                    plant.TakeDamage(new DamageInfo
                    {
                        Source = this,
                        Type = DamageType.Physical,
                        attributeOverride = new DamageCalculator.AttributeOverride { attackMultiplier = 1.5f }
                    });
                }
            }
        }
    }

    // 爆炸 (Explosion)
    public void SkillExplosion()
    {
        // 延迟0.5秒后开始批量生成
        explosionPending = true;
        explosionTimer = 0.5f; // 延迟时间
        // 不立即完成，由批量生成结束时完成
    }

    private void ProcessExplosionState()
    {
        if (!explosionPending) return;

        explosionTimer -= Time.deltaTime;
        // The timer stays at or below zero after the wind-up, so every later frame goes straight
        // to spawning another batch.
        if (explosionTimer > 0f) return;

        // 首次到时
        if (explosionSpawnIndex == 0)
        {
            // Integer Random.Range excludes its maximum, so a barrage has 20 to 29 grenades.
            explosionSpawnCount = UnityEngine.Random.Range(20, 30);
        }

        var cam = Camera.main;
        // Without a main camera no target points can be computed, so the barrage ends at once.
        if (cam == null)
        {
            // 兜底直接结束
            explosionPending = false;
            CompleteSkillExecution();
            return;
        }

        // Targets fall between 10% and 90% of the view's width and between 30% and 90% of its
        // height.
        float minX = 0.1f;
        float maxX = 0.9f;
        float minY = 0.3f;
        float maxY = 0.9f;

        int toSpawn = Mathf.Min(explosionBatchPerFrame, explosionSpawnCount - explosionSpawnIndex);
        for (int i = 0; i < toSpawn; i++)
        {
            // The z value is a distance from the camera, 10 units past the near plane, which
            // ViewportToWorldPoint needs to return a world point.
            Vector3 viewportPos = new Vector3(UnityEngine.Random.Range(minX, maxX), UnityEngine.Random.Range(minY, maxY), cam.nearClipPlane + 10f);
            Vector3 worldPos = cam.ViewportToWorldPoint(viewportPos);
            if (zombieBossBulletSO != null)
            {
                var tempBullet = PoolHelper.Get(zombieBossBulletSO.attributes.poolName);
                if (tempBullet != null)
                {
                    var grenade = tempBullet.GetComponent<GrenadeBullet>();
                    if (grenade != null)
                    {
                        // Each grenade aims 3 world units below the sampled point, at a 0.5 attack
                        // multiplier.
                        var randomTargetPos = new Vector2(worldPos.x, worldPos.y - 3f);
                        grenade.Initialize(zombieBossBulletSO, Faction.Zombie, randomTargetPos, 0, EffectType.Bomb_ZombieMedium, this,
                         new DamageCalculator.AttributeOverride { attackMultiplier = 0.5f },false);
                    }
                }
            }
            // The index advances even when no grenade could be fetched, so a failed fetch shortens
            // the barrage instead of stalling it.
            explosionSpawnIndex++;
        }

        // 完成
        if (explosionSpawnIndex >= explosionSpawnCount)
        {
            // Resetting the index to zero makes the next SkillExplosion roll a new total.
            explosionPending = false;
            explosionSpawnIndex = 0;
            explosionSpawnCount = 0;
            CompleteSkillExecution();
        }
    }

    // 技能执行 - 召唤僵尸（动画结束后再生成随机数量的僵尸）
    public void ActualSummonZombie(int row)
    {
        // 空引用检查
        if (Singleton<PlantingManager>.Instance == null)
        {
            // Without a planting manager nothing is summoned, but the cast still completes.
            CompleteSkillExecution();
            return;
        }
        
        // 创建Boss召唤buff
        var summonBuff = new Buff
        {
            buffName = "复仇-号召",
            duration = 0f, // 永久buff
            isStatic = true,
            currentStacks = 1,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(
                AttributeType.Speed,
                ModifierType.PercentMult, // 百分比乘算
                30f,                     // +30%
                -1f                       // 永久buff         
                )
            }
        };
        
        // 根据阶段动态生成数量
        int summonCount = GetSummonCountByStage();
        // One Buff instance, built per call, is applied to every zombie of this summon; a null
        // pick from GetRandomZombieByStage spawns nothing for that slot.
        for (int i = 0; i < summonCount; i++)
        {
            ZombieSO zombieType = GetRandomZombieByStage();
            if (zombieType != null)
            {
                Zombie zombie = Singleton<PlantingManager>.Instance.SpawnZombieAtRow(row, zombieType);
                zombie.ApplyBuff(summonBuff);

                Debug.Log($"[Boss] 召唤: {zombieType.ChineseName} 在第 {row} 行");
            }
        }
        
        // 召唤完成
        CompleteSkillExecution();
    }

    /// <summary>
    /// The stage ranges are integers and integer Random.Range excludes its maximum, hence the +1: a
    /// range of (2, 4) yields 2, 3 or 4.
    /// </summary>
    private int GetSummonCountByStage()
    {
        // Without bossData exactly one zombie is summoned.
        if (bossData == null) return 1;
        
        switch (currentStage)
        {
            case BossHealthStage.Stage1:
                return UnityEngine.Random.Range(bossData.stage1SummonCount.x, bossData.stage1SummonCount.y + 1);
            case BossHealthStage.Stage2:
                return UnityEngine.Random.Range(bossData.stage2SummonCount.x, bossData.stage2SummonCount.y + 1);
            case BossHealthStage.Stage3:
                return UnityEngine.Random.Range(bossData.stage3SummonCount.x, bossData.stage3SummonCount.y + 1);
            default:
                return 1;
        }
    }

    private ZombieSO GetRandomZombieByStage()
    {
        if (summonableZombies == null || summonableZombies.Count == 0)
        {
            return null;
        }
        
        // 根据阶段筛选僵尸类型
        List<ZombieSO> availableZombies = summonableZombies.Where(z =>
        {
            // Stage1 allows Normal, Stage2 Normal and Elite, Stage3 every type.
            if (currentStage == BossHealthStage.Stage3) return true;
            if (currentStage == BossHealthStage.Stage1 && z.ZombieAttributes.zombieType == ZombieType.Normal) return true;
            if (currentStage == BossHealthStage.Stage2 && (z.ZombieAttributes.zombieType == ZombieType.Normal || z.ZombieAttributes.zombieType == ZombieType.Elite)) return true;
            return false;
        }).ToList();
        
        // If no listed type suits the stage, the whole list is used instead, so a non-empty list
        // always yields a pick.
        if (availableZombies.Count == 0)
        {
            availableZombies.AddRange(summonableZombies);
        }
        
        return availableZombies[UnityEngine.Random.Range(0, availableZombies.Count)];
    }
    #endregion

    #region 复活机制
    /// <summary>
    /// 处理致命伤害事件
    /// </summary>
    private bool OnFatalDamage(Entity target, DamageResult damageInfo)
    {
        // Leftover cracks are cleared only when the fatal hit lands on this boss.
        if (target == this && Singleton<ScreenShatterEffect>.Instance != null)
            Singleton<ScreenShatterEffect>.Instance.ClearCracks(); //踩地的技能打死boss的话 手机裂纹会一直存在 所以要在这里消除
        
        // 如果不是本体或已经复活过，不拦截
        if (target != this || hasRevived)
        {
            // hasRevived is cleared only in OnPoolGet, so the second fatal hit in a life cycle
            // kills the boss.
            return false;
        }
        
        // 强制复活
        hasRevived = true;
        // Invincibility lasts until CompleteRevive restores health and clears it.
        SetInvincible(true); // 进入无敌状态
        
        // 播放复活动画
        TriggerAnimation("syncope");
        
        // 切换到第二条命的技能设置
        UpdateSkillsForStageAndLife();

        return true; // 拦截伤害
    }

    /// <summary>
    /// 完成复活（由动画事件调用）
    /// </summary>
    public void CompleteRevive()
    {
        // 恢复满血
        SetHealth(attributes.totalHealth);
        // The flag is cleared right after the health reset so the boss counts as alive again.
        isDead = false;
        // 切换立绘，也就是把本体身体的图片变成幽灵图片
        spriteRendererGroup.EnterGhostMode();
        
        // 取消无敌
        SetInvincible(false);

        // 复位裂纹次数
        currentCrackCount = 0;
        
        // 重生后加速50%
        var rageBuff = new Buff
        {
            buffName = "复仇",
            duration = 0f, // 永久buff
            isStatic = true,
            currentStacks = 1,
            modifiers = new List<AttributeModifier> 
            { 
                new AttributeModifier(
                    AttributeType.Speed, 
                    ModifierType.PercentMult, // 百分比乘算 
                    50f,                     // +50%
                    -1f                       // 永久buff
                ) 
            }
        };
        ApplyBuff(rageBuff);

        CompleteSkillExecution();
    }
    #endregion

    #region 复写基本函数
    public override void CompleteSkillExecution()
    {
        // 某些动画在切换状态后会调用此函数
        try
        {
            // Any exception from the base call is caught and dropped, so the stomp, barrage,
            // summon and revive paths carry on after it.
            base.CompleteSkillExecution();
        }
        catch (System.Exception) { }
    }
    
    public override void OnPoolGet()
    {
        base.OnPoolGet();
        // A pooled boss starts a fresh first life: no revival, Stage1, no cracks, and first-life
        // skill timing.
        hasRevived = false;
        currentStage = BossHealthStage.Stage1;
        currentCrackCount = 0;
        UpdateSkillsForStageAndLife();
    }
    #endregion
}
