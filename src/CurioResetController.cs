/// <summary>
/// 选择奇物界面的重置按钮（显示剩余重置次数）
/// </summary>
public class CurioResetController : GenericResetController
{
    protected override void InitializeUIEvents()
    {
        // The event carries the interactable state and the button text. OnDestroy removes this
        // same handler.
        EventHandler.ChooseCurio_ResetUIChangedEvent += OnResetUIChanged;
    }

    protected override void OnDestroy()
    {
        EventHandler.ChooseCurio_ResetUIChangedEvent -= OnResetUIChanged;
    }

    protected override void OnResetClicked()
    {
        // A click only raises the request, and the selection logic acts on it.
        EventHandler.CallChooseCurio_ResetRequested();
    }
}
