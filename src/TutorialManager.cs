/*
 * Shows modal dialogue tutorials one at a time from a FIFO queue, pausing game time while one is
 * on screen. A request is wrapped in TutorialData and queued, and it starts at once if nothing is
 * active; ProcessNextTutorial adds a zero time-scale modifier and plays a fade-and-scale intro,
 * after which each line is typed out by a coroutine on unscaled time. One full-screen click
 * handler either finishes typing or advances lines, and after the last line it plays the outro.
 * The close path then removes the modifier, runs the tutorial's callback and pulls the next queued
 * item. The shared flags isAnimating, isTyping and canClickToClose, written by tweens, coroutine
 * and handler, decide what a click does.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System.Collections.Generic;
using System;

/// <summary>
/// 教程系统管理器
/// 
/// 功能特性：
/// - 队列管理器，支持多个教程排队显示
/// - 全局唯一，请通过 TutorialManager.Instance 访问
/// - 暂停游戏主时间，显示模态教程界面
/// - 剧情栏动画（canvasGroup淡入 + 面板缩放）
/// - 支持对话面板位置偏移（局部空间偏移）
/// - 逐字打字效果，支持中途点击显示完整对话
/// - 防误触保护
/// - 单UI处理所有交互
/// 
/// 预制体要求：
/// TutorialDialogueGroup (顶层Parent)
/// ├── CanvasGroup (控制整体淡入淡出)
/// ├── ClickDetectionImage (全屏Image + Button)
/// └── DialoguePanel_Parent (对话面板父节点，方便做偏移)
///     └── DialoguePanel_ChildBackGround (实际背景)
///         └── DialogueText (TMP_Text文本内容组件)
/// 
/// 使用示例：
/// TutorialManager.Instance.ShowTutorial("tutorial_01", "欢迎来到游戏！");
/// TutorialManager.Instance.ShowTutorial("tutorial_02", new string[] { "第一行", "第二行", "第三行" });
/// 
/// 带偏移的使用：
/// TutorialData tutorialData = new TutorialData("tutorial_01", new string[] { "第一行" }, null);
/// tutorialData.dialoguePanelOffset = new Vector2(0, 280f);
/// TutorialManager.Instance.ShowTutorial(tutorialData);
/// 
/// 强制关闭所有教程：
/// TutorialManager.Instance.ForceCloseAll();
/// 
/// 清空队列：
/// TutorialManager.Instance.ClearQueue();
/// </summary>
public class TutorialManager : Singleton<TutorialManager>
{
    /// <summary>
    /// Every use of these references is null-checked except dialogueText, which TypewriterCoroutine
    /// and CompleteTypewriter write directly, so it must be assigned.
    /// </summary>
    [Header("UI 引用")]
    [SerializeField] private GameObject tutorialDialogueParent; // 顶层Parent GameObject
    [SerializeField] private CanvasGroup canvasGroup; // 控制整体淡入淡出
    [SerializeField] private Image clickDetectionImage; // 点击检测层
    [SerializeField] private GameObject dialoguePanelParent; // 用于背景偏移的对话面板Parent
    [SerializeField] private TextMeshProUGUI dialogueText; // TMP文本组件

    /// <summary>
    /// These defaults are copied into TutorialData only by the string-based ShowTutorial overloads;
    /// a TutorialData passed in directly keeps its own timing values.
    /// </summary>
    [Header("设置")]
    [SerializeField] private float defaultTypewriterSpeed = 30f; // 默认打字速度（字符/秒）
    [SerializeField] private float defaultFadeInDuration = 0.3f; // 默认淡入时长
    [SerializeField] private float defaultFadeOutDuration = 0.3f; // 默认淡出时长
    /// <summary>
    /// Unscaled seconds counted from the start of each line's typing; clicks during typing still
    /// complete the text because OnClickDetection checks isTyping before this flag.
    /// </summary>
    [SerializeField] private float defaultClickProtectionDelay = 0.5f; // 默认防误触保护时间
    /// <summary>
    /// Split in half for a line switch: 0.2 gives a 0.1 s shrink followed by a 0.1 s regrow.
    /// </summary>
    [SerializeField] private float defaultDialogueSwitchDuration = 0.2f; // 默认对话切换时长

    /// <summary>
    /// Used only for the intro fade; the outro uses fixed InCubic and InBack eases.
    /// </summary>
    [SerializeField] private Ease fadeEaseType = Ease.OutCubic; // 淡入淡出缓动类型
    /// <summary>
    /// Used for the intro scale-up and for the regrow half of each line switch.
    /// </summary>
    [SerializeField] private Ease scaleEaseType = Ease.OutBack; // 缩放缓动类型

    // 队列系统
    private Queue<TutorialData> tutorialQueue = new Queue<TutorialData>();
    /// <summary>
    /// Set by ProcessNextTutorial and cleared in the close callback, so it is null whenever no
    /// tutorial is active.
    /// </summary>
    private TutorialData currentTutorial; // 当前显示的教程
    /// <summary>
    /// Incremented before it is compared with the text count in ShowNextDialogue, so reaching the
    /// length means every line has been shown.
    /// </summary>
    private int currentDialogueIndex = 0; // 当前对话索引
    /// <summary>
    /// True from dequeue until the close callback; while it is set, EnqueueTutorial only queues,
    /// and the next item waits for that callback to call ProcessNextTutorial.
    /// </summary>
    private bool isTutorialActive = false; // 是否有教程正在显示
    /// <summary>
    /// Set only during the intro and outro; during line switches clicks are blocked by
    /// canClickToClose instead.
    /// </summary>
    private bool isAnimating = false; // 是否在动画中
    /// <summary>
    /// Cleared at every intro, line switch and outro and set again by a delayed call, so it is the
    /// gate for advancing to the next line.
    /// </summary>
    private bool canClickToClose = false; // 是否可以通过点击关闭（防误触）
    /// <summary>
    /// True while the coroutine is revealing text; a click in this state shows the full line
    /// instead of advancing.
    /// </summary>
    private bool isTyping = false; // 是否正在打字

    // 动画控制
    private Tweener currentFadeTween;
    /// <summary>
    /// Holds the latest intro or outro scale tween; line-switch scale tweens are not stored here
    /// but are reached by killing tweens on the panel transform.
    /// </summary>
    private Tweener currentScaleTween;
    /// <summary>
    /// Null when no typing runs; the coroutine clears it itself when it reaches the end of the
    /// text.
    /// </summary>
    private Coroutine typewriterCoroutine;

    // 游戏时间控制标识
    private const string TIME_SCALE_MODIFIER_ID = "Tutorial";

    // 原始位置保存
    private Vector2 originalDialoguePanelPosition;
    /// <summary>
    /// Cached once in InitializeUI together with the original anchored position, so every offset is
    /// applied relative to the layout position and never accumulates.
    /// </summary>
    private RectTransform dialoguePanelRectTransform;

    /// <summary>
    /// The click binding and the position cache must exist before any ShowTutorial call reaches
    /// ShowTutorialUI.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        InitializeUI();
    }

    /// <summary>
    /// Starts hidden with zero alpha and zero scale, which is the state the intro animates from.
    /// </summary>
    private void Start()
    {
        // 初始化时隐藏UI
        HideUIImmediate();
    }

    /// <summary>
    /// Tweens are killed without completing so their callbacks, which touch UI and call back into
    /// this object, do not run after destruction.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        // 清理DOTween动画
        KillAllTweens();
        
        // 停止协程
        if (typewriterCoroutine != null)
        {
            StopCoroutine(typewriterCoroutine);
        }
    }

    #region 初始化

    /// <summary>
    /// 初始化UI（绑定点击事件，缓存原始位置）
    /// </summary>
    private void InitializeUI()
    {
        // 绑定点击检测
        if (clickDetectionImage != null)
        {
            // A Button is added if the image lacks one, so clicks always reach OnClickDetection.
            Button btn = clickDetectionImage.GetComponent<Button>();
            if (btn == null)
            {
                btn = clickDetectionImage.gameObject.AddComponent<Button>();
            }
            // Clearing first keeps OnClickDetection registered once even if initialization
            // repeats; this also removes any listeners assigned in the inspector.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(OnClickDetection);
        }
        else
        {
            Debug.LogError("TutorialManager: 点击检测Image未分配!");
        }

        // 缓存对话面板的原始位置
        if (dialoguePanelParent != null)
        {
            dialoguePanelRectTransform = dialoguePanelParent.GetComponent<RectTransform>();
            if (dialoguePanelRectTransform != null)
            {
                // This position is the base for each tutorial's dialoguePanelOffset and the place
                // the panel returns to on hide.
                originalDialoguePanelPosition = dialoguePanelRectTransform.anchoredPosition;
                Debug.Log($"对话面板原始位置已缓存: {originalDialoguePanelPosition}");
            }
            else
            {
                Debug.LogError("TutorialManager: dialoguePanelParent没有RectTransform组件!");
            }
        }
    }

    /// <summary>
    /// 立即隐藏UI（跳过动画）
    /// </summary>
    private void HideUIImmediate()
    {
        // Restores everything the intro expects: the UI inactive, transparent and not blocking
        // raycasts, the panel at zero scale, and the panel back at its cached position.
        if (tutorialDialogueParent != null)
        {
            tutorialDialogueParent.SetActive(false);
        }
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
        if (dialoguePanelParent != null)
        {
            dialoguePanelParent.transform.localScale = Vector3.zero;
        }
        // 恢复原始位置
        if (dialoguePanelRectTransform != null)
        {
            // Resetting here means the next tutorial's offset is added to the original position,
            // not to the previous offset.
            dialoguePanelRectTransform.anchoredPosition = originalDialoguePanelPosition;
        }
    }

    #endregion

    #region 对外接口

    /// <summary>
    /// 显示教程对话（单句）
    /// </summary>
    /// <param name="tutorialID">教程ID，用于标识</param>
    /// <param name="dialogueText">对话文本</param>
    /// <param name="onComplete">完成回调</param>
    public void ShowTutorial(string tutorialID, string dialogueText, Action onComplete = null)
    {
        // Wraps the single line in a one-element array, so it follows the multi-line path.
        ShowTutorial(tutorialID, new string[] { dialogueText }, onComplete);
    }

    /// <summary>
    /// 显示教程对话（多句）
    /// </summary>
    /// <param name="tutorialID">教程ID，用于标识</param>
    /// <param name="dialogueTexts">对话文本数组</param>
    /// <param name="onComplete">完成回调</param>
    public void ShowTutorial(string tutorialID, string[] dialogueTexts, Action onComplete = null)
    {
        // Fills every timing field from the inspector defaults; dialoguePanelOffset is not set
        // here and keeps TutorialData's own value.
        TutorialData data = new TutorialData(tutorialID, dialogueTexts, onComplete)
        {
            typewriterSpeed = defaultTypewriterSpeed,
            fadeInDuration = defaultFadeInDuration,
            fadeOutDuration = defaultFadeOutDuration,
            clickProtectionDelay = defaultClickProtectionDelay,
            dialogueSwitchDuration = defaultDialogueSwitchDuration
        };
        EnqueueTutorial(data);
    }

    /// <summary>
    /// 使用TutorialData对象显示教程
    /// </summary>
    public void ShowTutorial(TutorialData tutorialData)
    {
        // Queued as given, with none of the inspector defaults applied to its timing fields.
        EnqueueTutorial(tutorialData);
    }

    /// <summary>
    /// 强制关闭所有教程并清空队列
    /// </summary>
    public void ForceCloseAll()
    {
        // 立即清空队列
        ClearQueue();

        // 如果正在显示教程，立即关闭
        if (isTutorialActive)
        {
            // The queue is cleared first so that the close callback finds it empty and starts
            // nothing. The active tutorial's onComplete still runs.
            CloseTutorial(immediate: true);
        }
    }

    /// <summary>
    /// 清空教程队列（不影响当前正在显示的教程）
    /// </summary>
    public void ClearQueue()
    {
        // Dropped tutorials never have their onComplete invoked.
        tutorialQueue.Clear();
        Debug.Log("教程队列已清空");
    }

    /// <summary>
    /// 将教程加入队列
    /// </summary>
    private void EnqueueTutorial(TutorialData data)
    {
        // Rejected data is logged and never queued, so its onComplete never runs.
        if (data.dialogueTexts == null || data.dialogueTexts.Length == 0)
        {
            Debug.LogError($"教程 {data.tutorialID} 没有对话文本!");
            return;
        }

        tutorialQueue.Enqueue(data);
        Debug.Log($"教程已加入队列: {data.tutorialID}, 对话段数: {data.dialogueTexts.Length}, 当前队列长度: {tutorialQueue.Count}");

        // 如果当前没有教程在显示，立即显示
        if (!isTutorialActive)
        {
            // For example, enqueueing A while idle shows it at once; enqueueing B while A is shown
            // leaves B queued with count 1 until A closes.
            ProcessNextTutorial();
        }
    }

    /// <summary>
    /// 处理下一个教程
    /// </summary>
    private void ProcessNextTutorial()
    {
        if (tutorialQueue.Count == 0)
        {
            Debug.Log("教程队列为空");
            return;
        }

        // 取出下一个教程
        currentTutorial = tutorialQueue.Dequeue();
        // The index resets per tutorial, so each one starts from its first line.
        currentDialogueIndex = 0;
        isTutorialActive = true;

        Debug.Log($"开始显示教程: {currentTutorial.tutorialID}");

        // 暂停游戏时间
        PauseGameTime();

        // 显示UI并开始第一句对话
        ShowTutorialUI();
    }

    #endregion

    #region UI动画

    /// <summary>
    /// 显示教程UI
    /// </summary>
    private void ShowTutorialUI()
    {
        // 激活UI
        if (tutorialDialogueParent != null)
        {
            tutorialDialogueParent.SetActive(true);
        }

        // 初始化状态
        canClickToClose = false;
        // isAnimating blocks every click until the intro completes; canClickToClose stays false
        // until the protection delay runs out after that.
        isAnimating = true;

        // 初始化动画状态
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }
        if (dialoguePanelParent != null)
        {
            dialoguePanelParent.transform.localScale = Vector3.zero;

            // 设置对话面板位置（原始位置 + 自定义偏移）
            if (dialoguePanelRectTransform != null)
            {
                // For example, an original position of (0, -300) with an offset of (0, 280) places
                // the panel at (0, -20).
                Vector2 targetPosition = originalDialoguePanelPosition + currentTutorial.dialoguePanelOffset;
                dialoguePanelRectTransform.anchoredPosition = targetPosition;
                Debug.Log($"对话面板位置已设置: {targetPosition} (原始: {originalDialoguePanelPosition}, 偏移: {currentTutorial.dialoguePanelOffset})");
            }
        }
        if (dialogueText != null)
        {
            // The text is cleared so the previous tutorial's last line does not flash during the
            // intro.
            dialogueText.text = "";
        }

        // 创建动画序列
        Sequence showSequence = DOTween.Sequence();
        // Plays on unscaled time, so the sequence keeps running while game time is paused.
        showSequence.SetUpdate(true); // 不受时间暂停影响
        // Targeting this lets DOTween.Kill(this) in KillAllTweens stop the whole sequence.
        showSequence.SetTarget(this);

        // 淡入动画
        if (canvasGroup != null)
        {
            currentFadeTween = canvasGroup.DOFade(1f, currentTutorial.fadeInDuration)
                .SetEase(fadeEaseType)
                .SetUpdate(true);
            showSequence.Append(currentFadeTween);
        }

        // 背景面板放大动画
        if (dialoguePanelParent != null)
        {
            currentScaleTween = dialoguePanelParent.transform.DOScale(Vector3.one, currentTutorial.fadeInDuration)
                .SetEase(scaleEaseType)
                .SetUpdate(true);
            // Joined tweens share fadeInDuration, so the intro lasts exactly that long.
            showSequence.Join(currentScaleTween); // 与淡入同时进行
        }

        // 动画完成回调
        showSequence.OnComplete(() =>
        {
            // Typing and the protection delay start together; for example, a 15-character line at
            // 30 chars/s types for 16 waits of about 0.033 s, roughly 0.53 s, so a 0.5 s
            // protection ends near the end of the line.
            isAnimating = false;
            // 开始第一句对话打字
            StartTypewriter(currentDialogueIndex);

            // 防误触保护延迟
            DOVirtual.DelayedCall(currentTutorial.clickProtectionDelay, () =>
            {
                canClickToClose = true;
                Debug.Log("防误触保护结束，可以点击");
            }).SetUpdate(true);
        });
    }

    /// <summary>
    /// 隐藏教程UI
    /// </summary>
    private void HideTutorialUI(Action onComplete = null)
    {
        // Both flags are set before the animation so clicks during the outro are ignored.
        isAnimating = true;
        canClickToClose = false;

        // 停止打字
        StopTypewriter();

        // 创建动画序列
        Sequence hideSequence = DOTween.Sequence();
        hideSequence.SetUpdate(true); // 不受时间暂停影响
        hideSequence.SetTarget(this);

        // 缩放消失
        if (dialoguePanelParent != null)
        {
            currentScaleTween = dialoguePanelParent.transform.DOScale(Vector3.zero, currentTutorial.fadeOutDuration)
                .SetEase(Ease.InBack)
                .SetUpdate(true);
            // Appending the scale tween and joining the fade runs both together over
            // fadeOutDuration, so the outro lasts exactly that long.
            hideSequence.Append(currentScaleTween);
        }

        // 淡出动画
        if (canvasGroup != null)
        {
            currentFadeTween = canvasGroup.DOFade(0f, currentTutorial.fadeOutDuration)
                .SetEase(Ease.InCubic)
                .SetUpdate(true);
            hideSequence.Join(currentFadeTween); // 与缩放同时进行
        }

        // 动画完成回调
        hideSequence.OnComplete(() =>
        {
            if (tutorialDialogueParent != null)
            {
                // The UI is deactivated only after the outro finishes, and raycast blocking is
                // turned off then, so it keeps catching clicks while it fades.
                tutorialDialogueParent.SetActive(false);
            }
            if (canvasGroup != null)
            {
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }

            // 恢复对话面板位置到原始位置
            if (dialoguePanelRectTransform != null)
            {
                dialoguePanelRectTransform.anchoredPosition = originalDialoguePanelPosition;
            }

            isAnimating = false;
            // onComplete runs after isAnimating is cleared, so the close callback may start the
            // next tutorial's intro right away.
            onComplete?.Invoke();
        });
    }

    #endregion

    #region 打字机效果

    /// <summary>
    /// 开始打字机效果
    /// </summary>
    private void StartTypewriter(int dialogueIndex)
    {
        // Guards against reading past the end of the array when the index is past the last line.
        if (dialogueIndex >= currentTutorial.dialogueTexts.Length)
        {
            Debug.LogError($"对话索引超出范围: {dialogueIndex}");
            return;
        }

        // 停止之前的打字
        StopTypewriter();

        // 开始新的打字
        string fullText = currentTutorial.dialogueTexts[dialogueIndex];
        // Any earlier coroutine is stopped first, so only one coroutine writes the text at a time.
        typewriterCoroutine = StartCoroutine(TypewriterCoroutine(fullText));
    }

    /// <summary>
    /// 停止打字机效果
    /// </summary>
    private void StopTypewriter()
    {
        if (typewriterCoroutine != null)
        {
            StopCoroutine(typewriterCoroutine);
            typewriterCoroutine = null;
        }
        // Cleared even when no coroutine ran, so a click after stopping never calls
        // CompleteTypewriter.
        isTyping = false;
    }

    /// <summary>
    /// 打字机协程
    /// </summary>
    private System.Collections.IEnumerator TypewriterCoroutine(string fullText)
    {
        isTyping = true;
        dialogueText.text = "";

        // The delay is real-time seconds per character, which keeps typing going while game time
        // is paused.
        float delay = 1f / currentTutorial.typewriterSpeed;

        // The inclusive bound shows every prefix from empty to full; for example, a two-character
        // line shows empty, one, then both characters over three waits.
        for (int i = 0; i <= fullText.Length; i++)
        {
            dialogueText.text = fullText.Substring(0, i);
            yield return new WaitForSecondsRealtime(delay);
        }

        isTyping = false;
        // The coroutine clears its own handle, so StopTypewriter later finds nothing to stop.
        typewriterCoroutine = null;
    }

    /// <summary>
    /// 完成打字机（立即显示完整文本）
    /// </summary>
    private void CompleteTypewriter()
    {
        if (isTyping && currentDialogueIndex < currentTutorial.dialogueTexts.Length)
        {
            StopTypewriter();
            // The coroutine is stopped before the full text is written, so it cannot overwrite it
            // with a shorter prefix.
            dialogueText.text = currentTutorial.dialogueTexts[currentDialogueIndex];
        }
    }

    #endregion

    #region 对话切换

    /// <summary>
    /// 显示下一句对话
    /// </summary>
    private void ShowNextDialogue()
    {
        currentDialogueIndex++;

        // After the last line the same click starts the outro instead of a switch animation.
        if (currentDialogueIndex >= currentTutorial.dialogueTexts.Length)
        {
            // 所有对话播放完毕，关闭教程
            CloseTutorial(immediate: false);
            return;
        }

        // 暂时禁用点击
        canClickToClose = false;

        // 创建对话切换动画
        Sequence transitionSequence = DOTween.Sequence();
        // Runs on unscaled time and targets this so KillAllTweens can stop it; canClickToClose was
        // cleared just above so clicks are ignored during the switch.
        transitionSequence.SetUpdate(true); // 不受时间暂停影响
        transitionSequence.SetTarget(this);

        // 轻微的缩放反馈
        if (dialoguePanelParent != null)
        {
            // The previous line stays visible while the panel shrinks to 0.9 scale and grows back;
            // only then does the next line start typing.
            transitionSequence.Append(
                dialoguePanelParent.transform.DOScale(Vector3.one * 0.9f, currentTutorial.dialogueSwitchDuration * 0.5f)
                    .SetEase(Ease.InCubic)
                    .SetUpdate(true)
            );
            transitionSequence.Append(
                dialoguePanelParent.transform.DOScale(Vector3.one, currentTutorial.dialogueSwitchDuration * 0.5f)
                    .SetEase(scaleEaseType)
                    .SetUpdate(true)
            );
        }

        // 动画完成后开始新对话
        transitionSequence.OnComplete(() =>
        {
            // 开始打字
            StartTypewriter(currentDialogueIndex);

            // 重新启动防误触保护
            DOVirtual.DelayedCall(currentTutorial.clickProtectionDelay, () =>
            {
                // Unlike the intro, this delayed call only re-enables clicking and does not log.
                canClickToClose = true;
            }).SetUpdate(true);
        });
    }

    #endregion

    #region 交互处理

    /// <summary>
    /// 处理点击检测
    /// </summary>
    private void OnClickDetection()
    {
        // Order matters: animation blocks everything, typing beats protection, and only a
        // finished, unprotected line advances.
        Debug.Log($"检测到点击 - 动画中:{isAnimating}, 可关闭:{canClickToClose}, 打字中:{isTyping}");

        // 如果正在动画中，忽略
        if (isAnimating)
        {
            Debug.Log("动画进行中，忽略点击");
            return;
        }

        // 如果正在打字，立即显示完整文本
        if (isTyping)
        {
            Debug.Log("打字中，显示完整文本");
            CompleteTypewriter();
            return;
        }

        // 如果未启用点击关闭（防误触保护），忽略
        if (!canClickToClose)
        {
            Debug.Log("防误触保护中，忽略点击");
            return;
        }

        // Logs the zero-based index over the last index; for example, the second of four lines
        // prints 1/3.
        Debug.Log($"处理点击 - 当前对话:{currentDialogueIndex}/{currentTutorial.dialogueTexts.Length - 1}");

        // 正常情况：切换下一句对话
        ShowNextDialogue();
    }

    /// <summary>
    /// 关闭教程
    /// </summary>
    private void CloseTutorial(bool immediate = false)
    {
        // Makes repeated close requests a no-op once the tutorial has been torn down.
        if (!isTutorialActive)
        {
            return;
        }

        Debug.Log($"关闭教程: {currentTutorial.tutorialID}");

        // 定义关闭后的处理逻辑
        Action onCloseComplete = () =>
        {
            // 恢复游戏时间
            ResumeGameTime();

            // 执行回调
            currentTutorial?.onComplete?.Invoke();

            // 重置状态
            isTutorialActive = false;
            // Clearing isTutorialActive before the queue check lets ProcessNextTutorial mark the
            // next tutorial active itself.
            currentTutorial = null;
            currentDialogueIndex = 0;

            // 检查队列，继续显示下一个教程
            if (tutorialQueue.Count > 0)
            {
                // ResumeGameTime and the next PauseGameTime happen within this one callback, so
                // queued tutorials run back to back with game time paused around each one.
                ProcessNextTutorial();
            }
        };

        if (immediate)
        {
            // 立即关闭（取消所有动画）
            KillAllTweens();
            // Killing tweens without completing stops any running outro's OnComplete, and
            // onCloseComplete is then called directly so it runs once.
            StopTypewriter();
            HideUIImmediate();
            onCloseComplete();
        }
        else
        {
            // 播放渐出动画
            HideTutorialUI(onCloseComplete);
        }
    }

    #endregion

    #region 时间控制

    /// <summary>
    /// 暂停游戏时间 - 只调用一次
    /// </summary>
    private void PauseGameTime()
    {
        if (TimeScaleManager.Instance != null)
        {
            // Registers a zero time-scale modifier under a fixed ID, which ResumeGameTime later
            // removes.
            TimeScaleManager.Instance.AddModifier(TIME_SCALE_MODIFIER_ID, 0f);
            Debug.Log("游戏时间已暂停");
        }
    }

    /// <summary>
    /// 恢复游戏时间 - 清理标识
    /// </summary>
    private void ResumeGameTime()
    {
        if (TimeScaleManager.Instance != null)
        {
            // Removes the modifier under the same ID, so a pause and its resume always pair by
            // this key.
            TimeScaleManager.Instance.RemoveModifier(TIME_SCALE_MODIFIER_ID);
            Debug.Log("游戏时间已恢复");
        }
    }

    #endregion

    #region DOTween管理

    /// <summary>
    /// 杀死所有DOTween动画（防止内存泄漏）
    /// </summary>
    private void KillAllTweens()
    {
        // 杀死本管理器创建的动画序列
        DOTween.Kill(this, false);

        // 杀死当前淡入淡出动画
        if (currentFadeTween != null)
        {
            // Passing false kills without completing, so no OnComplete callbacks fire.
            currentFadeTween.Kill(false);
        }

        // 杀死当前缩放动画
        if (currentScaleTween != null)
        {
            currentScaleTween.Kill(false);
        }

        // 杀死canvasGroup和对话面板上的所有DOTween动画
        DOTween.Kill(canvasGroup, false);
        // Kills any remaining tweens targeting the canvas group or the panel transform, including
        // the untracked line-switch scale tweens.
        DOTween.Kill(dialoguePanelParent?.transform, false);
    }

    #endregion
}
