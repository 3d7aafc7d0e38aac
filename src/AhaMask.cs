/*
 * Drives a pooled mask projectile that moves every frame and damages the zombie entities it
 * overlaps. Initialize sets penetration and damage, picks a random target point clamped into the
 * bounds, and aims from the spawn point toward it. Update then moves the mask straight to that
 * point, or, once it is a moment mask, bounces it inside the bounds; after moving it checks for
 * hits. Each hit records its target so it isn't hit again until a bounce clears the record, spends
 * one penetration, deals damage, adds a mark and raises an event. Despawn and OnPoolReturn both
 * unregister from ElationPathManager while the mask is still flying.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 阿哈面具：欢愉命途召唤的飞行投射物（对象池）。
/// 从出生点飞向目标区域内的随机点，沿途穿透敌人造成固定（真实）伤害与欢愉伤害并施加阿哈印记，
/// 穿透次数用尽或到达终点后回池；阿哈时刻中穿透与移速提升，并在战场边界内反弹。
/// </summary>
public class AhaMask : MonoBehaviour, IPoolable, IPoolNameInitializable
{
    [Header("碰撞")]
    [SerializeField] private float collisionRadius = 0.5f;

    /// <summary>
    /// OverlapCircleNonAlloc fills at most this many colliders per check, so any further overlaps
    /// in the same frame are not seen.
    /// </summary>
    private const int HitBufferSize = 32;
    private readonly Collider2D[] hitBuffer = new Collider2D[HitBufferSize];
    /// <summary>
    /// Entities already hit in the current pass. It is cleared on Initialize, on every bounce, on
    /// despawn and on pool get and return.
    /// </summary>
    private readonly HashSet<Entity> hitTargets = new HashSet<Entity>();

    private string poolName;
    /// <summary>
    /// Set by Initialize and cleared by Despawn or OnPoolReturn. Update, OnMomentBegin, CheckHits
    /// and Despawn all check it first.
    /// </summary>
    private bool isFlying;

    /// <summary>
    /// Each hit lowers this by one, and the mask despawns at zero or below. For example, a
    /// penetration of 3 despawns on the third hit, and a penetration of 0 still allows one hit.
    /// </summary>
    private int remainingPenetration;
    private int trueDamage;
    private int atkDamage;
    private float speed;
    private bool isMoment;
    private Vector2 direction;
    private Vector2 targetPosition;

    /// <summary>
    /// SetBounds always stores these with left ≤ right and bottom ≤ top.
    /// </summary>
    private float boundLeft;
    private float boundRight;
    private float boundBottom;
    private float boundTop;

    /// <summary>
    /// Writes the same field as SetPoolName.
    /// </summary>
    string IPoolNameInitializable.poolName { get => poolName; set => poolName = value; }

    /// <summary>
    /// 初始化面具
    /// </summary>
    /// <param name="penetration">可穿透（命中）的敌人数</param>
    /// <param name="trueDamage">每次命中的固定真实伤害</param>
    /// <param name="atkDamage">每次命中的欢愉攻击力（来自累积的非欢愉伤害）</param>
    /// <param name="speed">移动速度</param>
    /// <param name="isMoment">是否为阿哈时刻中的面具（边界内反弹）</param>
    /// <param name="spawnPos">出生点</param>
    public void Initialize(int penetration, int trueDamage, int atkDamage, float speed, bool isMoment,
        Vector2 spawnPos,
        float targetXMin, float targetXMax, float targetYMin, float targetYMax,
        float boundLeft, float boundRight, float boundBottom, float boundTop)
    {
        remainingPenetration = penetration;
        this.trueDamage = trueDamage;
        this.atkDamage = atkDamage;
        this.speed = speed;
        this.isMoment = isMoment;
        // Runs before the clamp below, because the clamp reads the stored fields rather than the
        // parameters.
        SetBounds(boundLeft, boundRight, boundBottom, boundTop);

        // 目标点在目标区域内随机，并限制在战场边界内
        targetPosition = new Vector2(
            Mathf.Clamp(Random.Range(targetXMin, targetXMax), this.boundLeft, this.boundRight),
            Mathf.Clamp(Random.Range(targetYMin, targetYMax), this.boundBottom, this.boundTop));

        // Keeps the current z and only places x and y.
        transform.position = new Vector3(spawnPos.x, spawnPos.y, transform.position.z);
        direction = targetPosition - spawnPos;
        // If the target lies within 0.001 units of the spawn point (squared length 1e-6), the mask
        // flies right instead of normalizing a near-zero vector.
        direction = direction.sqrMagnitude > 1e-6f ? direction.normalized : Vector2.right;

        // A reused mask starts with no remembered targets from its previous flight.
        hitTargets.Clear();
        isFlying = true;
    }

    /// <summary>
    /// 阿哈时刻开始：追加穿透、提升移速，改为在边界内反弹
    /// </summary>
    public void OnMomentBegin(int extraPenetration, float speedMultiplier,
        float boundLeft, float boundRight, float boundBottom, float boundTop)
    {
        // Returning when already in a moment keeps repeated calls from stacking speed and
        // penetration.
        if (!isFlying || isMoment)
        {
            return;
        }

        isMoment = true;
        // Negative extra penetration is treated as zero, and a multiplier of zero or below leaves
        // the speed unchanged.
        remainingPenetration += Mathf.Max(0, extraPenetration);
        if (speedMultiplier > 0f)
        {
            speed *= speedMultiplier;
        }
        // The moment bounds replace those given to Initialize.
        SetBounds(boundLeft, boundRight, boundBottom, boundTop);
    }

    /// <summary>
    /// 增加穿透次数
    /// </summary>
    public void AddPenetration(int n)
    {
        if (n > 0)
        {
            remainingPenetration += n;
        }
    }

    /// <summary>
    /// 回收面具：从欢愉管理器注销并回到对象池（重复调用无效）
    /// </summary>
    public void Despawn()
    {
        // Later calls return here, so unregistering and returning to the pool each happen once.
        if (!isFlying)
        {
            return;
        }
        isFlying = false;
        hitTargets.Clear();

        Singleton<ElationPathManager>.Instance?.UnregisterMask(this);

        // If no pool name was set, the mask goes back through the PoolHelper overload that takes
        // only the object.
        if (!string.IsNullOrEmpty(poolName))
        {
            PoolHelper.Return(poolName, gameObject);
        }
        else
        {
            PoolHelper.Return(gameObject);
        }
    }

    private void SetBounds(float left, float right, float bottom, float top)
    {
        // Normalizes the order, so (left 5, right -5) is stored as left -5 and right 5.
        boundLeft = Mathf.Min(left, right);
        boundRight = Mathf.Max(left, right);
        boundBottom = Mathf.Min(bottom, top);
        boundTop = Mathf.Max(bottom, top);
    }

    private void Update()
    {
        if (!isFlying)
        {
            return;
        }

        // Time.deltaTime is scaled, so slowing or pausing time also slows or stops the mask.
        float deltaTime = Time.deltaTime;
        if (isMoment)
        {
            // Moment masks never despawn by arriving anywhere; only spent penetration or an
            // outside return ends them.
            MoveBouncing(deltaTime);
        }
        else if (MoveTowardTarget(deltaTime))
        {
            // 到达终点前仍结算本帧的命中
            CheckHits();
            Despawn();
            return;
        }

        // On frames without arrival, hits are checked after the move.
        CheckHits();
    }

    /// <summary>
    /// 朝目标点直线飞行，返回是否已到达
    /// </summary>
    private bool MoveTowardTarget(float deltaTime)
    {
        Vector2 position = transform.position;
        Vector2 toTarget = targetPosition - position;
        float step = speed * deltaTime;
        // The mask arrives when the remaining distance is no more than one step. For example,
        // speed 10 and delta 0.02 give a step of 0.2, so with 0.15 left the mask snaps onto the
        // target.
        bool arrived = toTarget.magnitude <= step;

        // Moves along the direction fixed in Initialize, not along toTarget, so the path is not
        // re-aimed each frame.
        position = arrived ? targetPosition : position + direction * step;
        transform.position = new Vector3(position.x, position.y, transform.position.z);

        return arrived;
    }

    /// <summary>
    /// 在战场边界内反弹飞行；每次反弹后可以再次命中之前命中过的敌人
    /// </summary>
    private void MoveBouncing(float deltaTime)
    {
        // Moves first and checks afterwards, so the mask may sit past a bound for one frame; its
        // position is not clamped back.
        Vector2 position = (Vector2)transform.position + direction * (speed * deltaTime);
        bool bounced = false;

        // 只在朝边界外运动时反向，从边界外出生的面具可以先飞进场内
        if ((position.x < boundLeft && direction.x < 0f) || (position.x > boundRight && direction.x > 0f))
        {
            // Each axis reflects on its own, so hitting a corner flips both components.
            direction.x = -direction.x;
            bounced = true;
        }
        if ((position.y < boundBottom && direction.y < 0f) || (position.y > boundTop && direction.y > 0f))
        {
            direction.y = -direction.y;
            bounced = true;
        }

        if (bounced)
        {
            hitTargets.Clear();
        }

        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }

    private void CheckHits()
    {
        // The 3D position is turned into a Vector2 for the 2D overlap test.
        int hitCount = Physics2D.OverlapCircleNonAlloc(transform.position, collisionRadius, hitBuffer);

        // Stops early once a hit despawns the mask, so the rest of the buffer is skipped.
        for (int i = 0; i < hitCount && isFlying; i++)
        {
            Collider2D hit = hitBuffer[i];
            if (hit == null || !hit.TryGetComponent(out Entity target))
            {
                continue;
            }
            // Only living zombie-faction targets that can be attacked and were not yet hit in this
            // pass are struck.
            if (target.CurrentFaction != Faction.Zombie || !target.CanAttacked() || hitTargets.Contains(target))
            {
                continue;
            }

            HitTarget(target);
        }
    }

    private void HitTarget(Entity target)
    {
        hitTargets.Add(target);
        // Decremented before the hit event, so a subscriber that adds penetration can keep the
        // mask alive.
        remainingPenetration--;

        ElationPathManager pathManager = Singleton<ElationPathManager>.Instance;
        AttributeManager attributes = Singleton<AttributeManager>.Instance;

        // 固定伤害 = 面具真实伤害 + 每层印记额外伤害 × 目标当前印记层数
        int markStacks = pathManager != null ? pathManager.GetMarkStacks(target) : 0;
        int damagePerStack = attributes != null ? attributes.GetIntAttribute("ElationMarkDamagePerStack") : 0;
        // Stacks are read before this hit adds its own mark. For example, trueDamage 10, 5 per
        // stack and 3 stacks give 25.
        int fixedDamage = trueDamage + damagePerStack * markStacks;

        // 阿哈时刻中的额外欢愉伤害
        float momentBonus = isMoment && attributes != null ? attributes.GetFloatAttribute("ElationMomentExtraDamagePercent") : 0f;
        // The attribute is a percent, so a value of 50 gives a multiplier of 1.5; outside a moment
        // the multiplier is 1.
        float additionalMultiplier = 1f + momentBonus / 100f;

        float dealt = 0f;
        // A fixed part of 0 or below deals nothing and is skipped.
        if (fixedDamage > 0)
        {
            dealt += DealDamage(target, fixedDamage, true, additionalMultiplier);
        }
        // The attack part is skipped if the fixed part already killed the target.
        if (atkDamage > 0 && !target.IsDead)
        {
            dealt += DealDamage(target, atkDamage, false, additionalMultiplier);
        }

        if (pathManager != null && !target.IsDead)
        {
            // A mark is added only to a target that survived the damage.
            pathManager.ApplyAhaMark(target, 1);
        }

        // 订阅者可能在此追加穿透（如《饥饿艺术家》）
        ElationEventHandler.CallAhaMaskHitEnemy(this, target, dealt);

        // Checked after the event, so any penetration added by subscribers counts.
        if (remainingPenetration <= 0)
        {
            Despawn();
        }
    }

    /// <summary>
    /// 以植物阵营、欢愉类型对目标造成伤害，返回计算出的伤害值
    /// </summary>
    private float DealDamage(Entity target, int attack, bool isTrueDamage, float additionalMultiplier)
    {
        // There is no source entity; the attacker faction is overridden to Plant instead.
        var damageInfo = new DamageInfo
        {
            Source = null,
            Type = DamageType.Elation,
            InputAttack = attack,
            attributeOverride = new DamageCalculator.AttributeOverride
            {
                attackerFactionOverride = Faction.Plant,
                additionalMultiplier = additionalMultiplier,
                isTrueDamage = isTrueDamage
            }
        };

        DamageResult result = target.TakeDamage(damageInfo);
        // A null result counts as 0 toward the damage passed to the hit event.
        return result.isNull ? 0f : result.RawDamage;
    }

    #region IPoolable / IPoolNameInitializable

    public void SetPoolName(string targetPoolName)
    {
        poolName = targetPoolName;
    }

    public void OnPoolGet()
    {
        // isFlying stays false after a pool get until Initialize runs.
        hitTargets.Clear();
    }

    public void OnPoolReturn()
    {
        // 被其他途径收回（如场景卸载）时也从欢愉管理器注销
        if (isFlying)
        {
            Singleton<ElationPathManager>.Instance?.UnregisterMask(this);
        }
        // Also resets moment mode, so a returned mask carries no moment state.
        isFlying = false;
        isMoment = false;
        hitTargets.Clear();
    }

    public void OnPoolDestroy()
    {
    }

    public bool CanReturn()
    {
        return true;
    }

    #endregion
}
