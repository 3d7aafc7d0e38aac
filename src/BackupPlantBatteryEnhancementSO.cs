/*
 * At each battle start, if too few living plants remain, brings back a random selection of ghost
 * plants. OnBattleStart sorts the active plants into ghosts and non-ghosts and compares the
 * non-ghost count with the threshold. It then passes the ghosts to RevivePlants, which picks
 * distinct ones at random.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "备用植物电池", menuName = "增强效果/奇物/备用植物电池")]
public class BackupPlantBatteryEnhancementSO : EnhancementSO
{
    [Header("备用植物电池配置")]
    public int threshold = 3;
    public int reviveCount = 3;

    public override Enhancement CreateInstance()
    {
        return new BackupPlantBatteryEnhancement(this);
    }
}

public class BackupPlantBatteryEnhancement : CurioEnhancement
{
    private int threshold;
    private int reviveCount;

    public BackupPlantBatteryEnhancement(EnhancementSO template) : base(template)
    {
        var settings = template as BackupPlantBatteryEnhancementSO;
        this.threshold = settings.threshold;
        this.reviveCount = settings.reviveCount;
    }

    public override void Activate()
    {
        BattleEventHandler.OnBattleStart += OnBattleStart;
        BattleEventHandler.OnBattleEnd += OnBattleEnd;
    }

    public override void Deactivate()
    {
        BattleEventHandler.OnBattleStart -= OnBattleStart;
        BattleEventHandler.OnBattleEnd -= OnBattleEnd;
    }

    private void OnBattleStart(BattleConfig config)
    {
        List<Plant> allPlants = PlantingManager.Instance.GetAllActivePlants();

        List<Plant> aliveNormalPlants = new List<Plant>();
        List<Plant> deadPlants = new List<Plant>();

        foreach (Plant p in allPlants)
        {
            // Ghost plants are treated as dead and are the only ones eligible for revival. Every
            // other plant counts toward the living total.
            if (p.IsGhost)
            {
                deadPlants.Add(p);
            }
            else
            {
                aliveNormalPlants.Add(p);
            }
        }

        if (aliveNormalPlants.Count < threshold)
        {
            RevivePlants(deadPlants);
        }
    }

    private void RevivePlants(List<Plant> deadPlants)
    {
        // The cap keeps the loop finite, because it never asks for more distinct indices than
        // there are ghosts. With reviveCount 3 and 2 ghosts, both are revived; with no ghosts, the
        // loop is skipped.
        int toRevive = Mathf.Min(reviveCount, deadPlants.Count);

        System.Random rng = new System.Random();
        // The set rejects repeated draws, so each ghost is revived at most once. A repeated index
        // just draws again without counting.
        HashSet<int> reviveIndices = new HashSet<int>();
        int count = 0;

        while (count < toRevive)
        {
            int index = rng.Next(deadPlants.Count);

            if (!reviveIndices.Contains(index))
            {
                reviveIndices.Add(index);
                deadPlants[index].RevivePlant();
                count++;
            }
        }
    }

    private void OnBattleEnd()
    {
    }
}
