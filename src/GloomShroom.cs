/*
 * A Plant subclass that makes an area attack when PerformGloomAttack is called. It spawns a fume
 * effect, collects zombie-faction entities overlapping the bounds of its attack collider, and
 * deals each one damage with attackMultiplier in the override. It then applies to each target a
 * fresh copy of a stacking negative buff. The buff template is built from the serialized settings
 * in Awake and rebuilt on pool reuse only when it is missing, so later changes to those settings
 * do not reach it. Without an assigned collider, Awake falls back to the first Collider2D on this
 * object or its children.
 */
using UnityEngine;

public class GloomShroom : Plant
{
    [Header("忧郁菇设置")]
    [SerializeField] private float attackMultiplier = 0.1f;
    [SerializeField] private Collider2D attackCollider;

    [Header("忧郁Debuff设置")]
    [SerializeField] private int maxGloomStacks = 5;
    [SerializeField] private float gloomDuration = 5f;
    /// <summary>
    /// Per-stack values in percent units; the description text is formatted from these same
    /// numbers.
    /// </summary>
    [SerializeField] private float speedReductionPerStack = 4f;
    [SerializeField] private float vulnerabilityIncreasePerStack = 4f;
    [SerializeField] private float defenseReductionPerStack = 3f;

    private Buff gloomBuffTemplate;

    protected override void Awake()
    {
        base.Awake();
        
        if (attackCollider == null)
        {
            Debug.LogWarning($"[GloomShroom] {ChineseName} 未指定攻击碰撞箱，尝试自动查找");
            attackCollider = GetComponentInChildren<Collider2D>();
        }

        BuildGloomBuffTemplate();
    }

    private void BuildGloomBuffTemplate()
    {
        // Stacks refresh the duration when reapplied and expire one at a time; the speed and
        // defense modifiers are negated here, so positive settings reduce those stats.
        gloomBuffTemplate = new Buff
        {
            buffName = "忧郁",
            description = $"每层：速度-{speedReductionPerStack}%，易伤+{vulnerabilityIncreasePerStack}%，防御-{defenseReductionPerStack}%",
            duration = gloomDuration,
            remainingDuration = gloomDuration,
            isStatic = false,
            maxStacks = maxGloomStacks,
            stackType = BuffStackType.AddStackAndResetDuration,
            expireType = BuffExpireType.RemoveOneStack,
            buffType = BuffType.Negative,
            modifiers = new System.Collections.Generic.List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.Speed, ModifierType.PercentAdd, -speedReductionPerStack, -1f),
                new AttributeModifier(AttributeType.Vulnerability, ModifierType.FlatAdd, vulnerabilityIncreasePerStack, -1f),
                new AttributeModifier(AttributeType.Defense, ModifierType.PercentAdd, -defenseReductionPerStack, -1f)
            }
        };
    }

    public void PerformGloomAttack()
    {
        if (IsGhost || IsDead)
        {
            Debug.LogWarning($"[GloomShroom] {ChineseName} 处于虚影或死亡状态，无法攻击");
            return;
        }

        if (attackCollider == null)
        {
            Debug.LogError($"[GloomShroom] {ChineseName} 攻击碰撞箱未设置");
            return;
        }

        SpawnFumeEffect();
        
        // The list is deduplicated, so an entity with several colliders in range is hit once.
        var targets = GetTargetsInRange();
        
        foreach (var target in targets)
        {
            // Each target's state is checked again just before damage is applied.
            if (target == null || !target.CanAttacked())
            {
                continue;
            }

            DealGloomDamage(target);
            
            ApplyGloomDebuff(target);
        }

        // The count includes any targets skipped by the check above.
        Debug.Log($"[GloomShroom] {ChineseName} 攻击了 {targets.Count} 个目标");
    }

    private System.Collections.Generic.List<Entity> GetTargetsInRange()
    {
        var targets = new System.Collections.Generic.List<Entity>();

        if (attackCollider == null)
            return targets;

        var bounds = attackCollider.bounds;
        // Uses the collider's axis-aligned bounds with zero rotation, so only that box matters and
        // not the collider's own shape.
        var overlaps = Physics2D.OverlapBoxAll(bounds.center, bounds.size, 0);

        foreach (var col in overlaps)
        {
            var entity = col.GetComponent<Entity>();
            // A target must be a zombie and differ from this plant's own faction, which also
            // excludes the plant's own colliders when its faction is not Zombie.
            if (entity != null && 
                entity.CurrentFaction == Faction.Zombie &&
                entity.CurrentFaction != CurrentFaction &&
                entity.CanAttacked() &&
                !targets.Contains(entity))
            {
                targets.Add(entity);
            }
        }

        return targets;
    }

    private void DealGloomDamage(Entity target)
    {
        var attrOverride = new DamageCalculator.AttributeOverride
        {
            attackMultiplier = attackMultiplier
        };

        var damageInfo = DamageInfo.FromSource(this, attributes.damageType, false);
        damageInfo.attributeOverride = attrOverride;

        target.TakeDamage(damageInfo);
    }

    private void ApplyGloomDebuff(Entity target)
    {
        // A clone is made so each target gets its own buff instance and the template is never
        // applied directly.
        var debuffClone = gloomBuffTemplate.Clone();
        target.ApplyBuff(debuffClone);
    }

    private void SpawnFumeEffect()
    {
        GameObject fumeEffect = GameObjectExtensions.SpawnEffect(gameObject, EffectType.Fume_GloomShroom);
        fumeEffect.SetActive(true);
    }

    private void OnDrawGizmosSelected()
    {
        if (attackCollider != null)
        {
            // Purple fill plus an outline of the same box the attack queries.
            Gizmos.color = new Color(0.5f, 0f, 0.5f, 0.3f);
            Gizmos.DrawCube(attackCollider.bounds.center, attackCollider.bounds.size);
            Gizmos.color = new Color(0.5f, 0f, 0.5f, 0.8f);
            Gizmos.DrawWireCube(attackCollider.bounds.center, attackCollider.bounds.size);
        }
    }

    public override void OnPoolGet()
    {
        base.OnPoolGet();
        
        // Rebuilds the template only if it was never built, for example when Awake did not run
        // before reuse.
        if (gloomBuffTemplate == null)
        {
            BuildGloomBuffTemplate();
        }
    }
}
