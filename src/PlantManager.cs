/*
 * Singleton that passes id lookups to its assigned PlantDatabase and returns the first PlantSO
 * with that id, or null.
 */
using UnityEngine;

public class PlantManager : Singleton<PlantManager>
{
    public PlantDatabase plantDatabase;
    /// <summary>
    /// 根据ID查询植物
    /// </summary>
    public PlantSO GetPlantDataById(int plantId)
    {
        return plantDatabase.GetPlantById(plantId);
    }
}
