/*
 * Save data under the ID "GameProgress" holds a fixed array of save slots, one per index from 0 to
 * MAX_SAVE_SLOTS - 1, each built with its own index, plus the index of the selected slot. The
 * accessors check bounds against the array's actual length. For an index outside it they return
 * null, or leave the selection unchanged.
 */
using UnityEngine;

[System.Serializable]
public class GameProgress : ISaveable
{
    public const int MAX_SAVE_SLOTS = 5;



    public SaveSlot[] saveSlots;

    /// <summary>
    /// 当前选中的存档槽位索引
    /// </summary>
    public int currentSlotIndex = -1;

    public GameProgress()
    {
        saveSlots = new SaveSlot[MAX_SAVE_SLOTS];
        for (int i = 0; i < MAX_SAVE_SLOTS; i++)
        {
            saveSlots[i] = new SaveSlot(i);
        }
    }

    public string GetDataID()
    {
        return "GameProgress";
    }

    /// <summary>
    /// 获取当前存档槽位
    /// </summary>
    public SaveSlot GetCurrentSlot()
    {
        if (currentSlotIndex >= 0 && currentSlotIndex < saveSlots.Length)
        {
            return saveSlots[currentSlotIndex];
        }
        return null;
    }

    /// <summary>
    /// 设置当前存档槽位
    /// </summary>
    public void SetCurrentSlot(int index)
    {
        if (index >= 0 && index < saveSlots.Length)
        {
            currentSlotIndex = index;
        }
    }

    /// <summary>
    /// 获取指定存档槽位
    /// </summary>
    public SaveSlot GetSlot(int index)
    {
        if (index >= 0 && index < saveSlots.Length)
        {
            return saveSlots[index];
        }
        return null;
    }
}
