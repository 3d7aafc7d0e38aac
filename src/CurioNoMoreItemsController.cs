/// <summary>
/// 选择奇物界面的“没有更多奇物”提示
/// </summary>
public class CurioNoMoreItemsController : GenericNoMoreItemsController
{
    /// <summary>
    /// Adds the ChooseCurio_NoMoreCuriosEvent subscription on top of the base enable logic.
    /// OnDisable removes it, which keeps the subscriptions balanced.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        EventHandler.ChooseCurio_NoMoreCuriosEvent += OnNoMoreItemsChanged;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        EventHandler.ChooseCurio_NoMoreCuriosEvent -= OnNoMoreItemsChanged;
    }
}
