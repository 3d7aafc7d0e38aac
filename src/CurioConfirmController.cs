/// <summary>
/// 选择奇物界面的确认按钮
/// </summary>
public class CurioConfirmController : GenericConfirmController
{
    protected override void InitializeUIEvents()
    {
        // OnDestroy removes this same handler, so the subscribe and unsubscribe calls must stay
        // paired.
        EventHandler.ChooseCurio_ConfirmUIChangedEvent += OnConfirmUIChanged;
    }

    protected override void OnDestroy()
    {
        EventHandler.ChooseCurio_ConfirmUIChangedEvent -= OnConfirmUIChanged;
    }

    protected override void OnConfirmClicked()
    {
        // This only raises the request, and whatever subscribed through
        // CurioUIEvents.OnConfirmRequested handles it.
        EventHandler.CallChooseCurio_ConfirmRequested();
    }
}
