/*
 * Drives colour, alpha, highlight, ghost and "create sun" shader values for every renderer under
 * this GameObject, in play mode only. CacheRenderers walks the hierarchy and records each
 * renderer's starting colour or skeleton alpha. Property setters only raise dirty flags, and
 * Update pushes at most one batch per flag each frame. Sprites and Spine skeletons get their
 * colour or alpha written directly, while other renderers get a _Color override through a shared
 * MaterialPropertyBlock. DOTween sequences animate these values and target this component, so
 * DOTween.Kill(this) stops them all.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Spine.Unity; // 确保引用了 Spine Unity 库
using System;

[ExecuteAlways]
[DisallowMultipleComponent]
public class SpriteRendererGroup : MonoBehaviour
{
    [Header("层级控制")]
    [Tooltip("如果勾选，父级的 SpriteRendererGroup 将不会控制此物体及其子物体")]
    [SerializeField] private bool ignoreParentGroup = false;
    [Header("透明度设置")]
    [Range(0f, 1f)]
    [SerializeField] private float alpha = 1f;
    /// <summary>
    /// When true, the group alpha scales each renderer's recorded alpha. When false, it replaces
    /// that alpha outright.
    /// </summary>
    [SerializeField] private bool multiplyOriginalAlpha = true;
    /// <summary>
    /// When false, children whose own active flag is off are not collected, and neither is anything
    /// below them.
    /// </summary>
    [SerializeField] private bool includeInactive = true;
    [SerializeField] private bool restoreOnDisableOrDestroy = true;

    [Header("虚影效果")]
    [SerializeField] private bool isGhostMode = false;

    [Header("高光")]
    [Tooltip("当前高光值（最小 1），会被 HighlightMax 限制上界")]
    [Min(1)][SerializeField] private float highlight = 1f;
    
    [Tooltip("可设置的高亮最大值，默认为 3")]
    [Min(1)][SerializeField] private float highlightMaxIntensity = 3f;

    /// <summary>
    /// Each visited transform lands in at most one of these three lists, chosen in
    /// CollectRecursive.
    /// </summary>
    private List<SpriteRenderer> cachedSpriteRenderers = new List<SpriteRenderer>();
    private List<Renderer> cachedOtherRenderers = new List<Renderer>();
    private List<SkeletonRenderer> cachedSpineRenderers = new List<SkeletonRenderer>();
    /// <summary>
    /// Holds the material _Color of plain renderers and of sprite renderers. RestoreColors writes
    /// every entry back as a property block.
    /// </summary>
    private Dictionary<Renderer, Color> originalColors = new Dictionary<Renderer, Color>();
    private Dictionary<SpriteRenderer, Color> originalSpriteColors = new Dictionary<SpriteRenderer, Color>();
    private Dictionary<SkeletonRenderer, float> originalSkeletonAlpha = new Dictionary<SkeletonRenderer, float>();

    /// <summary>
    /// Set by setters, OnValidate and re-caching. Cleared by Update after the matching value is
    /// applied, so several changes in one frame cost one pass.
    /// </summary>
    private bool alphaDirty, highlightDirty, ghostModeDirty;
    private bool wasPlayingLastFrame;

    private Tween currentHighlightTween;
    private Sequence currentCreateSunSequence;
    private float highlightTriggerProgress = 0f;
    /// <summary>
    /// One scratch block reused for every renderer. Each write first reads the renderer's current
    /// block, so other properties already on it survive.
    /// </summary>
    private MaterialPropertyBlock mpb;

    public float Alpha
    {
        get => alpha;
        set
        {
            float clampedAlpha = Mathf.Clamp01(value);
            // Only a real change marks the value dirty. The visual result appears at the next
            // play-mode Update, not here.
            if (!Mathf.Approximately(alpha, clampedAlpha)) { alpha = clampedAlpha; alphaDirty = true; }
        }
    }
    public bool MultiplyOriginalAlpha
    {
        get => multiplyOriginalAlpha;
        set
        {
            if (multiplyOriginalAlpha != value) { multiplyOriginalAlpha = value; alphaDirty = true; }
        }
    }

    // 当前高光值（会被 highlightMaxIntensity 限制）
    public float Highlight
    {
        get => highlight;
        set
        {
            // clamp to [1, HighlightMax]
            float clamped = Mathf.Clamp(value, 1f, Mathf.Max(1f, highlightMaxIntensity));
            if (!Mathf.Approximately(highlight, clamped)) { highlight = clamped; highlightDirty = true; }
        }
    }

    // 公开的最大高光值 getter/setter（会在设置后钳制 current highlight）
    public float HighlightMax
    {
        get => highlightMaxIntensity;
        set
        {
            float v = Mathf.Max(1f, value);
            if (!Mathf.Approximately(highlightMaxIntensity, v))
            {
                highlightMaxIntensity = v;
                // Lowering the max from 3 to 2 while highlight is 2.5 pulls highlight down to 2.
                if (highlight > highlightMaxIntensity)
                {
                    highlight = highlightMaxIntensity;
                }
                highlightDirty = true;
            }
        }
    }

    public bool IsGhostMode
    {
        get => isGhostMode;
        set
        {
            if (isGhostMode != value) { isGhostMode = value; ghostModeDirty = true; }
        }
    }

    private void OnEnable()
    {
        // Initialize records the current colours as originals. With restore enabled, those are
        // written back, re-recorded as the new baseline, and group alpha resets to 1 for the next
        // Update.
        wasPlayingLastFrame = Application.isPlaying;
        if (Application.isPlaying) { Initialize(); }
        if (Application.isPlaying && restoreOnDisableOrDestroy) { RestoreColors(); ResetOriginalColors(); alpha = 1.0f; alphaDirty = true; }
    }

    private void OnDisable()
    {
        // Writes the recorded state back, then records the current state again as the baseline.
        // Alpha is reset to 1 and marked dirty, so the next Update re-applies it.
        if (Application.isPlaying && restoreOnDisableOrDestroy) { RestoreColors(); ResetOriginalColors(); alpha = 1.0f; alphaDirty = true; }
    }

    private void OnDestroy()
    {
        // Runs before the restore, so no running tween writes values after the colours are put
        // back.
        KillAllTweens();
        if (Application.isPlaying && restoreOnDisableOrDestroy) { RestoreColors(); }
    }

    private void OnValidate()
    {
        // 保证 limits 合法，然后让 inspector 显示钳制后的值
        if (highlightMaxIntensity < 1f) highlightMaxIntensity = 1f;
        if (highlight < 1f) highlight = 1f;
        if (highlight > highlightMaxIntensity) highlight = highlightMaxIntensity;

        // Marking everything dirty only matters in play mode, because Update returns early
        // otherwise.
        highlightDirty = true; alphaDirty = true; ghostModeDirty = true;
    }

    private void OnTransformChildrenChanged()
    {
        if (Application.isPlaying) { RefreshRenderers(); }
    }

    private void Update()
    {
        if (!Application.isPlaying) return;

        // On a change of play state, the renderers are re-cached and this frame is skipped. The
        // flags set by Initialize make the next frame apply everything.
        if (wasPlayingLastFrame != Application.isPlaying)
        {
            wasPlayingLastFrame = Application.isPlaying;
            Initialize(); return;
        }

        if (alphaDirty) { UpdateAlpha(); alphaDirty = false; }
        if (highlightDirty) { ApplyFloatPropertyToAll("_Highlight", highlight); highlightDirty = false; }
        if (ghostModeDirty) { ApplyFloatPropertyToAll("_EnableGhost", isGhostMode ? 1f : 0f); ghostModeDirty = false; }
    }

    private void Initialize()
    {
        if (mpb == null) { mpb = new MaterialPropertyBlock(); }
        CacheRenderers();
        alphaDirty = highlightDirty = ghostModeDirty = true;
    }

    public void RefreshRenderers()
    {
        if (!Application.isPlaying) return;
        CacheRenderers();
        alphaDirty = highlightDirty = ghostModeDirty = true;
    }

    /// <summary>
    /// Lists are rebuilt from scratch, but the originals dictionaries keep existing entries.
    /// Re-caching therefore keeps the first recorded colour of a renderer and only records
    /// newcomers.
    /// </summary>
    private void CacheRenderers()
    {
        if (!Application.isPlaying) return;

        cachedSpriteRenderers.Clear();
        cachedOtherRenderers.Clear();
        cachedSpineRenderers.Clear();

        CollectRecursive(transform);
        CleanupDictionaries();
        RecordOriginalStates();
    }

    private void CollectRecursive(Transform current)
    {
        // 层级控制检查
        // 如果当前不是根节点，并且当前节点上有 SpriteRendererGroup 并且设置了 ignoreParentGroup = true
        if (current != transform)
        {
            var selfGroup = current.GetComponent<SpriteRendererGroup>();
            if (selfGroup != null && selfGroup.ignoreParentGroup)
            {
                return; // 跳过此节点及其子节点
            }
        }

        var sr = current.GetComponent<SpriteRenderer>();
        var sk = current.GetComponent<SkeletonRenderer>();
        var r = current.GetComponent<Renderer>();

        // A SpriteRenderer is also a Renderer, and a SkeletonRenderer's mesh is drawn by a
        // Renderer on the same object. The else-if order stops either from also landing in the
        // general list.
        if (sr != null) { cachedSpriteRenderers.Add(sr); }
        else if (sk != null) { cachedSpineRenderers.Add(sk); }
        else if (r != null) { cachedOtherRenderers.Add(r); }

        for (int i = 0; i < current.childCount; i++)
        {
            Transform child = current.GetChild(i);
            // activeSelf is tested, not activeInHierarchy, so the choice depends only on each
            // child's own flag.
            if (includeInactive || child.gameObject.activeSelf)
            {
                CollectRecursive(child);
            }
        }
    }

    private void RecordOriginalStates()
    {
        foreach (var sr in cachedSpriteRenderers)
        {
            if (sr == null) continue;
            // Existing keys are left alone, so a later call cannot overwrite the baseline with an
            // already faded colour.
            if (!originalSpriteColors.ContainsKey(sr)) { originalSpriteColors[sr] = sr.color; }
            // Sprite renderers are also stored here with their material colour, so RestoreColors
            // writes that _Color property block on them as well as resetting sprite colour.
            if (!originalColors.ContainsKey(sr)) { originalColors[sr] = (sr.sharedMaterial != null && sr.sharedMaterial.HasProperty("_Color")) ? sr.sharedMaterial.color : Color.white; }
        }

        foreach (var renderer in cachedOtherRenderers)
        {
            if (renderer == null) continue;
            if (!originalColors.ContainsKey(renderer))
            {
                Material mat = renderer.sharedMaterial;
                Color originalColor = (mat != null && mat.HasProperty("_Color")) ? mat.color : Color.white;
                originalColors[renderer] = originalColor;
            }
        }

        foreach (var spine in cachedSpineRenderers)
        {
            if (spine == null) continue;
            if (!originalSkeletonAlpha.ContainsKey(spine))
            {
                // A failure reading the skeleton falls back to full opacity instead of aborting
                // the whole recording pass.
                try { originalSkeletonAlpha[spine] = spine.Skeleton != null ? spine.Skeleton.A : 1.0f; }
                catch { originalSkeletonAlpha[spine] = 1.0f; }
            }
        }
    }

    private void CleanupDictionaries()
    {
        // Drops entries whose renderer has been destroyed, so the dictionaries do not grow as
        // children come and go.
        originalColors.RemoveNullKeys();
        originalSpriteColors.RemoveNullKeys();
        originalSkeletonAlpha.RemoveNullKeys();
    }

    private void UpdateAlpha()
    {
        if (!Application.isPlaying) return;

        foreach (var sr in cachedSpriteRenderers)
        {
            if (sr == null) continue;
            Color originalBase = originalSpriteColors.TryGetValue(sr, out var o) ? o : sr.color;
            // For example, an original alpha of 0.8 with group alpha 0.5 gives 0.4 when
            // multiplying, and 0.5 when not.
            float targetAlpha = Mathf.Clamp01(multiplyOriginalAlpha ? (originalBase.a * alpha) : alpha);
            sr.color = new Color(originalBase.r, originalBase.g, originalBase.b, targetAlpha);
        }

        foreach (var r in cachedOtherRenderers)
        {
            if (r == null) continue;
            // A renderer missing from the originals falls back to opaque white.
            Color originalBase = originalColors.TryGetValue(r, out var o) ? o : Color.white;
            float targetAlpha = Mathf.Clamp01(multiplyOriginalAlpha ? (originalBase.a * alpha) : alpha);
            r.GetPropertyBlock(mpb);
            mpb.SetColor("_Color", new Color(originalBase.r, originalBase.g, originalBase.b, targetAlpha));
            // The shared material is left untouched, so other renderers using the same material
            // are not affected.
            r.SetPropertyBlock(mpb);
        }

        foreach (var sr in cachedSpineRenderers)
        {
            if (sr == null || sr.Skeleton == null) continue;
            float originalAlpha = originalSkeletonAlpha.TryGetValue(sr, out var a) ? a : sr.Skeleton.A;
            // Spine alpha is set on the skeleton itself, not through a property block.
            sr.Skeleton.A = Mathf.Clamp01(multiplyOriginalAlpha ? (originalAlpha * alpha) : alpha);
        }
    }

    public void RestoreColors()
    {
        if (!Application.isPlaying) return;

        // Walks the recorded dictionaries rather than the cached lists, so renderers recorded
        // earlier but no longer cached are restored too.
        foreach (var kvp in originalSpriteColors) { if (kvp.Key != null) kvp.Key.color = kvp.Value; }
        foreach (var kvp in originalColors)
        {
            if (kvp.Key == null) continue;
            kvp.Key.GetPropertyBlock(mpb);
            mpb.SetColor("_Color", kvp.Value);
            kvp.Key.SetPropertyBlock(mpb);
        }
        foreach (var kvp in originalSkeletonAlpha) { if (kvp.Key != null && kvp.Key.Skeleton != null) kvp.Key.Skeleton.A = kvp.Value; }

        // Also resets the highlight, ghost and create-sun shader values to their neutral settings.
        ApplyFloatPropertyToAll("_Highlight", 1.0f);
        ApplyFloatPropertyToAll("_EnableGhost", 0f);
        ApplyFloatPropertyToAll("_CreateSunProgress", 0.0f);
    }

    public void ResetOriginalColors()
    {
        if (!Application.isPlaying) return;
        // Clearing first makes the current on-screen state the new baseline for later alpha
        // changes.
        originalSpriteColors.Clear(); originalColors.Clear(); originalSkeletonAlpha.Clear();
        RecordOriginalStates();
    }

    private void ApplyFloatPropertyToAll(string propertyName, float value)
    {
        if (!Application.isPlaying) return;
        if (mpb == null) mpb = new MaterialPropertyBlock();

        foreach (var sr in cachedSpriteRenderers)
        {
            if (sr == null) continue;
            sr.GetPropertyBlock(mpb);
            mpb.SetFloat(propertyName, value);
            sr.SetPropertyBlock(mpb);
        }

        foreach (var r in cachedOtherRenderers)
        {
            if (r == null) continue;
            r.GetPropertyBlock(mpb);
            mpb.SetFloat(propertyName, value);
            r.SetPropertyBlock(mpb);
        }

        foreach (var spine in cachedSpineRenderers)
        {
            if (spine == null) continue;
            // A Spine object receives the value through the MeshRenderer on its own GameObject. If
            // there is none, it gets nothing.
            MeshRenderer meshRenderer = spine.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                meshRenderer.GetPropertyBlock(mpb);
                mpb.SetFloat(propertyName, value);
                meshRenderer.SetPropertyBlock(mpb);
            }
        }
    }

    public void CreateSunFade(Action onMiddle = null, Action onComplete = null)
    {
        // The sequence runs for 1 second in total: 0.5 s rising to 1, then onMiddle, then 0.5 s
        // falling to 0. SetUpdate(true) makes it ignore Time.timeScale.
        if (!Application.isPlaying) return;

        // Calling again restarts from 0. A killed sequence does not run its OnComplete, so the
        // earlier onComplete is never invoked.
        KillCreateSun();

        // 配置参数
        float growDuration = 0.5f;   // 膨胀时间

        // 构建动画序列
        currentCreateSunSequence = DOTween.Sequence().SetUpdate(true);

        // 第一阶段：从 0.0 -> 1.0
        currentCreateSunSequence.Append(
            DOTween.To(() => 0.0f, v => { ApplyFloatPropertyToAll("_CreateSunProgress", v); }, 1.0f, growDuration)
                .SetEase(Ease.InOutQuad)
        );

        // 插入回调：此时 Progress 是 1.0
        currentCreateSunSequence.AppendCallback(() =>
        {
            // 通知外部该切换 UI 了
            onMiddle?.Invoke();
        });

        // 第二阶段：从 1.0 -> 0.0
        currentCreateSunSequence.Append(
            DOTween.To(() => 1.0f, v => { ApplyFloatPropertyToAll("_CreateSunProgress", v); }, 0.0f, growDuration)
                .SetEase(Ease.InOutQuad)
        );

        currentCreateSunSequence.OnComplete(() =>
        {
            currentCreateSunSequence = null;
            // 确保最后归零
            ApplyFloatPropertyToAll("_CreateSunProgress", 0f);
            onComplete?.Invoke();
        });

        // Targeting this lets DOTween.Kill(this), used by FadeOutToZero and KillAllTweens, stop it
        // too.
        currentCreateSunSequence.SetTarget(this);
    }

    public void StopCreateSunFade()
    {
        KillCreateSun(); ApplyFloatPropertyToAll("_CreateSunProgress", 0f);
    }

    private void KillCreateSun()
    {
        if (currentCreateSunSequence != null && currentCreateSunSequence.IsActive()) { currentCreateSunSequence.Kill(); }
        currentCreateSunSequence = null;
    }

    // 播放动画，使用全局配置的时长
    public void TriggerHighlight()
    {
        if (!Application.isPlaying) return;

        // 获取全局设定时长
        float totalDuration = Settings.TriggerHighlightDuration;

        // Killing the old sequence does not reset highlightTriggerProgress. The new rise starts
        // from wherever the previous one stopped, instead of jumping back to 1.
        if (currentHighlightTween != null && currentHighlightTween.IsActive())
        {
            currentHighlightTween.Kill();
        }

        // 计算各阶段时间
        float inDuration = totalDuration * 0.8f;
        float holdDuration = totalDuration;
        float outDuration = totalDuration * 0.8f;

        var seq = DOTween.Sequence().SetUpdate(true);

        seq.Append(DOTween.To(() => highlightTriggerProgress, v =>
        {
            highlightTriggerProgress = v;
            // Progress maps linearly onto the highlight range. For example, v = 0.5 with a max of
            // 3 gives highlight 2.
            Highlight = Mathf.Lerp(1.0f, highlightMaxIntensity, v);
        }, 1.0f, Mathf.Max(0.0001f, inDuration)).SetEase(Ease.OutQuad));

        seq.AppendInterval(Mathf.Max(0f, holdDuration));

        seq.Append(DOTween.To(() => highlightTriggerProgress, v =>
        {
            highlightTriggerProgress = v;
            Highlight = Mathf.Lerp(1.0f, highlightMaxIntensity, v);
        }, 0.0f, Mathf.Max(0.0001f, outDuration)).SetEase(Ease.InQuad));

        seq.OnComplete(() =>
        {
            currentHighlightTween = null;
            highlightTriggerProgress = 0f;
            Highlight = 1.0f;
        });

        seq.SetTarget(this);
        currentHighlightTween = seq;
    }

    public void StopHighlightTrigger()
    {
        // The tween is killed without completing, so the state its OnComplete would set is set
        // here instead.
        if (currentHighlightTween != null && currentHighlightTween.IsActive())
        {
            currentHighlightTween.Kill();
        }
        highlightTriggerProgress = 0f;
        Highlight = 1.0f;
    }

    public Tween FadeOutToZero(float duration, float delay = 0f, bool disableOnComplete = false, Action onComplete = null)
    {
        if (!Application.isPlaying) return null;
        // This kills every tween targeting this component, including running highlight and
        // create-sun sequences, not just earlier fades.
        DOTween.Kill(this, false);
        Tween t = DOFade(0f, duration);
        if (delay > 0f) { t.SetDelay(delay); }
        // Disabling the object triggers OnDisable, which restores the recorded colours when
        // restoreOnDisableOrDestroy is set.
        t.OnComplete(() => { onComplete?.Invoke(); if (disableOnComplete) gameObject.SetActive(false); });
        return t;
    }

    public Tween DOFade(float targetAlpha, float duration)
    {
        if (!Application.isPlaying) return null;
        // The getter reads the field, while the setter goes through Alpha so each step is clamped
        // and marked dirty. Update applies it on the next frame.
        return DOTween.To(() => alpha, v => { Alpha = v; }, targetAlpha, duration).SetTarget(this).SetUpdate(true);
    }
    
    public void SetAlpha(float value, bool animate = false, float duration = 0.3f)
    {
        // On the animated path, the returned tween is discarded. Only DOTween.Kill(this) can stop
        // it later.
        if (animate) { DOFade(value, duration); return; } Alpha = value;
    }
    
    /// <summary>
    /// Counts cached entries, which can include renderers destroyed since the last cache.
    /// </summary>
    public int GetRendererCount() => cachedSpriteRenderers.Count + cachedOtherRenderers.Count + cachedSpineRenderers.Count;
    
    private void KillAllTweens()
    {
        // The highlight tween is killed explicitly as well, and DOTween.Kill(this, false) stops
        // any remaining fades without completing them.
        if (currentHighlightTween != null) currentHighlightTween.Kill();
        KillCreateSun();
        DOTween.Kill(this, false);
    }

    public void EnterGhostMode() => IsGhostMode = true;
    public void ExitGhostMode() => IsGhostMode = false;
}

public static class DictionaryExtensions
{
    /// <summary>
    /// Unity's overloaded equality treats destroyed objects as null. Keys are gathered first and
    /// removed afterwards, because removing during enumeration of a Dictionary throws.
    /// </summary>
    public static void RemoveNullKeys<TKey, TValue>(this Dictionary<TKey, TValue> dict) where TKey : UnityEngine.Object
    {
        var nullKeys = new List<TKey>();
        foreach (var key in dict.Keys) { if (key == null) nullKeys.Add(key); }
        foreach (var key in nullKeys) { dict.Remove(key); }
    }
}
