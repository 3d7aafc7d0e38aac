/*
 * In elite battles only, deals a random active plant more damage than its current health, forces a
 * victory and consumes the curio.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HeroismSO", menuName = "增强效果/奇物/英雄主义")]
public class HeroismSO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new Heroism(this);
    }
}

public class Heroism : CurioEnhancement
{
    public Heroism(EnhancementSO template) : base(template) { }

    public override void Activate()
    {
        BattleEventHandler.OnBattleStart += OnStart;
    }

    public override void Deactivate()
    {
        BattleEventHandler.OnBattleStart -= OnStart;
    }

    private void OnStart(BattleConfig battleConfig)
    {
        if(battleConfig == null || battleConfig.battleType != BattleType.Elite)
            return;

        var activePlants = PlantingManager.Instance.GetAllActivePlants();
        if (activePlants.Count > 0)
        {
            var target = activePlants[Random.Range(0, activePlants.Count)];
            // Dividing by 0.99 makes the damage slightly exceed current health: a plant with 99
            // health takes 100.
            target.TakeDamage(DamageInfo.FromFloat(target.CurrentHealth / 0.99f));
        }
        // The victory and Consume run even when there are no active plants to hit.
        BattleManager.Instance.ForceVictory();
        Consume();
    }

}
