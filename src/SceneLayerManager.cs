/*
 * Keeps an ordered list of open UI prefab scenes, bottom to top, and drives their loading and
 * unloading by raising load and unload events and then waiting until PrefabTransitionManager
 * reports the prefab loaded or gone. Open requests go through OpenSceneCoroutine, which applies
 * the scene's open mode and auto-close list before loading; a name that is already open or
 * mid-transition is queued per name until that scene closes. Each change to the list reassigns
 * Canvas sorting orders, recomputes which scenes accept input and which are in the foreground,
 * moves the shared dim mask and adds or removes one time-scale modifier. Because open and close
 * run as coroutines, the transitioning list is what keeps two operations on one name from
 * overlapping.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// UI栈管理器
/// 支持自动管理Canvas层级与动态交互状态
/// </summary>
public class SceneLayerManager : Singleton<SceneLayerManager>
{
    /// <summary>
    /// Source of PrefabSceneInfo by scene name or by PrefabSceneType. It must be assigned before
    /// OpenScene by name, CloseAllMenuScenes, GetTopScenePrefabType or
    /// IsAnyOverlaySceneLoadingOrActive run, since they call it without a null check; the
    /// PrefabSceneType overloads just skip when it is null.
    /// </summary>
    [Header("配置")]
    public PrefabSceneConfig sceneConfig;

    /// <summary>
    /// Shared full-screen mask placed under the topmost dimming scene; when it is unassigned, all
    /// dim handling is skipped.
    /// </summary>
    [Header("背景遮罩")]
    [SerializeField] private CanvasGroup dimBackgroundCanvasGroup;
    /// <summary>
    /// True from the start of a FadeDimBackground coroutine until its end; ShowDimBackground reads
    /// it together with dimTargetAlpha.
    /// </summary>
    private bool isDimming;
    /// <summary>
    /// Alpha of the most recently started fade. FadeDimBackground reads it after its tween ends, so
    /// it reflects the latest request rather than the one that coroutine started.
    /// </summary>
    private float dimTargetAlpha;

    /// <summary>
    /// The same step also places the dim mask at calculatedLayer times this step minus one in
    /// ShowDimBackground.
    /// </summary>
    [SerializeField]
    [Header("Canvas管理")]
    private int canvasSortOrderMultiplier = 10; // 每层的Canvas SortOrder步长

    [SerializeField]
    [Header("调试")]
    private bool debugMode = false;

    // 场景栈 - 记录LIFO打开顺序
    private Stack<string> sceneStack = new();

    // 当前活跃场景列表（按Layer排序）
    private List<SceneInstance> activeScenes = new();

    // 正在加载/卸载的场景队列
    private List<string> transitioningScenes = new();

    // 场景加载/卸载请求队列（解决在done回调中连续操作的问题）
    private Dictionary<string, Queue<PendingLoadRequest>> pendingLoadQueue = new();

    /// <summary>
    /// One deferred open call for a busy scene name, holding the original arguments so the caller's
    /// onEnd survives until the request is replayed through OpenSceneCoroutine.
    /// </summary>
    private class PendingLoadRequest
    {
        public PrefabSceneInfo info;
        public Action onEnd;
        public PrefabTransitionType? overrideTransition;
    }

    // ==================== 生命周期 ====================
    protected override void Awake()
    {
        // The mask starts hidden, transparent and click-through; only ShowDimBackground turns it
        // back on.
        base.Awake();
        // 初始化背景遮罩
        if (dimBackgroundCanvasGroup != null)
        {
            dimBackgroundCanvasGroup.gameObject.SetActive(false);
            dimBackgroundCanvasGroup.alpha = 0;
            dimBackgroundCanvasGroup.blocksRaycasts = false;
        }
    }

    /// <summary>
    /// Subscriptions are paired with OnDisable so a disabled manager stops reacting to scene
    /// requests and to after-load or after-unload notifications.
    /// </summary>
    private void OnEnable()
    {
        EventHandler.PrefabSceneLoadEvent += EventHandler_PrefabSceneLoadEvent;
        EventHandler.PrefabSceneUnloadEvent += EventHandler_PrefabSceneUnloadEvent;
        EventHandler.AfterPrefabLoadEvent += OnAfterPrefabLoad;
        EventHandler.AfterPrefabUnloadEvent += OnAfterPrefabUnload;
    }

    private void OnDisable()
    {
        EventHandler.PrefabSceneLoadEvent -= EventHandler_PrefabSceneLoadEvent;
        EventHandler.PrefabSceneUnloadEvent -= EventHandler_PrefabSceneUnloadEvent;
        EventHandler.AfterPrefabLoadEvent -= OnAfterPrefabLoad;
        EventHandler.AfterPrefabUnloadEvent -= OnAfterPrefabUnload;
    }

    /// <summary>
    /// External requests go straight to the PrefabSceneType overloads, which skip types sceneConfig
    /// does not know (open logs a warning, close does not).
    /// </summary>
    private void EventHandler_PrefabSceneLoadEvent(PrefabSceneType prefabType, Action onEnd, PrefabTransitionType? overrideTransition)
    {
        OpenScene(prefabType, onEnd, overrideTransition);
    }

    private void EventHandler_PrefabSceneUnloadEvent(PrefabSceneType prefabType, Action onEnd, PrefabTransitionType? overrideTransition)
    {
        CloseScene(prefabType, onEnd, overrideTransition);
    }

    // ==================== 核心接口 ====================

    /// <summary>
    /// 打开场景
    /// </summary>
    public void OpenScene(string sceneName, Action onEnd = null, PrefabTransitionType? overrideTransition = null)
    {
        // A null or empty name is dropped without a log, so passing a closed scene's empty
        // nextSceneOnClose does nothing.
        if (string.IsNullOrEmpty(sceneName))
        {
            return;
        }

        // 调试日志
        if (debugMode)
        {
            Debug.Log($"[SceneLayerManager] OpenScene: {sceneName}");
        }

        // Unlike the PrefabSceneType overload, sceneConfig is used here without a null check, and
        // an unknown name logs an error.
        var info = sceneConfig.GetSceneInfo(sceneName);
        if (info == null)
        {
            Debug.LogError($"Scene info not found: {sceneName}");
            return;
        }

        // Returns at once; the open runs over later frames, so callers learn of completion only
        // through onEnd or the query methods.
        StartCoroutine(OpenSceneCoroutine(info, onEnd, overrideTransition));
    }

    /// <summary>
    /// Resolves the type to its scene name and goes through the name overload, so both paths share
    /// the same checks.
    /// </summary>
    public void OpenScene(PrefabSceneType prefabType, Action onEnd = null, PrefabTransitionType? overrideTransition = null)
    {
        var info = sceneConfig?.GetSceneInfo(prefabType);
        if (info != null)
        {
            this.OpenScene(info.sceneName, onEnd, overrideTransition);
            return;
        }
        Debug.LogWarning($"没有这个场景{prefabType}");
    }

    /// <summary>
    /// Runs one open: a busy name is queued; otherwise the name is marked transitioning, scenes
    /// displaced by the open mode and by autoCloseScenes are closed one after another, and then the
    /// prefab is loaded and registered. The closes are awaited here, so with Replace the old scenes
    /// are gone before the new load event is raised.
    /// </summary>
    private IEnumerator OpenSceneCoroutine(PrefabSceneInfo info, Action onEnd, PrefabTransitionType? overrideTransition)
    {
        // 场景已活跃或正在处理中，加入队列保留回调
        if (IsSceneActive(info.sceneName) || transitioningScenes.Contains(info.sceneName))
        {
            if (debugMode)
            {
                Debug.Log($"[Queue] 场景{info.sceneName} 繁忙，加入队列并保留回调");
            }

            // Queues are created lazily per name and kept once made; every check that reads them
            // treats an empty queue the same as none.
            if (!pendingLoadQueue.ContainsKey(info.sceneName))
                pendingLoadQueue[info.sceneName] = new Queue<PendingLoadRequest>();

            pendingLoadQueue[info.sceneName].Enqueue(new PendingLoadRequest
            {
                info = info,
                onEnd = onEnd,
                overrideTransition = overrideTransition
            });

            // When the name is open and idle, the request waits in the queue, but the stack is
            // re-sorted and its input, foreground and pause states are refreshed now; the queued
            // request is replayed only after that scene closes.
            if (this.IsSceneActive(info.sceneName) && !this.transitioningScenes.Contains(info.sceneName))
            {
                // 场景在队列期间已完成加载（可能刚刚进入活跃状态），需要刷新层级和交互状态
                this.RefreshSceneLayers();
                this.UpdateSceneInteractableStates();
                this.UpdateSceneForegroundStates();
                this.UpdateTimeScale();
            }

            yield break;
        }

        // From here until the load finishes the name counts as busy, so a second open is queued
        // and CloseScene on it is refused with a warning.
        transitioningScenes.Add(info.sceneName);

        // 根据openMode决定行为
        switch (info.openMode)
        {
            // Single: other open scenes on the same layer are closed first, one by one and with no
            // transition effect.
            case SceneOpenMode.Single:
                yield return CloseSameLayerScenes(info.layer, info.sceneName);
                break;
            // Replace: every other scene is closed and the back stack is cleared by
            // CloseAllScenes.
            case SceneOpenMode.Replace:
                yield return CloseAllScenes(info.sceneName);
                break;
            // Stack and Above only record the current top in sceneStack; nothing is closed.
            case SceneOpenMode.Stack:
            case SceneOpenMode.Above:
                // 记录当前活跃场景到栈（排除正在关闭的）
                if (activeScenes.Count > 0)
                {
                    // The top non-closing scene is pushed unless it is this same name, e.g. with
                    // [Hud, Shop] open, opening Bag pushes Shop.
                    var currentTop = activeScenes.LastOrDefault(s => !s.isClosing);
                    if (currentTop != null && currentTop.sceneName != info.sceneName)
                        sceneStack.Push(currentTop.sceneName);
                }
                break;
        }

        // 自动关闭联动场景
        foreach (var sceneToClose in info.autoCloseScenes)
        {
            // Only listed scenes that are open get closed, and a scene listing itself is skipped;
            // these closes carry no caller callback.
            if (IsSceneActive(sceneToClose) && sceneToClose != info.sceneName)
            {
                yield return CloseSceneInternal(sceneToClose);
            }
        }

        // 执行实际加载
        yield return LoadSceneInternal(info, onEnd, overrideTransition);

        // Cleared before closeOnOpen so CloseSceneInternal below sees the name as idle and can
        // replay a queued open for it.
        transitioningScenes.Remove(info.sceneName);

        // closeOnOpen处理
        if (info.closeOnOpen)
        {
            // With closeOnOpen the freshly loaded scene is unloaded again at once; its onEnd was
            // already handed on with the load event.
            yield return CloseSceneInternal(info.sceneName);
        }
    }

    /// <summary>
    /// Raises the internal load event with onEnd attached (this class does not call onEnd itself),
    /// then checks every frame until PrefabTransitionManager reports the type loaded. Registration
    /// is skipped if OnAfterPrefabLoad already registered the scene during the wait, and
    /// RegisterScene also ignores duplicates.
    /// </summary>
    private IEnumerator LoadSceneInternal(PrefabSceneInfo info, Action onEnd, PrefabTransitionType? overrideTransition)
    {
        // 调用PrefabTransitionManager进行实际加载（传递场景类型）
        EventHandler.CallPrefabSceneLoadEventInternal(
            info.prefabSceneType,
            onEnd,
            overrideTransition
        );

        // 等待加载完成
        yield return new WaitUntil(() =>
            Singleton<PrefabTransitionManager>.Instance.IsPrefabLoaded(info.prefabSceneType)
        );

        // 注册场景（使用PrefabType获取实例对象）
        if (!IsSceneActive(info.sceneName))
        {
            var instanceObj = Singleton<PrefabTransitionManager>.Instance.GetLoadedPrefab(info.prefabSceneType);
            RegisterScene(info.sceneName, info, instanceObj);
        }

        // Dim and pause are refreshed even when registration was skipped, so the mask and time
        // scale follow the final list.
        UpdateDimBackground();
        UpdateTimeScale();
        if (debugMode)
        {
            Debug.Log($"[SceneLayerManager] Scene loaded: {info.sceneName}");
        }
    }

    /// <summary>
    /// 关闭场景
    /// </summary>
    public void CloseScene(string sceneName, Action onEnd = null, PrefabTransitionType? overrideTransition = null)
    {
        if (debugMode)
        {
            Debug.Log($"[SceneLayerManager] CloseScene: {sceneName}");
        }
        StartCoroutine(CloseSceneCoroutine(sceneName, onEnd, overrideTransition));
    }

    /// <summary>
    /// Types missing from sceneConfig are ignored without a log, unlike the open overload.
    /// </summary>
    public void CloseScene(PrefabSceneType prefabType, Action onEnd = null, PrefabTransitionType? overrideTransition = null)
    {
        var info = sceneConfig?.GetSceneInfo(prefabType);
        if (info != null)
        {
            this.CloseScene(info.sceneName, onEnd, overrideTransition);
        }
    }

    /// <summary>
    /// Closes one registered, idle scene, then replays the oldest queued open for that name if
    /// there is one, else opens its nextSceneOnClose. A scene not in activeScenes or already
    /// transitioning is rejected with a warning, and its onEnd is dropped.
    /// </summary>
    private IEnumerator CloseSceneCoroutine(string sceneName, Action onEnd, PrefabTransitionType? overrideTransition)
    {
        var instance = activeScenes.Find(s => s.sceneName == sceneName);
        if (instance == null)
        {
            Debug.LogWarning($"Scene {sceneName} is not active!");
            yield break;
        }

        if (transitioningScenes.Contains(sceneName))
        {
            Debug.LogWarning($"Scene {sceneName} is already transitioning!");
            yield break;
        }

        // Marking the name busy also makes CloseSceneInternal skip its own queue replay, so a
        // queued request is dequeued only once, below.
        transitioningScenes.Add(sceneName);

        yield return CloseSceneInternal(sceneName, onEnd, overrideTransition);

        transitioningScenes.Remove(sceneName);

        // 检查任务队列权重：队列优先于 CloseOnOpen 和 NextScene
        if (pendingLoadQueue.ContainsKey(sceneName) && pendingLoadQueue[sceneName].Count > 0)
        {
            if (debugMode)
            {
                Debug.Log($"[Queue] Processing pending load for {sceneName}");
            }
            // A queued reopen wins over nextSceneOnClose; with an empty queue, OpenScene is called
            // with the next name, which does nothing when that name is null or empty.
            var request = pendingLoadQueue[sceneName].Dequeue();
            StartCoroutine(OpenSceneCoroutine(request.info, request.onEnd, request.overrideTransition));
        }
        else
        {
            // 处理下一个场景
            OpenScene(instance.info.nextSceneOnClose);
        }

        // These refreshes run after the follow-up open has only been started, not finished.
        UpdateSceneInteractableStates();
        UpdateSceneForegroundStates();
        UpdateTimeScale();
    }

    /// <summary>
    /// Unloads one registered scene without the busy-name guard, which is why Single, Replace,
    /// auto-close and closeOnOpen can use it. isClosing is set first so every pass that skips
    /// closing scenes ignores it during the unload, though it stays in activeScenes until the
    /// prefab reports unloaded.
    /// </summary>
    private IEnumerator CloseSceneInternal(string sceneName, Action onEnd = null, PrefabTransitionType? overrideTransition = null)
    {
        var instance = activeScenes.Find(s => s.sceneName == sceneName);
        if (instance == null)
            yield break;

        instance.isClosing = true;

        EventHandler.CallPrefabSceneUnloadEventInternal(instance.info.prefabSceneType, onEnd, overrideTransition);

        // 等待卸载完成 (使用Singleton.IsPrefabLoaded)
        yield return new WaitUntil(() =>
            !Singleton<PrefabTransitionManager>.Instance.IsPrefabLoaded(instance.info.prefabSceneType)
        );

        // OnAfterPrefabUnload may already have removed it; RemoveAll then finds nothing and the
        // refreshes inside are skipped.
        RemoveSceneFromActive(sceneName);

        // 如果是栈中最后一个场景，移除栈记录
        if (sceneStack.Count > 0 && sceneStack.Peek() == sceneName)
        {
            // Only a match at the very top of sceneStack is popped; the same name deeper in the
            // stack stays.
            sceneStack.Pop();
        }

        UpdateDimBackground();
        UpdateTimeScale();

        // Replays a queued open when the name is idle, as after Single, Replace, auto-close or
        // closeOnOpen closes; CloseSceneCoroutine handles its own queue.
        if (!transitioningScenes.Contains(sceneName) && pendingLoadQueue.TryGetValue(sceneName, out var pending) && pending.Count > 0)
        {
            var request = pending.Dequeue();
            StartCoroutine(OpenSceneCoroutine(request.info, request.onEnd, request.overrideTransition));
        }

        if (debugMode)
        {
            Debug.Log($"[SceneLayerManager] Scene closed: {sceneName}");
        }
    }

    /// <summary>
    /// 关闭同层级场景 (用于Single模式)
    /// </summary>
    private IEnumerator CloseSameLayerScenes(SceneLayer layer, string exceptScene = null)
    {
        // ToList takes a snapshot, since each close removes entries from activeScenes while the
        // loop is still yielding.
        var scenesToClose = activeScenes
            .Where(s => s.info.layer == layer && s.sceneName != exceptScene)
            .Select(s => s.sceneName)
            .ToList();

        foreach (var sceneName in scenesToClose)
        {
            yield return CloseSceneInternal(sceneName, null, PrefabTransitionType.None);
        }
    }

    /// <summary>
    /// 关闭所有场景
    /// </summary>
    public IEnumerator CloseAllScenes(string exceptScene = null)
    {
        // Scenes close bottom to top, each fully unloaded before the next starts, with no
        // transition effect.
        var scenesToClose = activeScenes
            .Where(s => s.sceneName != exceptScene)
            .Select(s => s.sceneName)
            .ToList();

        Debug.Log("清理了所有changing");
        foreach (var sceneName in scenesToClose)
        {
            yield return CloseSceneInternal(sceneName, null, PrefabTransitionType.None);
        }

        // The whole back stack is emptied, whatever the loop closed.
        sceneStack.Clear();
    }

    public IEnumerator CloseAllMenuScenes(string exceptScene = null)
    {
        var scenesToClose = activeScenes
            .Where(s => s.sceneName != exceptScene)
            .Select(s => s.sceneName)
            .ToList();

        foreach (var sceneName in scenesToClose)
        {
            // Each name is looked up again in the config; a name with no config entry would make
            // sceneInfo null here.
            PrefabSceneInfo sceneInfo = sceneConfig.GetSceneInfo(sceneName);

            if (sceneInfo.layer == SceneLayer.Menu)
            {
                yield return CloseSceneInternal(sceneName, null, PrefabTransitionType.None);
            }
        }

        // Only Menu-layer scenes were closed above, but sceneStack is cleared entirely.
        sceneStack.Clear();
    }

    /// <summary>
    /// 加载完成后的处理
    /// </summary>
    private void OnAfterPrefabLoad(PrefabSceneType prefabType)
    {
        // Raised after a prefab finishes loading, this can register a scene LoadSceneInternal is
        // still waiting on, or one whose load was raised elsewhere.
        var info = sceneConfig?.GetSceneInfo(prefabType);
        if (info != null)
        {
            this.UpdateSceneAfterLoad(info);
        }
    }

    /// <summary>
    /// 卸载完成后的处理
    /// </summary>
    private void OnAfterPrefabUnload(PrefabSceneType prefabType)
    {
        // Removes the scene as soon as its unload is reported, which can come before
        // CloseSceneInternal's wait resumes.
        var info = sceneConfig?.GetSceneInfo(prefabType);
        if (info != null)
        {
            this.RemoveSceneFromActive(info.sceneName);
        }
    }

    private void UpdateSceneAfterLoad(PrefabSceneInfo info)
    {
        // Already-registered names return early, so the dim and pause refresh run only for a new
        // registration.
        if (IsSceneActive(info.sceneName))
        {
            return;
        }

        var instanceObj = Singleton<PrefabTransitionManager>.Instance.GetLoadedPrefab(info.prefabSceneType);
        RegisterScene(info.sceneName, info, instanceObj);
        UpdateDimBackground();
        UpdateTimeScale();
    }

    // ==================== 场景管理 ====================

    /// <summary>
    /// 注册场景到活跃列表并重新排序（自动计算Canvas层级）
    /// </summary>
    private void RegisterScene(string sceneName, PrefabSceneInfo info, GameObject instanceObj)
    {
        // A second register of the same name is ignored, so the load path and the after-load event
        // can both call this.
        if (activeScenes.Any(s => s.sceneName == sceneName))
        {
            return;
        }

        var instance = new SceneInstance
        {
            sceneName = sceneName,
            info = info,
            instanceObject = instanceObj,
            isActive = true,
            isClosing = false,
            isInteractable = true,
        };

        if (instanceObj != null)
        {
            // Canvas and CanvasGroup components are gathered once, inactive ones included;
            // children added later are not in these lists.
            instance.canvasList.AddRange(instanceObj.GetComponentsInChildren<Canvas>(true));
            instance.canvasGroupList.AddRange(instanceObj.GetComponentsInChildren<CanvasGroup>(true));

            // 强制更新所有 Canvas 上的 Animator 模式，确保打开时动画是正常播放的
            foreach (var canvas in instance.canvasList)
            {
                if (canvas != null)
                {
                    var animator = canvas.GetComponent<Animator>();
                    if (animator != null)
                    {
                        // Unscaled time makes these Animators ignore Time.timeScale.
                        animator.updateMode = AnimatorUpdateMode.UnscaledTime;
                    }
                }
            }

            // 提前清理可能残留的淡入淡出动画
            foreach (var cg in instance.canvasGroupList)
            {
                if (cg != null)
                {
                    // Any DOTween tween still targeting these CanvasGroups is killed before the
                    // scene is shown.
                    cg.DOKill();
                }
            }
        }

        // 计算插入位置
        int insertIndex = activeScenes.Count; // 默认添加到最顶层

        // Non-Above scenes go before the first scene on a higher layer, so non-Above entries stay
        // ordered by layer with the newest of a layer above its peers; Above scenes are appended
        // at the end whatever their layer. With layer values 0, 0, 2, a new layer-1 scene lands at
        // index 2.
        if (info.openMode != SceneOpenMode.Above)
        {
            // Above 模式视为动态覆盖层，它会直接排在同层级其他面板的上方（直接覆盖），
            // 但所有非 Above 正常层级的面板需要遵守各自的层级排序规则。
            for (int i = 0; i < activeScenes.Count; i++)
            {
                if (activeScenes[i].info.layer > info.layer)
                {
                    insertIndex = i;
                    break;
                }
            }
        }

        activeScenes.Insert(insertIndex, instance);

        // 重新排序并设置Canvas层级
        RefreshSceneLayers();

        // 更新交互状态
        UpdateSceneInteractableStates();
        UpdateSceneForegroundStates();

        if (debugMode)
        {
            Debug.Log($"[SceneLayerManager] Scene Registered: {sceneName} at index {insertIndex}");
        }
    }

    /// <summary>
    /// 从活跃列表移除场景
    /// </summary>
    private void RemoveSceneFromActive(string sceneName)
    {
        if (activeScenes.RemoveAll(s => s.sceneName == sceneName) > 0)
        {
            // 重新计算层级
            UpdateSceneInteractableStates();
            UpdateSceneForegroundStates();
            UpdateTimeScale();
        }
    }

    /// <summary>
    /// 刷新所有场景的Canvas层级
    /// </summary>
    private void RefreshSceneLayers()
    {
        for (int i = 0; i < activeScenes.Count; i++)
        {
            var scene = activeScenes[i];
            scene.calculatedLayer = i;

            // 正在关闭的场景不再参与 Canvas 层级重新计算，使其不干扰后续 Open 的正常图层插入与布局
            if (!scene.isClosing && scene.info.autoManageCanvas && scene.canvasList.Count > 0)
            {
                // Each scene gets a band starting at its list index times the step plus its own
                // base, and its canvases count up from there in GetComponentsInChildren order:
                // index 2, step 10, base 100 gives 120, 121, 122. Closing scenes and those with
                // autoManageCanvas off keep their current orders, though calculatedLayer is still
                // set to their index.
                int baseOrder = scene.calculatedLayer * canvasSortOrderMultiplier + scene.info.baseCanvasSortOrder;
                for (int j = 0; j < scene.canvasList.Count; j++)
                {
                    if (scene.canvasList[j] != null)
                    {
                        scene.canvasList[j].sortingOrder = baseOrder + j;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 更新所有场景的交互状态
    /// 只有最顶层的非closing场景可交互，被遮挡时自动禁用
    /// </summary>
    private void UpdateSceneInteractableStates()
    {
        // With nothing open, the player is shown and all world entities are started; there is no
        // per-scene state left to update.
        if (activeScenes.Count == 0)
        {
            MovementEventHandler.CallShowPlayerEvent();
            Singleton<WorldEntityManager_G>.Instance.StartAllEntities();
            return;
        }

        // 寻找从顶往下第一个 isOverlayScene 为 true 面板
        SceneInstance blockingScene = null;
        int blockingIndex = -1;
        // Searching from the top finds the highest overlay that is not closing; only that one
        // decides the split below.
        for (int i = activeScenes.Count - 1; i >= 0; i--)
        {
            var scene = activeScenes[i];
            if (!scene.isClosing && scene.info.isOverlayScene)
            {
                blockingScene = scene;
                blockingIndex = i;
                break;
            }
        }

        // 全局控制角色
        if (blockingScene != null)
        {
            // A non-closing overlay anywhere in the list stops and hides the player; otherwise the
            // player is shown, on every call.
            MovementEventHandler.CallPlayerStopMoveEvent();
            MovementEventHandler.CallHidePlayerEvent();
        }
        else
        {
            MovementEventHandler.CallShowPlayerEvent();
        }

        for (int i = 0; i < activeScenes.Count; i++)
        {
            SceneInstance sceneToProcess = activeScenes[i];
            if (!sceneToProcess.isClosing)
            {
                bool shouldBeInteractable = true;

                // 如果存在活跃的全屏覆盖层，并且该层级不在覆盖层之上，将其禁用交互
                if (blockingScene != null && i < blockingIndex)
                {
                    shouldBeInteractable = false;
                }

                // Components are touched only when the cached flag changes; since new scenes start
                // with isInteractable true, a scene registered under an overlay is disabled on its
                // first pass.
                if (sceneToProcess.isInteractable != shouldBeInteractable)
                {
                    sceneToProcess.isInteractable = shouldBeInteractable;
                    SetSceneInteractable(sceneToProcess, shouldBeInteractable);
                    if (debugMode)
                    {
                        Debug.Log($"[Interactable] {sceneToProcess.sceneName} -> {(shouldBeInteractable ? "Enabled" : "Disabled")}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// 设置场景的交互状态
    /// </summary>
    private void SetSceneInteractable(SceneInstance scene, bool interactable)
    {
        // 设置所有CanvasGroup的interactable属性
        foreach (var canvasGroup in scene.canvasGroupList)
        {
            // Only CanvasGroup.interactable changes; blocksRaycasts and alpha are left as they
            // are.
            if (canvasGroup != null)
            {
                canvasGroup.interactable = interactable;
            }
        }

        // 发送事件通知场景内的UI组件
        if (scene.instanceObject != null)
        {
            // Handlers are looked up on each call, inactive children included, so ones added after
            // registration are reached too.
            var sceneHandlers = scene.instanceObject.GetComponentsInChildren<ISceneInteractableHandler>(true);
            foreach (var handler in sceneHandlers)
            {
                handler.OnInteractableChanged(interactable);
            }
        }
    }

    /// <summary>
    /// 更新背景遮罩
    /// </summary>
    private void UpdateDimBackground()
    {

        // Picks the topmost non-closing scene with dimBackground set and shows the mask for it, or
        // fades the mask out when there is none.
        if (dimBackgroundCanvasGroup == null) return;

        SceneInstance targetScene = null;

        for (int i = activeScenes.Count - 1; i >= 0; i--)
        {
            var scene = activeScenes[i];
            if (!scene.isClosing && scene.info.dimBackground)
            {
                targetScene = scene;
                break;
            }
        }


        if (targetScene != null)
        {
            ShowDimBackground(targetScene);
        }
        else
        {
            HideDimBackground();
        }
    }

    private void ShowDimBackground(SceneInstance sceneInstance)
    {
        // While a fade-in is running, another show is ignored, so a second dimming panel does not
        // change the order or amount until the current fade ends.
        if (isDimming && dimTargetAlpha > 0) return;

        dimBackgroundCanvasGroup.gameObject.SetActive(true);
        dimBackgroundCanvasGroup.blocksRaycasts = true; // 遮罩会拦截点击

        // 获取Canvas组件进行手动设置
        var canvas = dimBackgroundCanvasGroup.GetComponent<Canvas>();
        if (canvas != null)
        {
            // Puts the mask just under the chosen scene's band: calculatedLayer 2 with step 10
            // gives 19, while that scene's canvases start at 20 plus its baseCanvasSortOrder.
            canvas.sortingOrder = sceneInstance.calculatedLayer * canvasSortOrderMultiplier - 1; // 在场景下方
        }

        // 淡入
        StartCoroutine(FadeDimBackground(sceneInstance.info.dimAmount, sceneInstance.info.GetTransitionDuration()));
    }

    private void HideDimBackground()
    {
        // An inactive mask is already hidden, so no fade-out is started.
        if (!dimBackgroundCanvasGroup.gameObject.activeSelf) return;

        // 淡出
        StartCoroutine(FadeDimBackground(0, Settings.Fade.InstanceFadeDuration));
    }

    /// <summary>
    /// Show and hide both use this; it records the target in the shared fields, replaces any
    /// running tween on the mask, and deactivates the mask only when the target read after the wait
    /// is zero.
    /// </summary>
    private IEnumerator FadeDimBackground(float targetAlpha, float duration)
    {
        isDimming = true;
        dimTargetAlpha = targetAlpha;

        dimBackgroundCanvasGroup.DOKill();
        // SetUpdate(true) runs the fade on unscaled time, independent of Time.timeScale.
        var tween = dimBackgroundCanvasGroup.DOFade(targetAlpha, duration)
            .SetEase(Ease.InOutQuad)
            .SetUpdate(true); // unscaledDeltaTime

        yield return tween.WaitForCompletion();

        if (Mathf.Approximately(dimTargetAlpha, 0))
        {
            dimBackgroundCanvasGroup.blocksRaycasts = false;
            dimBackgroundCanvasGroup.gameObject.SetActive(false);
        }

        isDimming = false;
    }

    /// <summary>
    /// 更新场景的前台/后台状态并触发对应生命周期
    /// </summary>
    private void UpdateSceneForegroundStates()
    {
        // Nothing to change on an empty list; the flags lived on the removed instances.
        if (activeScenes.Count == 0) return;

        // 找到当前最顶层的非closing场景（最前台候选）
        SceneInstance foregroundScene = activeScenes.LastOrDefault(s => !s.isClosing);

        for (int i = 0; i < activeScenes.Count; i++)
        {
            var scene = activeScenes[i];

            // closing场景不参与前后台判定，但如果之前在前台需要触发Paused
            if (scene.isClosing)
            {
                // A closing scene gets Paused once, on the first pass after isClosing is set, if
                // it was still in the foreground.
                if (scene.isInForeground)
                {
                    scene.isInForeground = false;
                    InvokeSceneLifecycle(scene.instanceObject, PrefabLifecyclePhase.Paused );
                }
                continue;
            }

            // 判断是否应为前台：最顶层场景为前台，或上层未被遮挡
            bool shouldBeForeground = (scene == foregroundScene);

            // A lower scene stays in the foreground unless some non-closing scene above it has
            // blockRaycast or dimBackground set. For [A, B, C] with only C dimming, C is in the
            // foreground and A and B are paused; if nothing above blocks, all are in the
            // foreground.
            if (!shouldBeForeground && foregroundScene != null)
            {
                // 检查是否有任何上层场景可见且覆盖了当前场景（遮挡检测）
                bool isBlockedByUpperScene = false;
                for (int j = i + 1; j < activeScenes.Count; j++)
                {
                    var upperScene = activeScenes[j];
                    if (upperScene.isClosing) continue; // 跳过closing的场景

                    // 如果上层场景覆盖整个屏幕（不透明或有blockRaycast），则当前场景被遮挡
                    if (upperScene.info.blockRaycast || upperScene.info.dimBackground)
                    {
                        isBlockedByUpperScene = true;
                        break;
                    }
                }

                shouldBeForeground = !isBlockedByUpperScene;
            }

            // Lifecycle calls go out only on change; since isInForeground starts true, a new scene
            // that lands in the foreground gets no Resumed call from here, while one that lands
            // behind a blocking scene gets Paused.
            if (scene.isInForeground != shouldBeForeground)
            {
                scene.isInForeground = shouldBeForeground;

                // 触发生命周期通知
                if (scene.instanceObject != null)
                {

                    var phase = shouldBeForeground
                        ? PrefabLifecyclePhase.Resumed
                        : PrefabLifecyclePhase.Paused;
                    InvokeSceneLifecycle(scene.instanceObject, phase);

                    if (debugMode)
                    {
                        Debug.Log($"[Lifecycle] {scene.sceneName} -> {phase}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Null objects are skipped; otherwise the phase is handed to LifecycleInvoker in a coroutine
    /// owned by this manager.
    /// </summary>
    private void InvokeSceneLifecycle(GameObject sceneObject, PrefabLifecyclePhase prefabLifecyclePhase)
    {
        if (sceneObject != null)
        {
            StartCoroutine(LifecycleInvoker.InvokePrefabLifecycle(sceneObject, prefabLifecyclePhase));
        }
    }

    /// <summary>
    /// 更新时间流速
    /// </summary>
    private void UpdateTimeScale()
    {
        // One non-closing scene with pauseGameOnOpen is enough to pause.
        bool shouldPause = false;
        for (int i = 0; i < activeScenes.Count; i++)
        {
            var scene = activeScenes[i];
            if (!scene.isClosing && scene.info.pauseGameOnOpen)
            {
                shouldPause = true;
                break;
            }
        }

        // One fixed key means several pausing scenes share a single modifier, added with value 0
        // once and removed only when none remain.
        var key = "SceneLayerManager_Pause";
        if (shouldPause)
        {
            if (!Singleton<TimeScaleManager>.Instance.HasModifier(key))
            {
                Singleton<TimeScaleManager>.Instance.AddModifier(key, 0);
                if (debugMode) Debug.Log("[TimeScale] 游戏已暂停");
            }
        }
        else
        {
            if (Singleton<TimeScaleManager>.Instance.HasModifier(key))
            {
                Singleton<TimeScaleManager>.Instance.RemoveModifier(key);
                if (debugMode) Debug.Log("[TimeScale] 游戏已恢复");
            }
        }
    }

    // ==================== 查询方法 ====================

    /// <summary>
    /// 检查场景是否活跃或即将激活（包含正在打开过程中或排队等待队列中的）
    /// </summary>
    public bool IsSceneActiveOrTransitioning(string sceneName)
    {
        // Counts a name as busy if it is registered (closing ones included), mid-open or
        // mid-close, or has a queued open.
        if (string.IsNullOrEmpty(sceneName))
        {
            return false;
        }

        // 当前已经已经实例化并在列表中的，直接算正在打开
        if (activeScenes.Any(s => s.sceneName == sceneName))
        {
            return true;
        }

        // 正在加载或卸载过程中的也算
        if (transitioningScenes.Contains(sceneName))
        {
            return true;
        }

        // 在打开队列排队中的也认为是处于打开过程中
        if (pendingLoadQueue.TryGetValue(sceneName, out var queue) && queue.Count > 0)
        {
            return true;
        }

        return false;
    }

    public bool IsSceneActiveOrTransitioning(PrefabSceneType prefabType)
    {
        var info = sceneConfig?.GetSceneInfo(prefabType);
        return info != null && IsSceneActiveOrTransitioning(info.sceneName);
    }

    public bool IsSceneActive(string sceneName)
    {
        // Closing scenes still count as active until their unload completes.
        return activeScenes.Any(s => s.sceneName == sceneName);
    }

    public bool IsSceneActive(PrefabSceneType prefabType)
    {
        var info = sceneConfig?.GetSceneInfo(prefabType);
        return info != null && IsSceneActive(info.sceneName);
    }

    public string GetTopScene()
    {
        // Top non-closing entry, or null when the list is empty or every entry is closing.
        return activeScenes.LastOrDefault(s => !s.isClosing)?.sceneName;
    }

    public PrefabSceneType GetTopScenePrefabType()
    {
        var sceneName = GetTopScene();
        if (string.IsNullOrEmpty(sceneName))
        {
            return PrefabSceneType.None;
        }

        var info = sceneConfig.GetSceneInfo(sceneName);
        return info != null ? info.prefabSceneType : PrefabSceneType.None;
    }

    public void ClearSceneStack()
    {
        sceneStack.Clear();
    }

    public void GoBack()
    {
        // The stack only gates this call: with entries present, the current top scene is closed,
        // whichever it is; an entry is popped only when its recorded scene itself closes while at
        // the stack top.
        if (sceneStack.Count > 0)
        {
            // 传统的栈返回
            var topScene = GetTopScene();
            if (!string.IsNullOrEmpty(topScene))
            {
                CloseScene(topScene);
                return;
            }
        }
        else if (debugMode)
        {
            Debug.LogWarning("Scene stack is empty.");
        }
    }

    /// <summary>
    /// 是否阻断角色移动（比如只要有商店等需要全屏覆盖的纯UI活跃时）
    /// </summary>
    public bool IsMovementBlocked()
    {
        // Same overlay test as the interactable pass, without touching player or UI state.
        for (int i = activeScenes.Count - 1; i >= 0; i--)
        {
            var scene = activeScenes[i];
            if (!scene.isClosing && scene.info.isOverlayScene)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 包含正在加载的场景在内，是否存在任何全屏覆盖层 (判定无菜单无法打开使用)
    /// </summary>
    public bool IsAnyOverlaySceneLoadingOrActive()
    {
        // Unlike IsMovementBlocked, closing scenes count here, and transitioning names are looked
        // up in sceneConfig, which must know each of them.
        for (int i = activeScenes.Count - 1; i >= 0; i--)
        {
            if (activeScenes[i].info.isOverlayScene) return true;
        }

        for (int i = transitioningScenes.Count - 1; i >= 0; i--)
        {
            if (sceneConfig.GetSceneInfo(transitioningScenes[i]).isOverlayScene)
                return true;
        }

        return false;
    }

    // ==================== 内部类 ====================

    private class SceneInstance
    {
        /// <summary>
        /// Per-open record: its place in activeScenes is its stacking position, calculatedLayer
        /// mirrors that index after RefreshSceneLayers, and the flags cache the last applied input
        /// and foreground states.
        /// </summary>
        public string sceneName;
        public PrefabSceneInfo info;
        public GameObject instanceObject;
        public bool isActive;
        public int calculatedLayer;     // 计算后的层级顺序
        public bool isClosing;          // 关闭标记
        // 自动管理的Canvas和CanvasGroup列表
        public List<Canvas> canvasList = new();
        public List<CanvasGroup> canvasGroupList = new();

        // 生命周期状态跟踪（前后台切换）
        public bool isInForeground = true;
        public bool isInteractable = true;
    }
}
