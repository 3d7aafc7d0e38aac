/*
 * Pairs a blessing rarity with the names of the two attributes that
 * BlessingShopManager.RefreshShop reads: how many blessings of that rarity to stock and what each
 * one costs.
 */
using System;

/// <summary>
/// 祝福商店刷新规则
/// </summary>
[Serializable]
public class BlessingShopRefreshRule
{
    public BlsRarity blessingRarity;    // 要生成的祝福稀有度
    public string countAttributeName;   // 数量属性名
    public string costAttributeName;    // 价格属性名
    
    public BlessingShopRefreshRule(BlsRarity rarity, string countAttr, string costAttr)
    {
        blessingRarity = rarity;
        countAttributeName = countAttr;
        costAttributeName = costAttr;
    }
}
