/*
 * Builds a hex-grid navigation map inside a ScrollRect from a SceneNaviWorldConfig, animates it,
 * and moves a pigeon icon between cells. The scene lifecycle callbacks drive the flow.
 * OnSceneLoaded generates cells, lines and the pigeon, then blocks interaction. OnSceneReady plays
 * either the full first-entry intro or an instant re-entry reveal. A cell click selects a target,
 * the confirm button starts a shrink, teleport and grow move that consumes steps, and arrival is
 * reported before the navigation scene asks to unload. The isPlayingAnimation and isMoving flags
 * gate input throughout, and every tween runs on unscaled time through SetUpdate(true).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class SceneNaviUIManager : MonoBehaviour, ISceneLifecycle
{
    [Header("UI容器")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private RectTransform contentContainer;
    
    [Header("预制体")]
    [SerializeField] private GameObject cellUIPrefab;
    [SerializeField] private GameObject connectionLinePrefab;
    
    [Header("鸽子图标")]
    [SerializeField] private GameObject pigeonIcon;
    [SerializeField] private RectTransform pigeonIconRect;
    
    [Header("六边形布局配置")]
    [SerializeField] private float hexWidth = 220f;
    [SerializeField] private float hexHeight = 220f;
    /// <summary>
    /// Distances fed to AxialToPixel: one q step moves 250 right, and one r step moves 216 down and
    /// 125 right, which gives the staggered hex rows.
    /// </summary>
    [SerializeField] private float hexHorizontalSpacing = 250f;
    [SerializeField] private float hexVerticalSpacing = 216f;
    
    [Header("连接线配置")]
    [SerializeField] private Color connectionLineColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    /// <summary>
    /// Becomes the line rect's height (sizeDelta.y), while the x size carries the line's length.
    /// </summary>
    [SerializeField] private float connectionLineWidth = 3f;
    
    [Header("滚动配置")]
    [SerializeField] private float scrollDuration = 0.3f;
    [SerializeField] private Ease scrollEase = Ease.OutQuad;
    
    [Header("确认按钮")]
    [SerializeField] private Button confirmButton;
    [SerializeField] private CanvasGroup confirmButtonCanvasGroup;

    [Header("移动动画配置")]
    [SerializeField] private float moveDuration = 0.8f;
    [SerializeField] private float shrinkDuration = 0.3f;
    [SerializeField] private float expandDuration = 0.3f;
    [SerializeField] private Ease shrinkEase = Ease.InBack;
    [SerializeField] private Ease expandEase = Ease.OutBack;
    [Header("Intro 总体参数")]
    [SerializeField] private float introStagger = 0.06f;
    [SerializeField] private float introLineDuration = 0.5f;
    [SerializeField] private Ease introLineEase = Ease.OutCubic;
    /// <summary>
    /// Extra wait added on top of the longer of the cell stagger and the line stretch before the
    /// pigeon scales in.
    /// </summary>
    [SerializeField] private float introTotalDelayBeforePigeon = 0.1f;
    [SerializeField] private float pigeonIntroScale = 1f;
    [SerializeField] private float pigeonIntroDuration = 0.45f;
    [Header("主画布")]
    [SerializeField] private CanvasGroup canvasGroup;
    
    [Header("步数UI")]
    [SerializeField] private TMP_Text TMPText_StepCountNumber;
    [SerializeField] private RectTransform Img_StepCountdownBG;
    [SerializeField] private float stepCountAnimDuration = 0.5f;
    [SerializeField] private float stepBGRotateDuration = 0.3f;
    [SerializeField] private float stepBGRotateAngle = 360f;
    [SerializeField] private Color stepCountNormalColor = new Color(0.64f, 0.57f, 0.4f);
    [SerializeField] private Color stepCountNegativeColor = Color.red;
    
    [Header("位面提示UI")]
    [SerializeField] private CanvasGroup planePromptCanvasGroup;
    [SerializeField] private TMP_Text TMPText_PlaneName;
    [SerializeField] private float planePromptFadeInDuration = 0.8f;
    [SerializeField] private float planePromptDisplayDuration = 2f;
    [SerializeField] private float planePromptFadeOutDuration = 0.6f;
    [SerializeField] private Ease planePromptFadeEase = Ease.OutCubic;
    
    [Header("出生区域进入动画配置")]
    [SerializeField] private float spawnAnimationDelay = 0.5f;
    [SerializeField] private float spawnZoomDuration = 1f;
    [SerializeField] private Ease spawnZoomEase = Ease.OutQuad;

    [Header("位面切换动画配置")]
    [SerializeField] private float variantTransitionDuration = 1f;
    [SerializeField] private Ease variantTransitionEase = Ease.InOutCubic;
    /// <summary>
    /// Guards LoadNextVariant against a second concurrent run; it is cleared on each exit path
    /// inside that coroutine.
    /// </summary>
    private bool isLoadingNextVariant = false;

    [Header("音效设置")]
    [SerializeField] private AudioClip startSoundClip;
    /// <summary>
    /// Maps each axial coordinate from GetCoordinate to its spawned cell UI; a duplicate coordinate
    /// in the config overwrites the earlier entry.
    /// </summary>
    private Dictionary<Vector2Int, SceneNaviCellUI> cellUIDict;
    /// <summary>
    /// Uncentred AxialToPixel positions, used for the bounds, for line endpoints and as the base
    /// that centring subtracts from.
    /// </summary>
    private Dictionary<Vector2Int, Vector2> rawPositions = new();

    /// <summary>
    /// connectionLines, connectionLineRects and connectionLineTargetWidths are parallel: index i
    /// refers to the same line in each. DrawConnectionLine appends to all three and ClearUI clears
    /// all three together.
    /// </summary>
    private List<GameObject> connectionLines;
    private List<RectTransform> connectionLineRects = new();
    private List<float> connectionLineTargetWidths = new();
    
    private SceneNaviWorldConfig currentConfig;
    /// <summary>
    /// Cell chosen by click but not yet confirmed; it is dropped whenever interaction turns off.
    /// </summary>
    private SceneNaviGridCell selectedCell;
    /// <summary>
    /// True from the start of StartMoveAnimation until its sequence completes, and blocks new
    /// selections and confirms.
    /// </summary>
    private bool isMoving = false;
    
    /// <summary>
    /// Set by the entry sequences. While true, SetInteractionEnabled cannot turn input on and
    /// OnStepCountChanged ignores step events.
    /// </summary>
    private bool isPlayingAnimation = false;
    private Sequence mainAnimationSequence;
    private Sequence planePromptSequence;
    private Sequence stepCountSequence;
    
    /// <summary>
    /// Value currently drawn on the step counter; the next count tween starts from it.
    /// </summary>
    private int displayedStepCount = 0;
    
    /// <summary>
    /// Captured in OnSceneLoaded and read in OnSceneReady to choose between the full intro and the
    /// instant re-entry.
    /// </summary>
    private bool isFirstPlaneEntry = false;
    
    /// <summary>
    /// Captured at load from the omni-move intercept and cleared after the first completed move;
    /// IsOmniMoveActive exposes it.
    /// </summary>
    private bool isOmniMoveActive = false;
    
    private void Awake()
    {
        // The collections are created here so that KillAllAnimations and ClearUI can iterate them
        // even before any map exists.
        cellUIDict = new Dictionary<Vector2Int, SceneNaviCellUI>();
        connectionLines = new List<GameObject>();
        connectionLineRects = new List<RectTransform>();
        connectionLineTargetWidths = new List<float>();

        if (confirmButton != null)
        {
            confirmButton.onClick.AddListener(OnConfirmButtonClicked);
            // The confirm button starts disabled and at half alpha until a cell is selected.
            SetConfirmButtonInteractable(false);
        }

        if (TMPText_StepCountNumber != null)
        {
            TMPText_StepCountNumber.color = stepCountNormalColor;
        }

        if (planePromptCanvasGroup != null)
        {
            planePromptCanvasGroup.alpha = 0f;
            // The plane prompt stays hidden and transparent until an intro or a variant transition
            // shows it.
            planePromptCanvasGroup.gameObject.SetActive(false);
        }
        
        // Falls back to a CanvasGroup on this object, which can still be null here;
        // PlayVariantTransitionOut adds one if none exists.
        if (canvasGroup == null)
            canvasGroup = GetComponent<CanvasGroup>();
    }
    
    private void OnEnable()
    {
        // 订阅单元格点击事件
        SceneNaviEventHandler.OnCellClicked += HandleCellSelected;
        // These static-event subscriptions are paired with removals in OnDisable, so a disabled
        // manager stops receiving clicks, state refreshes and step changes.
        SceneNaviEventHandler.OnUpdateAllCellStates += SceneNaviEventHandler_OnUpdateAllCellStates;
        
        // 订阅步数变化事件
        GameProgressManagerHandler.OnStepCountChanged += OnStepCountChanged;
    }
    
    private void OnDisable()
    {
        // 取消订阅
        SceneNaviEventHandler.OnCellClicked -= HandleCellSelected;
        SceneNaviEventHandler.OnUpdateAllCellStates -= SceneNaviEventHandler_OnUpdateAllCellStates;
        
        // 取消订阅步数变化事件
        GameProgressManagerHandler.OnStepCountChanged -= OnStepCountChanged;
    }
    
    private void OnDestroy()
    {
        // Stops every tween this manager owns, so none of them call back into destroyed UI.
        KillAllAnimations();
    }
    
    public void OnSceneLoaded()
    {
        GameProgressManager progressManager = GameProgressManager.Instance;
        // Read before the entry sequence runs, because PlayFirstEntrySequence later marks the
        // plane as entered.
        isFirstPlaneEntry = progressManager != null && progressManager.IsCurrentPlaneFirstEntry();
        
        Debug.Log($"[SceneNaviUIManager] 场景加载 - 首次进入位面: {isFirstPlaneEntry}");
        
        // Queried once per load; the flag stays set until a move completes.
        isOmniMoveActive = SceneNaviEventHandler.CallCheckOmniMoveIntercept();
        
        // Uses the manager's current cell as the start cell, so the pigeon is placed there and the
        // view scrolls to it.
        GenerateWorldUI(SceneNaviManager.Instance.worldConfig, SceneNaviManager.Instance.currentCell);
        // Input stays blocked from generation until an entry sequence finishes.
        SetInteractionEnabled(false);
    }
    
    public void OnSceneReady()
    {
        // Clears tweens left over from generation before the chosen sequence starts its own.
        KillAllAnimations();
        
        if (isFirstPlaneEntry)
        {
            StartCoroutine(PlayFirstEntrySequence());
        }
        else
        {
            StartCoroutine(PlayReEntrySequence());
        }
    }

    public void OnSceneUnloading()
    {
        KillAllAnimations();
    }
    
    public void OnSceneResumed()
    {
        // Asks for input again; SetInteractionEnabled still keeps it off while an animation is
        // playing.
        SetInteractionEnabled(true);
    }

    public void OnScenePaused()
    {
        KillAllAnimations();
    }
    /// <summary>
    /// Stops the three owned sequences plus the per-cell, per-line and pigeon tweens. It then
    /// resets isPlayingAnimation so that a later SetInteractionEnabled(true) can take effect.
    /// </summary>
    private void KillAllAnimations()
    {
        mainAnimationSequence?.Kill();
        mainAnimationSequence = null;
        
        planePromptSequence?.Kill();
        planePromptSequence = null;
        
        stepCountSequence?.Kill();
        stepCountSequence = null;
        
        foreach (var cellUI in cellUIDict)
        {
            if (cellUI.Value != null)
            {
                cellUI.Value.KillAllAnimations();
            }
        }
        
        foreach (var lineRect in connectionLineRects)
        {
            if (lineRect != null)
            {
                lineRect.DOKill();
            }
        }
        
        if (pigeonIconRect != null)
        {
            pigeonIconRect.DOKill();
        }
        
        isPlayingAnimation = false;
    }
    
    /// <summary>
    /// Order: plane name prompt, start sound, staggered map intro, spawn-area scroll and pigeon
    /// shrink, then the buffered step change. Each step is awaited in real time before the next
    /// begins.
    /// </summary>
    private IEnumerator PlayFirstEntrySequence()
    {
        isPlayingAnimation = true;
        SetInteractionEnabled(false);
        
        Debug.Log("[SceneNaviUIManager] 开始播放首次进入动画序列");
        
        // Yielding an IEnumerator from a Unity coroutine runs it as a nested coroutine and resumes
        // only after it finishes.
        yield return PlayPlanePromptAnimation();
        AudioManager.Instance?.PlaySoundByClip(startSoundClip);
        yield return PlayMapIntroAnimation();
        yield return PlaySpawnAreaAnimation();
        // Step changes dropped during the animation are shown now, as one tween to the current
        // count.
        PlayPendingStepChangeAnimation();
        
        GameProgressManager progressManager = GameProgressManager.Instance;
        if (progressManager != null)
        {
            progressManager.MarkCurrentPlaneEntered();
        }
        
        // The flag must be cleared before SetInteractionEnabled(true), because that method refuses
        // to enable input while it is set.
        isPlayingAnimation = false;
        SetInteractionEnabled(true);
        
        Debug.Log("[SceneNaviUIManager] 首次进入动画序列完成");
    }
    
    /// <summary>
    /// Public coroutine for the caller to start. It fades the old map out, loads the variant,
    /// reinitialises the navigation world and rebuilds the UI. It then replays the same intro,
    /// spawn and step steps as a first entry.
    /// </summary>
    public IEnumerator LoadNextVariant(int nextVariantIndex)
    {
        if (isLoadingNextVariant)
        {
            Debug.LogWarning("[SceneNaviUIManager] 正在加载变体中，忽略重复调用");
            yield break;
        }

        isLoadingNextVariant = true;
        SetInteractionEnabled(false);

        Debug.Log($"[SceneNaviUIManager] 开始加载位面变体 {nextVariantIndex}");

        // The fade-out runs before any validation, so the map is already hidden when an error
        // below is logged.
        yield return PlayVariantTransitionOut();

        GameProgressManager progressManager = GameProgressManager.Instance;
        if (progressManager == null)
        {
            Debug.LogError($"[SceneNaviUIManager] GameProgressManager 未找到");
            isLoadingNextVariant = false;
            yield break;
        }

        WorldPlane currentPlane = progressManager.GetCurrentPlane();
        // Rejects a missing plane, a missing variant list or an index at or beyond the variant
        // count.
        if (currentPlane == null || currentPlane.variants == null || nextVariantIndex >= currentPlane.variants.Count)
        {
            Debug.LogError($"[SceneNaviUIManager] 无效的变体索引: {nextVariantIndex}");
            isLoadingNextVariant = false;
            yield break;
        }

        // Waits for the progress manager's variant load before reading the new variant's config.
        yield return progressManager.LoadVariant(nextVariantIndex);

        WorldPlane.PlaneVariant nextVariant = currentPlane.variants[nextVariantIndex];
        SceneNaviWorldConfig nextConfig = nextVariant.sceneNaviConfig;

        if (nextConfig == null)
        {
            Debug.LogError($"[SceneNaviUIManager] 变体 {nextVariant.variantName} 没有配置导航配置");
            isLoadingNextVariant = false;
            yield break;
        }

        // The start cell is read from SceneNaviManager only after InitWorld has run for the new
        // config.
        SceneNaviManager.Instance.InitWorld(nextConfig);

        GenerateWorldUI(nextConfig, SceneNaviManager.Instance.currentCell);

        // PlayVariantTransitionIn returns after one frame, so the canvas fade-in overlaps the map
        // intro that follows.
        yield return PlayVariantTransitionIn();
        AudioManager.Instance?.PlaySoundByClip(startSoundClip);
        yield return PlayMapIntroAnimation();
        yield return PlaySpawnAreaAnimation();
        PlayPendingStepChangeAnimation();

        if (progressManager != null)
        {
            progressManager.MarkCurrentPlaneEntered();
        }

        isPlayingAnimation = false;
        SetInteractionEnabled(true);

        Debug.Log("[SceneNaviUIManager] 首次进入动画序列完成");

        isLoadingNextVariant = false;
        SetInteractionEnabled(true);

        Debug.Log($"[SceneNaviUIManager] 位面变体 {nextVariantIndex} 加载完成");
    }

    /// <summary>
    /// Shows "&lt;variant&gt; - 完成" and fades the prompt in over 30% of variantTransitionDuration,
    /// then holds 0.5 s before fading the whole canvas out. With a duration of 1 this waits 0.3 +
    /// 0.5 = 0.8 s, then 1 s more for the canvas fade.
    /// </summary>
    private IEnumerator PlayVariantTransitionOut()
    {
        if (planePromptCanvasGroup != null && TMPText_PlaneName != null)
        {
            GameProgressManager progressManager = GameProgressManager.Instance;
            if (progressManager != null)
            {
                WorldPlane.PlaneVariant currentVariant = progressManager.GetCurrentVariant();
                if (currentVariant != null)
                {
                    TMPText_PlaneName.text = $"{currentVariant.variantName} - 完成";
                }
            }

            // The prompt is left active at full alpha after this; PlayVariantTransitionIn fades it
            // from there.
            planePromptCanvasGroup.gameObject.SetActive(true);
            planePromptCanvasGroup.alpha = 0f;

            planePromptSequence?.Kill();
            planePromptSequence = DOTween.Sequence().SetUpdate(true);
            planePromptSequence.Append(planePromptCanvasGroup.DOFade(1f, variantTransitionDuration * 0.3f).SetEase(variantTransitionEase));
            planePromptSequence.AppendInterval(0.5f);

            yield return new WaitForSecondsRealtime(variantTransitionDuration * 0.3f + 0.5f);
        }

        // Makes sure a CanvasGroup exists, adding one if needed, because the canvas fade below and
        // in PlayVariantTransitionIn needs it.
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }
        // Uses unscaled time, so the fade still runs when Time.timeScale is 0.
        canvasGroup.DOFade(0f, variantTransitionDuration).SetEase(variantTransitionEase).SetUpdate(true);

        yield return new WaitForSecondsRealtime(variantTransitionDuration);
    }

    /// <summary>
    /// Swaps the prompt text to the new variant name. The prompt fades out and back in (0.3 ×
    /// duration each), holds planePromptDisplayDuration, fades out and then deactivates; with the
    /// defaults this takes 0.3 + 0.3 + 2 + 0.6 = 3.2 s.
    /// </summary>
    private IEnumerator PlayVariantTransitionIn()
    {
        if (planePromptCanvasGroup != null && TMPText_PlaneName != null)
        {
            GameProgressManager progressManager = GameProgressManager.Instance;
            if (progressManager != null)
            {
                WorldPlane.PlaneVariant currentVariant = progressManager.GetCurrentVariant();
                if (currentVariant != null)
                {
                    TMPText_PlaneName.text = currentVariant.variantName;
                }
            }

            planePromptSequence?.Kill();
            planePromptSequence = DOTween.Sequence().SetUpdate(true);
            planePromptSequence.Append(planePromptCanvasGroup.DOFade(0f, variantTransitionDuration * 0.3f).SetEase(variantTransitionEase));
            planePromptSequence.Append(planePromptCanvasGroup.DOFade(1f, variantTransitionDuration * 0.3f).SetEase(variantTransitionEase));
            planePromptSequence.AppendInterval(planePromptDisplayDuration);
            planePromptSequence.Append(planePromptCanvasGroup.DOFade(0f, planePromptFadeOutDuration).SetEase(planePromptFadeEase));
            planePromptSequence.OnComplete(() =>
            {
                planePromptCanvasGroup.gameObject.SetActive(false);
                planePromptSequence = null;
            });
        }
        
        // Resets the canvas to transparent and fades it back in while the coroutine returns after
        // one frame.
        canvasGroup.alpha = 0f;
        canvasGroup.DOFade(1f, variantTransitionDuration).SetEase(variantTransitionEase).SetUpdate(true);

        yield return null;
    }
    
    /// <summary>
    /// Skips the prompt, the intro tweens and the spawn animation: everything jumps to its final
    /// state, and after 0.5 s of real time the buffered step change plays and input returns.
    /// </summary>
    private IEnumerator PlayReEntrySequence()
    {
        isPlayingAnimation = true;
        SetInteractionEnabled(false);
        
        Debug.Log("[SceneNaviUIManager] 开始播放重新进入动画序列");
        
        PlayMapIntroAnimationImmediate();
        yield return new WaitForSecondsRealtime(0.5f);
        
        PlayPendingStepChangeAnimation();
        
        isPlayingAnimation = false;
        SetInteractionEnabled(true);
        
        Debug.Log("[SceneNaviUIManager] 重新进入动画序列完成");
    }
    
    /// <summary>
    /// Fades the current variant's name in, holds it, fades it out, then deactivates it. The wait
    /// below equals the sequence length, 0.8 + 2 + 0.6 = 3.4 s with the defaults, so the map intro
    /// starts as the prompt ends.
    /// </summary>
    private IEnumerator PlayPlanePromptAnimation()
    {
        if (planePromptCanvasGroup == null || TMPText_PlaneName == null)
        {
            Debug.LogWarning("位面提示UI未配置");
            yield break;
        }
        
        GameProgressManager progressManager = GameProgressManager.Instance;
        if (progressManager == null)
            yield break;
        
        WorldPlane.PlaneVariant variant = progressManager.GetCurrentVariant();
        if (variant == null)
            yield break;
        
        planePromptSequence?.Kill();
        // Created on unscaled time before the tweens are appended; the Append(...).SetUpdate(true)
        // calls below reapply the same setting to the sequence.
        planePromptSequence = DOTween.Sequence().SetUpdate(true);
        
        planePromptCanvasGroup.gameObject.SetActive(true);
        planePromptCanvasGroup.alpha = 0f;
        
        TMPText_PlaneName.text = variant.variantName;
        
        planePromptSequence.Append(
            planePromptCanvasGroup.DOFade(1f, planePromptFadeInDuration)
                .SetEase(planePromptFadeEase)
        ).SetUpdate(true);
        
        planePromptSequence.AppendInterval(planePromptDisplayDuration);
        
        // 渐出
        planePromptSequence.Append(
            planePromptCanvasGroup.DOFade(0f, planePromptFadeOutDuration)
                .SetEase(planePromptFadeEase)
        ).SetUpdate(true);
        
        // 动画完成后隐藏
        planePromptSequence.OnComplete(() =>
        {
            planePromptCanvasGroup.gameObject.SetActive(false);
            planePromptSequence = null;
        });
        
        // The OnComplete handler clears planePromptSequence, so KillAllAnimations afterwards finds
        // nothing to stop.
        planePromptSequence.Play();
        
        yield return new WaitForSecondsRealtime(planePromptFadeInDuration + planePromptDisplayDuration + planePromptFadeOutDuration);
    }
    
    // ==================== Map Intro 动画（统一曲线：格子+连接线+鸽子） ====================

    /// <summary>
    /// 地图引入动画：仅控制【格子】的缩放逐个出现 + 连接线【同步撑开】 + 鸽子出现
    /// ⚠️ 不对 contentContainer 做任何缩放。
    ///    所有元素在 GenerateWorldUI 阶段已定位到最终位置，此处只驱动 scale 0→1
    ///    从而保证「所选出生区域」保持正确居中。
    /// </summary>
    private IEnumerator PlayMapIntroAnimation()
    {
        mainAnimationSequence?.Kill();
        mainAnimationSequence = DOTween.Sequence().SetUpdate(true);

        // Copies the values into a list so they can be sorted without touching the dictionary.
        var cellList = new List<SceneNaviCellUI>(cellUIDict.Values);

        // 按 anchoredPosition.y 降序排序：第一个（最上边）先出现
        cellList.Sort((a, b) =>
        {
            RectTransform rectA = a.GetComponent<RectTransform>();
            RectTransform rectB = b.GetComponent<RectTransform>();
            // Sorts by descending y. AxialToPixel negates y, so rows with smaller r appear first,
            // and the uniform centring shift keeps that order.
            return rectB.anchoredPosition.y.CompareTo(rectA.anchoredPosition.y);
        });

        for (int i = 0; i < cellList.Count; i++)
        {
            // A per-iteration copy, so each callback captures its own index instead of the final
            // loop value.
            int idx = i;
            mainAnimationSequence.AppendCallback(() =>
            {
                if (cellList[idx] != null)
                {
                    // Each cell's own intro runs at once; the stagger comes from the sequence
                    // interval appended after each callback.
                    cellList[idx].PlayIntroAnimation(0f);
                }
            });

            mainAnimationSequence.AppendInterval(introStagger);
        }
        

        // 连接线开始撑开（一次性 Tween，各线独立结束）
        mainAnimationSequence.AppendCallback(() =>
        {
            // This one callback starts a standalone tween for every line, so killing
            // mainAnimationSequence does not stop them. KillAllAnimations stops them through
            // DOKill on each rect.
            for (int i = 0; i < connectionLineRects.Count; i++)
            {
                var rect = connectionLineRects[i];
                // Read before the null check, which relies on the two lists staying parallel.
                float targetW = connectionLineTargetWidths[i];
                if (rect == null) continue;
                rect.DOKill();
                DOTween.To(
                    () => rect.sizeDelta.x,
                    (x) => rect.sizeDelta = new Vector2(x, rect.sizeDelta.y),
                    targetW,
                    introLineDuration
                ).SetEase(introLineEase).SetUpdate(true);
            }
        });

        // Counted from the moment the lines start. For example, 10 cells with a stagger of 0.06
        // give max(0.6 + 0.2, 0.5) + 0.1 = 0.9 s before the pigeon appears.
        float totalBeforePigeon = Mathf.Max(cellList.Count * introStagger + 0.2f, introLineDuration) + introTotalDelayBeforePigeon;
        mainAnimationSequence.AppendInterval(totalBeforePigeon);

        // 鸽子引入（此时位置已在 GenerateWorldUI 中初始化好，只要缩放）
        mainAnimationSequence.AppendCallback(() =>
        {
            if (pigeonIconRect != null)
            {
                pigeonIconRect.DOKill();
                // Snaps the pigeon to zero before growing it, so the intro always scales it from
                // nothing to pigeonIntroScale.
                pigeonIconRect.localScale = Vector3.zero;
                pigeonIconRect.DOScale(pigeonIntroScale, pigeonIntroDuration)
                              .SetEase(Ease.OutBack)
                              .SetUpdate(true);
            }
        });

        mainAnimationSequence.OnComplete(() =>
        {
            mainAnimationSequence = null;
        });

        mainAnimationSequence.Play();

        // Real-time wait of totalBeforePigeon plus the pigeon scale time, for example 0.9 + 0.45 =
        // 1.35 s.
        float pigeonDelay = totalBeforePigeon + pigeonIntroDuration;
        yield return new WaitForSecondsRealtime(pigeonDelay);
    }

    /// <summary>
    /// 重新进入时的即时显示（无动画）
    /// </summary>
    private void PlayMapIntroAnimationImmediate()
    {
        // Sets every cell to scale 1 and, where a CanvasGroup exists, to alpha 1, then refreshes
        // its state with no tweens.
        foreach (var cellUI in cellUIDict)
        {
            if (cellUI.Value != null)
            {
                RectTransform cellRect = cellUI.Value.GetComponent<RectTransform>();
                CanvasGroup cellGroup = cellUI.Value.GetComponent<CanvasGroup>();

                if (cellRect != null) cellRect.localScale = Vector3.one;
                if (cellGroup != null) cellGroup.alpha = 1f;

                cellUI.Value.UpdateState();
            }
        }

        for (int i = 0; i < connectionLineRects.Count; i++)
        {
            // Gives each line its full stored length; the index check keeps it inside the
            // target-width list.
            if (connectionLineRects[i] != null && i < connectionLineTargetWidths.Count)
                connectionLineRects[i].sizeDelta = new Vector2(connectionLineTargetWidths[i], connectionLineWidth);
        }

        if (pigeonIconRect != null)
            pigeonIconRect.localScale = Vector3.one;
    }

    /// <summary>
    /// After spawnAnimationDelay it scrolls to the start cell, snaps the pigeon there at scale 1
    /// and shrinks it away. It then reports arrival at that cell and requests the navigation scene
    /// to unload. It exits quietly if there is no manager or current cell.
    /// </summary>
    private IEnumerator PlaySpawnAreaAnimation()
    {
        SceneNaviManager manager = SceneNaviManager.Instance;
        if (manager == null) yield break;
        
        SceneNaviGridCell startCell = manager.GetCurrentCell();
        if (startCell == null) yield break;
        
        yield return new WaitForSecondsRealtime(spawnAnimationDelay);
        
        // 先滚动到出生区域中心
        ScrollToCell(startCell);
        
        // 然后鸽子缩小消失
        if (pigeonIconRect != null && cellUIDict.ContainsKey(startCell.GetCoordinate()))
        {
            var startCellUI = cellUIDict[startCell.GetCoordinate()];
            RectTransform cellRect = startCellUI.GetComponent<RectTransform>();
            Vector2 targetPos = cellRect.anchoredPosition;
            
            pigeonIconRect.DOKill();
            // Snaps the pigeon onto the cell's centred position first, so the shrink happens
            // exactly over the spawn cell.
            pigeonIconRect.anchoredPosition = targetPos;
            pigeonIconRect.localScale = Vector3.one;
            pigeonIconRect.DOScale(0f, shrinkDuration)
                          .SetEase(shrinkEase)
                          .SetUpdate(true);
        }
        
        // This wait matches the shrink tween, so arrival is reported only after the pigeon has
        // vanished.
        yield return new WaitForSecondsRealtime(shrinkDuration);

        // 触发单元格到达事件
        manager.OnCellReached(startCell);

        // 动画播放完毕，请求卸载，退回之前场景，进入新场景
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.SceneNavi);
    }
    
    // ==================== 通用方法 ====================
    
    private void SetInteractionEnabled(bool enabled)
    {
        // Input opens only when it is requested and no entry animation is running. For example,
        // enabled = true while isPlayingAnimation is true still raises the global interaction
        // block.
        bool canInteract = enabled && !isPlayingAnimation;
        EventHandler.CallInteractionBlock(!canInteract);
        
        if (!canInteract)
        {
            // Drops the pending selection, so the confirm button cannot act on a cell chosen
            // before the block.
            selectedCell = null;
            SetConfirmButtonInteractable(false);
        }
        
        foreach (var cellUI in cellUIDict)
        {
            if (cellUI.Value != null)
            {
                // The same canInteract value is pushed to every cell, so cells and the global
                // block stay in step.
                cellUI.Value.SetInteractable(canInteract);
            }
        }
    }
    
    private void SceneNaviEventHandler_OnUpdateAllCellStates()
    {
        // Handler for the static refresh event; it forwards to the public UpdateAllCellStates.
        UpdateAllCellStates();
    }
    
    /// <summary>
    /// 生成世界UI，startCell 是本次载入时鸽子所在的出生区域，由调用方直接传入
    /// 避免依赖 SceneNaviManager.currentCell（其更新与动画播放存在时序竞争）
    /// </summary>
    public void GenerateWorldUI(SceneNaviWorldConfig config, SceneNaviGridCell startCell)
    {
        // A null config returns before anything is cleared, so the existing map stays as it was.
        if (config == null) return;
        currentConfig = config;

        // ClearUI kills tweens and destroys the previous cells and lines before the new ones are
        // built.
        ClearUI();

        // A centred anchor and pivot put child positions relative to the container's centre, which
        // the offsets in ScrollToCell assume.
        contentContainer.anchorMin = contentContainer.anchorMax = new Vector2(0.5f, 0.5f);
        contentContainer.pivot = new Vector2(0.5f, 0.5f);
        contentContainer.anchoredPosition = Vector2.zero;

        // 生成格子与连接线，随后统一居中偏移
        GenerateCellUIs(config);
        // Lines need the rawPositions filled by GenerateCellUIs, so this call must come after it.
        GenerateConnectionLines(config);
        // Runs after both builders, so cells and lines receive the same centring shift.
        AdjustContentSizeAndCenter();

        // As the last sibling the pigeon draws above the cells, and lines are moved to first
        // sibling so they draw beneath them.
        pigeonIcon.transform.SetAsLastSibling();
        pigeonIcon.SetActive(true);
        if (startCell != null)
        {
            UpdatePigeonPosition(startCell, immediate: true);
            // Zero scale leaves the pigeon for the intro or the spawn animation to reveal.
            if (pigeonIconRect != null) pigeonIconRect.localScale = Vector3.zero;
            // 用传入的 startCell 直接滚动，不再依赖 SceneNaviManager.currentCell
            ScrollToCell(startCell);
        }
        // Snaps the counter to the current step count with no tween.
        InitializeStepCountDisplay();
    }
    
    private void ClearUI()
    {
        // Stops tweens first, so none touch objects that are about to be destroyed.
        KillAllAnimations();
        
        foreach (var line in connectionLines)
        {
            if (line != null)
                Destroy(line);
        }
        connectionLines.Clear();
        connectionLineRects.Clear();
        connectionLineTargetWidths.Clear();
        
        foreach (var cellUI in cellUIDict)
        {
            if (cellUI.Value != null)
                Destroy(cellUI.Value.gameObject);
        }
        cellUIDict.Clear();
        rawPositions.Clear();
        
        selectedCell = null;
        SetConfirmButtonInteractable(false);
    }
    
    private void GenerateCellUIs(SceneNaviWorldConfig config)
    {
        // Two passes over the cells: all positions are computed first, then the UIs are spawned at
        // them.
        rawPositions.Clear();
        foreach (var cell in config.gridCells)
        {
            Vector2 pos = AxialToPixel(cell.q, cell.r);
            rawPositions[cell.GetCoordinate()] = pos;
        }
        
        foreach (var cell in config.gridCells)
        {
            GameObject cellObj = Instantiate(cellUIPrefab, contentContainer);
            SceneNaviCellUI cellUI = cellObj.GetComponent<SceneNaviCellUI>();
            
            if (cellUI != null)
            {
                RectTransform rect = cellObj.GetComponent<RectTransform>();
                // This is the raw position; AdjustContentSizeAndCenter later subtracts the
                // bounding-box centre.
                rect.anchoredPosition = rawPositions[cell.GetCoordinate()];
                rect.localScale = Vector3.one;
                
                cellUI.Initialize(cell, this);
                cellUIDict[cell.GetCoordinate()] = cellUI;
            }
        }
    }
    
    private void GenerateConnectionLines(SceneNaviWorldConfig config)
    {
        // Holds normalised keys from GetConnectionKey, so a pair listed by both of its cells is
        // drawn once.
        HashSet<string> drawnConnections = new HashSet<string>();
        
        foreach (var cell in config.gridCells)
        {
            // Skips any cell with no computed position.
            if (!rawPositions.TryGetValue(cell.GetCoordinate(), out Vector2 fromPos))
                continue;
            
            foreach (var connectedCoord in cell.connectedCells)
            {
                string connectionKey = GetConnectionKey(cell.q, cell.r, connectedCoord.x, connectedCoord.y);
                if (drawnConnections.Contains(connectionKey))
                    continue;
                
                // The key is recorded before the target is checked, so a connection to a missing
                // cell is attempted once and drawn never.
                drawnConnections.Add(connectionKey);
                
                SceneNaviGridCell connectedCell = config.GetCell(connectedCoord.x, connectedCoord.y);
                if (connectedCell != null && rawPositions.TryGetValue(connectedCell.GetCoordinate(), out Vector2 toPos))
                {
                    DrawConnectionLine(fromPos, toPos);
                }
            }
        }
    }
    
    private void DrawConnectionLine(Vector2 start, Vector2 end)
    {
        GameObject lineObj = Instantiate(connectionLinePrefab, contentContainer);
        // As the first sibling, each new line draws behind every cell spawned earlier.
        lineObj.transform.SetAsFirstSibling();
        
        RectTransform lineRect = lineObj.GetComponent<RectTransform>();
        Image lineImage = lineObj.GetComponent<Image>();
        
        if (lineImage != null)
        {
            lineImage.color = connectionLineColor;
        }
        
        // For example, start (0,0) and end (125,-216) give a length of about 249.6 and an angle of
        // about -59.9°; a neighbour at (250,0) gives 250 and 0°.
        Vector2 direction = end - start;
        float length = direction.magnitude;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        
        // Placed at the midpoint with zero width; with a centred pivot the intro stretches the
        // line outward toward both cells.
        lineRect.anchoredPosition = (start + end) / 2f;
        lineRect.sizeDelta = new Vector2(0f, connectionLineWidth);
        lineRect.rotation = Quaternion.Euler(0, 0, angle);
        
        connectionLines.Add(lineObj);
        connectionLineRects.Add(lineRect);
        // The full length is stored for the intro tween and for the instant reveal.
        connectionLineTargetWidths.Add(length);
    }
    
    private void AdjustContentSizeAndCenter()
    {
        if (cellUIDict.Count == 0)
            return;
        
        // Bounds of the cell footprints. For example, cells at x = 0 and x = 250 with hexWidth 220
        // give minX -110 and maxX 360, a width of 470 + 100 padding = 570, and a centre x of 125.
        float minX = float.MaxValue, maxX = float.MinValue;
        float minY = float.MaxValue, maxY = float.MinValue;
        
        foreach (var pos in rawPositions.Values)
        {
            minX = Mathf.Min(minX, pos.x - hexWidth / 2f);
            maxX = Mathf.Max(maxX, pos.x + hexWidth / 2f);
            minY = Mathf.Min(minY, pos.y - hexHeight / 2f);
            maxY = Mathf.Max(maxY, pos.y + hexHeight / 2f);
        }
        
        Vector2 viewportSize = scrollRect.viewport.rect.size;
        float padding = 100f;
        
        float contentWidth = maxX - minX + padding;
        float contentHeight = maxY - minY + padding;
        
        // The content is never smaller than the viewport, so ScrollToCell's centring branch
        // applies on an axis whose map fits.
        contentWidth = Mathf.Max(contentWidth, viewportSize.x);
        contentHeight = Mathf.Max(contentHeight, viewportSize.y);
        
        contentContainer.sizeDelta = new Vector2(contentWidth, contentHeight);
        
        Vector2 contentCenter = new Vector2(
            (minX + maxX) / 2f,
            (minY + maxY) / 2f
        );
        
        foreach (var kvp in cellUIDict)
        {
            RectTransform rect = kvp.Value.GetComponent<RectTransform>();
            if (rawPositions.TryGetValue(kvp.Key, out Vector2 origPos))
            {
                // Cells move by the bounding-box centre, so the map ends up centred on the
                // container origin.
                rect.anchoredPosition = origPos - contentCenter;
            }
        }
        
        foreach (var line in connectionLines)
        {
            RectTransform lineRect = line.GetComponent<RectTransform>();
            // Lines were placed from the raw positions, so they get the same shift as the cells.
            lineRect.anchoredPosition -= contentCenter;
        }
    }
    
    private void ScrollToCell(SceneNaviGridCell cell)
    {
        if (cell == null || !cellUIDict.ContainsKey(cell.GetCoordinate()))
            return;
        
        // 强制刷新 Canvas，确保布局已就绪
        Canvas.ForceUpdateCanvases();
        
        // 结束已有滚动动画，防止连续调用冲突
        scrollRect.DOKill(true);
        
        // Read after centring, so the position is relative to the centre of the content.
        Vector2 cellPos = cellUIDict[cell.GetCoordinate()]
            .GetComponent<RectTransform>().anchoredPosition;
        Vector2 contentSize = contentContainer.sizeDelta;
        Vector2 viewportSize = scrollRect.viewport.rect.size;
        
        float targetHorizontal, targetVertical;
        
        // An axis that fits inside the viewport is centred at 0.5; otherwise the normalised
        // position puts the cell at the viewport centre.
        if (contentSize.x <= viewportSize.x)
        {
            targetHorizontal = 0.5f;
        }
        else
        {
            // For example, content 2000 wide in a 1000-wide viewport with the cell at x = 300
            // gives (300 + 1000 - 500) / 1000 = 0.8; Clamp01 stops edge cells from scrolling past
            // the content.
            float contentLeft = -contentSize.x / 2f;
            targetHorizontal = Mathf.Clamp01(
                (cellPos.x - contentLeft - viewportSize.x / 2f) / (contentSize.x - viewportSize.x));
        }
        
        if (contentSize.y <= viewportSize.y)
        {
            targetVertical = 0.5f;
        }
        else
        {
            // ScrollRect's vertical normalised position is 0 at the bottom, which is why the
            // offset is measured from the content's bottom edge.
            float contentBottom = -contentSize.y / 2f;
            targetVertical = Mathf.Clamp01(
                (cellPos.y - contentBottom - viewportSize.y / 2f) / (contentSize.y - viewportSize.y));
        }
        
        // 只滚动 ScrollRect 允许滚动的方向
        if (scrollRect.horizontal)
            scrollRect.DOHorizontalNormalizedPos(targetHorizontal, scrollDuration)
                      .SetEase(scrollEase).SetUpdate(true);
        if (scrollRect.vertical)
            scrollRect.DOVerticalNormalizedPos(targetVertical, scrollDuration)
                      .SetEase(scrollEase).SetUpdate(true);
    }
    
    /// <summary>
    /// With immediate set, the pigeon jumps to the cell and may regrow. Otherwise it glides there
    /// over moveDuration with the scroll ease.
    /// </summary>
    private void UpdatePigeonPosition(SceneNaviGridCell cell, bool immediate = false)
    {
        if (pigeonIconRect == null || cell == null)
            return;
        
        if (!cellUIDict.ContainsKey(cell.GetCoordinate()))
            return;
        
        var cellUI = cellUIDict[cell.GetCoordinate()];
        Vector2 targetPos = cellUI.GetComponent<RectTransform>().anchoredPosition;
        
        if (immediate)
        {
            pigeonIconRect.anchoredPosition = targetPos;
            // 仅在未播放动画时，若缩放异常（鸽子消失），才执行出生放大
            if (!isPlayingAnimation && pigeonIconRect.localScale.sqrMagnitude < 0.9f)
            {
                pigeonIconRect.DOKill();
                pigeonIconRect.localScale = Vector3.zero;
                pigeonIconRect.DOScale(1f, expandDuration)
                              .SetEase(expandEase)
                              .SetUpdate(true);
            }
            else
            {
                // Otherwise the scale is forced to 1, including while an animation is playing.
                pigeonIconRect.localScale = Vector3.one;
            }
        }
        else
        {
            pigeonIconRect.DOKill();
            pigeonIconRect.DOAnchorPos(targetPos, moveDuration)
                          .SetEase(scrollEase)
                          .SetUpdate(true);
        }
    }
    
    private void HandleCellSelected(SceneNaviGridCell cell)
    {
        // Clicks are ignored during a move or an entry animation.
        if (isMoving || isPlayingAnimation || cell == null)
            return;
        
        selectedCell = cell;
        SetConfirmButtonInteractable(true);
        
        foreach (var kvp in cellUIDict)
        {
            var cellUI = kvp.Value;
            if (cellUI != null)
            {
                // Only the clicked cell is highlighted; every other cell's highlight is cleared.
                cellUI.SetSelectedVisual(kvp.Key == cell.GetCoordinate());
            }
        }
        
        Debug.Log($"Selected cell: ({cell.q}, {cell.r})");
    }
    
    private void OnConfirmButtonClicked()
    {
        if (isMoving || isPlayingAnimation || selectedCell == null)
            return;
        
        SceneNaviManager navManager = SceneNaviManager.Instance;
        if (navManager == null)
            return;
        
        SceneNaviGridCell currentCell = navManager.GetCurrentCell();
        if (currentCell == null)
            return;
        
        // The intercept may substitute another cell, and the move goes to whatever it returns.
        SceneNaviGridCell targetCell = SceneNaviEventHandler.CallCellSelectionIntercept(selectedCell);
        if (targetCell != selectedCell)
        {
            Debug.Log($"[SceneNaviUIManager] 格子选择被拦截: {selectedCell.sceneNaviData?.naviName} -> {targetCell?.sceneNaviData?.naviName}");
        }
        
        StartCoroutine(StartMoveAnimation(currentCell, targetCell));
    }
    
    private IEnumerator StartMoveAnimation(SceneNaviGridCell fromCell, SceneNaviGridCell toCell)
    {
        // Abandons the move if there is no pigeon or the target has no UI, before any state is
        // touched.
        if (pigeonIconRect == null || !cellUIDict.ContainsKey(toCell.GetCoordinate()))
            yield break;
        
        isMoving = true;
        SetConfirmButtonInteractable(false);
        
        // The global block is raised directly because isMoving does not pass through
        // SetInteractionEnabled.
        EventHandler.CallInteractionBlock(true);
        
        var targetCellUI = cellUIDict[toCell.GetCoordinate()];
        RectTransform targetRect = targetCellUI.GetComponent<RectTransform>();
        Vector2 targetPos = targetRect.anchoredPosition;
        
        // The pigeon shrinks, teleports while invisible, grows back, steps are charged, and then
        // the sequence waits stepCountAnimDuration before completing.
        Sequence moveSequence = DOTween.Sequence().SetUpdate(true);
        
        moveSequence.Append(
            pigeonIconRect.DOScale(0f, shrinkDuration)
                          .SetEase(shrinkEase)
        ).SetUpdate(true);
        
        moveSequence.AppendCallback(() =>
        {
            // The position changes while the scale is zero, so the jump is never visible.
            pigeonIconRect.anchoredPosition = targetPos;
        });
        
        moveSequence.Append(
            pigeonIconRect.DOScale(1f, expandDuration)
                          .SetEase(expandEase)
        ).SetUpdate(true);
        
        moveSequence.AppendCallback(() =>
        {
            // The cost is read from the attribute when the callback fires, not when the move
            // starts.
            int stepCostPerMove = AttributeManager.Instance.GetIntAttribute("StepCostPerMove");
            GameProgressManager progressManager = GameProgressManager.Instance;
            if (progressManager != null)
            {
                progressManager.ConsumeSteps(stepCostPerMove);
            }
        });
        
        // A local flag set in OnComplete; the coroutine polls it because the sequence runs on its
        // own.
        bool isMovingEnd = false;
        moveSequence.AppendInterval(stepCountAnimDuration);
        moveSequence.OnComplete(() =>
        {
            isMoving = false;
            selectedCell = null;
            
            if (isOmniMoveActive)
            {
                isOmniMoveActive = false;
                Debug.Log("[SceneNaviUIManager] 全图移动模式已使用，状态已重置");
            }
            
            // Unlocked cells are updated for the destination before every cell's state is
            // refreshed.
            SceneNaviManager.Instance.UpdateMovingUplockedCells(toCell);
            UpdateAllCellStates();
            isMovingEnd = true;
        });
        
        // The scroll runs alongside the move sequence rather than after it.
        ScrollToCell(toCell);
        
        yield return new WaitUntil(() => isMovingEnd);        
        // A fixed 2 s of real time after the move before arrival is reported.
        yield return new WaitForSecondsRealtime(2f);

        SceneNaviManager manager = SceneNaviManager.Instance;
        if (manager != null)
        {
            manager.OnCellReached(toCell);
        }
        
        // 到达新出生区域后允许交互（=出生点交互，让用户进入当前出生区域的场景或进行出生区域内的交互）
        EventHandler.CallInteractionBlock(false);

        // 动画播放完毕，请求卸载，退回之前场景，进入新场景
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.SceneNavi);

        yield return null;
    }
    
    private void SetConfirmButtonInteractable(bool interactable)
    {
        if (confirmButton != null)
        {
            confirmButton.interactable = interactable;
        }
        
        if (confirmButtonCanvasGroup != null)
        {
            // A disabled button is shown at half alpha.
            confirmButtonCanvasGroup.alpha = interactable ? 1.0f : 0.5f;
        }
    }
    
    /// <summary>
    /// Public entry that snaps the pigeon to a cell and refreshes every cell's state; a null cell
    /// does nothing.
    /// </summary>
    public void UpdateCurrentCell(SceneNaviGridCell currentCell)
    {
        if (currentCell == null)
            return;
        
        UpdatePigeonPosition(currentCell, true);
        UpdateAllCellStates();
    }
    
    public void UpdateAllCellStates()
    {
        // Refreshes every spawned cell in dictionary order.
        foreach (var kvp in cellUIDict)
        {
            kvp.Value.UpdateState();
        }
    }
    
    private Vector2 AxialToPixel(int q, int r)
    {
        // Axial to pixel: for example q = 1, r = 2 gives x = 250 × (1 + 1) = 500 and y = 216 × 2 =
        // 432, returned as (500, -432).
        float x = hexHorizontalSpacing * (q + r * 0.5f);
        float y = hexVerticalSpacing * r;
        // y is negated so larger r moves down in UI space, where y grows upward.
        return new Vector2(x, -y);
    }
    
    private string GetConnectionKey(int q1, int r1, int q2, int r2)
    {
        // The endpoint with the smaller q comes first, the smaller r breaking a tie, so A→B and
        // B→A always share a key. Example: (2,0) with (1,3) gives "1,3-2,0".
        bool firstIsMin = q1 < q2 || (q1 == q2 && r1 <= r2);
        int minQ = firstIsMin ? q1 : q2;
        int minR = firstIsMin ? r1 : r2;
        int maxQ = firstIsMin ? q2 : q1;
        int maxR = firstIsMin ? r2 : r1;
        return $"{minQ},{minR}-{maxQ},{maxR}";
    }
    
    private void InitializeStepCountDisplay()
    {
        GameProgressManager progressManager = GameProgressManager.Instance;
        if (progressManager != null && TMPText_StepCountNumber != null)
        {
            // Also seeds displayedStepCount, so the next count tween starts from this value.
            displayedStepCount = progressManager.GetCurrentStepCount();
            TMPText_StepCountNumber.text = displayedStepCount.ToString();
            UpdateStepCountColor(displayedStepCount);
        }
    }
    
    private void OnStepCountChanged(int newStepCount)
    {
        // Changes during an entry animation are dropped here; PlayPendingStepChangeAnimation later
        // tweens to the final count.
        if (!isPlayingAnimation)
        {
            PlayStepCountAnimation(newStepCount);
        }
    }
    
    private void PlayStepCountAnimation(int targetStepCount)
    {
        if (TMPText_StepCountNumber == null)
            return;
        
        // A new change kills the running tween, and the new one starts from whatever value was
        // last displayed.
        stepCountSequence?.Kill();
        stepCountSequence = DOTween.Sequence().SetUpdate(true);
        
        // The getter returns this captured start, so the tween runs from startValue to the target.
        // For example, going from 10 to 9, the OutElastic ease overshoots around 9 before it
        // settles.
        int startValue = displayedStepCount;
        stepCountSequence.Append(
            DOTween.To(
                () => startValue,
                x =>
                {
                    TMPText_StepCountNumber.text = x.ToString();
                    displayedStepCount = x;
                    // The colour is updated on every tick, so an overshoot below zero briefly
                    // shows the negative colour.
                    UpdateStepCountColor(x);
                },
                targetStepCount,
                stepCountAnimDuration
            )
            .SetEase(Ease.OutElastic)
            .SetUpdate(true)
        );
        
        if (Img_StepCountdownBG != null)
        {
            Img_StepCountdownBG.DOKill();
            // The background spin is joined to run alongside the count tween; FastBeyond360 lets a
            // full 360° rotation play out instead of collapsing to no movement.
            stepCountSequence.Join(
                Img_StepCountdownBG.DORotate(new Vector3(0f, 0f, stepBGRotateAngle), stepBGRotateDuration, RotateMode.FastBeyond360)
                                   .SetEase(Ease.InOutBack)
            ).SetUpdate(true);
        }
        
        stepCountSequence.OnComplete(() =>
        {
            stepCountSequence = null;
        });

        stepCountSequence.Play();
    }
    
    private void UpdateStepCountColor(int stepCount)
    {
        if (TMPText_StepCountNumber == null)
            return;
        
        // Zero counts as normal; only negative counts use the negative colour.
        if (stepCount >= 0)
        {
            TMPText_StepCountNumber.color = stepCountNormalColor;
        }
        else
        {
            TMPText_StepCountNumber.color = stepCountNegativeColor;
        }
    }
    
    private void PlayPendingStepChangeAnimation()
    {
        SceneNaviManager navManager = SceneNaviManager.Instance;
        if (navManager == null)
            return;
        
        // A zero pending change plays nothing. Otherwise the counter tweens to the progress
        // manager's current count, not by the pending delta.
        int pendingStepChange = navManager.GetAndClearPendingStepChange();
        if (pendingStepChange == 0)
            return;
        
        Debug.Log($"播放累计步数变化动画: {pendingStepChange}");
        
        GameProgressManager progressManager = GameProgressManager.Instance;
        if (progressManager != null)
        {
            int newStepCount = progressManager.GetCurrentStepCount();
            PlayStepCountAnimation(newStepCount);
        }
    }
    
    public bool IsOmniMoveActive()
    {
        // Reports the omni-move flag captured at load, which is cleared after the first completed
        // move.
        return isOmniMoveActive;
    }

}
