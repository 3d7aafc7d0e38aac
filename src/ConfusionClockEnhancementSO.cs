/*
 * While active, hooks into cell selection and may swap the cell the player picked for a random
 * unlocked one. The handler returns the cell to use, so returning originalCell leaves the choice
 * unchanged.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "迷茫咕呱钟", menuName = "增强效果/奇物/迷茫咕呱钟")]
public class ConfusionClockEnhancementSO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new ConfusionClockEnhancement(this);
    }
}

public class ConfusionClockEnhancement : CurioEnhancement
{
    public ConfusionClockEnhancement(EnhancementSO template) : base(template)
    { }

    public override void Activate()
    {
        SceneNaviEventHandler.OnCellSelectionIntercept += OnCellSelectionIntercept;
    }

    public override void Deactivate()
    {
        SceneNaviEventHandler.OnCellSelectionIntercept -= OnCellSelectionIntercept;
    }

    private SceneNaviGridCell OnCellSelectionIntercept(SceneNaviGridCell originalCell)
    {
        // Once the owning item has no uses left, the selection passes through unchanged. With no
        // owner at all, the swap can still happen.
        if (owner != null && owner.IsUsageExhausted)
        {
            return originalCell;
        }

        var sceneNaviManager = SceneNaviManager.Instance;
        if (sceneNaviManager == null)
        {
            return originalCell;
        }

        var randomCell = sceneNaviManager.GetRandomUnlockedCell();

        // A null result, or a draw of the same cell, keeps the player's own choice.
        if (randomCell != null && randomCell != originalCell)
        {
            Debug.Log($"[迷茫咕呱钟] 随机进入: {randomCell.sceneNaviData?.naviName}");
            return randomCell;
        }

        return originalCell;
    }
}
