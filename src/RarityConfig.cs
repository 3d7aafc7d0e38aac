/*
 * Asset mapping each item rarity to its star icon, backgrounds and color, looked up by a linear
 * scan of a designer-filled array.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RarityConfig", menuName = "Item/Rarity Config")]
public class RarityConfig : ScriptableObject
{
    [Header("稀有度配置列表")]
    [SerializeField]
    private RarityData[] rarityDataList;

    /// <summary>
    /// 根据稀有度获取配置
    /// </summary>
    public RarityData GetRarityData(ItemRarity rarity)
    {
        // Returns the first entry with a matching rarity, so a duplicate later in the array is
        // never used. A miss logs a warning and returns null.
        foreach (var data in rarityDataList)
        {
            if (data.rarity == rarity)
                return data;
        }
        Debug.LogWarning($"未找到稀有度配置: {rarity}");
        return null;
    }

    /// <summary>
    /// 获取稀有度星星Icon
    /// </summary>
    public Sprite GetStarIcon(ItemRarity rarity)
    {
        var data = GetRarityData(rarity);
        return data?.starIcon;
    }

    /// <summary>
    /// 获取稀有度小背景
    /// </summary>
    public Sprite GetSmallBackground(ItemRarity rarity)
    {
        var data = GetRarityData(rarity);
        return data?.smallBackground;
    }

    /// <summary>
    /// 获取稀有度大背景
    /// </summary>
    public Sprite GetLargeBackground(ItemRarity rarity)
    {
        var data = GetRarityData(rarity);
        return data?.largeBackground;
    }

    /// <summary>
    /// 获取稀有度主色调
    /// </summary>
    public Color GetRarityColor(ItemRarity rarity)
    {
        var data = GetRarityData(rarity);
        // Missing entries fall back to white, while the sprite getters return null instead.
        return data?.rarityColor ?? Color.white;
    }

    public RarityData[] GetAllRarityData()
    {
        // Returns the array itself, so changes to it alter this asset's data.
        return rarityDataList;
    }
}
