/*
 * Tops up the player's blessings each time a scene navigation cell becomes ready. Whenever the
 * player holds fewer blessings than the threshold, it draws a batch of random one-star blessings
 * and adds each one. The handler is only attached between Activate and Deactivate.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "备用祝福电池", menuName = "增强效果/奇物/备用祝福电池")]
public class BackupBlessingBatteryEnhancementSO : EnhancementSO
{
    [Header("备用祝福电池配置")]
    public int threshold = 4; 
    public int blessingCount = 4; 

    public override Enhancement CreateInstance()
    {
        return new BackupBlessingBatteryEnhancement(this);
    }
}

public class BackupBlessingBatteryEnhancement : CurioEnhancement
{
    private int threshold;
    private int blessingCount;

    public BackupBlessingBatteryEnhancement(EnhancementSO template) : base(template)
    {
        var settings = template as BackupBlessingBatteryEnhancementSO;
        this.threshold = settings.threshold;
        this.blessingCount = settings.blessingCount;
    }

    public override void Activate()
    {
        SceneNaviEventHandler.OnCellReady += OnCellReached;
    }

    public override void Deactivate()
    {
        SceneNaviEventHandler.OnCellReady -= OnCellReached;
    }

    private void OnCellReached(SceneNaviGridCell cell)
    {
        var blessingManager = BlessingManager.Instance;

        // The test is strictly less than: with the defaults, a player with 3 blessings gets up to
        // 4 more, while one with exactly 4 gets nothing. The log reports how many blessings were
        // actually returned.
        if (blessingManager.GetPlayerBlessings().Count < threshold)
        {
            var newBlessings = blessingManager.GetRandomNewBlessings(blessingCount, BlsRarity.OneStar);

            foreach (var blessing in newBlessings)
            {
                blessingManager.AddBlessingToPlayer(blessing);
            }

            Debug.Log($"[备用祝福电池] 补充了 {newBlessings.Count} 个1星祝福");
        }
    }
}
