/*
 * A static event hub: each event has a matching Call method that raises it, so senders and
 * listeners only need this class. Raising is synchronous: every subscriber runs in subscription
 * order before the Call method returns. A handler that throws skips the remaining handlers and
 * sends the exception back to the caller. With no subscribers a Call method does nothing, so any
 * callback argument it carries is never run. Subscriptions are static and stay in place across
 * scene loads until removed. CallFatalDamageEvent alone walks its handlers itself and returns a
 * result.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public static class EventHandler
{
    #region UE_场景加载/卸载
    /// <summary>
    /// 请求场景加载/卸载，并播放黑幕动画
    /// </summary>
    /// <param name="gameScenes"></param>
    /// <param name="showAnim"></param>
    /// <param name="onComplete"></param>
    public static event Action<string, bool, Action> TransitionEvent;
    /// <summary>
    /// showAnim defaults to true and onComplete to null. The callback only runs if a subscriber
    /// invokes it, so a transition raised with no listener never completes.
    /// </summary>
    public static void CallTransitionEvent(string gameScenes, bool showAnim = true, Action onComplete = null)
    {
        TransitionEvent?.Invoke(gameScenes, showAnim, onComplete); // 有订阅者才调
    }
    
    /// <summary>
    /// 场景卸载前通知
    /// </summary>
    public static event Action BeforeSceneUnloadEvent;
    /// <summary>
    /// Because invocation is synchronous, all cleanup handlers have finished when this returns, so
    /// the caller can unload right afterwards.
    /// </summary>
    public static void CallBeforeSceneUnloadEvent()
    {
        BeforeSceneUnloadEvent?.Invoke();
    }
    
    /// <summary>
    /// 场景加载后通知
    /// </summary>
    public static event Action<string> AfterSceneLoadEvent;
    /// <summary>
    /// The scene name is forwarded unchecked; null or an unknown name reaches subscribers as is.
    /// </summary>
    public static void CallAfterSceneLoadEvent(string sceneName)
    {
        AfterSceneLoadEvent?.Invoke(sceneName);
    }
    
    /// <summary>
    /// 选择特定世界后的事件，传入配置数据
    /// </summary>
    public static event Action<WorldConfig> SelectWorldEvent;
    /// <summary>
    /// Every subscriber receives the same WorldConfig instance, so a handler that changes it
    /// changes what later handlers see.
    /// </summary>
    public static void CallSelectWorldEvent(WorldConfig worldConfig)
    {
        SelectWorldEvent?.Invoke(worldConfig);
    }
    #endregion
    
    #region UE_禁止交互
    /// <summary>
    /// 阻止玩家所有操作(包括按键，鼠标等)
    /// </summary>
    public static event Action<bool> InteractionBlock;

    /// <summary>
    /// Only the latest flag is forwarded and no count is kept, so how overlapping true and false
    /// calls combine is left to subscribers.
    /// </summary>
    public static void CallInteractionBlock(bool isTrue)
    {
        InteractionBlock?.Invoke(isTrue);
    }
    #endregion

    #region UI_祝福选择界面事件
    /// <summary>
    /// 【UI事件】祝福选择：重置请求
    /// </summary>
    public static event Action ChooseBls_ResetRequestedEvent;
    /// <summary>
    /// The reset, confirm, cancel and clear requests carry no data and report nothing back, so the
    /// caller cannot tell whether anyone acted on them.
    /// </summary>
    public static void CallChooseBls_ResetRequested()
    {
        ChooseBls_ResetRequestedEvent?.Invoke();
    }

    /// <summary>
    /// 【UI事件】祝福选择：确认请求
    /// </summary>
    public static event Action ChooseBls_ConfirmRequestedEvent;
    public static void CallChooseBls_ConfirmRequested()
    {
        ChooseBls_ConfirmRequestedEvent?.Invoke();
    }

    /// <summary>
    /// 【UI事件】祝福选择：取消请求
    /// </summary>
    public static event Action ChooseBls_CancelEvent;
    public static void CallChooseBls_Cancel()
    {
        ChooseBls_CancelEvent?.Invoke();
    }

    /// <summary>
    /// 【UI事件】祝福选择：清空所有卡片
    /// </summary>
    public static event Action ChooseBls_ClearCardsEvent;
    public static void CallChooseBls_ClearCardsEvent()
    {
        ChooseBls_ClearCardsEvent?.Invoke();
    }
    
    /// <summary>
    /// 【UI事件】祝福选择：创建祝福卡片
    /// </summary>
    public static event Action<List<ISelectableItem>> ChooseBls_CreateCardsEvent;
    /// <summary>
    /// The list itself is handed to each subscriber, not a copy, so changes a handler makes to it
    /// are visible to later handlers and to the caller.
    /// </summary>
    public static void CallChooseBls_CreateCardsEvent(List<ISelectableItem> blessings)
    {
        ChooseBls_CreateCardsEvent?.Invoke(blessings);
    }
    
    /// <summary>
    /// 【UI事件】祝福选择：卡片被点击
    /// </summary>
    public static event Action<BlessingCard> ChooseBls_CardClickedEvent;
    /// <summary>
    /// Forwards the clicked card reference as is, including null.
    /// </summary>
    public static void CallChooseBls_CardClicked(BlessingCard card)
    {
        ChooseBls_CardClickedEvent?.Invoke(card);
    }

    /// <summary>
    /// 【UI事件】祝福选择：重置按钮可用性发生变化
    /// </summary>
    public static event Action<bool, string> ChooseBls_ResetUIChangedEvent;
    /// <summary>
    /// Carries the interactable flag together with a string for the reset button, so both reach
    /// subscribers in one notification.
    /// </summary>
    public static void CallChooseBls_ResetUIChanged(bool interactable, string text)
    {
        ChooseBls_ResetUIChangedEvent?.Invoke(interactable, text);
    }

    /// <summary>
    /// 【UI事件】祝福选择：确认按钮可用性发生变化
    /// </summary>
    public static event Action<bool> ChooseBls_ConfirmUIChangedEvent;
    public static void CallChooseBls_ConfirmUIChanged(bool interactable)
    {
        ChooseBls_ConfirmUIChangedEvent?.Invoke(interactable);
    }

    
    /// <summary>
    /// 【UI事件】祝福选择：剩余祝福轮次发生变化
    /// </summary>
    public static event Action<int> ChooseBls_RoundsRemainingChangedEvent;
    /// <summary>
    /// The count is forwarded unchecked, so zero or a negative value reaches subscribers unchanged.
    /// </summary>
    public static void CallChooseBls_RoundsRemainingChanged(int roundsRemaining)
    {
        ChooseBls_RoundsRemainingChangedEvent?.Invoke(roundsRemaining);
    }

    /// <summary>
    /// 【UI事件】祝福选择：显示没有更多祝福的提示
    /// </summary>
    public static event Action<bool> ChooseBls_NoMoreBlessingsEvent;
    public static void CallChooseBls_NoMoreBlessings(bool show)
    {
        ChooseBls_NoMoreBlessingsEvent?.Invoke(show);
    }
    
    #endregion
    
    #region UI_便利许可界面事件
    /// <summary>
    /// 【UI事件】奇物选择：卡片被点击
    /// </summary>
    public static event Action<CurioCard> ChooseCurio_CardClicked;
    /// <summary>
    /// The curio events mirror the blessing ones but are separate delegates, so blessing and curio
    /// listeners never receive each other's notifications. Expression-bodied and block-bodied Call
    /// methods behave the same.
    /// </summary>
    public static void CallChooseCurio_CardClicked(CurioCard card) => ChooseCurio_CardClicked?.Invoke(card);

    /// <summary>
    /// 【UI事件】奇物选择：重置请求
    /// </summary>
    public static event Action ChooseCurio_ResetRequested;
    public static void CallChooseCurio_ResetRequested() => ChooseCurio_ResetRequested?.Invoke();

    /// <summary>
    /// 【UI事件】奇物选择：确认请求
    /// </summary>
    public static event Action ChooseCurio_ConfirmRequested;
    public static void CallChooseCurio_ConfirmRequested() => ChooseCurio_ConfirmRequested?.Invoke();

    /// <summary>
    /// 【UI事件】奇物选择：取消请求
    /// </summary>
    public static event Action ChooseCurio_Cancel;
    public static void CallChooseCurio_Cancel() => ChooseCurio_Cancel?.Invoke();

    /// <summary>
    /// 【UI事件】奇物选择：重置按钮可用性发生变化
    /// </summary>
    public static event Action<bool, string> ChooseCurio_ResetUIChangedEvent;
    /// <summary>
    /// This is the same pairing of flag and string as the blessing reset button, raised on its own
    /// event.
    /// </summary>
    public static void CallChooseCurio_ResetUIChanged(bool interactable, string text)
        => ChooseCurio_ResetUIChangedEvent?.Invoke(interactable, text);

    /// <summary>
    /// 【UI事件】奇物选择：确认按钮可用性发生变化
    /// </summary>
    public static event Action<bool> ChooseCurio_ConfirmUIChangedEvent;
    public static void CallChooseCurio_ConfirmUIChanged(bool interactable)
        => ChooseCurio_ConfirmUIChangedEvent?.Invoke(interactable);

    /// <summary>
    /// 【UI事件】奇物选择：剩余轮次发生变化
    /// </summary>
    public static event Action<int> ChooseCurio_RoundsRemainingChangedEvent;
    public static void CallChooseCurio_RoundsRemainingChanged(int remaining)
        => ChooseCurio_RoundsRemainingChangedEvent?.Invoke(remaining);

    /// <summary>
    /// 【UI事件】奇物选择：显示/隐藏没有更多奇物的提示
    /// </summary>
    public static event Action<bool> ChooseCurio_NoMoreCuriosEvent;
    public static void CallChooseCurio_NoMoreCurios(bool show)
        => ChooseCurio_NoMoreCuriosEvent?.Invoke(show);
    
    /// <summary>
    /// 【UI事件】奇物选择：清空所有卡片
    /// </summary>
    public static event Action ChooseCurio_ClearCardsEvent;
    public static void CallChooseCurio_ClearCards()
    {
        ChooseCurio_ClearCardsEvent?.Invoke();
    }
    
    /// <summary>
    /// 【UI事件】奇物选择：创建奇物卡片
    /// </summary>
    public static event Action<List<CurioSO>> ChooseCurio_CreateCardsEvent;
    /// <summary>
    /// Unlike the blessing version, this passes concrete CurioSO items rather than ISelectableItem,
    /// and the list instance is shared with every subscriber.
    /// </summary>
    public static void CallChooseCurio_CreateCards(List<CurioSO> curios)
    {
        ChooseCurio_CreateCardsEvent?.Invoke(curios);
    }
    #endregion
    
    #region UI_提示框界面事件(外部触发)
    /// <summary>
    /// 加载到新预制体，将管理权转交给目标层
    /// </summary>
    public static event Action<PrefabSceneType, Action, PrefabTransitionType?> PrefabLoadEventInternal;
    /// <summary>
    /// 卸载到上一个预制体，将管理权转交给目标层
    /// </summary>
    public static event Action<PrefabSceneType, Action, PrefabTransitionType?> PrefabUnloadEventInternal;
    
    /// <summary>
    /// The Internal pair has internal Call methods but public events: any code can subscribe, but
    /// only this assembly can raise them. They are distinct from PrefabSceneLoadEvent and
    /// PrefabSceneUnloadEvent despite the identical signature.
    /// </summary>
    internal static void CallPrefabSceneLoadEventInternal(PrefabSceneType prefabType, Action onEnd = null, PrefabTransitionType? overrideTransition = null)
    {
        PrefabLoadEventInternal?.Invoke(prefabType,onEnd,overrideTransition);
    }

    internal static void CallPrefabSceneUnloadEventInternal(PrefabSceneType prefabType, Action onEnd = null, PrefabTransitionType? overrideTransition = null)
    {
        PrefabUnloadEventInternal?.Invoke(prefabType,onEnd,overrideTransition);
    }
    
    /// <summary>
    /// 加载预制体事件
    /// </summary>
    public static event Action<PrefabSceneType, Action, PrefabTransitionType?> PrefabSceneLoadEvent;
    /// <summary>
    /// 卸载预制体事件
    /// </summary>
    public static event Action<PrefabSceneType, Action, PrefabTransitionType?> PrefabSceneUnloadEvent;
    /// <summary>
    /// onEnd runs only if a subscriber calls it; with no subscriber the request and its callback
    /// vanish without error.
    /// </summary>
    public static void CallPrefabSceneLoadEvent(PrefabSceneType prefabType, Action onEnd = null, PrefabTransitionType? overrideTransition = null)
    {
        PrefabSceneLoadEvent?.Invoke(prefabType,onEnd,overrideTransition);
    }

    /// <summary>
    /// overrideTransition defaults to null and is forwarded unchanged; what null means is decided
    /// by the handler.
    /// </summary>
    public static void CallPrefabSceneUnloadEvent(PrefabSceneType prefabType, Action onEnd = null, PrefabTransitionType? overrideTransition = null)
    {
        PrefabSceneUnloadEvent?.Invoke(prefabType,onEnd,overrideTransition);
    }

    /// <summary>
    /// 预制体加载之前通知
    /// </summary>
    public static event Action<PrefabSceneType> BeforePrefabLoadEvent;
    /// <summary>
    /// 预制体加载之后通知
    /// </summary>
    public static event Action<PrefabSceneType> AfterPrefabLoadEvent;
    /// <summary>
    /// 预制体卸载之前通知
    /// </summary>
    public static event Action<PrefabSceneType> BeforePrefabUnloadEvent;
    /// <summary>
    /// 预制体卸载之后通知
    /// </summary>
    public static event Action<PrefabSceneType> AfterPrefabUnloadEvent;
    /// <summary>
    /// These four notifications are raised only when their Call method is used; nothing here ties
    /// them to an actual load or enforces a before-then-after order.
    /// </summary>
    public static void CallBeforePrefabLoadEvent(PrefabSceneType prefabType)
    {
        BeforePrefabLoadEvent?.Invoke(prefabType);
    }
    public static void CallAfterPrefabLoadEvent(PrefabSceneType prefabType)
    {
        AfterPrefabLoadEvent?.Invoke(prefabType);
    }
    public static void CallBeforePrefabUnloadEvent(PrefabSceneType prefabType)
    {
        BeforePrefabUnloadEvent?.Invoke(prefabType);
    }
    public static void CallAfterPrefabUnloadEvent(PrefabSceneType prefabType)
    {
        AfterPrefabUnloadEvent?.Invoke(prefabType);
    }
    #endregion

    #region UI_对话框界面事件
    
    #region 事件A_进入某个界面/关闭某个界面/直接关闭所有界面
    /// <summary>
    /// 【界面事件A】当进入某个事件的时候触发
    /// </summary>
    public static event Action<EventSO> EventStartedEvent;
    /// <summary>
    /// Forwards the started EventSO reference; null is not rejected.
    /// </summary>
    public static void CallEventStartedEvent(EventSO eventSO)
    {
        EventStartedEvent?.Invoke(eventSO);
    }

    /// <summary>
    /// 【界面事件B】当某事件结束后的时候触发
    /// </summary>
    public static event Action EventEndedEvent;
    /// <summary>
    /// Carries no event reference, so subscribers must already know which event is ending.
    /// </summary>
    public static void CallEventEndedEvent()
    {
        EventEndedEvent?.Invoke();
    }

    /// <summary>
    /// 【界面事件C】请求抽取事件
    /// </summary>
    public static event Action<EventSO> RequestDrawEvent;
    /// <summary>
    /// RequestDrawEvent and DrawCompletedEvent are independent: raising a request does not produce
    /// the completion, which needs its own call.
    /// </summary>
    public static void CallRequestDrawEvent(EventSO eventSO)
    {
        RequestDrawEvent?.Invoke(eventSO);
    }

    /// <summary>
    /// 【界面事件D】当抽取事件完成后触发
    /// </summary>
    public static event Action<EventSO> DrawCompletedEvent;
    public static void CallDrawCompletedEvent(EventSO eventSO)
    {
        DrawCompletedEvent?.Invoke(eventSO);
    }

    /// <summary>
    /// 【界面事件E】请求显示对话区域（通常在有选项时）
    /// </summary>
    public static event Action ShowDialogAreaEvent;
    /// <summary>
    /// Show and hide are separate parameterless events rather than one bool event, so a listener
    /// tracking the area's visibility must subscribe to both.
    /// </summary>
    public static void CallShowDialogAreaEvent()
    {
        ShowDialogAreaEvent?.Invoke();
    }

    /// <summary>
    /// 【界面事件F】请求隐藏对话区域
    /// </summary>
    public static event Action HideDialogAreaEvent;
    public static void CallHideDialogAreaEvent()
    {
        HideDialogAreaEvent?.Invoke();
    }

    /// <summary>
    /// 【界面事件G】显示效果选项区域（存取事件状态节点的时候触发）
    /// </summary>
    public static event Action ShowEffectOptionsAreaEvent;
    /// <summary>
    /// Effect-options show and hide follow the same two-event pattern as the dialog area.
    /// </summary>
    public static void CallShowEffectOptionsAreaEvent()
    {
        ShowEffectOptionsAreaEvent?.Invoke();
    }

    /// <summary>
    /// 【界面事件H】隐藏效果选项区域（存取事件状态节点的时候触发）
    /// </summary>
    public static event Action HideEffectOptionsAreaEvent;
    public static void CallHideEffectOptionsAreaEvent()
    {
        HideEffectOptionsAreaEvent?.Invoke();
    }
    #endregion
    
    #region 事件A2_对话种类事件
    
    /// <summary>
    /// 请求创建一个对话窗口
    /// </summary>
    public static event Action<DialogueNodeSO> CreateDialogueEvent;
    /// <summary>
    /// The node object is forwarded as is; creating the window is up to subscribers.
    /// </summary>
    public static void CallCreateDialogueEvent(DialogueNodeSO dialogueNode)
    {
        CreateDialogueEvent?.Invoke(dialogueNode);
    }
    
    /// <summary>
    /// 请求继续
    /// </summary>
    public static event Action DialogueContinueEvent;
    /// <summary>
    /// This is a bare signal that carries no node, so subscribers decide what the next step is.
    /// </summary>
    public static void CallDialogueContinueEvent()
    {
        DialogueContinueEvent?.Invoke();
    }

    #endregion
    #region 事件A3_选项种类事件
    /// <summary>
    /// 选择型对话节点内容
    /// </summary>
    public static event Action<ChoiceDialogueNodeSO> CreateDialogueChoicesEvent;
    /// <summary>
    /// Dialogue choices and effect choices use separate events with different node types, so a
    /// handler for one never fires for the other.
    /// </summary>
    public static void CallCreateDialogueChoicesEvent(ChoiceDialogueNodeSO choiceNode)
    {
        CreateDialogueChoicesEvent?.Invoke(choiceNode);
    }
    /// <summary>
    /// 选择事件状态内容
    /// </summary>
    public static event Action<ChoiceEffectNodeSO> CreateEffectChoicesEvent;
    public static void CallCreateEffectChoicesEvent(ChoiceEffectNodeSO choiceNode)
    {
        CreateEffectChoicesEvent?.Invoke(choiceNode);
    }

    /// <summary>
    /// 【界面事件I】玩家在对话选项中选择了一个选项后触发
    /// 参数：目标节点ID（nextNodeId）
    /// </summary>
    public static event Action<string> ChoiceSelectedEvent;
    /// <summary>
    /// The node id string is forwarded unchecked; null or an id matching no node reaches
    /// subscribers unchanged.
    /// </summary>
    public static void CallChoiceSelectedEvent(string targetNodeId)
    {
        ChoiceSelectedEvent?.Invoke(targetNodeId);
    }

    #endregion


    #region 界面_清空
    /// <summary>
    /// 【界面事件J】请求清空选项区域内容
    /// </summary>
    public static event Action ClearChoicesEvent;
    /// <summary>
    /// Clearing choices and clearing the dialog record are separate events, so one can be raised
    /// without the other.
    /// </summary>
    public static void CallClearChoicesEvent()
    {
        ClearChoicesEvent?.Invoke();
    }

    /// <summary>
    /// 【界面事件K】请求清空全部对话记录（当结束对话的时候触发此事件）
    /// </summary>
    public static event Action ClearDialogsEvent;
    public static void CallClearDialogsEvent()
    {
        ClearDialogsEvent?.Invoke();
    }

    /// <summary>
    /// 【界面事件L】【内部事件】在选择事件选项后确认效果时触发
    /// 参数：目标节点ID（nextNodeId）
    /// </summary>
    public static event Action<string> EffectChoiceConfirmedEvent;
    /// <summary>
    /// This has the same string payload as ChoiceSelectedEvent but is a separate event, so
    /// confirming an effect choice does not notify choice-selection listeners.
    /// </summary>
    public static void CallEffectChoiceConfirmedEvent(string targetNodeId)
    {
        EffectChoiceConfirmedEvent?.Invoke(targetNodeId);
    }

    #endregion


    #region 对话生成筛子

    /// <summary>
    /// 【界面事件M】当对话/选项正在生成时触发，禁用继续按钮，生成完后触发会启用继续按钮。
    /// </summary>
    public static event Action<bool> DialogueWaitingStateChangedEvent;
    /// <summary>
    /// The bool is forwarded as is; repeated identical values are not filtered out here.
    /// </summary>
    public static void CallDialogueWaitingStateChangedEvent(bool isWaiting)
    {
        DialogueWaitingStateChangedEvent?.Invoke(isWaiting);
    }
    #endregion
    #endregion

    #region UI_文本解释界面

    /// <summary>
    /// 【界面事件N】在外部文本被点击的时候，弹出文本框解释
    /// </summary>
    public static event Action<TMP_Text, string> TextExplanationRequestEvent;
    /// <summary>
    /// Passes both the clicked text component and the string to explain; neither is validated.
    /// </summary>
    public static void CallTextExplanationRequest(TMP_Text textComponent, string targetText)
    {
        TextExplanationRequestEvent?.Invoke(textComponent,targetText);
    }
    #endregion
    
    #region UI_文本界面

    /// <summary>
    /// 文本被点击触发
    /// </summary>
    public static event Action<TMP_Text> TextClickedEvent;
    /// <summary>
    /// Carries only the component, with no position or link information.
    /// </summary>
    public static void CallTextClicked(TMP_Text textComponent)
    {
        TextClickedEvent?.Invoke(textComponent);
    }
    #endregion

    #region 游戏逻辑_物体点击
    /// <summary>
    /// 鼠标点中场景物体时触发
    /// </summary>
    public static event Action<GameObject, int> ObjectClickedEvent;
    
    /// <summary>
    /// The layer arrives as an int here but as a name string in LayerClickedEvent. The two are
    /// separate events, raised independently.
    /// </summary>
    public static void CallObjectClickedEvent(GameObject clickedObject, int layer)
    {
        ObjectClickedEvent?.Invoke(clickedObject, layer);
    }
    
    #endregion

    #region 游戏逻辑_图层点击
    /// <summary>
    /// 鼠标点中某图层的物体时触发
    /// 参数：被点击的物体，图层名称
    /// </summary>
    public static event Action<GameObject, string> LayerClickedEvent;

    public static void CallLayerClickedEvent(GameObject clickedObject, string layerName)
    {
        LayerClickedEvent?.Invoke(clickedObject, layerName);
    }
    #endregion

    #region Buff属性更新
    /// <summary>
    /// Buff应用成功事件
    /// </summary>
    public static event Action<Entity, Buff> BuffAppliedEvent;
    
    /// <summary>
    /// Buff移除事件
    /// </summary>
    public static event Action<Entity, Buff> BuffRemovedEvent;
    
    /// <summary>
    /// 属性重新计算完成事件
    /// </summary>
    public static event Action<Entity> AttributesRecalculatedEvent;
    
    /// <summary>
    /// 伤害接收事件（用于处理Thorns等伤害触发效果）
    /// </summary>
    public static event Action<Entity, Entity, float> DamageReceivedEvent;
    
    /// <summary>
    /// 触发Buff应用事件
    /// </summary>
    public static void CallBuffAppliedEvent(Entity entity, Buff buff)
    {
        // Buff applied and removed pass the entity first and the buff second; neither event
        // triggers AttributesRecalculatedEvent by itself.
        BuffAppliedEvent?.Invoke(entity, buff);
    }
    
    /// <summary>
    /// 触发Buff移除事件
    /// </summary>
    public static void CallBuffRemovedEvent(Entity entity, Buff buff)
    {
        BuffRemovedEvent?.Invoke(entity, buff);
    }
    /// <summary>
    /// 触发属性重新计算事件
    /// </summary>
    public static void CallAttributesRecalculatedEvent(Entity entity)
    {
        AttributesRecalculatedEvent?.Invoke(entity);
    }
    
    /// <summary>
    /// 触发伤害接收事件
    /// </summary>
    public static void CallDamageReceivedEvent(Entity attacker,Entity target, float damage)
    {
        // The order is attacker, target, then damage as a float, whereas shield amounts elsewhere
        // in this class are ints.
        DamageReceivedEvent?.Invoke(attacker,target,damage);
    }

    #endregion
    
    #region 伤害系统
    
    /// <summary>
    /// 伤害发生事件
    /// </summary>
    public static event Action<Entity, Entity, float> DamageEvent;
    /// <summary>
    /// DamageEvent has the same attacker, target, damage signature as DamageReceivedEvent but is a
    /// separate delegate, so each must be raised by its own call.
    /// </summary>
    public static void CallDamageEvent(Entity attacker,Entity target, float damage)
    {
        DamageEvent?.Invoke(attacker,target,damage);
    }
    #endregion
    
    #region 伤害计算器
    
    /// <summary>
    /// 伤害计算器事件
    /// </summary>
    public static event Action<DamageResult> DamageCalculatorEvent;
    public static void CallDamageCalculator(DamageResult damageResult)
    {
        DamageCalculatorEvent?.Invoke(damageResult);
    }
    #endregion
    
    #region 实体

    /// <summary>
    /// 实体完全初始化
    /// </summary>
    public static event Action<Entity> EntityFullyInitializedEvent;
    public static void CallEntityFullyInitializedEvent(Entity entity)
    {
        EntityFullyInitializedEvent?.Invoke(entity);
    }
    #endregion
    
    #region 爆炸
    
    /// <summary>
    /// 爆炸
    /// </summary>
    public static event Action<ExplosionEventData> OnExplosionEvent;
    public static void CallExplosionEvent(ExplosionEventData eventData)
    {
        OnExplosionEvent?.Invoke(eventData);
    }
    #endregion

    #region 护盾
    /// <summary>
    /// 护盾获得事件
    /// </summary>
    public static event Action<Entity, Entity, int> OnShieldGainedEvent;
    public static void CallShieldGainedEvent(Entity entity,Entity provider, int shieldAmount)
    {
        // The receiving entity comes first and the provider second; the amount is an int, unlike
        // the float damage events.
        OnShieldGainedEvent?.Invoke(entity, provider, shieldAmount);
    }

    /// <summary>
    /// 护盾被击破事件
    /// </summary>
    public static event Action<Entity,Shield> OnShieldBrokenEvent;
    public static void CallShieldBrokenEvent(Entity entity,Shield shield)
    {
        OnShieldBrokenEvent?.Invoke(entity,shield);
    }

    /// <summary>
    /// 护盾溢出伤害事件
    /// </summary>
    public static event Action<Entity, int> OnShieldOverflowEvent;
    public static void CallShieldOverflowEvent(Entity entity, int overflowAmount)
    {
        // Overflow is reported as an int amount, separate from the shield-broken notification,
        // which carries the Shield instead.
        OnShieldOverflowEvent?.Invoke(entity, overflowAmount);
    }
    #endregion
    
    #region 兜底事件
    /// <summary>
    /// 即将受到致命伤害时的兜底事件，订阅者可以返回 true 表示已处理本次致命伤害尝试。
    /// </summary>
    public static event Func<Entity, DamageResult, bool> OnFatalDamageEvent;
    public static bool CallFatalDamageEvent(Entity entity, DamageResult damageInfo)
    {
        // This check comes first because GetInvocationList cannot be called on a null delegate;
        // with no handlers the fatal hit counts as unhandled.
        if (OnFatalDamageEvent == null)
            return false;

        // Walking the invocation list is needed because invoking a multicast Func directly returns
        // only the last handler's result. The array is a snapshot, so handlers added or removed
        // meanwhile do not affect this call.
        var invocation = OnFatalDamageEvent.GetInvocationList();
        foreach (Func<Entity, DamageResult, bool> handler in invocation)
        {
            // Stops at the first true: with handlers A (false), B (true) and C, A and B run, C is
            // never called, and the method returns true.
            if (handler(entity, damageInfo))
                return true;
        }
        // Reached only when every handler returned false.
        return false;
    }
    #endregion

    #region 实体死亡事件
    
    /// <summary>
    /// 实体死亡事件（被击杀）
    /// </summary>
    public static event Action<Entity, Entity, DamageResult> OnEntityKilledEvent;
    public static void CallEntityKilledEvent(Entity killed, Entity killer, DamageResult damageInfo)
    {
        // The killed entity comes before the killer, the reverse of the attacker-first order used
        // by the damage events.
        OnEntityKilledEvent?.Invoke(killed, killer, damageInfo);
    }
    #endregion
    
    #region 开局祝福
    /// <summary>
    /// 当祝福数量发生改变的时候触发事件
    /// </summary>
    public static event Action<PathBlessingsSO, int> PathBlessingsCountChangedEvent;

    public static void CallPathBlessingsCountChanged(PathBlessingsSO path, int newCount)
    {
        // Passes the new count itself, not a difference from the old one.
        PathBlessingsCountChangedEvent?.Invoke(path, newCount);
    }
    #endregion

    public static event Action<Entity, Entity, float> OnCounterDamageEvent;

    /// <summary>
    /// This sits outside any region; its order is source, target, damage, with the same types as
    /// the damage events but on a separate delegate.
    /// </summary>
    public static void CallCounterDamageEvent(Entity source, Entity target, float damage)
    {
        OnCounterDamageEvent?.Invoke(source, target, damage);
    }

    #region 设置
    /// <summary>
    /// 设置窗口数据改变后执行
    /// </summary>
    public static event Action GameSettingsChangedEvent;
    public static void CallGameSettingsChangedEvent()
    {
        // Carries no data, so subscribers must read the current settings themselves after it
        // fires.
        GameSettingsChangedEvent?.Invoke();
    }
    #endregion

    #region 实体复活/回池事件（Plant 专用）
    /// <summary>
    /// 一个 Plant 从池里被取出复活时触发。
    /// 消费者应在此订阅以获取复活对象。
    /// </summary>
    public static event Action<Plant> PlantRevivedEvent;
    public static void CallPlantRevivedEvent(Plant plant)
    {
        // Raised once per call for the given plant; nothing here checks that a
        // PlantReturnedToPoolEvent came first.
        PlantRevivedEvent?.Invoke(plant);
    }

    /// <summary>
    /// 一个 Plant 准备回到池中（进入 deadpool）时触发。
    /// 用于从外部系统（如 BattleManager）取消注册等清理操作。
    /// </summary>
    public static event Action<Plant> PlantReturnedToPoolEvent;
    public static void CallPlantReturnedToPoolEvent(Plant plant)
    {
        // This method only notifies; it does not move the plant into or out of any pool.
        PlantReturnedToPoolEvent?.Invoke(plant);
    }
    #endregion
}
