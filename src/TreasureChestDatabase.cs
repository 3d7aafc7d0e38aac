/*
 * Asset holding chest configurations, searched linearly in list order. The single-result lookups
 * return the first match or null, so duplicate names or types resolve to whichever entry comes
 * first.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 宝箱数据库
/// </summary>
[CreateAssetMenu(fileName = "TreasureChestDatabase", menuName = "宝箱/Treasure Chest Database")]
public class TreasureChestDatabase : ScriptableObject
{
    [SerializeField] private List<TreasureChestData> chestDataList = new List<TreasureChestData>();
    
    /// <summary>
    /// 获取所有宝箱数据
    /// </summary>
    public List<TreasureChestData> ChestDataList => chestDataList;
    
    /// <summary>
    /// 根据名称获取宝箱数据
    /// </summary>
    public TreasureChestData GetChestDataByName(string chestName)
    {
        // The name comparison is exact and case-sensitive. Every list entry must be non-null,
        // since the lambda reads its properties.
        return chestDataList.FirstOrDefault(data => data.ChestName == chestName);
    }
    
    /// <summary>
    /// 根据类型获取宝箱数据（返回第一个匹配的）
    /// </summary>
    public TreasureChestData GetChestDataByType(TreasureChestType chestType)
    {
        return chestDataList.FirstOrDefault(data => data.ChestType == chestType);
    }
    
    /// <summary>
    /// 根据类型获取所有匹配的宝箱数据
    /// </summary>
    public List<TreasureChestData> GetChestDataListByType(TreasureChestType chestType)
    {
        return chestDataList.Where(data => data.ChestType == chestType).ToList();
    }
}
