/*
 * Drives the event screen from static EventHandler callbacks: it fades the dialogue and
 * effect-option areas, stacks one dialogue prefab per dialogue node inside dialogParent while
 * tweening that parent's height, spawns option prefabs for dialogue or effect choices, and shows a
 * pulsing continue hint while dialogue waits. Start needs EventManager.Instance to exist, since it
 * caches the transition duration, and the prefabs are fetched from it later. currentDialogs and
 * targetParentHeight carry the layout from one dialogue to the next and are reset only by
 * ClearAllDialogs. Every tween uses SetUpdate(true), so it plays even when Time.timeScale is zero.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 事件UI管理器 - 负责高度管理
/// 支持:
/// 1. 垂直堆叠（对话）
/// 2. 高度自动适配
/// 3. 动画消失与淡入
/// </summary>
public class EventUIManager : MonoBehaviour, ISceneLifecycle
{
    [Header("事件信息UI")]
    [SerializeField] private Image eventIconImage;
    [SerializeField] private TMP_Text eventNameText;

    [Header("区域控制")]
    [SerializeField] private CanvasGroup dialogAreaCanvasGroup;
    [SerializeField] private CanvasGroup effectOptionsAreaCanvasGroup;

    [Header("生成父物体")]
    [SerializeField] private RectTransform dialogParent;      // 对话显示区（垂直堆叠）
    [SerializeField] private RectTransform choiceParent;      // 对话选项区
    [SerializeField] private RectTransform effectChoiceParent; // 效果选择区

    [Header("对话继续提示")]
    [SerializeField] private Image continueRecommendImage;

    /// <summary>
    /// Fetched or added in InitializeContinueRecommend; stays null when no hint image is assigned,
    /// which turns SetContinueRecommendVisible into a no-op.
    /// </summary>
    private CanvasGroup continueCanvasGroup;
    /// <summary>
    /// Options from both dialogue and effect choice nodes go into this one list, so a single
    /// ClearAllChoices removes both kinds.
    /// </summary>
    private List<GameObject> currentChoices = new List<GameObject>();
    /// <summary>
    /// Kept in creation order; the last entry is the reference that positions the next dialogue.
    /// </summary>
    private List<GameObject> currentDialogs = new List<GameObject>();

    /// <summary>
    /// Cached once in Start, so later changes on EventManager do not reach the tweens started here.
    /// </summary>
    private float transitionDuration;
    
    // 对话布局跟踪
    private float lastDialogY = 0;          // 上一个对话的Y坐标

    // 父容器高度相关
    private float targetParentHeight = 0;   // 父容器目标高度

    /// <summary>
    /// Reads EventManager.Instance without a null check, so the manager must already exist when
    /// this runs.
    /// </summary>
    private void Start()
    {
        transitionDuration = EventManager.Instance.GetTransitionDuration();
        SubscribeToEvents();
        InitializeUI();
        InitializeContinueRecommend();
    }

    /// <summary>
    /// The handlers are attached to static events, so without removing them a destroyed manager
    /// would still be called.
    /// </summary>
    private void OnDestroy()
    {
        UnsubscribeFromEvents();
    }

    /// <summary>
    /// 订阅事件管理器的事件
    /// </summary>
    private void SubscribeToEvents()
    {
        EventHandler.EventStartedEvent += OnEventStarted;
        EventHandler.EventEndedEvent += OnEventEnded;
        EventHandler.ShowDialogAreaEvent += OnShowDialogArea;
        EventHandler.HideDialogAreaEvent += OnHideDialogArea;
        EventHandler.ShowEffectOptionsAreaEvent += OnShowEffectOptionsArea;
        EventHandler.HideEffectOptionsAreaEvent += OnHideEffectOptionsArea;
        EventHandler.CreateDialogueEvent += OnCreateDialogue;
        EventHandler.CreateDialogueChoicesEvent += OnCreateDialogueChoices;
        EventHandler.CreateEffectChoicesEvent += OnCreateEffectChoices;
        EventHandler.ClearChoicesEvent += OnClearChoices;
        EventHandler.ClearDialogsEvent += OnClearDialogs;
        EventHandler.DialogueWaitingStateChangedEvent += OnDialogueWaitingStateChanged;
    }

    /// <summary>
    /// 取消订阅事件
    /// </summary>
    private void UnsubscribeFromEvents()
    {
        EventHandler.EventStartedEvent -= OnEventStarted;
        EventHandler.EventEndedEvent -= OnEventEnded;
        EventHandler.ShowDialogAreaEvent -= OnShowDialogArea;
        EventHandler.HideDialogAreaEvent -= OnHideDialogArea;
        EventHandler.ShowEffectOptionsAreaEvent -= OnShowEffectOptionsArea;
        EventHandler.HideEffectOptionsAreaEvent -= OnHideEffectOptionsArea;
        EventHandler.CreateDialogueEvent -= OnCreateDialogue;
        EventHandler.CreateDialogueChoicesEvent -= OnCreateDialogueChoices;
        EventHandler.CreateEffectChoicesEvent -= OnCreateEffectChoices;
        EventHandler.ClearChoicesEvent -= OnClearChoices;
        EventHandler.ClearDialogsEvent -= OnClearDialogs;
        EventHandler.DialogueWaitingStateChangedEvent -= OnDialogueWaitingStateChanged;
    }

    public void OnSceneLoaded()
    {
        Debug.Log("场景已加载");
        // Passes null when EventManager.Instance is missing, because of the ?. operator.
        EventHandler.CallRequestDrawEvent(EventManager.Instance?.CurrentEvent);
    }

    public void OnSceneReady()
    {
    }

    public void OnSceneUnloading()
    {
    }

    public void OnSceneResumed()
    {
    }

    public void OnScenePaused()
    {
    }

    #region 初始化

    /// <summary>
    /// 初始化UI状态
    /// </summary>
    private void InitializeUI()
    {
        // Both areas start invisible and ignore clicks and raycasts until a Show event fades them
        // in.
        if (dialogAreaCanvasGroup != null)
        {
            dialogAreaCanvasGroup.alpha = 0;
            dialogAreaCanvasGroup.interactable = false;
            dialogAreaCanvasGroup.blocksRaycasts = false;
        }

        if (effectOptionsAreaCanvasGroup != null)
        {
            effectOptionsAreaCanvasGroup.alpha = 0;
            effectOptionsAreaCanvasGroup.interactable = false;
            effectOptionsAreaCanvasGroup.blocksRaycasts = false;
        }
    }

    private void InitializeContinueRecommend()
    {
        if (continueRecommendImage == null)
        {
            return;
        }

        // A CanvasGroup is added when the image has none, so its alpha can be tweened.
        continueCanvasGroup = continueRecommendImage.GetComponent<CanvasGroup>();
        if (continueCanvasGroup == null)
        {
            continueCanvasGroup = continueRecommendImage.gameObject.AddComponent<CanvasGroup>();
        }

        continueCanvasGroup.alpha = 0f;
        continueCanvasGroup.interactable = false;
        continueCanvasGroup.blocksRaycasts = false;
        // 0.9 is the same resting scale the hide path restores, so each show pops from the same
        // size.
        continueRecommendImage.transform.localScale = Vector3.one * 0.9f;
    }

    #endregion

    #region 事件处理

    /// <summary>
    /// 处理事件开始
    /// </summary>
    private void OnEventStarted(EventSO eventData)
    {
        // 设置图标和名称
        if (eventIconImage != null && eventData.eventIcon != null)
        {
            // Builds a new sprite over the whole texture with a centered pivot every time an event
            // starts.
            eventIconImage.sprite = Sprite.Create(
                eventData.eventIcon,
                new Rect(0, 0, eventData.eventIcon.width, eventData.eventIcon.height),
                Vector2.one * 0.5f);
        }

        if (eventNameText != null)
        {
            eventNameText.text = eventData.eventName;
        }
    }

    /// <summary>
    /// 处理事件结束
    /// </summary>
    private void OnEventEnded()
    {
        // Ending removes all options and dialogues and hides the hint; the two areas themselves
        // are hidden only by their own Hide events.
        ClearAllChoices();
        ClearAllDialogs();
        SetContinueRecommendVisible(false);
    }

    /// <summary>
    /// 处理对话区显示
    /// </summary>
    private void OnShowDialogArea()
    {
        ShowCanvasGroup(dialogAreaCanvasGroup);
    }

    /// <summary>
    /// 处理对话区隐藏
    /// </summary>
    private void OnHideDialogArea()
    {
        HideCanvasGroup(dialogAreaCanvasGroup);
    }

    /// <summary>
    /// 处理效果选项区显示
    /// </summary>
    private void OnShowEffectOptionsArea()
    {
        ShowCanvasGroup(effectOptionsAreaCanvasGroup);
    }

    /// <summary>
    /// 处理效果选项区隐藏
    /// </summary>
    private void OnHideEffectOptionsArea()
    {
        HideCanvasGroup(effectOptionsAreaCanvasGroup);
    }

    /// <summary>
    /// 显示画布组
    /// </summary>
    private void ShowCanvasGroup(CanvasGroup canvasGroup)
    {
        if (canvasGroup != null)
        {
            // Killing first stops a running hide fade; input is enabled only once the fade
            // completes, so half-faded options cannot be clicked.
            canvasGroup.DOKill();
            canvasGroup.DOFade(1f, transitionDuration)
                .OnComplete(() => {
                    canvasGroup.interactable = true;
                    canvasGroup.blocksRaycasts = true;
                })
                .SetUpdate(true);
        }
    }

    /// <summary>
    /// 隐藏画布组
    /// </summary>
    private void HideCanvasGroup(CanvasGroup canvasGroup)
    {
        if (canvasGroup != null)
        {
            // Input is cut before the fade starts, and DOKill drops a pending show tween so its
            // completion callback cannot turn input back on.
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.DOKill();
            canvasGroup.DOFade(0f, transitionDuration).SetUpdate(true);
        }
    }
    /// <summary>
    /// 处理创建对话
    /// 1. 新对话直接插入父容器，与前方对话按照间距计算位置
    /// 2. 父容器高度通过动画增加
    /// </summary>
    private void OnCreateDialogue(DialogueNodeSO dialogueNode)
    {
        if (dialogParent == null || EventManager.Instance.GetPerDialogUIPrefab() == null)
            return;

        // 1. 创建新的对话预制件并立即设置到正确位置
        GameObject newDialog = Instantiate(EventManager.Instance.GetPerDialogUIPrefab(), dialogParent);
        RectTransform newDialogRect = newDialog.GetComponent<RectTransform>();
        
        // 重置位置和缩放
        if (newDialogRect != null)
        {
            // Prefab offsets are cleared so the y written below is the only position applied.
            newDialogRect.anchoredPosition = Vector2.zero;
            newDialogRect.localScale = Vector3.one;
        }

        // 获取对话UI并初始化（先初始化内容）
        PerDialogUI perDialogUI = newDialog.GetComponent<PerDialogUI>();
        float newDialogHeight = 0f;
        // Height comes from PerDialogUI.UpdateHeight, which also resizes the dialogue to its text;
        // without that component the prefab's own rect height is used, or 0 without a
        // RectTransform.
        if (perDialogUI != null)
        {
            perDialogUI.Init(dialogueNode);
            // 确保高度计算正确
            newDialogHeight = perDialogUI.UpdateHeight();
        }
        else if (newDialogRect != null)
        {
            newDialogHeight = newDialogRect.rect.height;
        }

        // 2. 计算新对话的目标位置并直接设置（不滑入）
        float newDialogTargetY;

        // The first dialogue sits at y 0 and restarts the running parent height at 0.
        if (currentDialogs.Count == 0)
        {
            // 第一个对话放在顶部 (0)
            newDialogTargetY = 0;

            // 父容器初始高度为 0
            targetParentHeight = 0;
        }
        else
        {
            // 获取最后添加的对话作为参考
            GameObject recentDialog = currentDialogs[currentDialogs.Count - 1];
            RectTransform recentDialogRect = recentDialog?.GetComponent<RectTransform>();
            
            // The previous dialogue is measured again with UpdateHeight, falling back to its rect
            // height, then to 0 if it is gone.
            float recentHeight = recentDialog?.GetComponent<PerDialogUI>()?.UpdateHeight() ?? recentDialogRect?.rect.height ?? 0;
            
            // 计算新对话位置：两者间距为 newDialogHeight/2 + recentHeight/2（不加空隙）
            float distanceFromRecentDialog = (newDialogHeight / 2) + (recentHeight / 2);
            // Centers are spaced by the two half heights with no gap: a previous dialogue at y 0
            // with height 80 and a new one of height 60 give 40 + 30 = 70, so the new dialogue
            // sits at y 70.
            newDialogTargetY = (recentDialogRect?.anchoredPosition.y ?? 0) + distanceFromRecentDialog;
        }

        // 直接设置新对话位置
        if (newDialogRect != null)
        {
            Vector2 pos = newDialogRect.anchoredPosition;
            pos.y = newDialogTargetY;
            newDialogRect.anchoredPosition = pos;
        }

        lastDialogY = newDialogTargetY;

        // 3. 让父容器高度动画增加（而不是滑动）
        dialogParent.DOKill();
        
        // 计算父容器新高度：当前高度 + 新对话高度（第一个对话时为0+对话高度）
        float currentHeight = targetParentHeight > 0 ? targetParentHeight : dialogParent.rect.height;
        // The tween starts from the running sum, or from the parent's actual height for the first
        // dialogue, and ends at the sum plus the new height; heights 80 then 60 tween the parent
        // to 80, then from 80 to 140.
        targetParentHeight += newDialogHeight;
        
        // The setter resizes dialogParent along its current anchors on each update, moving from
        // currentHeight toward targetParentHeight.
        DOTween.To(
            () => currentHeight,
            x => {
                currentHeight = x;
                dialogParent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, x);
            },
            targetParentHeight,
            transitionDuration
        ).SetEase(Ease.OutQuart).SetUpdate(true);

        // Added only after positioning, so during the calculation the list's last entry is still
        // the previous dialogue.
        currentDialogs.Add(newDialog);
    }

    /// <summary>
    /// 清理所有对话
    /// 立即销毁所有对话，再动画收缩父容器高度到0
    /// </summary>
    private void ClearAllDialogs()
    {
        // Unity reports destroyed objects as null, so those are skipped; Destroy removes the rest
        // at the end of the frame.
        foreach (GameObject dialog in currentDialogs)
        {
            if (dialog != null)
                Destroy(dialog);
        }
        currentDialogs.Clear();

        // 重置对话布局状态
        lastDialogY = 0;
        // With the sum at 0, the next dialogue's grow tween starts from the parent's actual height
        // rather than a stale total.
        targetParentHeight = 0;

        // 动画父容器收缩到0
        if (dialogParent != null)
        {
            dialogParent.DOKill();
            
            // 记录当前父容器高度
            float currentParentHeight = dialogParent.rect.height;
            
            // Shrinks from the parent's actual height, which may be partway through a grow tween,
            // down to 0; SetTarget ties this tween to dialogParent so a later DOKill on it stops
            // the shrink.
            DOTween.To(
                () => currentParentHeight,
                x =>
                {
                    currentParentHeight = x;
                    dialogParent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, x);
                },
                0,
                transitionDuration
            ).SetEase(Ease.OutCubic).SetUpdate(true).SetTarget(dialogParent);
        }

        SetContinueRecommendVisible(false);
    }

    /// <summary>
    /// 处理创建对话选项
    /// </summary>
    private void OnCreateDialogueChoices(ChoiceDialogueNodeSO choiceNode)
    {
        // Nothing is created when the parent or the option prefab is missing.
        if (choiceParent == null || EventManager.Instance.GetEventOptionPrefab() == null)
            return;

        // One option per choice, in list order; options already shown are kept, so earlier ones
        // stay until ClearChoicesEvent or the end of the event removes them.
        foreach (var choice in choiceNode.choices)
        {
            GameObject option = Instantiate(EventManager.Instance.GetEventOptionPrefab(), choiceParent);
            EventOption optionUI = option.GetComponent<EventOption>();
            if (optionUI != null)
            {
                optionUI.Init(choice);
            }
            currentChoices.Add(option);
        }
    }

    /// <summary>
    /// 处理创建效果选择
    /// </summary>
    private void OnCreateEffectChoices(ChoiceEffectNodeSO choiceNode)
    {
        if (effectChoiceParent == null || EventManager.Instance.GetEffectOptionPrefab() == null)
            return;

        // Same flow as dialogue choices but with the effect prefab and parent; these objects share
        // currentChoices.
        foreach (var choice in choiceNode.choices)
        {
            GameObject option = Instantiate(EventManager.Instance.GetEffectOptionPrefab(), effectChoiceParent);
            EffectOption optionUI = option.GetComponent<EffectOption>();
            if (optionUI != null)
            {
                optionUI.Init(choice);
            }
            currentChoices.Add(option);
        }
    }

    /// <summary>
    /// 处理清除选项
    /// </summary>
    private void OnClearChoices()
    {
        ClearAllChoices();
    }

    /// <summary>
    /// 清除所有选项
    /// </summary>
    private void ClearAllChoices()
    {
        foreach (var choice in currentChoices)
        {
            if (choice != null)
                Destroy(choice);
        }
        // Clearing the list drops the references so a later clear does not revisit destroyed
        // objects.
        currentChoices.Clear();
    }

    /// <summary>
    /// 处理清除对话
    /// </summary>
    private void OnClearDialogs()
    {
        ClearAllDialogs();
    }

    /// <summary>
    /// 处理等待状态切换
    /// </summary>
    private void OnDialogueWaitingStateChanged(bool isWaiting)
    {
        SetContinueRecommendVisible(isWaiting);
    }

    private void SetContinueRecommendVisible(bool visible)
    {
        if (continueRecommendImage == null || continueCanvasGroup == null)
        {
            return;
        }

        // Both tweens are killed first so a show and a hide can interrupt each other, including
        // the endless pulse loop.
        continueCanvasGroup.DOKill();
        continueRecommendImage.transform.DOKill();

        if (visible)
        {
            continueCanvasGroup.DOFade(1f, transitionDuration)
                .SetEase(Ease.OutSine)
                .SetUpdate(true);

            // The hint pops to 1.05 with an overshoot, then its completion starts an endless yoyo
            // between 1.05 and 0.98 every 0.6 seconds.
            continueRecommendImage.transform.DOScale(1.05f, transitionDuration)
                .SetEase(Ease.OutBack)
                .OnComplete(() =>
                {
                    continueRecommendImage.transform.DOScale(0.98f, 0.6f)
                        .SetLoops(-1, LoopType.Yoyo)
                        .SetEase(Ease.InOutSine)
                        .SetUpdate(true);
                })
                .SetUpdate(true);
            return;
        }

        continueRecommendImage.transform.DOKill();

        // Scale snaps back to 0.9 only after the fade ends, so the shrink is not visible and the
        // next show pops from 0.9.
        continueCanvasGroup.DOFade(0f, transitionDuration)
            .OnComplete(() =>
            {
                continueRecommendImage.transform.localScale = Vector3.one * 0.9f;
            })
            .SetUpdate(true);
    }

    #endregion

}
