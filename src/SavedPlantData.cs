/*
 * A serializable snapshot of a plant's id, grid cell, current health and ghost flag, read from a
 * live Plant.
 */
using System;

[Serializable]
public class SavedPlantData
{
    public int plantId;
    public int gridRow;
    public int gridCol;
    public int currentHealth;
    public bool isGhost;
    
    public SavedPlantData(Plant plant)
    {
        plantId = plant.ID;
        gridRow = plant.GridRow;
        gridCol = plant.GridCol;
        currentHealth = plant.CurrentHealth;
        isGhost = plant.IsGhost;
    }
}
