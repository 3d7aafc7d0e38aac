/*
 * Runs a repeatable gamble as a scripted event, driving the dialogue and choice UI only through
 * EventHandler events. ExecuteCustomEvent plays an intro sequence, and then a loop begins.
 * ShowInitialChoice offers leave or gamble, ExecuteGamble takes the bet and plays a short
 * sequence, and OnGambleContinue rolls against currentWinChance to play a win or lose sequence
 * that returns to the choice. Each waiting step subscribes a handler and removes it when it fires,
 * before moving on. Leaving ends the event node, and CleanupCustomEvent detaches the handlers and
 * resets the per-run fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[CreateAssetMenu(fileName = "GamblingEvent", menuName = "事件/自定义事件/大危机·其四")]
public class GamblingEventSO : CustomEventSO
{
    [Header("赌博参数")]
    [SerializeField] private int betCost = 50;
    [SerializeField] private int winReward = 150;
    /// <summary>
    /// With the defaults the chance runs 0.3, 0.4, 0.5 and so on, and reaches the 0.9 cap after six
    /// losses in a row.
    /// </summary>
    [SerializeField] private float initialWinChance = 0.3f;
    [SerializeField] private float chanceIncreasePerLoss = 0.1f;
    [SerializeField] private float maxWinChance = 0.9f;

    /// <summary>
    /// Probability used by the next spin: InitializeCustomEvent sets it, a win resets it and a loss
    /// raises it.
    /// </summary>
    private float currentWinChance;
    private EventUIManager eventUI;
    /// <summary>
    /// True only between showing the effect options and the first confirmation, so
    /// OnChoiceConfirmed ignores any confirmation outside that window.
    /// </summary>
    private bool isWaitingForChoice;

    /// <summary>
    /// State of the dialogue sequence in progress: the nodes still to show and the callback to run
    /// after the last one.
    /// </summary>
    private Queue<DialogueNodeSO> dialogueQueue;
    private Action onDialogueSequenceComplete;
    /// <summary>
    /// Effect-choice node built by ShowInitialChoice and held until the player picks the indicator
    /// choice.
    /// </summary>
    private ChoiceEffectNodeSO pendingChoiceNode;

    /// <summary>
    /// Resets the odds so that a run starts at initialWinChance, whatever the previous run left
    /// behind.
    /// </summary>
    public override void InitializeCustomEvent()
    {
        currentWinChance = initialWinChance;
        // Turns the base-class flag off, because this event receives its input through its own
        // EventHandler subscriptions.
        SetAllowDefaultInputHandling(false);
    }

    public override void ExecuteCustomEvent(EventUIManager eventUIManager)
    {
        eventUI = eventUIManager;
        ShowIntroDialogue();
    }

    /// <summary>
    /// Plays the nodes one per continue press and then runs onComplete. The first node is shown
    /// here, and OnDialogueContinueSequence dequeues the rest.
    /// </summary>
    private void StartDialogueSequence(List<DialogueNodeSO> nodes, Action onComplete)
    {
        // With nothing to show, the callback runs at once and no handler is attached.
        if (nodes == null || nodes.Count == 0)
        {
            onComplete?.Invoke();
            return;
        }

        dialogueQueue = new Queue<DialogueNodeSO>(nodes);
        onDialogueSequenceComplete = onComplete;

        EventHandler.CallCreateDialogueEvent(dialogueQueue.Dequeue());
        EventHandler.CallDialogueWaitingStateChangedEvent(true);
        // Attached after the first node is shown, so each later continue press advances the queue.
        EventHandler.DialogueContinueEvent += OnDialogueContinueSequence;
    }

    /// <summary>
    /// Shows the next queued node if there is one. Otherwise it detaches itself, clears the waiting
    /// state and hands control to the stored callback.
    /// </summary>
    private void OnDialogueContinueSequence()
    {
        if (dialogueQueue != null && dialogueQueue.Count > 0)
        {
            EventHandler.CallDialogueWaitingStateChangedEvent(true);
            EventHandler.CallCreateDialogueEvent(dialogueQueue.Dequeue());
            return;
        }

        EventHandler.DialogueContinueEvent -= OnDialogueContinueSequence;
        EventHandler.CallDialogueWaitingStateChangedEvent(false);

        // The callback is copied and the fields are cleared before it is invoked. Callbacks such
        // as OnGambleContinue start a new sequence that overwrites these fields and re-attaches
        // this handler, so clearing them afterwards would wipe the new sequence's queue.
        Action callback = onDialogueSequenceComplete;
        onDialogueSequenceComplete = null;
        dialogueQueue = null;
        callback?.Invoke();
    }

    /// <summary>
    /// Opens the dialog area and plays three narration nodes built at runtime. The last continue
    /// press leads to OnIntroContinue.
    /// </summary>
    private void ShowIntroDialogue()
    {
        EventHandler.CallShowDialogAreaEvent();

        List<DialogueNodeSO> setupNodes = new List<DialogueNodeSO>();

        DialogueNodeSO d1 = ScriptableObject.CreateInstance<DialogueNodeSO>();
        d1.speaker = "模拟宇宙";
        d1.dialogueContent = "电脑屏幕的蓝光映在马蹄金的脸上。他正对着一堆如同没有注释的代码般的金属价目表发呆。";
        setupNodes.Add(d1);

        DialogueNodeSO d2 = ScriptableObject.CreateInstance<DialogueNodeSO>();
        d2.speaker = "模拟宇宙";
        d2.dialogueContent = "他的键盘旁边，放着一个用废旧电路板和几块吸铁石拼成的、看起来很不靠谱的幸运轮盘。";
        setupNodes.Add(d2);

        DialogueNodeSO d3 = ScriptableObject.CreateInstance<DialogueNodeSO>();
        d3.speaker = "模拟宇宙";
        d3.dialogueContent = "轮盘上粗糙地写着「赢」和「输」，但「输」的区域明显大得多。轮盘的中心有一根由细铁丝缠成的指针，乍看之下不像是用铁做的。";
        setupNodes.Add(d3);

        StartDialogueSequence(setupNodes, OnIntroContinue);
    }

    /// <summary>
    /// Shows the offer line, which embeds betCost, on its own and waits for a single continue
    /// through OnSecondContinue before the first choice.
    /// </summary>
    private void OnIntroContinue()
    {
        DialogueNodeSO d4 = ScriptableObject.CreateInstance<DialogueNodeSO>();
        d4.speaker = "模拟宇宙";
        d4.dialogueContent = $"「{betCost}宇宙碎片，转一次。概率？看它心情。不过据说失败越多，下次赢的面子就越大——当然，赢了之后，输的面子就会立刻缩水。要试试看吗，还是说你要学那只青蛙，继续睡？」";

        EventHandler.CallCreateDialogueEvent(d4);
        EventHandler.CallDialogueWaitingStateChangedEvent(true);
        EventHandler.DialogueContinueEvent += OnSecondContinue;
    }

    private void OnSecondContinue()
    {
        EventHandler.DialogueContinueEvent -= OnSecondContinue;
        EventHandler.CallDialogueWaitingStateChangedEvent(false);

        ShowInitialChoice();
    }

    /// <summary>
    /// Builds the leave/gamble effect node but does not show it yet. The dialog area first gets a
    /// single indicator choice, choice_start, and the effect node waits in pendingChoiceNode until
    /// that choice is picked.
    /// </summary>
    private void ShowInitialChoice()
    {
        EventHandler.CallClearChoicesEvent();

        ChoiceEffectNodeSO effectChoice = ScriptableObject.CreateInstance<ChoiceEffectNodeSO>();

        var leaveChoice = new ChoiceEffectNodeSO.EffectChoice
        {
            choiceText = "离开",
            effectDescription = "结束这场赌局",
            targetNodeId = "leave"
        };

        // The description formats the chance as a whole percentage (0.4 becomes 40%), so it states
        // the odds for the spin the player would take next.
        var gambleChoice = new ChoiceEffectNodeSO.EffectChoice
        {
            choiceText = $"用{betCost}宇宙碎片，赌一次！",
            effectDescription = $"花费{betCost}宇宙碎片，当前有{currentWinChance * 100:F0}%概率获得{winReward}宇宙碎片；如果失败，则下次成功概率升高。",
            targetNodeId = "gamble"
        };

        // An item-count condition requiring at least betCost fragments is attached to the gamble
        // choice only when the player holds fewer fragments than the bet.
        if (GetCurrentFragments() < betCost)
        {
            gambleChoice.conditions.Add(CreateFragmentCondition(betCost));
        }

        effectChoice.choices.Add(leaveChoice);
        effectChoice.choices.Add(gambleChoice);

        var indicatorNode = ScriptableObject.CreateInstance<ChoiceDialogueNodeSO>();
        var startChoice = new ChoiceDialogueNodeSO.DialogueChoice
        {
            choiceText = "选择",
            targetNodeId = "choice_start"
        };
        indicatorNode.choices.Add(startChoice);

        EventHandler.CallCreateDialogueChoicesEvent(indicatorNode);
        EventHandler.CallDialogueWaitingStateChangedEvent(false);
        EventHandler.ChoiceSelectedEvent += OnChoiceIndicatorSelected;
        // Stored after the indicator is shown and its handler attached; OnChoiceIndicatorSelected
        // consumes it.
        pendingChoiceNode = effectChoice;
    }

    /// <summary>
    /// Handles the indicator stage. It detaches itself first so it fires once, then either opens
    /// the effect options or treats the id as a direct leave or gamble.
    /// </summary>
    private void OnChoiceIndicatorSelected(string targetNodeId)
    {
        EventHandler.ChoiceSelectedEvent -= OnChoiceIndicatorSelected;
        EventHandler.CallClearChoicesEvent();
        EventHandler.CallDialogueWaitingStateChangedEvent(false);

        if (targetNodeId == "choice_start")
        {
            // If the pending node is already gone, the choice is rebuilt rather than opening an
            // empty options area.
            if (pendingChoiceNode == null)
            {
                ShowInitialChoice();
                return;
            }

            EventHandler.CallHideDialogAreaEvent();
            EventHandler.CallShowEffectOptionsAreaEvent();
            EventHandler.CallCreateEffectChoicesEvent(pendingChoiceNode);

            // Set before the confirm handler is attached so that the first confirmation is
            // accepted. The pending node is cleared because it has been handed to the effect
            // options.
            isWaitingForChoice = true;
            EventHandler.EffectChoiceConfirmedEvent += OnChoiceConfirmed;
            pendingChoiceNode = null;
        }
        else
        {
            HandleImmediateChoice(targetNodeId);
        }
    }

    /// <summary>
    /// Accepts the same ids as OnChoiceConfirmed. Any other id only hides and clears the effect
    /// options, without ending the event or placing a bet.
    /// </summary>
    private void HandleImmediateChoice(string targetNodeId)
    {
        switch (targetNodeId)
        {
            case "leave":
                EndEvent();
                break;
            case "gamble":
                ExecuteGamble();
                break;
            default:
                EventHandler.CallHideEffectOptionsAreaEvent();
                EventHandler.CallClearChoicesEvent();
                break;
        }
    }

    /// <summary>
    /// Acts once per shown option set: the flag is cleared and the handler removed before the
    /// choice is carried out.
    /// </summary>
    private void OnChoiceConfirmed(string targetNodeId)
    {
        if (!isWaitingForChoice)
        {
            return;
        }

        isWaitingForChoice = false;
        EventHandler.EffectChoiceConfirmedEvent -= OnChoiceConfirmed;
        EventHandler.CallHideEffectOptionsAreaEvent();
        EventHandler.CallClearChoicesEvent();

        switch (targetNodeId)
        {
            case "leave":
                EndEvent();
                break;
            case "gamble":
                ExecuteGamble();
                break;
        }
    }

    /// <summary>
    /// The bet is removed before the outcome is rolled, and a win adds winReward on top. With the
    /// defaults a win nets +100 fragments and a loss -50.
    /// </summary>
    private void ExecuteGamble()
    {
        RemoveFragments(betCost);

        EventHandler.CallShowDialogAreaEvent();

        List<DialogueNodeSO> gambleNodes = new List<DialogueNodeSO>();

        DialogueNodeSO startGamble = ScriptableObject.CreateInstance<DialogueNodeSO>();
        startGamble.speaker = "模拟宇宙";
        startGamble.dialogueContent = $"马蹄金点了点头，你的{betCost}枚宇宙碎片被他用磁力吸了过去，叮当作响地贴在了轮盘边缘。";
        gambleNodes.Add(startGamble);

        DialogueNodeSO spin = ScriptableObject.CreateInstance<DialogueNodeSO>();
        spin.speaker = "模拟宇宙";
        spin.dialogueContent = "「那么，祝你好运。或者说，祝「概率」好运。」";
        gambleNodes.Add(spin);

        StartDialogueSequence(gambleNodes, OnGambleContinue);
    }

    /// <summary>
    /// Random.value lies in 0..1 and wins only when below the chance, so with currentWinChance at
    /// 0.3 roughly 30% of spins win.
    /// </summary>
    private void OnGambleContinue()
    {
        if (UnityEngine.Random.value < currentWinChance)
        {
            ShowWinResult();
        }
        else
        {
            ShowLoseResult();
        }
    }

    private void ShowWinResult()
    {
        AddFragments(winReward);
        // A win sends the odds back to the starting value.
        currentWinChance = initialWinChance;

        List<DialogueNodeSO> winNodes = new List<DialogueNodeSO>();

        DialogueNodeSO win = ScriptableObject.CreateInstance<DialogueNodeSO>();
        win.speaker = "模拟宇宙";
        win.dialogueContent = $"指针的抖动颤颤巍巍，最终停在了那狭小的「赢」区上！轮盘发出一阵愉悦的、如同硬币摇晃的叮当声，随即吐出了一大堆宇宙碎片。";
        winNodes.Add(win);

        DialogueNodeSO reward = ScriptableObject.CreateInstance<DialogueNodeSO>();
        reward.speaker = "模拟宇宙";
        reward.dialogueContent = "马蹄金似乎有些惊讶，「好吧，这是你的了。」";
        winNodes.Add(reward);

        StartDialogueSequence(winNodes, OnWinContinue);
    }

    /// <summary>
    /// Both result paths return to the choice, so the player can bet again or leave.
    /// </summary>
    private void OnWinContinue()
    {
        EventHandler.CallDialogueWaitingStateChangedEvent(false);
        ShowInitialChoice();
    }

    private void ShowLoseResult()
    {
        // Each loss adds chanceIncreasePerLoss, capped by maxWinChance. For example, 0.3 becomes
        // 0.4 after one loss, and after six losses the 0.9 cap holds the value there.
        currentWinChance = Mathf.Min(currentWinChance + chanceIncreasePerLoss, maxWinChance);

        List<DialogueNodeSO> loseNodes = new List<DialogueNodeSO>();

        DialogueNodeSO lose = ScriptableObject.CreateInstance<DialogueNodeSO>();
        lose.speaker = "模拟宇宙";
        lose.dialogueContent = "铁丝指针飞速旋转，最后稳稳地停在了巨大的「输」区。";
        loseNodes.Add(lose);

        DialogueNodeSO sympathy = ScriptableObject.CreateInstance<DialogueNodeSO>();
        sympathy.speaker = "模拟宇宙";
        sympathy.dialogueContent = $"啪嗒一声，你的{betCost}碎片被轮盘吸了进去，消失不见。「还要再赌吗？」马蹄金发出了像是齿轮卡顿的笑声。";
        loseNodes.Add(sympathy);

        StartDialogueSequence(loseNodes, OnLoseContinue);
    }


    private void OnLoseContinue()
    {
        EventHandler.CallDialogueWaitingStateChangedEvent(false);
        ShowInitialChoice();
    }

    /// <summary>
    /// The leave choice is the only path in this class that ends the event.
    /// </summary>
    private void EndEvent()
    {
        EventManager.Instance.EndEventNode();
    }

    /// <summary>
    /// Detaches every handler this class attaches to EventHandler events, clears the waiting state
    /// and resets the per-run fields, so an interrupted run leaves no subscription behind.
    /// </summary>
    public override void CleanupCustomEvent()
    {
        EventHandler.DialogueContinueEvent -= OnSecondContinue;
        EventHandler.DialogueContinueEvent -= OnGambleContinue;
        EventHandler.DialogueContinueEvent -= OnWinContinue;
        EventHandler.DialogueContinueEvent -= OnLoseContinue;
        EventHandler.DialogueContinueEvent -= OnDialogueContinueSequence;
        EventHandler.ChoiceSelectedEvent -= OnChoiceIndicatorSelected;
        EventHandler.EffectChoiceConfirmedEvent -= OnChoiceConfirmed;
        EventHandler.CallDialogueWaitingStateChangedEvent(false);
        isWaitingForChoice = false;
        pendingChoiceNode = null;
        dialogueQueue = null;
        onDialogueSequenceComplete = null;
    }

    /// <summary>
    /// The fragment helpers all use the CosmicFragment item id through ItemManager; the add and
    /// remove helpers also log the amount.
    /// </summary>
    private int GetCurrentFragments()
    {
        return ItemManager.Instance.GetItemCount("CosmicFragment");
    }

    private void AddFragments(int amount)
    {
        ItemManager.Instance.AddItem("CosmicFragment", amount);
        Debug.Log($"[GamblingEvent] 获得 {amount}");
    }

    private void RemoveFragments(int amount)
    {
        ItemManager.Instance.RemoveItem("CosmicFragment", amount);
        Debug.Log($"[GamblingEvent] 失去 {amount}");
    }

    private ConditionSO CreateFragmentCondition(int requiredAmount)
    {
        return ItemCountConditionSO.CreateCustomCondition(
            "CosmicFragment",
            ItemCountConditionSO.ComparisonType.GreaterOrEqual,
            requiredAmount
        );
    }
}
