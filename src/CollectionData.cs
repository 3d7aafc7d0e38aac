using System;
using System.Collections.Generic;
using UnityEngine;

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
