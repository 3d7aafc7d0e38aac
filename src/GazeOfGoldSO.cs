/*
 * Pays a fixed CosmicFragment bonus whenever navigation equipment is confirmed, and on each ready
 * cell may spawn a blessing chest. TryGenerateBlessingChest rolls the chance, draws one random
 * blessing and spawns a chest whose callback grants that blessing.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GazeOfGoldSO", menuName = "增强效果/奇物/马蹄金的凝视")]
public class GazeOfGoldSO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new GazeOfGold(this);
    }
    public int bonus = 100;
    public float boxChance = 0.15f;
}

public class GazeOfGold : CurioEnhancement
{
    private int bonus;

    private float boxChance;
    public GazeOfGold(EnhancementSO template) : base(template)
    {
        var s = template as GazeOfGoldSO;
        this.bonus = s.bonus;
        this.boxChance = s.boxChance;
    }

    public override void Activate()
    {
        SceneNaviEventHandler.OnSceneNaviEquipmentConfirm += AddCosmicFragment;
        SceneNaviEventHandler.OnCellReady += OnCellReady;
    }
    public override void Deactivate()
    {
        SceneNaviEventHandler.OnSceneNaviEquipmentConfirm -= AddCosmicFragment;
        SceneNaviEventHandler.OnCellReady -= OnCellReady;
    }
    public void AddCosmicFragment()
    {
        ItemManager.Instance.AddItem("CosmicFragment", bonus);
    }
    public void OnCellReady(SceneNaviGridCell sceneNaviGridCell)
    {
        TryGenerateBlessingChest();
    }
    public void TryGenerateBlessingChest()
    {
        // Returns unless the roll is at or below boxChance, so the default 0.15 gives a chest on
        // about 15 percent of ready cells.
        if (UnityEngine.Random.value > boxChance)
            return;
        var blessingManager = BlessingManager.Instance;
        if (blessingManager == null)
            return;
        var blessings = blessingManager.GetRandomNewBlessings(1);
        if (blessings == null || blessings.Count == 0)
            return;

        // The blessing is chosen here, before the chest exists. The callback captures and adds
        // this same blessing rather than making a new draw.
        var randomBlessing = blessings[0];

        // Chests always spawn at the fixed position (0, -1, 0).
        TreasureChestManager.Instance.SpawnChestByType(
            TreasureChestType.Blessing,
            new Vector3(0, -1, 0),
            () =>
            {
                BlessingManager.Instance.AddBlessingToPlayer(randomBlessing);
            }
        );
    }
}
