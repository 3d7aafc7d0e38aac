/// <summary>
/// 选择祝福界面的重置按钮（显示剩余重置次数）
/// </summary>
public class BlessingResetController : GenericResetController
{
    protected override void InitializeUIEvents()
    {
        EventHandler.ChooseBls_ResetUIChangedEvent += OnResetUIChanged;
    }

    /// <summary>
    /// Unsubscribes on destroy, not on disable, to match the subscription made in
    /// InitializeUIEvents.
    /// </summary>
    protected override void OnDestroy()
    {
        EventHandler.ChooseBls_ResetUIChangedEvent -= OnResetUIChanged;
    }

    protected override void OnResetClicked()
    {
        EventHandler.CallChooseBls_ResetRequested();
    }
}
