/// <summary>
/// 选择祝福界面的取消按钮
/// </summary>
public class BlessingCancelController : GenericCancelController
{
    protected override void OnCancelClicked()
    {
        // Forwards the click as the choose-blessing cancel event to its subscribers.
        EventHandler.CallChooseBls_Cancel();
    }
}
