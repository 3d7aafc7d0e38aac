/*
 * Represents one save slot that stores game objects as binary blobs keyed by type name, using
 * SaveSystem to convert them. Saving marks the slot as non-empty and stamps the local time, and
 * Clear returns it to the empty state with its default name.
 */
using System;

[System.Serializable]
public class SaveSlot : ISaveable
{
    public int slotIndex;
    public string slotName;
    public string saveDate;
    public bool isEmpty = true;

    public SerializableDictionary<string, byte[]> gameData;

    public SaveSlot(int index)
    {
        slotIndex = index;
        // The display name is one-based: index 0 gives "存档 1".
        slotName = $"存档 {index + 1}";
        gameData = new SerializableDictionary<string, byte[]>();
    }

    public string GetDataID()
    {
        return $"SaveSlot_{slotIndex}";
    }

    public void SaveGameData<T>(T data) where T : class
    {
        // The key is the type's simple name without its namespace, so saving the same type again
        // overwrites the earlier blob.
        string key = typeof(T).Name;
        byte[] bytes = SaveSystem.SerializeToBinary(data);
        gameData[key] = bytes;
        isEmpty = false;
        saveDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }

    public T LoadGameData<T>() where T : class
    {
        string key = typeof(T).Name;
        if (gameData.ContainsKey(key))
        {
            return SaveSystem.DeserializeFromBinary<T>(gameData[key]);
        }
        // A type that was never saved returns null instead of throwing.
        return null;
    }

    public bool HasGameData<T>() where T : class
    {
        return gameData.ContainsKey(typeof(T).Name);
    }

    public void Clear()
    {
        gameData.Clear();
        isEmpty = true;
        saveDate = null;
        slotName = $"存档 {slotIndex + 1}";
    }
}
