/// <summary>
/// 选择奇物界面的取消按钮
/// </summary>
public class CurioCancelController : GenericCancelController
{
    protected override void OnCancelClicked()
    {
        // Only raises the cancel event; listeners of ChooseCurio_Cancel do the rest.
        EventHandler.CallChooseCurio_Cancel();
    }
}
