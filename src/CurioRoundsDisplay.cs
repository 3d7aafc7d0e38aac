/// <summary>
/// 选择奇物界面的剩余轮数显示
/// </summary>
public class CurioRoundsDisplay : GenericRoundsDisplay
{
    protected override void OnEnable()
    {
        // Listens for the remaining-rounds count only while enabled. OnDisable removes the same
        // handler.
        EventHandler.ChooseCurio_RoundsRemainingChangedEvent += OnRoundsRemainingChanged;
    }

    protected override void OnDisable()
    {
        EventHandler.ChooseCurio_RoundsRemainingChangedEvent -= OnRoundsRemainingChanged;
    }
}
