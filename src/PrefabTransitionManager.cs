/*
 * Loads and unloads configured prefab instances in answer to events from EventHandler, each under
 * one of four visual treatments: a black overlay, a fade of the instance itself, a screen shatter,
 * or none. Live instances are kept in a dictionary keyed by PrefabSceneType. Repeat requests for a
 * type that is already loading or unloading only add their callbacks to a pending list, and that
 * list runs once when the work is done. A shared flag makes all load and unload sequences run one
 * after another, so no two of them use the overlay at the same time. In each sequence the
 * before-event comes first, then the cover, the instantiate or destroy, the after-event and
 * callbacks, then the lifecycle hooks and the reveal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;


public class PrefabTransitionManager : Singleton<PrefabTransitionManager>
{
    [UnityEngine.HeaderAttribute("场景配置")]
    public PrefabSceneConfig sceneConfig;
    [SerializeField] CanvasGroup prefabFadeCanvasGroup;
    
    [SerializeField] private Canvas prefabFadeCanvas; // 过渡 Canvas 引用
    
    private const string UI_EFFECT_SORT_LAYER = "UIEffect"; // UI特效层级名称（用于过渡效果）
    
    [UnityEngine.HeaderAttribute("过渡动画设置")]
    public bool enableTransition = true; // 全局开关
    
    [UnityEngine.HeaderAttribute("破碎效果")]
    [SerializeField] private ScreenShatterEffect screenShatterEffect; // 破碎效果组件

    //Dictionary to store instantiated prefabs
    private Dictionary<PrefabSceneType, GameObject> loadedPrefabs = new Dictionary<PrefabSceneType, GameObject>();
    /// <summary>
    /// Holds the types whose load coroutine has started but not finished. While a type is in this
    /// set, new load requests for it only add their callbacks.
    /// </summary>
    private HashSet<PrefabSceneType> loadingSet = new HashSet<PrefabSceneType>();
    /// <summary>
    /// Callbacks waiting for a load, keyed by type. The entry is created when the load starts and
    /// removed by InvokeCallbacks once the instance has been created.
    /// </summary>
    private Dictionary<PrefabSceneType, List<Action>> pendingLoadCallbacks = new Dictionary<PrefabSceneType, List<Action>>();
    /// <summary>
    /// The unload counterpart of loadingSet, with the same merging rule.
    /// </summary>
    private HashSet<PrefabSceneType> unloadingSet = new HashSet<PrefabSceneType>();
    /// <summary>
    /// Callbacks waiting for an unload, filled and cleared the same way as pendingLoadCallbacks.
    /// </summary>
    private Dictionary<PrefabSceneType, List<Action>> pendingUnloadCallbacks = new Dictionary<PrefabSceneType, List<Action>>();
    /// <summary>
    /// Per-request transition choices, read by GetTransitionType and LoadPrefabAsync and removed at
    /// the end of each sequence. A request that merges into an in-flight load can still replace the
    /// value, but this only takes effect if the sequence has not read it yet.
    /// </summary>
    private Dictionary<PrefabSceneType, PrefabTransitionType?> loadTransitionOverrides = new Dictionary<PrefabSceneType, PrefabTransitionType?>();
    private Dictionary<PrefabSceneType, PrefabTransitionType?> unloadTransitionOverrides = new Dictionary<PrefabSceneType, PrefabTransitionType?>();

    // 当前加载/缓存的游戏对象的引用
    private GameObject currentLoadGameObject;
    // 标记当前是否正在进行淡入淡出
    private bool isPrefabFade = false;
    /// <summary>
    /// True while any load or unload sequence runs, for any type. Waiting coroutines test it every
    /// frame, and the first one to see it false sets it before its first yield, so the next waiter
    /// sees it as true.
    /// </summary>
    private bool isProcessingTransitionSequence = false;

    protected override void Awake()
    {
        base.Awake(); // Call base Awake if needed (from Singleton)
        currentLoadGameObject = null; // Initialize
        // 确保过渡 Canvas 初始化时是隐藏的
        if (prefabFadeCanvasGroup != null)
        {
            // Hidden, transparent and click-through: this is the state that PrefabFade expects
            // before fading to 1 and that it restores after fading to 0.
            prefabFadeCanvasGroup.gameObject.SetActive(false);
            prefabFadeCanvasGroup.alpha = 0f;
            prefabFadeCanvasGroup.blocksRaycasts = false; // 隐藏时不应阻挡射线
        }
        
        // 获取或查找破碎效果组件
        if (screenShatterEffect == null)
        {
            // Falls back to a ScreenShatterEffect on this same GameObject. If none is found,
            // Shatter loads run with no effect at all, as handled in LoadWithShatterTransition.
            screenShatterEffect = GetComponent<ScreenShatterEffect>();
            if (screenShatterEffect == null)
            {
                Debug.LogWarning("[PrefabTransitionManager] 未找到 ScreenShatterEffect 组件，破碎过渡将无法使用");
            }
        }
    }
    
    /// <summary>
    /// 监听 EventHandler 中的事件.
    /// </summary>
    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means a disabled manager gets no
        // requests. Which overload is bound depends on each event's delegate type.
        EventHandler.PrefabLoadEventInternal += OnPrefabLoadRequested;
        EventHandler.PrefabUnloadEventInternal += OnPrefabUnloadRequested;
    }
    
    /// <summary>
    /// 移除 EventHandler 中的监听.
    /// </summary>
    private void OnDisable()
    {
        EventHandler.PrefabLoadEventInternal -= OnPrefabLoadRequested;
        EventHandler.PrefabUnloadEventInternal -= OnPrefabUnloadRequested;
    }
    
    /// <summary>
    /// 处理预制体加载请求.
    /// </summary>
    private void OnPrefabLoadRequested(PrefabSceneType prefabType, Action onEnd, PrefabTransitionType? overrideTransition)
    {
        // 检查预制体是否已经加载,若已经加载则跳过
        if (IsPrefabLoaded(prefabType))
        {
            // An already loaded type gets its callback at once, with no events and no transition.
            // An exception from the callback is logged and does not reach the caller.
            try { onEnd?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            return;
        }

        // The override is stored before the in-flight check, so a merging request can also change
        // the transition of a sequence that is still waiting.
        if (overrideTransition.HasValue)
        {
            loadTransitionOverrides[prefabType] = overrideTransition.Value;
        }

        // 防重入:若已经在加载
        if (loadingSet.Contains(prefabType))
        {
            // 合并回调
            if (!pendingLoadCallbacks.ContainsKey(prefabType))
            {
                // InvokeCallbacks removes the list partway through a sequence, before the type
                // leaves loadingSet, so the list is created again if it is missing.
                pendingLoadCallbacks[prefabType] = new List<Action>();
            }
            if (onEnd != null) pendingLoadCallbacks[prefabType].Add(onEnd);
            return;
        }

        // Starts the first request for this type. For example, if two requests for one type arrive
        // in the same frame, only one coroutine is started and both callbacks run together once.
        loadingSet.Add(prefabType);
        pendingLoadCallbacks[prefabType] = new List<Action>();
        if (onEnd != null) pendingLoadCallbacks[prefabType].Add(onEnd);

        StartCoroutine(LoadPrefabTransition(prefabType));
    }

    private void OnPrefabLoadRequested(PrefabSceneType prefabType, Action onEnd)
    {
        // Passes a null override, so the config or the default decides the transition.
        OnPrefabLoadRequested(prefabType, onEnd, null);
    }
    
    /// <summary>
    /// 处理预制体卸载请求.
    /// </summary>
    private void OnPrefabUnloadRequested(PrefabSceneType prefabType, Action onEnd, PrefabTransitionType? overrideTransition)
    {
        // 检查是否已经加载。若未加载则直接触发回调
        if (!IsPrefabLoaded(prefabType))
        {
            // 未加载视为已经卸载，仍然通知监听者
            EventHandler.CallAfterPrefabUnloadEvent(prefabType);
            // A type that is not loaded counts as already unloaded: the after-unload event and the
            // callback fire, but the before-unload event and any transition do not.
            try { onEnd?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            return;
        }

        if (overrideTransition.HasValue)
        {
            unloadTransitionOverrides[prefabType] = overrideTransition.Value;
        }

        // Merges repeat unload requests exactly as load requests are merged.
        if (unloadingSet.Contains(prefabType))
        {
            if (!pendingUnloadCallbacks.ContainsKey(prefabType))
            {
                pendingUnloadCallbacks[prefabType] = new List<Action>();
            }
            if (onEnd != null) pendingUnloadCallbacks[prefabType].Add(onEnd);
            return;
        }

        // Starts the unload for the first request of this type. The coroutine may first wait for
        // another sequence to finish.
        unloadingSet.Add(prefabType);
        pendingUnloadCallbacks[prefabType] = new List<Action>();
        if (onEnd != null) pendingUnloadCallbacks[prefabType].Add(onEnd);

        StartCoroutine(UnloadPrefabTransition(prefabType));
    }

    private void OnPrefabUnloadRequested(PrefabSceneType prefabType, Action onEnd)
    {
        // Passes a null override, so the config or the default decides the transition.
        OnPrefabUnloadRequested(prefabType, onEnd, null);
    }

    // 加载预制体过渡动画协程
    private IEnumerator LoadPrefabTransition(PrefabSceneType prefabType)
    {
        // Waits one frame at a time for any other sequence to finish. Meanwhile the type is
        // already in loadingSet, so duplicate requests merge.
        while (isProcessingTransitionSequence)
        {
            yield return null;
        }

        isProcessingTransitionSequence = true;

        // The before-load event and the input block come before any visual change. Every branch
        // below reaches the unblock at the end.
        EventHandler.CallBeforePrefabLoadEvent(prefabType);
        // 过渡开始前屏蔽交互
        EventHandler.CallInteractionBlock(true);

        // Read only after the wait, so an override stored during the wait still applies.
        bool shouldTransition = ShouldUseTransition(prefabType);
        PrefabTransitionType transitionType = GetTransitionType(prefabType, true);

        if (shouldTransition && transitionType == PrefabTransitionType.Shatter)
        {
            // LoadWithShatterTransition itself does the load, the after-event, the callbacks and
            // the Ready phase.
            yield return LoadWithShatterTransition(prefabType);
        }
        else if (shouldTransition && transitionType == PrefabTransitionType.BlackScreen && prefabFadeCanvasGroup != null)
        {
            // Stops any running tween on the overlay and makes it block input. The fade-in passes
            // no instance, so the overlay takes the UIEffect layer and keeps its current order.
            DOTween.Kill(prefabFadeCanvasGroup);
            prefabFadeCanvasGroup.blocksRaycasts = true;
            prefabFadeCanvasGroup.gameObject.SetActive(true);
            yield return PrefabFade(1, prefabFadeCanvasGroup, prefabType);
            yield return LoadPrefabAsync(prefabType);
            EventHandler.CallAfterPrefabLoadEvent(prefabType);
            // Callbacks run while the screen is still black, before the Ready phase and the
            // fade-out.
            InvokeCallbacks(pendingLoadCallbacks, prefabType);
            if (currentLoadGameObject != null)
            {
                yield return LifecycleInvoker.InvokePrefabLifecycle(currentLoadGameObject, PrefabLifecyclePhase.Ready);
            }
            yield return PrefabFade(0, prefabFadeCanvasGroup, prefabType, currentLoadGameObject);
            prefabFadeCanvasGroup.blocksRaycasts = false;
            prefabFadeCanvasGroup.gameObject.SetActive(false);
        }
        else if (shouldTransition && transitionType == PrefabTransitionType.Fade)
        {
            // LoadPrefabAsync has already set this instance's CanvasGroup to alpha 0 because the
            // load type is Fade. The Ready phase therefore runs while the instance is invisible,
            // and then the instance fades in.
            yield return LoadPrefabAsync(prefabType);
            EventHandler.CallAfterPrefabLoadEvent(prefabType);
            InvokeCallbacks(pendingLoadCallbacks, prefabType);
            if (currentLoadGameObject != null)
            {
                var instCg = currentLoadGameObject.GetComponent<CanvasGroup>() ?? currentLoadGameObject.AddComponent<CanvasGroup>();
                DOTween.Kill(instCg);
                yield return LifecycleInvoker.InvokePrefabLifecycle(currentLoadGameObject, PrefabLifecyclePhase.Ready);
                yield return PrefabFade(1, instCg, prefabType, currentLoadGameObject);
                // Sets alpha to exactly 1 once the tween has ended.
                instCg.alpha = 1f;
            }
        }
        else
        {
            // Covers no transition and every case that cannot run. For example, BlackScreen with
            // no overlay assigned ends up here, and so does any type whose useTransition is false.
            yield return LoadPrefabAsync(prefabType);
            EventHandler.CallAfterPrefabLoadEvent(prefabType);
            InvokeCallbacks(pendingLoadCallbacks, prefabType);
            if (currentLoadGameObject != null)
            {
                yield return LifecycleInvoker.InvokePrefabLifecycle(currentLoadGameObject, PrefabLifecyclePhase.Ready);
            }
        }

        // Dropping the override makes the next request use the config again. The flag is cleared
        // last, so a waiting sequence starts only after this one has fully released its state.
        loadTransitionOverrides.Remove(prefabType);
        EventHandler.CallInteractionBlock(false);
        loadingSet.Remove(prefabType);
        isProcessingTransitionSequence = false;
    }

    // 卸载预制体过渡动画协程
    private IEnumerator UnloadPrefabTransition(PrefabSceneType prefabType)
    {
        // Waits for any other sequence in the same way as the load coroutine.
        while (isProcessingTransitionSequence)
        {
            yield return null;
        }

        isProcessingTransitionSequence = true;

        EventHandler.CallBeforePrefabUnloadEvent(prefabType);

        // The instance is captured first, so the Unloading phase runs before any visual change and
        // whatever transition type is chosen.
        var instanceToUnload = GetLoadedPrefab(prefabType);
        if (instanceToUnload != null)
        {
            yield return LifecycleInvoker.InvokePrefabLifecycle(instanceToUnload, PrefabLifecyclePhase.Unloading);
        }

        bool shouldTransition = ShouldUseTransition(prefabType);
        PrefabTransitionType transitionType = GetTransitionType(prefabType, false);

        if (shouldTransition && transitionType == PrefabTransitionType.BlackScreen && prefabFadeCanvasGroup != null)
        {
            DOTween.Kill(prefabFadeCanvasGroup);
            prefabFadeCanvasGroup.blocksRaycasts = true;
            prefabFadeCanvasGroup.gameObject.SetActive(true);
            // Passes the instance, so the overlay is sorted above that instance's Canvas before it
            // becomes opaque.
            yield return PrefabFade(1, prefabFadeCanvasGroup, prefabType, instanceToUnload);
            yield return UnloadPrefabAsync(prefabType);
            EventHandler.CallAfterPrefabUnloadEvent(prefabType);
            InvokeCallbacks(pendingUnloadCallbacks, prefabType);
            yield return PrefabFade(0, prefabFadeCanvasGroup, prefabType);
            prefabFadeCanvasGroup.blocksRaycasts = false;
            prefabFadeCanvasGroup.gameObject.SetActive(false);
        }
        else if (shouldTransition && transitionType == PrefabTransitionType.Fade && instanceToUnload != null)
        {
            // Fades the instance itself to 0. In this branch the callbacks run before the
            // after-unload event.
            var cg = instanceToUnload.GetComponent<CanvasGroup>();
            if (cg == null) cg = instanceToUnload.AddComponent<CanvasGroup>();
            DOTween.Kill(cg);
            yield return PrefabFade(0, cg, prefabType, instanceToUnload);
            yield return UnloadPrefabAsync(prefabType);
            InvokeCallbacks(pendingUnloadCallbacks, prefabType);
            EventHandler.CallAfterPrefabUnloadEvent(prefabType);
        }
        else if (shouldTransition && transitionType == PrefabTransitionType.Shatter)
        {
            // Unloading has no shatter animation. It uses the black overlay when one is assigned
            // and no transition otherwise.
            if (prefabFadeCanvasGroup != null)
            {
                DOTween.Kill(prefabFadeCanvasGroup);
                prefabFadeCanvasGroup.blocksRaycasts = true;
                prefabFadeCanvasGroup.gameObject.SetActive(true);
                yield return PrefabFade(1, prefabFadeCanvasGroup, prefabType, instanceToUnload);
                yield return UnloadPrefabAsync(prefabType);
                EventHandler.CallAfterPrefabUnloadEvent(prefabType);
                InvokeCallbacks(pendingUnloadCallbacks, prefabType);
                yield return PrefabFade(0, prefabFadeCanvasGroup, prefabType);
                prefabFadeCanvasGroup.blocksRaycasts = false;
                prefabFadeCanvasGroup.gameObject.SetActive(false);
            }
            else
            {
                yield return UnloadPrefabAsync(prefabType);
                EventHandler.CallAfterPrefabUnloadEvent(prefabType);
                InvokeCallbacks(pendingUnloadCallbacks, prefabType);
            }
        }
        else
        {
            yield return UnloadPrefabAsync(prefabType);
            EventHandler.CallAfterPrefabUnloadEvent(prefabType);
            InvokeCallbacks(pendingUnloadCallbacks, prefabType);
        }

        // Clears the override and the unloading mark, lifts the input block, and then lets the
        // next sequence run.
        unloadTransitionOverrides.Remove(prefabType);
        unloadingSet.Remove(prefabType);
        EventHandler.CallInteractionBlock(false);
        isProcessingTransitionSequence = false;
    }

    /// <summary>
    /// Runs each queued callback in order and logs exceptions, so one failing callback does not
    /// stop the others, then removes the entry. A type with no entry does nothing.
    /// </summary>
    private void InvokeCallbacks(Dictionary<PrefabSceneType, List<Action>> dict, PrefabSceneType type)
    {
        if (dict.TryGetValue(type, out var list) && list != null)
        {
            foreach (var cb in list)
            {
                try { cb?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            }
            dict.Remove(type);
        }
    }

    /// <summary>
    /// Checks the override for the requested direction first, then the config, then falls back to
    /// BlackScreen. For example, a type set to Fade in the config and loaded with a Shatter
    /// override loads with Shatter, but unloads with Fade if no unload override is given.
    /// </summary>
    private PrefabTransitionType GetTransitionType(PrefabSceneType prefabType, bool isLoad)
    {
        if (isLoad && loadTransitionOverrides.TryGetValue(prefabType, out var loadOverride) && loadOverride.HasValue)
        {
            return loadOverride.Value;
        }

        if (!isLoad && unloadTransitionOverrides.TryGetValue(prefabType, out var unloadOverride) && unloadOverride.HasValue)
        {
            return unloadOverride.Value;
        }

        if (sceneConfig != null)
        {
            PrefabSceneInfo sceneInfo = sceneConfig.GetSceneInfo(prefabType);
            if (sceneInfo != null)
            {
                return sceneInfo.transitionType;
            }
        }
        return PrefabTransitionType.BlackScreen;
    }

    // 兼容旧调用（默认按加载类型）
    private PrefabTransitionType GetTransitionType(PrefabSceneType prefabType)
    {
        // Reads only the config and ignores all overrides.
        if (sceneConfig != null)
        {
            PrefabSceneInfo sceneInfo = sceneConfig.GetSceneInfo(prefabType);
            if (sceneInfo != null)
            {
                return sceneInfo.transitionType;
            }
        }
        return PrefabTransitionType.BlackScreen;
    }
    
    /// <summary>
    /// 判断是否需要使用过渡动画.
    /// </summary>
    private bool ShouldUseTransition(PrefabSceneType prefabType)
    {
        // 如果配置中有场景信息，使用配置中的设置
        if (sceneConfig != null)
        {
            // A config entry's useTransition wins even when enableTransition is false. The global
            // flag counts only for types with no config entry, and overrides never decide whether
            // a transition runs.
            PrefabSceneInfo sceneInfo = sceneConfig.GetSceneInfo(prefabType);
            if (sceneInfo != null)
            {
                return sceneInfo.useTransition;
            }
        }
        
        // 否则使用全局设置
        return enableTransition;
    }
    
    /// <summary>
    /// 使用破碎效果加载预制体（无淡入淡出）.
    /// </summary>
    private IEnumerator LoadWithShatterTransition(PrefabSceneType prefabType)
    {
        // Without the effect, falls back to the same steps as a load with no transition.
        if (screenShatterEffect == null)
        {
            Debug.LogError("[PrefabTransitionManager] ScreenShatterEffect 未配置，回退到无过渡加载");
            yield return LoadPrefabAsync(prefabType);
            EventHandler.CallAfterPrefabLoadEvent(prefabType);
            InvokeCallbacks(pendingLoadCallbacks, prefabType);
            if (currentLoadGameObject != null)
            {
                yield return LifecycleInvoker.InvokePrefabLifecycle(currentLoadGameObject, PrefabLifecyclePhase.Ready);
            }
            yield break;
        }
        
        // 在预制体加载前发送停止移动事件
        MovementEventHandler.CallPlayerStopMoveEvent();
        
        // 防止玩家在过渡期间发起PickUp
        EventHandler.CallInteractionBlock(true);
        
        // 创建一个标志来跟踪加载操作是否完成
        Coroutine loadCoroutine = StartCoroutine(LoadPrefabAsync(prefabType));
        
        // 在加载操作开始后立即播放破碎动画
        // 这将覆盖加载时间，使过渡看起来更流畅
        screenShatterEffect.TriggerShatter();
        
        // 等待破碎效果的裂纹动画完成（不包括掉落动画）
        float crackDuration = screenShatterEffect.GetCrackAnimationDuration();
        // Real-time waiting, so the transition is not stalled when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(crackDuration);
        
        // 确保加载已完成，如果还未完成则等待
        yield return loadCoroutine;
        
        // Reached only after both the crack animation and the load are done.
        EventHandler.CallAfterPrefabLoadEvent(prefabType);
        InvokeCallbacks(pendingLoadCallbacks, prefabType);
        
        // 淡出预制体的扰动层
        if (currentLoadGameObject != null)
        {
            yield return LifecycleInvoker.InvokePrefabLifecycle(currentLoadGameObject, PrefabLifecyclePhase.Ready);
        }
        
        // 不等待碎片掉落动画完成，让预制体马上开始交互
        // 碎片将在后台继续下落动画，完成后自动销毁
        yield return new WaitForSecondsRealtime(0.3f);
    }

    // 加载预制体的协程
    private IEnumerator LoadPrefabAsync(PrefabSceneType prefabType)
    {
        // With no config, no entry or no prefab, this logs and ends without creating anything. The
        // caller still fires the after-load event and the callbacks, so neither can count on an
        // instance existing.
        if (sceneConfig == null)
        {
            Debug.LogError("PrefabSceneConfig is null!");
            yield break;
        }

        PrefabSceneInfo sceneInfo = sceneConfig.GetSceneInfo(prefabType);
        if (sceneInfo == null)
        {
            Debug.LogError($"Scene info for type {prefabType} not found in config!");
            yield break;
        }

        GameObject prefabToLoad = sceneInfo.prefab;
        if (prefabToLoad == null)
        {
            Debug.LogError($"Prefab for type {prefabType} not assigned in config!");
            yield break;
        }

        // 实例化预制体
        // instantiatedPrefab 是仅仅实例化，并没有激活的
        GameObject instantiatedPrefab = Instantiate(prefabToLoad);
        // The instance stays inactive through parenting, placement and cleanup, and is activated
        // only if setActiveOnLoad is set.
        instantiatedPrefab.SetActive(false); // 先隐藏，避免布局计算问题和闪烁

        // 移动到指定场景和父对象
        // 将这个预制对象，从当前场景移动到指定场景。这对于把对象放到特定的场景非常有用
        SceneManager.MoveGameObjectToScene(instantiatedPrefab, gameObject.scene);
        // With worldPositionStays false, the spawn values below are local to the configured
        // parent. Without a parent they apply at the scene root.
        if (sceneInfo.parentTransform != null)
        {
            instantiatedPrefab.transform.SetParent(sceneInfo.parentTransform, false);
        }

        // 设置Transform（相对父对象）
        instantiatedPrefab.transform.localPosition = sceneInfo.spawnPosition;
        instantiatedPrefab.transform.localEulerAngles = sceneInfo.spawnRotation;
        instantiatedPrefab.transform.localScale = sceneInfo.spawnScale;

        // 如果需要淡入动画
        // 添加 CanvasGroup 用于控制 Alpha
        if (GetTransitionType(prefabType, true) == PrefabTransitionType.Fade)
        {
            // Alpha is set to 0 while the instance is still inactive, so a Fade load never shows a
            // frame at full opacity.
            CanvasGroup canvasGroup = instantiatedPrefab.GetComponent<CanvasGroup>();
            if (canvasGroup == null) canvasGroup = instantiatedPrefab.AddComponent<CanvasGroup>();
            DOTween.Kill(canvasGroup);
            canvasGroup.alpha = 0;
        }
        
        // 清理相机、EventSystem
        yield return CleanupPrefab(instantiatedPrefab); // 清理可能冲突的组件

        if (sceneInfo.setActiveOnLoad)
        {
            instantiatedPrefab.SetActive(true);
        }

        // Replaces any earlier entry for this type. currentLoadGameObject always points to the
        // latest load, which the sequences read once this method returns.
        loadedPrefabs[prefabType] = instantiatedPrefab;
        currentLoadGameObject = instantiatedPrefab; // Store reference
        // 预制体加载完成生命周期
        yield return LifecycleInvoker.InvokePrefabLifecycle(instantiatedPrefab, PrefabLifecyclePhase.Loaded);
    }

    // 卸载预制体的协程
    private IEnumerator UnloadPrefabAsync(PrefabSceneType prefabType)
    {
        // Waits 0.05 seconds of real time before destroying, and does nothing for a type that has
        // no live instance.
        if (loadedPrefabs.ContainsKey(prefabType) && loadedPrefabs[prefabType] != null)
        {
            // 添加徘徊延迟，让UI上注册的事件都能够享受到过渡的开始
            yield return new WaitForSecondsRealtime(0.05f); // 稍微延迟销毁，让可能的最后更新完成
            Destroy(loadedPrefabs[prefabType]);
            loadedPrefabs.Remove(prefabType);
        }
        // Clean up current load reference if set - 确保无悬空引用
        if (currentLoadGameObject != null && !loadedPrefabs.ContainsValue(currentLoadGameObject))
        {
             // Clears the reference only when it no longer points to any instance in the
             // dictionary, so it survives if it points to another type's instance.
             currentLoadGameObject = null;
        }
        // Gives one frame, so the Destroy has taken effect before the caller fires the
        // after-unload event.
        yield return null;
    }
    
    // 预制体加载/卸载的淡入淡出效果
    // targetInstance: 蒙层应显示在此实例之上
    private IEnumerator PrefabFade(float targetAlpha, CanvasGroup currentCanvasGroup, PrefabSceneType prefabType = PrefabSceneType.None, GameObject targetInstance = null)
    {
        // 标记正在淡入淡出
        isPrefabFade = true;
        
        // 确保Group不为空
        if (currentCanvasGroup == null)
        {
            // A null group ends the fade at once with no change.
            isPrefabFade = false;
            yield break;
        }
        
        // 确保之前的淡入淡出操作已停止
        DOTween.Kill(currentCanvasGroup);
        
        // 如果是激活操作且使用过渡Canvas，则确保Canvas可见
        if (currentCanvasGroup == prefabFadeCanvasGroup && targetAlpha > 0)
        {
            // 激活过渡Canvas前，先更新其层级以确保显示在正确的UI之上
            UpdateTransitionCanvasSortOrder(targetInstance);
            
            // Fading the overlay in makes it visible and input-blocking first, after its sort
            // order has been updated.
            prefabFadeCanvasGroup.gameObject.SetActive(true);
            prefabFadeCanvasGroup.blocksRaycasts = true;
        }
        
        // 确保使用足够的默认值
        float fadeDuration = Settings.Fade.InstanceFadeDuration;
        // The overlay's default duration replaces the one for instances, but any config entry for
        // the type replaces both. For example, a type with a config entry uses
        // GetTransitionDuration whether the fade is on the overlay or on the instance.
        if (currentCanvasGroup == prefabFadeCanvasGroup)
        {
            fadeDuration = Settings.Fade.BlackScreenFadeDuration;
        }
        
        // 获取预制体类型的过渡时间
        PrefabSceneInfo sceneInfo = sceneConfig.GetSceneInfo(prefabType);
        if (sceneInfo != null)
        {
            fadeDuration = sceneInfo.GetTransitionDuration();
        }
        
        // 使用DOTween平滑过渡alpha值
        // SetUpdate(true) 确保动画使用非缩放时间（unscaledDeltaTime）
        // 这样即使在暂停（Time.timeScale = 0）时，淡入淡出动画仍然能正常进行
        Tween fadeTween = currentCanvasGroup.DOFade(targetAlpha, fadeDuration)
            .SetEase(Ease.InOutQuad)
            .SetUpdate(true);  // 重要：忽略 Time.timeScale，使用真实时间
        
        // 直接等待DOTween动画完成
        yield return fadeTween.WaitForCompletion();
        
        // 如果是使用过渡Canvas的淡出完成，则隐藏Canvas
        if (currentCanvasGroup == prefabFadeCanvasGroup && Mathf.Approximately(targetAlpha, 0))
        {
            // Once the overlay has faded fully out, it is hidden and lets clicks through again.
            prefabFadeCanvasGroup.blocksRaycasts = false;
            prefabFadeCanvasGroup.gameObject.SetActive(false);
        }

        // 淡入淡出结束
        isPrefabFade = false;
    }
    
    /// <summary>
    /// 更新过渡Canvas的层级（用于场景预制体切换）
    /// </summary>
    private void UpdateTransitionCanvasSortOrder(GameObject targetInstance)
    {
        // Without a Canvas reference, the sorting is left unchanged.
        if (prefabFadeCanvas == null)
        {
            return;
        }

        // ——用于过渡的 Canvas 默认使用统一的层级（UIEffect）——
        string layer = UI_EFFECT_SORT_LAYER;

        // 提取目标实例（如果存在）并放到实例之上
        if (targetInstance != null)
        {
            Canvas instCanvas = targetInstance.GetComponent<Canvas>();
            // Only a Canvas on the instance root is looked at. For example, a root Canvas on layer
            // "UI" at order 5 puts the overlay on "UI" at order 6. Without one, the overlay goes
            // to UIEffect and keeps its order.
            if (instCanvas != null)
            {
                // 使用实例的图层
                layer = instCanvas.sortingLayerName;
                // 使用实例的顺序+1 确保过渡 Canvas 在实例之上
                prefabFadeCanvas.sortingOrder = instCanvas.sortingOrder + 1;
            }
        }

        prefabFadeCanvas.sortingLayerName = layer;
    }

     // 清理预制体实例，解决潜在冲突
    private IEnumerator CleanupPrefab(GameObject prefabInstance)
    {
        if (prefabInstance == null) yield break;
        
        // 检查是否有重复的Camera并处理
        if (Singleton<TransitionManager>.Instance != null && Singleton<TransitionManager>.Instance.mainCamera != null)
        {
            // Includes inactive children. Each camera tagged MainCamera other than the shared main
            // camera loses its whole GameObject, together with any child objects.
            Camera[] cameras = prefabInstance.GetComponentsInChildren<Camera>(true);
            foreach (var cam in cameras)
            {
                // 如果不是主相机且有相同的tag，销毁它
                if (cam != Singleton<TransitionManager>.Instance.mainCamera && cam.CompareTag("MainCamera"))
                {
                    Destroy(cam.gameObject);
                }
            }
        }
        
        // 检查EventSystem并处理
        if (Singleton<TransitionManager>.Instance != null && Singleton<TransitionManager>.Instance.mainEventSystem != null)
        {
            // Every EventSystem in the instance other than the shared one is removed along with
            // its GameObject.
            UnityEngine.EventSystems.EventSystem[] eventSystems = prefabInstance.GetComponentsInChildren<UnityEngine.EventSystems.EventSystem>(true);
            foreach (var es in eventSystems)
            {
                // 如果不是主EventSystem，销毁它
                if (es != Singleton<TransitionManager>.Instance.mainEventSystem)
                {
                    Destroy(es.gameObject);
                }
            }
        }

        // 确保所有Canvas使用主相机
        if (Singleton<TransitionManager>.Instance != null && Singleton<TransitionManager>.Instance.mainCamera != null)
        {
            Canvas[] canvases = prefabInstance.GetComponentsInChildren<Canvas>(true);
            foreach (var canvas in canvases)
            {
                // Points every Canvas at the shared main camera. Screen Space Overlay canvases do
                // not use this value.
                canvas.worldCamera = Singleton<TransitionManager>.Instance.mainCamera;
            }
        }

        // Waits one frame, so the Destroy calls take effect before the instance is activated.
        yield return null; // Allow one frame for changes to settle
    }

    // 获取已加载预制体的引用
    public GameObject GetLoadedPrefab(PrefabSceneType prefabType)
    {
        // Returns null for a type that has never been loaded or has already been unloaded.
        return loadedPrefabs.TryGetValue(prefabType, out GameObject instance) ? instance : null;
    }

    // 检查预制体是否已加载
    public bool IsPrefabLoaded(PrefabSceneType prefabType)
    {
        // Unity's overloaded != treats a destroyed object as null, so an instance destroyed
        // elsewhere counts as not loaded.
        return loadedPrefabs.ContainsKey(prefabType) && loadedPrefabs[prefabType] != null;
    }

    // 卸载所有预制体（可选）
    public void UnloadAllPrefabs()
    {
        // Destroys directly, with no events, lifecycle phases, callbacks or transitions. The
        // loading, unloading and pending state is left as it is.
        foreach (var pair in loadedPrefabs)
        {
            if (pair.Value != null)
            {
                Destroy(pair.Value);
            }
        }
        loadedPrefabs.Clear();
        currentLoadGameObject = null; // Clear reference when unloading all
    }

    // 获取所有加载预制体类型 (供扩展脚本使用)
    public List<PrefabSceneType> GetLoadedPrefabTypes()
    {
        // Returns a copy, so the caller can iterate it while loads and unloads change the
        // dictionary. Types whose instance was destroyed elsewhere are still listed.
        return new List<PrefabSceneType>(loadedPrefabs.Keys);
    }
}
