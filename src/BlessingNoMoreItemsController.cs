/// <summary>
/// 选择祝福界面的“没有更多祝福”提示
/// </summary>
public class BlessingNoMoreItemsController : GenericNoMoreItemsController
{
    protected override void OnEnable()
    {
        base.OnEnable();
        // Paired with the removal in OnDisable, so a disabled panel stops reacting to the event.
        EventHandler.ChooseBls_NoMoreBlessingsEvent += OnNoMoreItemsChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        EventHandler.ChooseBls_NoMoreBlessingsEvent -= OnNoMoreItemsChanged;
    }
}
