/*
 * Keeps an in-memory snapshot of the plants on the planting grid so that a retry can rebuild them.
 * SaveCurrentPlants scans every cell of the PlantingManager's scene config and stores one
 * SavedPlantData for each Plant it finds. ResetAllSavedPlantsHealth can then rewrite that snapshot
 * to full base health with the ghost state cleared. RestoreSavedPlantsIEnumerator runs as a
 * coroutine and replants each entry through PlantingManager, then applies the saved health and
 * ghost state. The savedPlants list is the only state these methods share.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// 全局植物数据管理器 - 保存和恢复静态植物数据
/// </summary>
public class GlobalPlantDataManager : Singleton<GlobalPlantDataManager>
{
    /// <summary>
    /// One entry per occupied cell holding a Plant, in row-major order from the save scan.
    /// </summary>
    public List<SavedPlantData> savedPlants = new List<SavedPlantData>();

    /// <summary>
    /// 保存当前所有静态植物数据（血量等信息）
    /// </summary>
    public void SaveCurrentPlants()
    {
        // Cleared before the checks, so a failed precondition leaves an empty snapshot rather than
        // the previous one.
        savedPlants.Clear();
        
        if (Singleton<PlantingManager>.Instance == null || Singleton<PlantingManager>.Instance.sceneConfig == null)
        {
            Debug.LogWarning("[GlobalPlantDataManager] PlantingManager或sceneConfig未初始化");
            return;
        }
        
        PVZSceneConfig sceneConfig = Singleton<PlantingManager>.Instance.sceneConfig;
        // Grid size comes from the counts of the config's row and column lists; for example, 5
        // rows and 9 columns means 45 cells are checked.
        for (int row = 0; row < sceneConfig.rows.Count; row++)
        {
            for (int col = 0; col < sceneConfig.columns.Count; col++)
            {
                GameObject plantGO = Singleton<PlantingManager>.Instance.GetPlantAtCell(row, col);
                // Empty cells and objects without a Plant component are skipped.
                if (plantGO != null)
                {
                    Plant plant = plantGO.GetComponent<Plant>();
                    if (plant != null)
                    {
                        SavedPlantData data = new SavedPlantData(plant);
                        savedPlants.Add(data);
                    }
                }
            }
        }
        
        Debug.Log($"[GlobalPlantDataManager] 已保存 {savedPlants.Count} 个植物数据");
    }
    
    /// <summary>
    /// 恢复静态植物血量（在重试时调用）
    /// </summary>
    public IEnumerator RestoreSavedPlantsIEnumerator()
    {
        if (Singleton<PlantingManager>.Instance == null)
        {
            Debug.LogError("[GlobalPlantDataManager] PlantingManager未找到");
            yield break;
        }
        
        // 重新生成植物并恢复血量
        foreach (var data in savedPlants)
        {
            // An entry whose id no longer resolves is skipped with a warning but stays in the
            // list.
            PlantSO plantDataSO = Singleton<PlantManager>.Instance.GetPlantDataById(data.plantId);
            if (plantDataSO == null)
            {
                Debug.LogWarning($"[GlobalPlantDataManager] 找不到植物ID: {data.plantId}");
                continue;
            }
            
            // 在目标位置创建植物
            if (Singleton<PlantingManager>.Instance.PlantAtCell(data.gridRow, data.gridCol, plantDataSO))
            {
                // 获取已创建的植物
                GameObject plantGO = Singleton<PlantingManager>.Instance.GetPlantAtCell(data.gridRow, data.gridCol);
                // If planting fails, the entry is skipped without a log.
                if (plantGO != null)
                {
                    Plant plant = plantGO.GetComponent<Plant>();
                    // Health is applied before the ghost state is reconciled, so the checks below
                    // compare the saved flag with the state that results.
                    if (plant != null)
                    {
                        // 恢复血量
                        plant.SetHealth(data.currentHealth);
                        
                        // 恢复虚影状态
                        if (data.isGhost && !plant.IsGhost)
                        {
                            // Saved as a ghost while the new plant is not: health is forced to 0
                            // again only when the saved health was zero or less.
                            if (data.currentHealth <= 0)
                            {
                                plant.SetHealth(0);
                            }
                        }
                        else if (!data.isGhost && plant.IsGhost)
                        {
                            // Saved alive while the replanted object is a ghost: it is revived
                            // only when the saved health is positive.
                            if (data.currentHealth > 0)
                            {
                                plant.RevivePlant();
                            }
                        }
                    }
                }
            }
        }
         // 额外等待一帧，确保所有植物已被创建和初始化
        yield return null;
        // The count covers every entry, including those skipped above.
        Debug.Log($"[GlobalPlantDataManager] 已恢复 {savedPlants.Count} 个植物");
    }
    
    /// <summary>
    /// 重置所有已保存植物的静态数据（血量恢复满血，虚影清除）
    /// </summary>
    public void ResetAllSavedPlantsHealth()
    {
        if (savedPlants == null || savedPlants.Count == 0)
        {
            Debug.Log("[GlobalPlantDataManager] 没有可恢复的静态植物数据");
            return;
        }
        
        foreach (var data in savedPlants)
        {
            // 从数据库获取植物最大血量
            PlantSO plantData = Singleton<PlantManager>.Instance.GetPlantDataById(data.plantId);
            // Entries whose id fails to resolve keep their old health and ghost flag.
            if (plantData != null)
            {
                // Full health means the asset's base health; for example, a base of 300 sets 300
                // whatever value was saved.
                data.currentHealth = plantData.PlantAttributes.entityAttributes.baseHealth;
                data.isGhost = false;
            }
        }
        
        Debug.Log($"[GlobalPlantDataManager] 内存中 {savedPlants.Count} 个植物的静态数据已恢复满血");
    }
    
    /// <summary>
    /// 清空保存的植物数据
    /// </summary>
    public void ClearSavedPlants()
    {
        savedPlants.Clear();
        Debug.Log("[GlobalPlantDataManager] 已清空植物保存数据");
    }
    
    /// <summary>
    /// 获取保存的植物数量
    /// </summary>
    public int GetSavedPlantCount()
    {
        return savedPlants.Count;
    }
    
    /// <summary>
    /// 是否有保存的植物数据
    /// </summary>
    public bool HasSavedPlants()
    {
        return savedPlants.Count > 0;
    }
}
