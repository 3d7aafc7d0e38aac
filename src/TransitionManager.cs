/*
 * Runs the game's scene flow: at start it either plays a click-skippable intro text sequence,
 * which loads startScene during its last segment, or loads startScene directly. Later requests
 * come through EventHandler.TransitionEvent or the public load methods, and each runs Transition.
 * Transition holds time at zero through a TimeScaleManager modifier, runs the Unloading lifecycle,
 * optionally fades in a loading overlay, unloads scenes, then loads the target additively and sets
 * it active. After that it runs Ready, fires the after-load event and fades out. A cache list lets
 * the active scene stay loaded with its root objects disabled, to be restored later, newest first.
 * pendingTransitionData carries data for the next scene until something clears it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 场景转换管理器
/// </summary>
public class TransitionManager : Singleton<TransitionManager>
{

    /// <summary>
    /// Every transition and restore adds a zero time-scale modifier under this key and removes it
    /// by the same key at the end, so the add and the remove must stay paired.
    /// </summary>
    private const string TIME_MODIFIER_ID = "TransitionManager_Loading";

    #region Title
    [Header("Intro Sequence")]
    [SerializeField] private bool enableIntroSequence = true;
    [SerializeField] private float introPanelFadeDuration = 1f;
    [SerializeField] private float introTextFadeInDuration = 1f;
    [SerializeField] private float introTextFadeOutDuration = 1f;
    /// <summary>
    /// Maximum gap in unscaled seconds between two clicks for HandleIntroClick to treat them as a
    /// double click that skips the current intro segment.
    /// </summary>
    [SerializeField] private float doubleClickTimeWindow = 0.5f;
    
    // 场景缓存
    private class SceneCacheEntry
    {
        /// <summary>
        /// The still-loaded Scene handle; the other fields record each root object's prior active
        /// flag, so a restore re-enables only objects that were active, plus the data passed when
        /// caching and the player position to put back.
        /// </summary>
        public Scene scene;
        public List<RootObjectState> rootObjects;
        public SceneTransitionData transitionData;
        public Vector3 playerPosition; // 保存玩家位置
    }

    private class RootObjectState
    {
        public GameObject gameObject;
        public bool wasActive;
    }

    /// <summary>
    /// Used as a stack: CacheActiveScene appends and RestoreCachedSceneCoroutine takes the last
    /// entry, so the most recently cached scene comes back first.
    /// </summary>
    private List<SceneCacheEntry> cachedScenes = new List<SceneCacheEntry>();
    
    [SerializeField] private IntroTextCollection introTextCollection;
    [SerializeField] private GameObject introPanel;
    [SerializeField] private CanvasGroup introPanelCanvasGroup;
    [SerializeField] private TMP_Text introText;
    [SerializeField] private CanvasGroup introTextCanvasGroup;
    /// <summary>
    /// -1 means no previous click; a first click at unscaledTime 0.3 gives a gap of 1.3, above the
    /// default 0.5 window, so it is not a double click.
    /// </summary>
    private float lastClickTime = -1f;
    [Header("Loading")]
    [SerializeField] private LoadingTexts loadingTexts;
    [SceneName]
    public string startScene;
    #endregion



    
    [SerializeField] private CanvasGroup fadeCanvasGroup;
    public Camera mainCamera;
    public EventSystem mainEventSystem;
    public Slider loadingSlider;
    
    public TMP_Text loadingText_Title;
    public TMP_Text loadingText_description;
    
    /// <summary>
    /// True only while Fade is running; the request methods start a new coroutine only when it is
    /// false.
    /// </summary>
    private bool isFade;

    // 当前待传递的转场数据
    private SceneTransitionData pendingTransitionData;
    
    // 开场序列相关变量
    private int currentIntroIndex;
    /// <summary>
    /// isPlayingIntro turns on click polling in Update; isSkippingIntro is raised by a double click
    /// and cleared once the loop moves past the segment.
    /// </summary>
    private bool isPlayingIntro;
    private bool isSkippingIntro;
    /// <summary>
    /// Holds the startScene load begun during the last segment's fade-out, so PlayIntroSequence
    /// waits on it instead of loading a second time.
    /// </summary>
    private Coroutine sceneLoadCoroutine;

    protected override void Awake()
    {
        base.Awake();
        // The loading overlay starts hidden and transparent, so a later Fade(1f) animates it from
        // 0.
        fadeCanvasGroup.gameObject.SetActive(false);
        fadeCanvasGroup.alpha = 0;
        
        // 确保开场面板初始隐藏
        if (introPanel != null)
        {
            introPanel.SetActive(false);
            if (introPanelCanvasGroup != null)
            {
                introPanelCanvasGroup.alpha = 0;
            }
            if (introTextCanvasGroup != null)
            {
                introTextCanvasGroup.alpha = 0;
            }
        }
    }

    private void Start()
    {
        StartCoroutine(InitializeGame());
    }

    /// <summary>
    /// 初始化游戏（根据配置选择是否播放开场动画）
    /// </summary>
    private IEnumerator InitializeGame()
    {
        // 检查是否启用开场动画
        if (enableIntroSequence && introTextCollection != null && introTextCollection.introTexts.Count > 0)
        {
            // The intro sequence loads startScene itself, so the else branch is the only direct
            // load here.
            yield return PlayIntroSequence();
        }
        else
        {
            yield return LoadSceneSetActive(startScene);
        }

        // 调用当前场景的生命周期
        yield return LifecycleInvoker.InvokeSceneLifecycle(SceneManager.GetActiveScene(), SceneLifecyclePhase.Ready);

        // Fires with startScene's name only after the Ready lifecycle has run on the active scene.
        EventHandler.CallAfterSceneLoadEvent(startScene);
    }

    private void Update()
    {
        // Input is polled only while the intro plays and no skip is pending, so clicks during a
        // skip's short fade are ignored.
        if (isPlayingIntro && !isSkippingIntro)
        {
            // 检测点击
            bool clicked = Input.GetMouseButtonDown(0);
            // Only the first touch is checked, and only in its Began phase, so a held finger
            // counts once.
            if (!clicked && Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Began)
                {
                    clicked = true;
                }
            }

            if (clicked)
            {
                HandleIntroClick();
            }
        }
    }

    /// <summary>
    /// 处理开场点击
    /// </summary>
    private void HandleIntroClick()
    {
        // Unscaled time keeps the double-click check working even when the time scale is zero.
        float currentTime = Time.unscaledTime;
        
        // 检查双击（间隔小于设定值）
        if (currentTime - lastClickTime <= doubleClickTimeWindow)
        {
            // 双击：跳过当前文本
            SkipCurrentIntroSegment();
        }
        
        // Each click becomes the reference for the next, so clicks at 1.0 and 1.4 seconds count as
        // a double click with the default 0.5 window.
        lastClickTime = currentTime;
    }

    /// <summary>
    /// 跳过当前开场文本段
    /// </summary>
    private void SkipCurrentIntroSegment()
    {
        if (isSkippingIntro)
        {
            return;
        }

        isSkippingIntro = true;
        Debug.Log($"跳过开场文本段 {currentIntroIndex}");

        // 杀掉当前的文本动画
        DOTween.Kill(introTextCanvasGroup);
    }

    /// <summary>
    /// 跳过到下一个开场文本
    /// </summary>
    private IEnumerator SkipToNextIntro()
    {
        // 隐藏当前文本
        if (introTextCanvasGroup != null)
        {
            // A fixed 0.2 second unscaled fade replaces the normal fade-out for a skipped segment.
            yield return introTextCanvasGroup.DOFade(0, 0.2f).SetUpdate(true).WaitForCompletion();
        }

        // Moves past the skipped segment and clears the flag, so the loop shows the next text
        // normally.
        currentIntroIndex++;
        isSkippingIntro = false;
    }

    /// <summary>
    /// 播放开场序列
    /// </summary>
    private IEnumerator PlayIntroSequence()
    {
        isPlayingIntro = true;
        currentIntroIndex = 0;

        // 显示面板
        if (introPanel != null)
        {
            introPanel.SetActive(true);
        }

        if (introPanelCanvasGroup != null)
        {
            // 重置透明度
            introPanelCanvasGroup.alpha = 0;

            // 面板淡入
            yield return introPanelCanvasGroup.DOFade(1, introPanelFadeDuration).SetUpdate(true).WaitForCompletion();
        }

        // 播放文本序列
        yield return PlayIntroSequenceLoop();

        // 在播放文本序列后加载场景
        if (sceneLoadCoroutine == null)
        {
            // This starts the load only if the last segment did not already start it, for example
            // when that segment was skipped or the text group is unassigned.
            sceneLoadCoroutine = StartCoroutine(LoadSceneSetActive(startScene));
        }

        if (sceneLoadCoroutine != null)
        {
            // Waiting here means the panel fades out only after the start scene is loaded and
            // active.
            yield return sceneLoadCoroutine;
            sceneLoadCoroutine = null;
        }

        // 面板淡出
        Coroutine fadePanelOut = null;
        if (introPanelCanvasGroup != null)
        {
            fadePanelOut = StartCoroutine(FadePanelOut());
        }
        
        if (fadePanelOut != null)
        {
            yield return fadePanelOut;
        }

        // 完成开场序列
        FinishIntroSequence();
    }

    private IEnumerator FadePanelOut()
    {
        yield return introPanelCanvasGroup.DOFade(0, introPanelFadeDuration).SetUpdate(true).WaitForCompletion();
    }

    /// <summary>
    /// 文本播放循环
    /// </summary>
    private IEnumerator PlayIntroSequenceLoop()
    {
        // currentIntroIndex advances both in this loop and in SkipToNextIntro; the loop ends once
        // it reaches the text count.
        while (currentIntroIndex < introTextCollection.introTexts.Count)
        {
            // 检查是否跳过
            if (isSkippingIntro)
            {
                yield return SkipToNextIntro();
                continue;
            }

            IntroTextData textData = introTextCollection.introTexts[currentIntroIndex];
            // The last segment differs because its fade-out overlaps the start of the scene load.
            bool isLastSegment = currentIntroIndex == introTextCollection.introTexts.Count - 1;

            // 设置文本
            if (introText != null)
            {
                introText.text = textData.text;
            }

            // 文本淡入
            if (introTextCanvasGroup != null)
            {
                introTextCanvasGroup.alpha = 0;
                yield return introTextCanvasGroup.DOFade(1, introTextFadeInDuration).SetUpdate(true).WaitForCompletion();
            }

            // 显示时长等待
            float elapsedTime = 0f;
            // Counts unscaled frame time up to displayDuration and leaves early if a skip is
            // requested; a displayDuration of 0 passes straight on.
            while (elapsedTime < textData.displayDuration && !isSkippingIntro)
            {
                yield return null;
                elapsedTime += Time.unscaledDeltaTime;
            }

            // 检查是否跳过
            if (isSkippingIntro)
            {
                yield return SkipToNextIntro();
                continue;
            }

            // 文本淡出
            if (introTextCanvasGroup != null)
            {
                if (isLastSegment)
                {
                    // 开始加载场景
                    var fadeOutTween = introTextCanvasGroup.DOFade(0, introTextFadeOutDuration).SetUpdate(true);
                    // Started without waiting, so loading runs during the fade; the stored handle
                    // is what PlayIntroSequence later waits on.
                    sceneLoadCoroutine = StartCoroutine(LoadSceneSetActive(startScene));
                    yield return fadeOutTween.WaitForCompletion();
                }
                else
                {
                    yield return introTextCanvasGroup.DOFade(0, introTextFadeOutDuration).SetUpdate(true).WaitForCompletion();
                }
            }

            // 移动到下一个
            currentIntroIndex++;
            // Clears a skip requested during the fade-out, which only cut that fade short, so it
            // does not also skip the next segment.
            isSkippingIntro = false;

            // 短暂等待
            if (currentIntroIndex < introTextCollection.introTexts.Count)
            {
                // The 0.3 second real-time gap is left out after the final segment.
                yield return new WaitForSecondsRealtime(0.3f);
            }
        }
    }

    /// <summary>
    /// 完成开场序列
    /// </summary>
    private void FinishIntroSequence()
    {
        isPlayingIntro = false;
        Debug.Log("开场序列播放完成");

        // 重置所有状态
        if (introPanelCanvasGroup != null)
        {
            // Alphas are forced to 0 and the panel is deactivated, returning to the same state
            // Awake sets up.
            introPanelCanvasGroup.alpha = 0;
        }
        if (introTextCanvasGroup != null)
        {
            introTextCanvasGroup.alpha = 0;
        }
        if (introPanel != null)
        {
            introPanel.SetActive(false);
        }

        // 清理状态
        currentIntroIndex = 0;
        lastClickTime = -1f;
        isSkippingIntro = false;
        sceneLoadCoroutine = null;
    }



    private void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable means a disabled manager receives
        // no transition requests.
        EventHandler.TransitionEvent += OnTransitionEvent;
    }

    private void OnDisable()
    {
        EventHandler.TransitionEvent -= OnTransitionEvent;
    }

    private void OnTransitionEvent(string sceneToGo, bool showLoadAnim = true, System.Action onComplete = null)
    {
        // A plain transition carries no data, so any leftover data from an earlier request is
        // cleared first.
        ClearPendingData(); // 普通传送时清除可能残留的待处理数据
        if (!isFade)
        {
            StartCoroutine(Transition(sceneToGo, showLoadAnim, onComplete));
        }
    }

    /// <summary>
    /// 带数据传送场景
    /// </summary>
    public void LoadSceneWithData(SceneTransitionData data, bool showLoadAnim = true, System.Action onComplete = null)
    {
        ClearPendingData();
        // The data stays available until the new scene calls ClearPendingData or another request
        // clears it.
        pendingTransitionData = data;
        if (!isFade)
        {
            StartCoroutine(Transition(data.targetScene, showLoadAnim, onComplete));
        }
    }

    /// <summary>
    /// 获取当前待处理的转场数据（新场景虫在此获取数据）
    /// </summary>
    public SceneTransitionData GetPendingData()
    {
        return pendingTransitionData;
    }

    /// <summary>
    /// 清除待处理的转场数据（新场景虫调用）
    /// </summary>
    public void ClearPendingData()
    {
        pendingTransitionData = null;
    }

    /// <summary>
    /// 是否有缓存场景可以恢复
    /// </summary>
    public bool HasCachedScenes()
    {
        return cachedScenes.Count > 0;
    }

    /// <summary>
    /// 清空场景缓存（取消缓存）
    /// </summary>
    public void ClearCachedScenes()
    {
        // Only forgets the entries; the cached scenes stay loaded with their root objects
        // inactive.
        cachedScenes.Clear();
    }


    /// <summary>
    /// 缓存当前场景并跳转到指定场景（不恢复之前缓存的场景，用于从缓存恢复后继续跳转）
    /// </summary>
    public void CacheActiveSceneAndLoad(string sceneToLoad, SceneTransitionData data = null, bool showLoadAnim = true, System.Action onComplete = null)
    {
        // Caching happens at once, before any fade; if the active scene is already cached, nothing
        // new is stored.
        CacheActiveScene(data);
        // With data, the data is kept in the cache entry and pendingTransitionData is left
        // unchanged; without data, pending data is cleared.
        if (data == null)
        {
            ClearPendingData();
        }
        if (!isFade)
        {
            // Transition will not unload the active scene, because that scene's name is now in the
            // cache list.
            StartCoroutine(Transition(sceneToLoad, showLoadAnim, onComplete));
        }
    }

    /// <summary>
    /// 将当前活动场景缓存并卸载，但不加载新场景
    /// 返回被缓存场景的名字，如果没有场景被缓存则返回 null
    /// </summary>
    public string CacheActiveScene(SceneTransitionData data = null)
    {
        Scene current = SceneManager.GetActiveScene();
        if (!current.IsValid() || !current.isLoaded)
            return null;

        // 检查场景是否已经在缓存中
        if (cachedScenes.Exists(e => e.scene == current))
        {
            return null;
        }

        // 获取玩家当前位置
        Vector3 playerPos = Vector3.zero;
        if (PlayerMovement.Instance != null)
        {
            playerPos = PlayerMovement.Instance.transform.position;
        }

        var entry = new SceneCacheEntry
        {
            scene = current,
            rootObjects = new List<RootObjectState>(),
            transitionData = data,
            playerPosition = playerPos // 保存玩家位置
        };

        // Root objects are deactivated rather than unloaded, so the scene and its state stay in
        // memory; wasActive records which ones to re-enable.
        foreach (var go in current.GetRootGameObjects())
        {
            entry.rootObjects.Add(new RootObjectState
            {
                gameObject = go,
                wasActive = go.activeSelf
            });
            go.SetActive(false);
        }

        cachedScenes.Add(entry);
        Debug.Log($"缓存场景: {current.name}, 玩家位置: {playerPos}");
        return current.name;
    }

    /// <summary>
    /// 恢复缓存场景或正常加载
    /// </summary>
    public void RestoreCachedOrLoad(string sceneToLoad, bool showLoadAnim = true, System.Action onComplete = null)
    {
        // Pending data is always cleared, and the restore coroutine does not copy the entry's
        // transitionData back into it.
        ClearPendingData(); // 默认清除旧数据，Restore 等虫确认后再设置
        // When any scene is cached, sceneToLoad is ignored and the most recently cached scene is
        // restored instead.
        if (HasCachedScenes())
        {
            if (!isFade)
                StartCoroutine(RestoreCachedSceneCoroutine(showLoadAnim, onComplete));
        }
        else
        {
            if (!isFade)
                StartCoroutine(Transition(sceneToLoad, showLoadAnim, onComplete));
        }
    }

    private IEnumerator RestoreCachedSceneCoroutine(bool showAnim, System.Action onComplete)
    {
        if (TimeScaleManager.Instance != null)
        {
            // A modifier of 0 freezes scaled time during the restore; the fades use unscaled time,
            // so they still progress.
            TimeScaleManager.Instance.AddModifier(TIME_MODIFIER_ID, 0f);
        }

        // 前置事件
        EventHandler.CallBeforeSceneUnloadEvent();

        // 调用当前场景的 BeginUnload 生命周期
        Scene currentUnloading = SceneManager.GetActiveScene();
        yield return LifecycleInvoker.InvokeSceneLifecycle(currentUnloading, SceneLifecyclePhase.Unloading);

        // 显示 loading
        if (showAnim)
        {
            SetLoadingText();
            loadingSlider.value = 0f;
            fadeCanvasGroup.blocksRaycasts = true;
            fadeCanvasGroup.gameObject.SetActive(true);
            EventHandler.CallInteractionBlock(true);
            yield return Fade(1f);
        }

        // 卸载当前场景
        yield return SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene());

        // 恢复缓存场景
        SceneCacheEntry entry = cachedScenes[cachedScenes.Count - 1];
        cachedScenes.RemoveAt(cachedScenes.Count - 1);

        foreach (var rootState in entry.rootObjects)
        {
            // Objects destroyed or moved to another scene since caching are skipped, and objects
            // that were inactive when cached stay inactive.
            if (rootState.gameObject != null && rootState.gameObject.scene == entry.scene)
            {
                if (rootState.wasActive)
                    rootState.gameObject.SetActive(true);
            }
        }

        SceneManager.SetActiveScene(entry.scene);
        // Runs the same camera, EventSystem and canvas cleanup that a fresh load gets, now on the
        // re-enabled objects.
        CleanupScene(entry.scene);

        // 恢复玩家位置
        if (PlayerMovement.Instance != null)
        {
            // Puts back the position saved at caching time, unlike Transition, which moves the
            // player to the origin.
            PlayerMovement.Instance.SetPlayerPosition(entry.playerPosition);
            Debug.Log($"恢复玩家位置: {entry.playerPosition}");
        }

        // 新场景生命周期：OnReady
        Scene sceneAfterRestore = SceneManager.GetActiveScene();
        yield return LifecycleInvoker.InvokeSceneLifecycle(sceneAfterRestore, SceneLifecyclePhase.Ready);

        // 后置事件
        EventHandler.CallAfterSceneLoadEvent(sceneAfterRestore.name);

        // 隐藏 loading
        if (showAnim)
        {
            yield return Fade(0f);
            fadeCanvasGroup.blocksRaycasts = false;
            fadeCanvasGroup.gameObject.SetActive(false);
            EventHandler.CallInteractionBlock(false);
        }
        if (TimeScaleManager.Instance != null)
        {
            // Releases the time freeze by the same key that was added at the start.
            TimeScaleManager.Instance.RemoveModifier(TIME_MODIFIER_ID);
        }
        // Unlike Transition, onComplete here runs after the overlay is hidden and time has
        // resumed.
        onComplete?.Invoke();
        yield return null;
    }

    private IEnumerator Transition(string sceneName, bool showAnim, System.Action onComplete = null)
    {
        if (TimeScaleManager.Instance != null)
        {
            TimeScaleManager.Instance.AddModifier(TIME_MODIFIER_ID, 0f);
        }
        // 记录正在卸载的场景
        EventHandler.CallBeforeSceneUnloadEvent();

        // 调用当前场景的 BeginUnload 生命周期
        Scene currentUnloading = SceneManager.GetActiveScene();
        yield return LifecycleInvoker.InvokeSceneLifecycle(currentUnloading, SceneLifecyclePhase.Unloading);
        
        // 可选地播放加载动画
        if (showAnim)
        {
            SetLoadingText();
            loadingSlider.value = 0f;
            fadeCanvasGroup.blocksRaycasts = true;
            fadeCanvasGroup.gameObject.SetActive(true);
            EventHandler.CallInteractionBlock(true);
            yield return Fade(1f);
        }
        
        // 卸载当前场景（如果它不在缓存列表中）
        Scene current = SceneManager.GetActiveScene();
        // Matched by name here, while ClearAllScenes matches Scene handles; a cached active scene
        // stays loaded.
        if (!cachedScenes.Exists(e => e.scene.name == current.name))
        {
            yield return SceneManager.UnloadSceneAsync(current);
        }
        else
        {
            Debug.Log($"跳过卸载已缓存场景: {current.name}");
        }
        
        // 卸载所有未缓存的其他场景
        yield return ClearAllScenes();
        
        // === 清理菜单相关状态 ===
        yield return SceneLayerManager.Instance.CloseAllMenuScenes(null);
        EventQueueManager.Instance.ClearQueue();
        yield return CustomOffsetSystemExtensions.CleanupCacheCoroutine(64);
        
        // 加载并设置目标场景为当前活动场景
        yield return LoadSceneSetActive(sceneName);
        
        // 调用新场景加载完成后的回调
        onComplete?.Invoke();
        
        // 进度条动画
        if (showAnim)
        {
            yield return AnimateLoadingSlider();
        }
        
        // 设置玩家位置到场景出生点
        PlayerMovement.Instance?.SetPlayerPosition(new Vector3(0f, 0f, 0f));
        CameraFollowPlayer.Instance.gameObject.transform.position = new Vector3(0f, 0f, 0f);
        
        // 调用当前场景的生命周期
        Scene currentScene = SceneManager.GetActiveScene();
        yield return LifecycleInvoker.InvokeSceneLifecycle(currentScene, SceneLifecyclePhase.Ready);
        
        // 记录新场景
        EventHandler.CallAfterSceneLoadEvent(sceneName);
        
        // 隐藏加载动画
        if (showAnim)
        {
            yield return Fade(0f);
            fadeCanvasGroup.blocksRaycasts = false;
            fadeCanvasGroup.gameObject.SetActive(false);
            EventHandler.CallInteractionBlock(false);
        }

        if (TimeScaleManager.Instance != null)
        {
            TimeScaleManager.Instance.RemoveModifier(TIME_MODIFIER_ID);
        }
        
        yield return null;
    }

    /// <summary>
    /// 加载目标场景且设置为当前活动场景
    /// </summary>
    private IEnumerator LoadSceneSetActive(string sceneName)
    {
        // Additive loading leaves already loaded scenes, such as cached ones, in place.
        yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        // Takes the last scene in SceneManager's list as the one just loaded.
        Scene newScene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
        SceneManager.SetActiveScene(newScene);
        
        // Cleanup runs before the Loaded lifecycle, so scene scripts already see the shared camera
        // and EventSystem.
        CleanupScene(newScene);

        // 调用生命周期阶段
        yield return LifecycleInvoker.InvokeSceneLifecycle(newScene, SceneLifecyclePhase.Loaded);
    }

    /// <summary>
    /// 卸载当前所有场景
    /// </summary>
    private IEnumerator ClearAllScenes()
    {
        // Walks from the end down to index 1, so unloading does not shift indices still to be
        // visited, and the scene at index 0 is never unloaded here.
        for (int i = SceneManager.sceneCount - 1; i > 0; i--)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            // Skips the active scene and any cached scene, matched by Scene handle.
            if (scene.isLoaded && scene != SceneManager.GetActiveScene() && !cachedScenes.Exists(e => e.scene == scene))
            {
                yield return SceneManager.UnloadSceneAsync(scene);
            }
        }
    }

    /// <summary>
    /// 设置加载界面文字
    /// </summary>
    private void SetLoadingText()
    {
        if (loadingTexts != null && loadingTexts.loadingTexts.Count > 0)
        {
            // The integer Random.Range excludes its maximum, so a list of 3 gives indices 0 to 2.
            int randomIndex = Random.Range(0, loadingTexts.loadingTexts.Count);
            LoadingTexts.LoadingText randomText = loadingTexts.loadingTexts[randomIndex];
            loadingText_Title.text = randomText.title;
            loadingText_description.text = randomText.description;
        }
        else
        {
            loadingText_Title.text = "Loading...";
            loadingText_description.text = "Please wait.";
        }
    }

    /// <summary>
    /// 清理场景中的多余Camera和EventSystem
    /// </summary>
    private void CleanupScene(Scene scene)
    {
        foreach (GameObject go in scene.GetRootGameObjects())
        {
            // 检查该场景是否包含摄像机并销毁
            foreach (Camera cam in go.GetComponentsInChildren<Camera>(true))
            {
                // Only extra cameras tagged MainCamera are destroyed; other cameras in the scene
                // are kept.
                if (cam != mainCamera && cam.CompareTag("MainCamera"))
                {
                    Destroy(cam.gameObject);
                }
            }
            // 检查该场景是否包含EventSystem并销毁
            foreach (EventSystem es in go.GetComponentsInChildren<EventSystem>(true))
            {
                // Every EventSystem other than the shared one is destroyed, leaving a single one
                // for input.
                if (es != mainEventSystem)
                {
                    Destroy(es.gameObject);
                }
            }
            // 检查该场景是否包含Canvas并设置相机
            foreach (Canvas canvas in go.GetComponentsInChildren<Canvas>(true))
            {
                // Overlay canvases need no camera, so only world-space and camera-space canvases
                // are pointed at the shared camera.
                if (canvas.renderMode == RenderMode.WorldSpace || canvas.renderMode == RenderMode.ScreenSpaceCamera)
                {
                    canvas.worldCamera = mainCamera;
                }
            }
        }
    }

    /// <summary>
    /// 随机推进进度条
    /// </summary>
    private IEnumerator AnimateLoadingSlider()
    {
        loadingSlider.value = 0f;
        float elapsed = 0f;
        float duration = Settings.transitionLoadingDuration;

        // Each round adds a random step and then waits a random unscaled time; with steps of 0.25
        // and waits of 0.1, the bar fills after 4 rounds, about 0.4 seconds, if the duration is
        // longer.
        while (loadingSlider.value < 1f)
        {
            float increment = Random.Range(Settings.transitionSliderPerStepMin, Settings.transitionSliderPerStepMax);
            loadingSlider.value = Mathf.Min(loadingSlider.value + increment, 1f);

            float waitTime = Random.Range(Settings.transitionSliderPerStepWaitTimeMin, Settings.transitionSliderPerStepWaitTimeMax);
            yield return new WaitForSecondsRealtime(waitTime);
            elapsed += waitTime;

            // Once the total waited time passes transitionLoadingDuration, the bar snaps to 1 and
            // the loop stops, whatever the step sizes.
            if (elapsed > duration)
            {
                loadingSlider.value = 1f;
                break;
            }
        }
    }

    /// <summary>
    /// 淡入淡出效果
    /// </summary>
    private IEnumerator Fade(float targetAlpha)
    {
        isFade = true;
        // Speed is fixed from the starting gap, so any fade takes about transitionFadeDuration
        // seconds; going from 0 to 1 over a duration of 0.5 moves 2 alpha per second.
        float speed = Mathf.Abs(fadeCanvasGroup.alpha - targetAlpha) / Settings.transitionFadeDuration;
        // MoveTowards lands exactly on the target, which ends the loop; if alpha already matches,
        // the loop is skipped and isFade resets at once.
        while (!Mathf.Approximately(fadeCanvasGroup.alpha, targetAlpha))
        {
            fadeCanvasGroup.alpha = Mathf.MoveTowards(fadeCanvasGroup.alpha, targetAlpha, speed * Time.unscaledDeltaTime);
            yield return null;
        }
        isFade = false;
    }
    
    /// <summary>
    /// 检查指定场景是否被缓存
    /// </summary>
    public bool IsSceneCached(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName)) return false;
        // Matched by name, ignoring entries whose Scene handle is no longer valid.
        return cachedScenes.Exists(entry =>
            entry.scene.IsValid() &&
            entry.scene.name == sceneName);
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();

        // 停止所有DOTween动画
        DOTween.Kill(introPanelCanvasGroup);
        DOTween.Kill(introTextCanvasGroup);
    }
}
