/*
 * Drives one pooled sun pickup with DOTween sequences that run on unscaled time, so they keep
 * playing while Time.timeScale is zero. PlayPopAnimation scales the sun in and arcs it sideways.
 * When that finishes, a wait, flash and fade sequence starts, and its end returns the object to
 * its pool. CollectToPosition instead flies the sun to a target and fades it before returning it.
 * The three sequences live in fields so the pool callbacks can kill them, and ReturnToPool
 * restores alpha and scale before handing the object back under the config's pool name.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 阳光对象池对象：运行时状态、移动动画；数值见 SunConfigSO。
/// </summary>
public class Sun : MonoBehaviour, IPoolable
{
    [Header("引用")]
    [SerializeField] private SpriteRendererGroup spriteRendererGroup;

    private SunConfigSO config;
    /// <summary>
    /// Cleared by Initialize and OnPoolGet, and set only when the life sequence finishes;
    /// StartAutoDisappearLifeSequence builds nothing while it is true.
    /// </summary>
    private bool isCollected;
    /// <summary>
    /// Each running tween chain is held so it can be killed; DOTween's Kill does not fire
    /// OnComplete, so a killed sequence never reaches ReturnToPool.
    /// </summary>
    private Sequence collectSequence;
    private Sequence popSequence;
    private Sequence lifeSequence;

    [Header("移动动画")]
    [SerializeField] private float collectMoveDuration = Settings.sunCollectMoveDuration;
    [SerializeField] private Ease startEase = Ease.InQuad;
    [SerializeField] private Ease middleEase = Ease.Linear;
    [SerializeField] private Ease endEase = Ease.OutQuad;
    /// <summary>
    /// Fractions of the collect path spent in the eased start and end segments; Range limits only
    /// the inspector, and CollectToPosition rescales them if their sum reaches 0.95.
    /// </summary>
    [SerializeField, Range(0f, 0.4f)] private float startSlowRatio = 0.15f;
    [SerializeField, Range(0f, 0.4f)] private float endSlowRatio = 0.15f;

    [Header("生成动画参数")]
    [SerializeField] private float popDuration = Settings.sunPopDuration;
    [SerializeField] private float popMinHorizontal = 0.5f;
    [SerializeField] private float popMaxHorizontal = 1.2f;
    [SerializeField] private float popApexHeight = 1f;
    [SerializeField] private float scaleOvershoot = 1.15f;
    [SerializeField] private Ease scaleEase = Ease.OutBack;
    [SerializeField] private Ease moveEase = Ease.Linear;

    [Header("自动消失面板")]
    [SerializeField] private float autoDisappearDelay = Settings.sunDisappearTime;
    [SerializeField] private float flashDuration = Settings.sunFlashDuration;
    [SerializeField] private float flashInterval = Settings.sunFlashInterval;
    [SerializeField] private float finalFadeOutDuration = Settings.sunFinalFadeDuration;

    /// <summary>读取生成时绑定的阳光配置。</summary>
    public SunConfigSO Config => config;

    private void Awake()
    {
        // Falls back to a SpriteRendererGroup on the same object; with none, fades are skipped or
        // replaced by plain waits of the same length.
        if (spriteRendererGroup == null)
        {
            spriteRendererGroup = GetComponent<SpriteRendererGroup>();
        }
    }

    private void KillSequence(ref Sequence seq)
    {
        if (seq != null)
        {
            seq.Kill();
            seq = null;
        }
    }

    private void KillAllSequences()
    {
        KillSequence(ref collectSequence);
        KillSequence(ref popSequence);
        KillSequence(ref lifeSequence);
    }

    public void Initialize(SunConfigSO sunConfig)
    {
        if (sunConfig == null)
        {
            Debug.LogError("[Sun] 初始化失败：sunConfig 为 null");
            return;
        }

        config = sunConfig;
        isCollected = false;
    }

    private void CollectToPosition(Vector3 targetPosition)
    {
        if (config == null)
        {
            return;
        }

        KillSequence(ref collectSequence);

        Vector3 startPos = transform.position;
        // A target already at the start position returns the sun at once instead of building
        // zero-length tweens.
        if (Vector3.Distance(startPos, targetPosition) <= Mathf.Epsilon)
        {
            ReturnToPool();
            return;
        }

        float startRatio = Mathf.Clamp01(startSlowRatio);
        float endRatio = Mathf.Clamp01(endSlowRatio);
        // Keeps the linear middle segment at 5% or more of the path: ratios 0.6 and 0.4 sum to 1.0
        // and are scaled to 0.57 and 0.38.
        if (startRatio + endRatio >= 0.95f)
        {
            float scale = startRatio + endRatio;
            startRatio = startRatio / scale * 0.95f;
            endRatio = endRatio / scale * 0.95f;
        }

        Vector3 start1 = Vector3.Lerp(startPos, targetPosition, startRatio);
        Vector3 end1 = Vector3.Lerp(startPos, targetPosition, 1f - endRatio);
        // Durations follow the ratios, each at least 0.01: with a duration of 1 and ratios 0.15
        // and 0.15, the three segments last 0.15, 0.7 and 0.15.
        float dur1 = collectMoveDuration * Mathf.Max(0.01f, startRatio);
        float dur2 = collectMoveDuration * Mathf.Max(0.01f, endRatio);
        float dur0 = Mathf.Max(0.01f, collectMoveDuration - dur1 - dur2);

        collectSequence = DOTween.Sequence().SetUpdate(true);
        collectSequence.Append(transform.DOMove(start1, dur1).SetEase(startEase)).SetUpdate(true);
        collectSequence.Append(transform.DOMove(end1, dur0).SetEase(middleEase)).SetUpdate(true);
        collectSequence.Append(transform.DOMove(targetPosition, dur2).SetEase(endEase)).SetUpdate(true);

        if (spriteRendererGroup != null)
        {
            // The fade is appended after the last move, so the whole collect takes 1.3 times
            // collectMoveDuration.
            float fadeDuration = collectMoveDuration * 0.3f;
            collectSequence.Append(spriteRendererGroup.DOFade(0f, fadeDuration)).SetUpdate(true);
        }

        collectSequence.OnComplete(() =>
        {
            ReturnToPool();
        });
    }

    public void DestroyImmediate()
    {
        // Killing first stops any pending OnComplete handler from calling ReturnToPool again
        // later.
        KillAllSequences();
        ReturnToPool();
    }

    public void OnPoolGet()
    {
        isCollected = false;
        
        if (spriteRendererGroup != null)
        {
            // Restores full opacity in case the object was pooled mid-fade; scale is left to
            // PlayPopAnimation, which starts from zero.
            spriteRendererGroup.SetAlpha(1f);
        }
    }

    public void OnPoolReturn()
    {
        KillAllSequences();
    }

    public void OnPoolDestroy()
    {
        KillAllSequences();
    }

    public bool CanReturn()
    {
        return true;
    }

    /// <summary>
    /// The arc starts from the current transform.position, so the caller sets the position first,
    /// as SunManager.CreateSun does.
    /// </summary>
    public void PlayPopAnimation(Vector2 position)
    {
        KillSequence(ref popSequence);

        Vector3 startPos = transform.position;
        // Picks left or right with equal odds, then a distance between popMinHorizontal and
        // popMaxHorizontal, e.g. 0.5 to 1.2 units.
        float side = Random.value < 0.5f ? -1f : 1f;
        float horizontalDistance = Random.Range(popMinHorizontal, popMaxHorizontal) * side;
        Vector3 endPos = startPos + new Vector3(horizontalDistance, 0f, 0f);

        transform.localScale = Vector3.zero;
        transform.position = startPos;
        
        popSequence = DOTween.Sequence().SetUpdate(true);

        // Scale rises from 0 to scaleOvershoot in 45% of popDuration, then settles to 1 in 15%, so
        // scaling ends at 60% of popDuration.
        popSequence.Append(
            DOTween.To(
                    () => 0f,
                    x => transform.localScale = Vector3.one * x,
                    scaleOvershoot,
                    popDuration * 0.45f)
                .SetEase(scaleEase)
        ).SetUpdate(true);

        popSequence.Append(
            DOTween.To(
                    () => transform.localScale.x,
                    x => transform.localScale = Vector3.one * x,
                    1f,
                    popDuration * 0.15f)
                .SetEase(Ease.OutQuad)
        ).SetUpdate(true);

        float t = 0f;
        var moveTween = DOTween.To(
                () => t,
                x => t = x,
                1f,
                popDuration)
            .SetEase(moveEase)
            .OnUpdate(() =>
            {
                var pos = Vector3.Lerp(startPos, endPos, t);
                // A parabola that peaks at t=0.5: with popApexHeight 1 the height is 0.75 at
                // t=0.25, 1 at t=0.5 and 0 at both ends, so the sun lands at its start height.
                var height = 4f * popApexHeight * t * (1f - t);
                transform.position = pos + Vector3.up * height;
            })
            .SetUpdate(true);

        // Inserted at time 0 so the arc runs alongside the scale steps and sets the sequence
        // length to popDuration.
        popSequence.Insert(0f, moveTween);

        popSequence.OnComplete(() =>
        {
            popSequence = null;
            
            StartAutoDisappearLifeSequence();
        });
    }

    private void StartAutoDisappearLifeSequence()
    {
        KillSequence(ref lifeSequence);

        if (isCollected)
        {
            return;
        }

        // The flash time is carved out of the total delay: a delay of 10 and a flash of 3 give 7
        // seconds of plain waiting; a flash longer than the delay leaves no wait.
        float waitTime = Mathf.Max(0f, autoDisappearDelay - flashDuration);

        float interval = flashInterval > 0f ? flashInterval : Settings.sunFlashInterval;
        // Each loop fades out and back in, taking 2*interval: a flash of 2 with an interval of
        // 0.25 gives 4 loops; at least one loop always runs, even if it overruns flashDuration.
        int loopCount = Mathf.Max(1, Mathf.FloorToInt(flashDuration / (interval * 2f)));

        lifeSequence = DOTween.Sequence().SetUpdate(true);
        lifeSequence.AppendInterval(waitTime);

        if (spriteRendererGroup != null)
        {
            Sequence flashSequence = DOTween.Sequence().SetUpdate(true);
            for (int i = 0; i < loopCount; i++)
            {
                flashSequence.Append(
                    spriteRendererGroup.DOFade(0f, interval).SetEase(Ease.Linear)
                ).SetUpdate(true);
                flashSequence.Append(
                    spriteRendererGroup.DOFade(1f, interval).SetEase(Ease.Linear)
                ).SetUpdate(true);
            }

            lifeSequence.Append(flashSequence);
        }
        else
        {
            lifeSequence.AppendInterval(flashDuration);
        }

        if (spriteRendererGroup != null)
        {
            lifeSequence.Append(
                spriteRendererGroup.DOFade(0f, finalFadeOutDuration).SetEase(Ease.InQuad)
            ).SetUpdate(true);
        }
        else
        {
            lifeSequence.AppendInterval(finalFadeOutDuration);
        }

        lifeSequence.OnComplete(() =>
        {
            lifeSequence = null;
            
            // Marked collected before returning, so a stray StartAutoDisappearLifeSequence call
            // does nothing until the next Initialize or OnPoolGet.
            isCollected = true;
            
            ReturnToPool();
        });
    }

    private void ReturnToPool()
    {
        // 重置透明度和缩放（防止对象池复用时状态不正确）
        if (spriteRendererGroup != null)
        {
            spriteRendererGroup.SetAlpha(1f);
        }

        transform.localScale = Vector3.one;

        if (config != null)
        {
            PoolHelper.Return(config.poolName, gameObject);
        }
        else
        {
            // Without a config there is no pool name, so the object is only deactivated.
            gameObject.SetActive(false);
        }
    }
}
