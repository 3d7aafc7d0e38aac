/*
 * Serializable settings for one shop: ID, display name, category, refresh rules, and the currency
 * item ID, which is "CosmicFragment" unless set otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 商店配置数据
/// </summary>
[System.Serializable]
public class ShopConfig
{
    [Header("商店基础信息")]
    public string shopID;

    public string shopName;

    [Header("商店类型")]
    public ShopCategory shopCategory = ShopCategory.Normal;

    [Header("刷新规则")]
    public List<BlessingShopRefreshRule> refreshRules = new List<BlessingShopRefreshRule>();

    [Header("货币设置")]
    public string currencyItemID = "CosmicFragment";
}
