using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Job 28: the account, settings, progress slots and a run are written as JSON and read back after a restart.</summary>
public class SaveTests : GameTest
{
    private static SaveSystem Save => SaveSystem.Instance;

    private string SaveFolder => Path.Combine(DataPath, "SaveData");

    /// <summary>Quits and starts the game again on the same save folder.</summary>
    private void Restart()
    {
        Engine.Quit();
        Engine.Reset();
        Boot();
    }

    [Fact]
    public void AccountAndSettingsAreReadBackAfterARestart()
    {
        Boot();
        Save.accountData.playerName = "Dave";
        Save.accountData.DiscoverCurio("TallNut");
        Save.playerSettings.masterVolume = 0.3f;
        Save.playerSettings.resolutionIndex = 1;

        Restart();

        Assert.True(File.Exists(Path.Combine(SaveFolder, "AccountData.json")));
        Assert.True(File.Exists(Path.Combine(SaveFolder, "Player", "PlayerSettings.json")));
        Assert.True(File.Exists(Path.Combine(SaveFolder, "Player", "GameProgress.json")));
        Assert.Equal("Dave", Save.accountData.playerName);
        Assert.Equal(new[] { "TallNut" }, Save.accountData.discoveredCurios);
        Assert.Equal(0.3f, Save.playerSettings.masterVolume);
        Assert.Equal(1366, Save.playerSettings.resolutionWidth);
        Assert.Equal(0.3f, AudioListener.volume);
        Assert.Equal(GameProgress.MAX_SAVE_SLOTS, Save.gameProgress.saveSlots.Length);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ARunSavedInASlotIsRestoredAfterARestart()
    {
        Boot();
        var fragment = ScriptableObject.CreateInstance<ItemSO>();
        fragment.itemID = "Seedling";
        var items = ScriptableObject.CreateInstance<ItemDatabaseSO>();
        Engine.SetField(items, "allItems", new List<ItemSO> { fragment });
        void AddRunManagers(int seed)
        {
            AddManager<SeedManager>("SeedManager", m => Engine.SetField(m, "gameSeed", seed));
            AddManager<ItemManager>("ItemManager", m => Engine.SetField(m, "itemDatabase", items));
            AddManager<GameSessionSaveManager>("GameSessionSaveManager");
            Engine.Step();
        }
        AddRunManagers(4242);
        Save.SaveToSlot(1);
        SeedManager.Instance.CreateSystemRandom("Map");
        SeedManager.Instance.CreateSystemRandom("Map");
        SeedManager.Instance.CreateSystemRandom("Shop");
        ItemManager.Instance.AddItem("Seedling", 3);

        GameSessionSaveManager.Instance.SaveCurrentSession();
        Assert.True(GameSessionSaveManager.Instance.HasValidSave());
        Restart();
        AddRunManagers(7);
        ItemManager.Instance.ClearInventory(ItemStorageType.Session);

        Assert.True(GameSessionSaveManager.Instance.HasValidSave(), "a saved run is found at start");
        Assert.True(GameSessionSaveManager.Instance.LoadSession());
        Assert.Equal(4242, SeedManager.Instance.GameSeed);
        Assert.Equal(2, SeedManager.Instance.GetSystemCounter("Map"));
        Assert.Equal(1, SeedManager.Instance.GetSystemCounter("Shop"));
        Assert.Equal(3, ItemManager.Instance.GetItemCount("Seedling"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void WithoutASavedRunLoadingIsRefusedAndAClearedSlotStaysEmpty()
    {
        Boot();
        AddManager<GameSessionSaveManager>("GameSessionSaveManager");

        Assert.False(GameSessionSaveManager.Instance.LoadSession());

        GameSessionSaveManager.Instance.SaveCurrentSession();
        Save.DeleteSlot(0);
        Restart();
        AddManager<GameSessionSaveManager>("GameSessionSaveManager");

        Assert.True(Save.gameProgress.GetSlot(0).isEmpty);
        Assert.False(GameSessionSaveManager.Instance.LoadSession());
        Assert.Empty(Errors);
    }
}
