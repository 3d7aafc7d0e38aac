/*
 * Drives a lobbed shell. Initialize records the explosion parameters, pins the object at its
 * landing point and lifts only the visual child above it. A coroutine then eases the visual down
 * over flyInDuration along flyInCurve. On arrival, OnLanded asks ExplosionEffectManager to explode
 * at the landing point, and the shell goes back to its pool, or is destroyed when no pool name is
 * set. ReturnToPool and both pool callbacks reset the flight flags, and CanReturn reports false
 * while the fall runs.
 */
using UnityEngine;
using System.Collections;

public class GrenadeBullet : MonoBehaviour, IPoolable
{
    [Header("组件引用")]
    [SerializeField] private BulletSO bulletData;
    [SerializeField] private Transform visualTransform;

    [Header("飞行动画配置")]
    [SerializeField] private float flyInDuration = 0.5f;
    [SerializeField] private AnimationCurve flyInCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    /// <summary>
    /// Height above the landing point where the visual starts: landing at (3,1) with 10 starts the
    /// visual at (3,11).
    /// </summary>
    [SerializeField] private float screenOffsetY = 10f;

    private CustomPosition positionSystem;
    private Transform cachedTransform;
    private Faction currentFaction;
    private Vector2 targetPosition;
    private int explosionDamage;
    private EffectType explosionEffectType;
    private bool isInitialized;
    private bool isFlying;
    private Entity damageSourceEntity;
    private DamageCalculator.AttributeOverride attributeOverride;
    private bool isTrueDamage;

    public Faction CurrentFaction => currentFaction;

    private void Awake()
    {
        positionSystem = this.OffsetSystem();
        cachedTransform = transform;

        // Without a child named "Visual", the root itself is animated.
        if (visualTransform == null)
        {
            visualTransform = transform.Find("Visual");
            if (visualTransform == null)
            {
                Debug.LogWarning("[GrenadeBullet] 未找到 Visual 子物体，将使用自身作为视觉物体");
                visualTransform = cachedTransform;
            }
        }
    }

    /// <summary>
    /// Null data logs an error and leaves the shell inactive and unchanged.
    /// </summary>
    public void Initialize(BulletSO data, Faction faction, Vector2 landPosition, int damage, EffectType effectType, Entity sourceEntity = null, DamageCalculator.AttributeOverride attributeOverride = null, bool isTrueDamage = false)
    {
        if (data == null)
        {
            Debug.LogError("[GrenadeBullet] 炮弹数据为空");
            return;
        }

        bulletData = data;
        currentFaction = faction;
        targetPosition = landPosition;
        explosionDamage = damage;
        explosionEffectType = effectType;
        damageSourceEntity = sourceEntity;
        this.attributeOverride = attributeOverride;
        this.isTrueDamage = isTrueDamage;

        positionSystem.Position = landPosition;

        // The lift applies only when the visual is a separate child; a root used as the visual is
        // not moved here.
        if (visualTransform != null && visualTransform != cachedTransform)
        {
            Vector3 startPos = landPosition + Vector2.up * screenOffsetY;
            visualTransform.position = startPos;
        }

        isInitialized = true;
        isFlying = true;

        gameObject.SetActive(true);

        // Activation comes first because Unity cannot start a coroutine on an inactive GameObject.
        StartCoroutine(FlyInAnimation());
    }

    private IEnumerator FlyInAnimation()
    {
        // Without a visual, the shell lands after a single frame.
        if (visualTransform == null)
        {
            yield return null;
            OnLanded();
            yield break;
        }

        Vector3 startPos = visualTransform.position;
        Vector3 endPos = positionSystem.Position;

        float elapsed = 0f;

        // With duration 0.5 and 0.25 s elapsed, t is 0.5 and the default ease curve gives 0.5, so
        // the visual sits halfway down. A duration of zero or less skips the loop entirely.
        while (elapsed < flyInDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / flyInDuration);
            float curveValue = flyInCurve.Evaluate(t);

            visualTransform.position = Vector3.Lerp(startPos, endPos, curveValue);
            yield return null;
        }

        // Places the visual exactly on endPos, whatever the curve returns at t = 1.
        visualTransform.position = endPos;
        // Cleared before OnLanded, so CanReturn is already true when the shell is handed back.
        isFlying = false;

        OnLanded();
    }

    private void OnLanded()
    {
        // Skips the explosion once the shell has been reset.
        if (!isInitialized) return;

        if (ExplosionEffectManager.Instance != null)
        {
            ExplosionEffectManager.Instance.SpawnExplosion(
                explosionEffectType,
                explosionDamage,
                currentFaction,
                targetPosition,
                targetPosition,
                damageSourceEntity,
                attributeOverride,
                isTrueDamage
            );
        }

        ReturnToPool();
    }

    public void ReturnToPool()
    {
        // Flags are cleared and the coroutine stopped before handing over; with no pool name, the
        // object is destroyed instead.
        if (!string.IsNullOrEmpty(bulletData?.attributes.poolName))
        {
            isInitialized = false;
            isFlying = false;
            StopAllCoroutines();
            PoolHelper.Return(bulletData.attributes.poolName, gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void OnPoolGet()
    {
        isInitialized = false;
        isFlying = false;
        isTrueDamage = false;
        damageSourceEntity = null;
        attributeOverride = null;
    }

    public void OnPoolReturn()
    {
        // The coroutine is stopped only if a fall is still in progress.
        if (isFlying)
        {
            StopAllCoroutines();
        }
        isInitialized = false;
        isFlying = false;
        isTrueDamage = false;
        damageSourceEntity = null;
        attributeOverride = null;
    }

    public void OnPoolDestroy() { }

    public bool CanReturn()
    {
        return !isFlying;
    }
}
