/*
 * One shop's state: its ID, whether a refresh has run, its product list, and the title and text
 * shown when that list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 商店实例数据（持久化在 Manager 中）
/// </summary>
[System.Serializable]
public class ShopInstanceData
{
    public string shopID;
    public bool isInitialized = false;
    public List<IShopProduct> products = new List<IShopProduct>();
    public string noItemsTitle;
    public string noItemsDescription;

}
