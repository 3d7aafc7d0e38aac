using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 通用图鉴产品接口
/// 所有要加入图鉴的产品（祝福、符卡、怪物等）都应实现此接口
/// </summary>
public interface ICollectionProduct
{
    /// <summary>
    /// 获取产品ID（唯一标识）
    /// </summary>
    string GetProductID();
    
    /// <summary>
    /// 获取产品名称
    /// </summary>
    string GetProductName();
    
    /// <summary>
    /// 获取产品描述（简洁版）
    /// </summary>
    string GetProductDescription();
    
    /// <summary>
    /// 获取产品背景故事（详细信息，可选）
    /// </summary>
    string GetProductBackstory();
    
    /// <summary>
    /// 获取对应的命途/分类标签（用于图鉴分类显示）
    /// </summary>
    string GetCategoryTag();
    
    /// <summary>
    /// 获取产品图标
    /// </summary>
    Sprite GetProductIcon();
    
    /// <summary>
    /// 获取展示时的稀有度枚举
    /// </summary>
    ItemRarity GetDisplayRarity();
    
    /// <summary>
    /// 获取星级稀有度
    /// </summary>
    ItemRarity GetStarRarity();
    
    /// <summary>
    /// 获取价格（如不需要可返回0）
    /// </summary>
    int GetCost();
    
    /// <summary>
    /// 是否可交互（如可点击购买等）
    /// </summary>
    bool IsAvailable();
    
    /// <summary>
    /// 购买/获取此产品
    /// </summary>
    /// <returns>是否购买成功</returns>
    bool Purchase();
    
    /// <summary>
    /// 此产品是否已被发现过
    /// </summary>
    bool IsDiscovered();
}

/// <summary>
/// 通用图鉴数据结构
/// </summary>
[Serializable]
public class CollectionData
{
    /// <summary>
    /// 图鉴ID
    /// </summary>
    public string collectionID;
    
    /// <summary>
    /// 图鉴名称
    /// </summary>
    public string collectionName;
    
    /// <summary>
    /// 图鉴描述
    /// </summary>
    public string collectionDescription;
    
    /// <summary>
    /// 产品列表
    /// </summary>
    public List<ICollectionProduct> products = new();
    
    /// <summary>
    /// 是否已初始化
    /// </summary>
    public bool isInitialized;
    
    /// <summary>
    /// 图鉴为空时显示的标题（如["暂无祝福"]）
    /// </summary>
    public string noItemsTitle = "";
    
    /// <summary>
    /// 图鉴为空时显示的描述（如["完成各种挑战以获取祝福"]）
    /// </summary>
    public string noItemsDescription = "";
    
    /// <summary>
    /// 获取已发现的产品数量
    /// </summary>
    public int GetDiscoveredCount()
    {
        int count = 0;
        foreach (var product in products)
        {
            // Null entries are not counted as discovered but still count toward the total.
            if (product != null && product.IsDiscovered())
                count++;
        }
        return count;
    }
    
    /// <summary>
    /// 获取总产品数
    /// </summary>
    public int GetTotalCount() => products.Count;
    
    /// <summary>
    /// 获取发现进度百分比
    /// </summary>
    public float GetProgressPercentage()
    {
        int total = GetTotalCount();
        // An empty collection reports 0 percent rather than dividing by zero.
        if (total == 0) return 0;
        return (float)GetDiscoveredCount() / total * 100f;
    }
    
    /// <summary>
    /// 获取进度文本
    /// </summary>
    public string GetProgressText()
    {
        int discovered = GetDiscoveredCount();
        int total = GetTotalCount();
        float percentage = GetProgressPercentage();
        // Produces text such as "3/8 (37.5%)".
        return $"{discovered}/{total} ({percentage:F1}%)";
    }
}
