/// <summary>
/// 选择祝福界面的卡组：按 ChooseBls_* 事件生成与清除祝福卡片
/// </summary>
public class BlessingCardGroupController : GenericCardGroupController<BlessingCard>
{
    protected override void OnEnable()
    {
        // Subscribes after the base setup, so cards follow the ChooseBls events only while the
        // group is enabled.
        base.OnEnable();
        EventHandler.ChooseBls_CreateCardsEvent += OnCreateCards;
        EventHandler.ChooseBls_ClearCardsEvent += OnClearCards;
    }

    protected override void OnDisable()
    {
        // Unsubscribes on disable, so a disabled group ignores those events.
        base.OnDisable();
        EventHandler.ChooseBls_CreateCardsEvent -= OnCreateCards;
        EventHandler.ChooseBls_ClearCardsEvent -= OnClearCards;
    }
}
