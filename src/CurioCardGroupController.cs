/*
 * Subscribes to the ChooseCurio create and clear events while enabled, and wraps each incoming
 * CurioSO in a CurioSelectableItem so the generic card group base class can build the cards.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 选择奇物界面的卡组：按 ChooseCurio_* 事件生成与清除奇物卡片
/// </summary>
public class CurioCardGroupController : GenericCardGroupController<CurioCard>
{
    protected override void OnEnable()
    {
        base.OnEnable();
        EventHandler.ChooseCurio_CreateCardsEvent += OnCreateCurioCards;
        EventHandler.ChooseCurio_ClearCardsEvent += OnClearCards;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        EventHandler.ChooseCurio_CreateCardsEvent -= OnCreateCurioCards;
        EventHandler.ChooseCurio_ClearCardsEvent -= OnClearCards;
    }

    private void OnCreateCurioCards(List<CurioSO> curios)
    {
        // Each CurioSO becomes one card item, and the list order is kept.
        OnCreateCards(curios.Select(c => (ISelectableItem)new CurioSelectableItem(c)).ToList());
    }
}
