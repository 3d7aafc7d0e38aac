/*
 * Adapts the static ChooseCurio_* events on EventHandler to the ISelectionUIEvents interface. The
 * request events pass add and remove straight through to the static events, and each Trigger
 * method calls the matching EventHandler raiser. Card clicks need an adapter because the static
 * event passes a CurioCard. A private handler is attached while listeners exist and re-raises each
 * click as an ISelectionCard.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 奇物选择界面的UI事件中转：把 EventHandler 的 ChooseCurio_* 静态事件接到通用选择管理器上。
/// </summary>
public class CurioUIEvents : ISelectionUIEvents
{
    private Action<ISelectionCard> cardClicked;

    public event Action OnResetRequested
    {
        add => EventHandler.ChooseCurio_ResetRequested += value;
        remove => EventHandler.ChooseCurio_ResetRequested -= value;
    }

    public event Action OnConfirmRequested
    {
        add => EventHandler.ChooseCurio_ConfirmRequested += value;
        remove => EventHandler.ChooseCurio_ConfirmRequested -= value;
    }

    public event Action OnCancelRequested
    {
        add => EventHandler.ChooseCurio_Cancel += value;
        remove => EventHandler.ChooseCurio_Cancel -= value;
    }

    public event Action<ISelectionCard> OnCardClicked
    {
        add
        {
            // HandleCardClicked is attached to the static event when the first listener is added
            // and detached once the last one is removed, so many listeners share one static
            // subscription.
            if (cardClicked == null)
                EventHandler.ChooseCurio_CardClicked += HandleCardClicked;
            cardClicked += value;
        }
        remove
        {
            cardClicked -= value;
            if (cardClicked == null)
                EventHandler.ChooseCurio_CardClicked -= HandleCardClicked;
        }
    }

    private void HandleCardClicked(CurioCard card)
    {
        cardClicked?.Invoke(card);
    }

    public void TriggerResetUIChanged(bool interactable, string text)
    {
        EventHandler.CallChooseCurio_ResetUIChanged(interactable, text);
    }

    public void TriggerConfirmUIChanged(bool interactable)
    {
        EventHandler.CallChooseCurio_ConfirmUIChanged(interactable);
    }

    public void TriggerRoundsRemainingChanged(int remaining)
    {
        EventHandler.CallChooseCurio_RoundsRemainingChanged(remaining);
    }

    public void TriggerNoMoreItems(bool show)
    {
        EventHandler.CallChooseCurio_NoMoreCurios(show);
    }

    public void TriggerClearCards()
    {
        EventHandler.CallChooseCurio_ClearCards();
    }

    /// <summary>
    /// 奇物界面按 CurioSO 列表创建卡片
    /// </summary>
    public void TriggerCreateCards(List<ISelectableItem> items)
    {
        var curios = new List<CurioSO>();
        if (items != null)
        {
            foreach (var item in items)
            {
                // Items that resolve to no CurioSO are dropped, so there can be fewer cards than
                // items. A null list creates no cards.
                var curio = (item as CurioSelectableItem)?.GetCurio() ?? item?.GetItemData() as CurioSO;
                if (curio != null)
                {
                    curios.Add(curio);
                }
            }
        }
        EventHandler.CallChooseCurio_CreateCards(curios);
    }
}
