/// <summary>
/// 选择祝福界面的确认按钮
/// </summary>
public class BlessingConfirmController : GenericConfirmController
{
    protected override void InitializeUIEvents()
    {
        // Listens for changes to the confirm button's state on the choose-blessing screen.
        EventHandler.ChooseBls_ConfirmUIChangedEvent += OnConfirmUIChanged;
    }

    protected override void OnDestroy()
    {
        // Unsubscribes here, pairing with the subscription made in InitializeUIEvents.
        EventHandler.ChooseBls_ConfirmUIChangedEvent -= OnConfirmUIChanged;
    }

    protected override void OnConfirmClicked()
    {
        // A click only raises the confirm request.
        EventHandler.CallChooseBls_ConfirmRequested();
    }
}
