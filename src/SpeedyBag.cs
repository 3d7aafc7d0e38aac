/*
 * On activation, converts all CosmicFragment items into two-star blessings: one random new
 * blessing per full cost of fragments. The blessings are added to the player in Unified mode.
 */
using UnityEngine;

/// <summary>
/// 速汇袋的ScriptableObject定义
/// </summary>
[CreateAssetMenu(fileName = "SpeedyBagSO", menuName = "增强效果/奇物/速汇袋")]
public class SpeedyBagSO : EnhancementSO
{
    public int cost = 100;
    
    public override Enhancement CreateInstance()
    {
        return new SpeedyBag(this);
    }
}

/// <summary>
/// 速汇袋实现
/// 激活效果时消耗所有宇宙碎片，相当于你拥有碎片/cost（整除）个二星祝福抽取劵
/// </summary>
public class SpeedyBag : CurioEnhancement
{
    private int cost;

    public SpeedyBag(EnhancementSO template) : base(template)
    {
        cost = (template as SpeedyBagSO).cost;
    }
    
    public override void Activate()
    {
        var itemManager = Singleton<ItemManager>.Instance;
        // Example with cost 100: 350 fragments give 3 vouchers, and all 350 are removed, so the 50
        // left over are lost. With fewer than 100 fragments nothing is drawn, but the fragments
        // are still removed.
        int ownedFragments = itemManager.GetItemCount("CosmicFragment");
        
        // 计算可用二星祝福抽取券数量
        int vouchers = ownedFragments / cost;
        
        // 消耗所有碎片
        itemManager.RemoveItem("CosmicFragment", ownedFragments);
        
        // 自动抽取二星祝福
        if (vouchers > 0)
        {
            var newBlessings = BlessingManager.Instance.GetRandomNewBlessings(vouchers, BlsRarity.TwoStar);
            BlessingManager.Instance.AddBlessingsToPlayer(newBlessings, BlessingEffectEvent.EffectMode.Unified);
        }
    }
    
    /// <summary>
    /// Nothing to undo, because the exchange happens once inside Activate.
    /// </summary>
    public override void Deactivate()
    {
    }
}
