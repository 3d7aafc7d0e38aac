/*
 * On each Aha mask hit, rolls against a percentage chance. On success, it adds one penetration to
 * that mask and adds a +1 ElationMaskPenetration int modifier under a separate key.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "《饥饿艺术家》", menuName = "增强效果/欢愉/《饥饿艺术家》")]
public class ElationHungerArtistEnhancementSO:EnhancementSO
{
    public override Enhancement CreateInstance() => new ElationHungerArtistEnhancement(this);
    public float procChance = 10f;
}

[System.Serializable]
public class ElationHungerArtistEnhancement : Enhancement
{
    private float procChance;
    public ElationHungerArtistEnhancement(EnhancementSO t) : base(t)
    {
        procChance = ((ElationHungerArtistEnhancementSO)t).procChance;
    }
    public override void Activate()
    {
        ElationEventHandler.OnAhaMaskHitEnemy += OnMaskHit;
    }
    public override void Deactivate()
    {
        ElationEventHandler.OnAhaMaskHitEnemy -= OnMaskHit;
    }
    private void OnMaskHit(AhaMask mask, Entity target, float damage)
    {
        // Uses the same 0–100 roll as the other chance effects: with procChance 10, Random.value
        // must be at most 0.1 to continue.
        if (Random.value * 100f > procChance) return;
        // The key is uniqueId with "_temp" appended, which differs from the instance's own id.
        Singleton<AttributeManager>.Instance.AddIntModifier(
            "ElationMaskPenetration", 1, uniqueId + "_temp");
        // The increase is also applied directly to the mask that hit, apart from the attribute
        // modifier.
        mask.AddPenetration(1);
    }
}
