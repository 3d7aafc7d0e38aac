/*
 * A ScriptableObject asset that lists PlantSO entries and offers lookup, filter and maintenance
 * helpers. Every query skips null slots. Lookups return the first match in list order, or null,
 * and filters return new lists. GetNextAvailableId, ValidateDatabase and SortPlants support
 * editing the list: the next id is one past the current maximum, validation collects messages
 * instead of throwing, and sorting moves null slots to the end.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PlantDatabase", menuName = "植物/Plant Database", order = 2)]
public class PlantDatabase : ScriptableObject
{
    [Header("数据库")]
    public List<PlantSO> plants = new List<PlantSO>();
    
    public string version = "1.0.0";
    [TextArea(2, 3)]
    public string databaseDescription = "植物信息数据库";

    /// <summary>
    /// 根据ID查找植物
    /// </summary>
    public PlantSO GetPlantById(int plantId)
    {
        // With duplicate ids, the first one in list order wins.
        return plants.Find(p => p != null && p.ID == plantId);
    }

    /// <summary>
    /// 根据名称查找植物
    /// </summary>
    public PlantSO GetPlantByName(string plantName)
    {
        if (string.IsNullOrEmpty(plantName))
            return null;

        // Matches either the English or the Chinese name, ignoring case.
        return plants.Find(p => p != null && 
            (p.Name.Equals(plantName, System.StringComparison.OrdinalIgnoreCase) ||
             p.ChineseName.Equals(plantName, System.StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// 根据高度类型获取植物
    /// </summary>
    public List<PlantSO> GetPlantsByHeight(Height height)
    {
        return plants.FindAll(p => p != null && p.PlantHeight == height);
    }

    /// <summary>
    /// 获取所有防碾压植物
    /// </summary>
    public List<PlantSO> GetAntiCrushPlants()
    {
        return plants.FindAll(p => p != null && p.IsAntiCrush);
    }

    /// <summary>
    /// 获取所有经济类植物
    /// </summary>
    public List<PlantSO> GetEconomicPlants()
    {
        return plants.FindAll(p => p != null && p.IsEconomic);
    }

    /// <summary>
    /// 获取所有攻击类植物
    /// </summary>
    public List<PlantSO> GetAttackPlants()
    {
        return plants.FindAll(p => p != null && p.IsAttack);
    }

    /// <summary>
    /// 获取所有防御类植物
    /// </summary>
    public List<PlantSO> GetDefensePlants()
    {
        return plants.FindAll(p => p != null && p.IsDefense);
    }

    /// <summary>
    /// 获取所有灰烬类植物
    /// </summary>
    public List<PlantSO> GetAshPlants()
    {
        return plants.FindAll(p => p != null && p.IsAsh);
    }

    /// <summary>
    /// 获取下一个可用的ID
    /// </summary>
    public int GetNextAvailableId()
    {
        if (plants == null || plants.Count == 0)
            return 1;

        // DefaultIfEmpty(null) turns a list of only null slots into 0 through the null branch
        // instead of letting Max throw on an empty sequence; ids 3 and 7 give 8.
        int maxId = plants.Where(p => p != null).DefaultIfEmpty(null).Max(p => p == null ? 0 : p.ID);
        // Keeps the result at 1 or higher; a maximum id of -5 would otherwise give -4.
        return System.Math.Max(1, maxId + 1);
    }

    /// <summary>
    /// 验证数据库完整性
    /// </summary>
    public List<string> ValidateDatabase()
    {
        var errors = new List<string>();
        var usedIds = new HashSet<int>();
        var usedNames = new HashSet<string>();

        for (int i = 0; i < plants.Count; i++)
        {
            var plant = plants[i];
            if (plant == null)
            {
                errors.Add($"索引 {i}: 空引用 (可能资源被删除但未从数据库移除)");
                continue;
            }

            // Ids of 0 or less are never recorded, so repeats of them are not reported here;
            // ValidateData reports them instead.
            if (usedIds.Contains(plant.ID))
            {
                errors.Add($"植物ID {plant.ID} 重复使用 (Name: {plant.GetDisplayName()})");
            }
            else if (plant.ID > 0)
            {
                usedIds.Add(plant.ID);
            }

            if (!string.IsNullOrEmpty(plant.Name))
            {
                // Names are compared in lower case, so "Peashooter" and "peashooter" clash;
                // Chinese names are not checked for duplicates.
                string lowerName = plant.Name.ToLower();
                if (usedNames.Contains(lowerName))
                {
                    errors.Add($"植物名称 {plant.Name} 重复使用");
                }
                else
                {
                    usedNames.Add(lowerName);
                }
            }

            // Per-plant problems are prefixed with the display name so the list can be read on its
            // own.
            var plantErrors = plant.ValidateData();
            foreach (var error in plantErrors)
            {
                errors.Add($"植物 {plant.GetDisplayName()}: {error}");
            }
        }

        return errors;
    }

    /// <summary>
    /// 排序植物列表（按ID）
    /// </summary>
    public void SortPlants()
    {
        plants.Sort((a, b) =>
        {
            // Null slots sort as int.MaxValue so they go to the end; List.Sort is unstable, so
            // entries with equal ids may swap places.
            int idA = a == null ? int.MaxValue : a.ID;
            int idB = b == null ? int.MaxValue : b.ID;
            return idA.CompareTo(idB);
        });
    }
}
