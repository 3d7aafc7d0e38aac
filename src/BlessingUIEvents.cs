/*
 * Adapts the ChooseBls_* static events on EventHandler to ISelectionUIEvents. The three Action
 * events forward add and remove straight to the static events, so a handler attached through any
 * instance stays on the static event until it is removed. Card clicks pass through an adapter that
 * takes a BlessingCard. The Trigger methods raise the matching static calls.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 祝福选择界面的UI事件中转：把 EventHandler 的 ChooseBls_* 静态事件接到通用选择管理器上。
/// </summary>
public class BlessingUIEvents : ISelectionUIEvents
{
    private Action<ISelectionCard> cardClicked;

    public event Action OnResetRequested
    {
        add => EventHandler.ChooseBls_ResetRequestedEvent += value;
        remove => EventHandler.ChooseBls_ResetRequestedEvent -= value;
    }

    public event Action OnConfirmRequested
    {
        add => EventHandler.ChooseBls_ConfirmRequestedEvent += value;
        remove => EventHandler.ChooseBls_ConfirmRequestedEvent -= value;
    }

    public event Action OnCancelRequested
    {
        add => EventHandler.ChooseBls_CancelEvent += value;
        remove => EventHandler.ChooseBls_CancelEvent -= value;
    }

    public event Action<ISelectionCard> OnCardClicked
    {
        add
        {
            // The static handler is attached when the first listener arrives and detached after
            // the last one leaves; e.g. two adds and then two removes give exactly one
            // subscription in between and none afterwards.
            if (cardClicked == null)
                EventHandler.ChooseBls_CardClickedEvent += HandleCardClicked;
            cardClicked += value;
        }
        remove
        {
            cardClicked -= value;
            if (cardClicked == null)
                EventHandler.ChooseBls_CardClickedEvent -= HandleCardClicked;
        }
    }

    private void HandleCardClicked(BlessingCard card)
    {
        cardClicked?.Invoke(card);
    }

    public void TriggerResetUIChanged(bool interactable, string text)
    {
        EventHandler.CallChooseBls_ResetUIChanged(interactable, text);
    }

    public void TriggerConfirmUIChanged(bool interactable)
    {
        EventHandler.CallChooseBls_ConfirmUIChanged(interactable);
    }

    public void TriggerRoundsRemainingChanged(int remaining)
    {
        EventHandler.CallChooseBls_RoundsRemainingChanged(remaining);
    }

    public void TriggerNoMoreItems(bool show)
    {
        EventHandler.CallChooseBls_NoMoreBlessings(show);
    }

    public void TriggerClearCards()
    {
        EventHandler.CallChooseBls_ClearCardsEvent();
    }

    public void TriggerCreateCards(List<ISelectableItem> items)
    {
        // A null list is replaced with an empty one before the event is raised.
        EventHandler.CallChooseBls_CreateCardsEvent(items ?? new List<ISelectableItem>());
    }
}
