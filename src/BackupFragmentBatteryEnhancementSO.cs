/*
 * Refills CosmicFragment items whenever the player reaches a navigation cell holding fewer than
 * the threshold. Each time, it adds a fixed amount.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "备用碎片电池", menuName = "增强效果/奇物/备用碎片电池")]
public class BackupFragmentBatteryEnhancementSO : EnhancementSO
{
    [Header("备用碎片电池配置")]
    public int threshold = 100;
    public int supplementAmount = 100;

    public override Enhancement CreateInstance()
    {
        return new BackupFragmentBatteryEnhancement(this);
    }
}

public class BackupFragmentBatteryEnhancement : CurioEnhancement
{
    private int threshold;
    private int supplementAmount;

    public BackupFragmentBatteryEnhancement(EnhancementSO template) : base(template)
    {
        var settings = template as BackupFragmentBatteryEnhancementSO;
        this.threshold = settings.threshold;
        this.supplementAmount = settings.supplementAmount;
    }

    public override void Activate()
    {
        SceneNaviEventHandler.OnCellReached += OnCellReached;
    }

    public override void Deactivate()
    {
        SceneNaviEventHandler.OnCellReached -= OnCellReached;
    }

    private void OnCellReached(SceneNaviGridCell cell)
    {
        var itemManager = ItemManager.Instance;

        // The check runs on every cell reached, so a low balance is topped up once per cell. With
        // the defaults, 40 fragments become 140, while a balance of exactly 100 is left as it is
        // and gets no refill.
        if (itemManager.GetItemCount("CosmicFragment") < threshold)
        {
            itemManager.AddItem("CosmicFragment", supplementAmount);
            Debug.Log($"[备用碎片电池] 补充了 {supplementAmount} 宇宙碎片");
        }
    }
}
