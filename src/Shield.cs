/*
 * A pooled shield attached to an entity. It follows its owner by subscribing to the owner's
 * CustomPosition changes and holds HP capped by its ShieldSO. ModifyHP handles both damage and
 * restoration: it returns damage the shield could not absorb, or restoration above the cap, and
 * shield gains on plants are scaled by an attribute multiplier. When the HP runs out the shield
 * raises break notifications, plays a shrink tween and returns itself to the pool, and
 * OnReturnAction detaches it from its owner.
 */
using System;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(CustomPosition), typeof(SpriteRendererGroup))]
public class Shield : MonoBehaviour, IPoolable, IPoolNameInitializable
{
    public string poolName { get; set; }

    /// <summary>
    /// The shield's position is the owner's position plus followOffset plus animationOffset.
    /// </summary>
    private Vector3 followOffset = Vector3.zero;
    private Vector3 animationOffset = Vector3.zero;

    private ShieldSO shieldSO;
    [SerializeField]
    private int currentHP;
    private Entity owner;

    private CustomPosition customPosition;
    private SpriteRendererGroup spriteRendererGroup;

    /// <summary>
    /// The handler is kept in a field so that UnsubscribeOwner can remove exactly this delegate
    /// from the owner's event.
    /// </summary>
    private Action<Vector3> ownerPositionHandler;
    private CustomPosition ownerCustomPosition;

    private Sequence currentSequence;
    private Tweener offsetTweener;

    private void Awake()
    {
        customPosition = GetComponent<CustomPosition>();
        spriteRendererGroup = GetComponent<SpriteRendererGroup>();
    }

    /// <summary>
    /// Old tweens and the previous owner's subscription are cleared first, so a reused shield stops
    /// following its old owner. An explicit initialHP on a plant is scaled as a percentage, so 50
    /// at a multiplier of 80 gives 40, and then clamped to maxShieldHP. Without initialHP the
    /// shield starts full or empty. A null ShieldSO gives 0 HP and raises no gained event.
    /// </summary>
    public void Init(Entity ownerEntity, ShieldSO so, Entity provider = null, bool startFull = false, int? initialHP = null)
    {
        KillAnimations();
        UnsubscribeOwner();

        owner = ownerEntity;
        shieldSO = so;

        followOffset = (so != null) ? so.followOffset : Vector3.zero;
        animationOffset = Vector3.zero;

        if (owner != null && owner.TryGetComponent<CustomPosition>(out var ownerCP))
        {
            ownerCustomPosition = ownerCP;

            customPosition.Position = ownerCP.Position + followOffset + animationOffset;

            ownerPositionHandler = newPos =>
            {
                customPosition.Position = newPos + followOffset + animationOffset;
            };
            ownerCP.OnPositionChanged += ownerPositionHandler;
        }
        else
        {
            ownerCustomPosition = null;
        }

        var hp0 = initialHP ?? 0;
        if (shieldSO != null)
        {
            if (initialHP.HasValue)
            {
                if (owner.CurrentFaction == Faction.Plant)
                {
                    hp0 = (int)(hp0 * AttributeManager.Instance.GetFloatAttribute("ShieldReceiveMultiplier_Plant") / 100f);
                }
                currentHP = Mathf.Clamp(hp0, 0, shieldSO.maxShieldHP);
                EventHandler.CallShieldGainedEvent(owner, provider, hp0);
            }
            else
            {
                currentHP = startFull ? shieldSO.maxShieldHP : 0;
                EventHandler.CallShieldGainedEvent(owner, provider, currentHP);
            }
        }
        else
        {
            currentHP = 0;
        }

        gameObject.SetActive(true);

        PlaySpawnAnimation();
    }

    /// <summary>
    /// A negative amount is damage and a positive amount is restoration; 0, or a missing ShieldSO,
    /// returns 0 and changes nothing. For damage, HP 30 hit by -50 ends at 0 and returns 20, and
    /// damage equal to the HP also breaks the shield. For restoration, HP 80 with a max of 100
    /// given +30 ends at 100, reports 20 gained and returns 10.
    /// </summary>
    public int ModifyHP(int amount, Entity provider = null)
    {
        if (shieldSO == null || amount == 0)
        {
            return 0;
        }

        if (amount < 0)
        {
            var dmg = -amount;
            if (dmg >= currentHP)
            {
                var overflow = dmg - currentHP;
                currentHP = 0;

                spriteRendererGroup?.TriggerHighlight();
                PlayHitAnimation();

                BreakShield();

                return overflow;
            }
            else
            {
                currentHP -= dmg;

                spriteRendererGroup?.TriggerHighlight();
                PlayHitAnimation();

                return 0;
            }
        }
        else
        {
            if (owner.CurrentFaction == Faction.Plant)
            {
                // Restoration on plant owners is scaled by the same percentage attribute as in
                // Init, before the cap is applied.
                amount = (int)(amount * (AttributeManager.Instance.GetFloatAttribute("ShieldReceiveMultiplier_Plant") / 100f));
            }

            int before = currentHP;
            int target = currentHP + amount;
            currentHP = Mathf.Min(target, shieldSO.maxShieldHP);

            var added = currentHP - before;
            var overflowHealing = (target > shieldSO.maxShieldHP) ? (target - shieldSO.maxShieldHP) : 0;
            if (added > 0)
            {
                EventHandler.CallShieldGainedEvent(owner, provider, added);
                PlayRestoreAnimation();
            }
            return overflowHealing;
        }
    }

    /// <summary>
    /// Returns the part of the damage the shield could not absorb.
    /// </summary>
    public int AbsorbDamage(int damage)
    {
        return ModifyHP(-damage);
    }

    /// <summary>
    /// Any restoration above the cap is discarded.
    /// </summary>
    public void Restore(int amount)
    {
        ModifyHP(amount);
    }

    /// <summary>
    /// Raises the global broken event, then sends OnShieldBroken to the owner's components without
    /// requiring any of them to handle it. After that it starts the tween that returns the shield
    /// to the pool.
    /// </summary>
    private void BreakShield()
    {
        EventHandler.CallShieldBrokenEvent(owner, this);

        owner?.SendMessage("OnShieldBroken", this, SendMessageOptions.DontRequireReceiver);

        PlayBreakAndReturn();
    }

    public int CurrentHP => currentHP;
    public int MaxHP => shieldSO != null ? shieldSO.maxShieldHP : 0;
    public int Priority => shieldSO != null ? shieldSO.priority : 0;
    public ShieldSO ShieldSO => shieldSO;
    public int GetPriority() => Priority;
    public bool IsBroken() => shieldSO == null || currentHP <= 0;

    /// <summary>
    /// Stops any leftover tweens and resets the scale, since KillAnimations only resets the scale
    /// after killing.
    /// </summary>
    public void OnPoolGet()
    {
        KillAnimations();
        animationOffset = Vector3.zero;
        gameObject.SetActive(true);
        transform.localScale = Vector3.one;
    }

    public void OnPoolReturn()
    {
        OnReturnAction();
    }

    public void Return()
    {
        PoolHelper.Return(poolName, gameObject);
    }

    public void OnPoolDestroy()
    {
        KillAnimations();
    }

    public void SetPoolName(string targetPoolName)
    {
        poolName = targetPoolName;
    }

    public bool CanReturn() => true;

    #region Tween

    /// <summary>
    /// The scale starts from zero after the kill, and the shield pops in with an overshoot.
    /// SetUpdate(true) makes the tween use unscaled time, so it still plays while the game is
    /// paused.
    /// </summary>
    private void PlaySpawnAnimation()
    {
        KillAnimations();
        transform.localScale = Vector3.zero;
        currentSequence = DOTween.Sequence()
            .SetUpdate(true)
            .Append(transform.DOScale(Vector3.one, 0.35f).SetEase(Ease.OutBack));

        currentSequence.Play();
    }

    private void PlayRestoreAnimation()
    {
        KillAnimations();
        var seq = DOTween.Sequence().SetUpdate(true)
            .Append(transform.DOPunchScale(Vector3.one * 0.12f, 0.35f, 8, 1f));

        seq.Play();
        currentSequence = seq;
    }

    private void PlayHitAnimation()
    {
    }

    /// <summary>
    /// The shield grows to 1.25× in 0.12s, shrinks to zero in 0.18s, then detaches and returns
    /// itself to its pool.
    /// </summary>
    private void PlayBreakAndReturn()
    {
        KillAnimations();

        var seq = DOTween.Sequence().SetUpdate(true);
        seq.Append(transform.DOScale(Vector3.one * 1.25f, 0.12f).SetEase(Ease.OutCubic));
        seq.Append(transform.DOScale(Vector3.zero, 0.18f).SetEase(Ease.InQuad));

        seq.OnComplete(() =>
        {
            OnReturnAction();
            PoolHelper.Return(poolName, gameObject);
        });

        currentSequence = seq;
        seq.Play();
    }

    /// <summary>
    /// Kills both the tracked sequence and any other tween targeting the transform, then resets the
    /// scale to 1.
    /// </summary>
    private void KillAnimations()
    {
        currentSequence?.Kill();
        currentSequence = null;

        DOTween.Kill(transform, false);
        KillOffsetTween();

        transform.localScale = Vector3.one;
    }

    private void KillOffsetTween()
    {
        if (offsetTweener != null)
        {
            offsetTweener.Kill();
            offsetTweener = null;
        }

        // If an animation offset was in use, the shield snaps back to the owner's position plus
        // followOffset.
        if (animationOffset != Vector3.zero)
        {
            animationOffset = Vector3.zero;

            if (ownerCustomPosition != null)
            {
                customPosition.Position = ownerCustomPosition.Position + followOffset;
            }
        }
    }

    #endregion

    /// <summary>
    /// The owner is unsubscribed before the references are cleared, because UnsubscribeOwner needs
    /// owner and ownerCustomPosition to be non-null.
    /// </summary>
    public void OnReturnAction()
    {
        KillAnimations();
        UnsubscribeOwner();

        animationOffset = Vector3.zero;

        if (ownerCustomPosition != null)
        {
            customPosition.Position = ownerCustomPosition.Position + followOffset;
        }

        owner = null;
        ownerCustomPosition = null;
        shieldSO = null;
        currentHP = 0;
        gameObject.SetActive(false);
        transform.localScale = Vector3.one;
    }

    private void UnsubscribeOwner()
    {
        // All three references are required, so when a shield had no CustomPosition owner there is
        // nothing to remove.
        if (owner != null && ownerCustomPosition != null && ownerPositionHandler != null)
        {
            ownerCustomPosition.OnPositionChanged -= ownerPositionHandler;
            ownerPositionHandler = null;
        }
    }
}
