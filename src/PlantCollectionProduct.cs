using UnityEngine;

/// <summary>
/// 植物图鉴产品
/// 实现ICollectionProduct接口，将PlantSO适配为图鉴系统中的产品
/// </summary>
public class PlantCollectionProduct : ICollectionProduct
{
    private PlantSO plant;
    private bool isDiscovered;

    public PlantCollectionProduct(PlantSO plant, bool isDiscovered)
    {
        this.plant = plant;
        this.isDiscovered = isDiscovered;
    }

    public bool IsDiscovered() => isDiscovered;

    /// <summary>
    /// The plant number serves as the ID, so the manager can sort the codex by it.
    /// </summary>
    public string GetProductID() => plant.ID.ToString();

    public string GetProductName()
    {
        if (!isDiscovered) return "???";
        return string.IsNullOrEmpty(plant.ChineseName) ? plant.Name : plant.ChineseName;
    }

    public string GetProductDescription()
    {
        if (!isDiscovered) return "尚未获得此植物";
        return plant.descripition;
    }

    public Sprite GetProductIcon()
    {
        if (!isDiscovered) return null;
        return plant.Icon;
    }

    /// <summary>
    /// Plants have no rarity, so every plant shows the one-star background and star.
    /// </summary>
    public ItemRarity GetDisplayRarity() => ItemRarity.OneStar;

    public ItemRarity GetStarRarity() => ItemRarity.OneStar;

    public string GetProductBackstory()
    {
        return ""; // 植物没有背景故事，返回空字符串
    }

    public string GetCategoryTag()
    {
        // A plant with several roles is tagged by the first one in this order.
        if (plant.IsEconomic) return "经济植物";
        if (plant.IsAsh) return "灰烬植物";
        if (plant.IsAttack) return "攻击植物";
        if (plant.IsDefense) return "防御植物";
        return "其他植物";
    }
}
