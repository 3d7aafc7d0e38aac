/// <summary>
/// 选择祝福界面的剩余轮数显示
/// </summary>
public class BlessingRoundsDisplay : GenericRoundsDisplay
{
    protected override void OnEnable()
    {
        // Listens only while enabled, so round updates sent while hidden are not shown.
        EventHandler.ChooseBls_RoundsRemainingChangedEvent += OnRoundsRemainingChanged;
    }

    protected override void OnDisable()
    {
        EventHandler.ChooseBls_RoundsRemainingChangedEvent -= OnRoundsRemainingChanged;
    }
}
