/*
 * On every navigation cell reached, each saved plant with health left loses a percentage of its
 * current health. Because the cut is taken from current health, the losses shrink as health drops.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "衰减咕呱钟Enhancement", menuName = "增强效果/奇物/衰减咕呱钟")]
public class DecayClockEnhancementSO : EnhancementSO
{
    [Header("衰减咕呱钟配置")]
    [Range(0f, 100f)]
    public float healthLossPercent = 10f;

    public override Enhancement CreateInstance()
    {
        return new DecayClockEnhancement(this);
    }
}

public class DecayClockEnhancement : CurioEnhancement
{
    private float healthLossPercent;

    public DecayClockEnhancement(EnhancementSO template) : base(template)
    {
        var settings = template as DecayClockEnhancementSO;
        this.healthLossPercent = settings.healthLossPercent;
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
        var plantDataManager = GlobalPlantDataManager.Instance;

        foreach (var savedPlant in plantDataManager.savedPlants)
        {
            if (savedPlant.currentHealth > 0)
            {
                // The loss is rounded to a whole number with Mathf.RoundToInt, which rounds halves
                // to even. At 10 percent, 37 health loses 4 and ends at 33, while 5 health loses
                // 0.
                int loss = Mathf.RoundToInt(savedPlant.currentHealth * healthLossPercent / 100f);
                // The clamp keeps health from going below zero.
                savedPlant.currentHealth = Mathf.Max(savedPlant.currentHealth - loss, 0);
                Debug.Log($"[衰变咕呱钟] 植物 {savedPlant.plantId} 失去 {loss} 生命值，当前生命值：{savedPlant.currentHealth}");
            }
        }
    }
}
