/*
 * Checks that state written through the save singleton survives a quit and boot on the same data
 * folder. The first test sets account and settings fields, restarts, and then reads the JSON files
 * and values back, including the volume applied to the audio listener. The run test builds the run
 * managers and a two-cell map and starts a game. It takes a blessing and a curio and moves to the
 * second cell, then restarts, rebuilds only the managers and loads the session. The last test
 * checks that loading is refused when nothing is saved and after the slot is deleted.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The account, settings, progress slots and a run are written as JSON and read back after a restart.</summary>
public class SaveTests : GameTest
{
    /// <summary>
    /// Expression-bodied, so it reads SaveSystem.Instance on every access and returns the instance
    /// made by the latest Boot rather than one held from before a restart.
    /// </summary>
    private static SaveSystem Save => SaveSystem.Instance;

    /// <summary>
    /// Built from DataPath, which Restart leaves alone, so files written before a restart are
    /// looked for in the same place afterwards.
    /// </summary>
    private string SaveFolder => Path.Combine(DataPath, "SaveData");

    /// <summary>Quits and starts the game again on the same save folder.</summary>
    private void Restart()
    {
        // Quit runs before Reset so the game goes through its own shutdown before engine state is
        // cleared; Boot then starts from what is on disk.
        Engine.Quit();
        Engine.Reset();
        Boot();
    }

    /// <summary>
    /// No save method is called here, so the assertions show the values reach disk by the time
    /// Restart has finished.
    /// </summary>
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
        // Only resolutionIndex 1 was set, yet width 1366 is expected after loading, so the width
        // comes back for that index.
        Assert.Equal(1366, Save.playerSettings.resolutionWidth);
        // Checks that the loaded volume is applied to the engine, not only stored in the settings
        // object.
        Assert.Equal(0.3f, AudioListener.volume);
        // All slots are present after loading even though none was written to.
        Assert.Equal(GameProgress.MAX_SAVE_SLOTS, Save.gameProgress.saveSlots.Length);
        Assert.Empty(Errors);
    }

    // ---- a run: what the persistent scene, the map screen and the islands hold ----

    private readonly TemporaryPlayerInfo playerInfo = ScriptableObject.CreateInstance<TemporaryPlayerInfo>();
    /// <summary>
    /// Fields, not locals, so one test hands the same playerInfo and world to the managers built
    /// before and after Restart; xUnit makes a new class instance for each test.
    /// </summary>
    private readonly WorldConfig world = ScriptableObject.CreateInstance<WorldConfig>();

    /// <summary>
    /// The managers that hold a run's state, with the blessing 流星 and the curio 机械鸟 (three uses,
    /// one spent each time the map opens); the assets are made anew on each start, as a restarted game
    /// loads them.
    /// </summary>
    private void AddRunManagers()
    {
        // The blessing and its collection point at one PathSO, which ties the blessing to that
        // path.
        var path = ScriptableObject.CreateInstance<PathSO>();
        var blessing = ScriptableObject.CreateInstance<BlessingSO>();
        blessing.name = blessing.BlessingName = "流星";
        blessing.PathSO = path;
        var blessings = ScriptableObject.CreateInstance<PathBlessingsSO>();
        blessings.PathSO = path;
        blessings.Blessings = new List<BlessingSO> { blessing };
        var bird = ScriptableObject.CreateInstance<CurioSO>();
        bird.name = bird.CurioName = "机械鸟";
        bird.MaxUsageCount = 3;
        bird.enhancementTemplates.Add(ScriptableObject.CreateInstance<MechanicalBirdSO>());
        var curios = ScriptableObject.CreateInstance<CurioCollectionSO>();
        curios.Curios = new List<CurioSO> { bird };

        // Engine.Step at the end lets every manager added here start up before the test reaches
        // any Instance.
        Persistent<AttributeManager>("AttributeManager");
        // The callback runs on the new component, so the manager holds the shared playerInfo
        // field.
        Persistent<TemporaryPlayerInfoManager>("TemporaryPlayerInfoManager", m => m.playerInfo = playerInfo);
        Persistent<TeamManager>("TeamManager");
        Persistent<SceneNaviManager>("SceneNaviManager");
        Persistent<GameProgressManager>("GameProgressManager");
        Persistent<EnhancementManager>("EnhancementManager");
        Persistent<BlessingManager>("BlessingManager", m => m.AllPathBlessings = new List<PathBlessingsSO> { blessings });
        Persistent<CurioManager>("CurioManager", m => m.AllCurioCollections.Add(curios));
        AddItemManager();
        Persistent<GameSessionSaveManager>("GameSessionSaveManager");
        Engine.Step();
    }

    /// <summary>
    /// The world's one map (a rest island at the start, linked to a second one), the map screen, the
    /// islands' way out, the interaction tabs and the player.
    /// </summary>
    private void AddWorldMapAndPlayer()
    {
        // The loop makes two cells, (0,0) linked to (1,0) and (1,0) linked back to (0,0); the run
        // starts on (0,0).
        var config = ScriptableObject.CreateInstance<SceneNaviWorldConfig>();
        config.startingCell = new Vector2Int(0, 0);
        foreach (var (q, link) in new[] { (0, 1), (1, 0) })
        {
            var data = ScriptableObject.CreateInstance<SceneNaviData>();
            data.sceneType = SceneNaviType.Rest;
            var cell = new SceneNaviGridCell(q, 0) { sceneNaviData = data };
            cell.connectedCells.Add(new Vector2Int(link, 0));
            config.gridCells.Add(cell);
        }
        world.worldName = "草坪";
        world.worldPlane = ScriptableObject.CreateInstance<WorldPlane>();
        world.worldPlane.variants.Add(new WorldPlane.PlaneVariant { variantName = "雨林", sceneNaviConfig = config });
        playerInfo.selectedWorld = world;
        TeamManager.Instance.AddPlantToTeam(1);
        // Each load of the cell scene creates a SceneDataReceiver in it.
        Engine.RegisterScene(CellScene, scene => new GameObject("SceneDataReceiver").AddComponent<SceneDataReceiver>());
        AddMapScreen();
        var rest = ScriptableObject.CreateInstance<PrefabSpawnPreset>();
        rest.spawnList.Add(new PrefabSpawnPreset.SpawnData { prefab = NaviExit(Template("NaviExit")), customName = "NaviExit" });
        Persistent<RestProgressController>("RestProgressController", c => Engine.SetField(c, "defaultRestPreset", rest));
        AddInteractionsAndPlayer();
    }

    [Fact]
    public void ARunSavedOnReachingACellIsFoundAndRestoredAfterARestart()
    {
        Boot();
        AddRunManagers();
        AddWorldMapAndPlayer();
        GameProgressManager.Instance.StartNewGame();
        // Waits for at most 1800 steps until the starting rest cell has loaded with its exit.
        StepUntil(() => InCellScene("NaviExit"), 1800);
        Engine.Step(30);
        // Takes the first offered blessing and curio; each setup offers only one.
        BlessingManager.Instance.AddBlessingToPlayer(BlessingManager.Instance.GetAvailableBlessings()[0]);
        CurioManager.Instance.AddCurioToPlayer(CurioManager.Instance.GetAvailableCurios()[0]);
        MoveTo(1, 0);
        // Read after MoveTo, so these numbers are what the save made on reaching the cell should
        // hold.
        int steps = GameProgressManager.Instance.GetCurrentStepCount();
        int fragments = ItemManager.Instance.GetItemCount(Settings.ItemName.cosmicFragmentName);
        // Gained after the save: the bag keeps them, the saved run does not.
        ItemManager.Instance.AddItem(Settings.ItemName.cosmicFragmentName, 5);

        Restart();
        // Only the managers are rebuilt, not the map or player, so anything restored comes from
        // the saved run.
        AddRunManagers();

        Assert.True(Save.gameProgress.GetSlot(0).HasGameData<GameSessionSaveData>());
        Assert.True(GameSessionSaveManager.Instance.HasValidSave(), "a saved run is found at start");
        Assert.True(GameSessionSaveManager.Instance.LoadSession());
        Assert.Equal(fragments, ItemManager.Instance.GetItemCount(Settings.ItemName.cosmicFragmentName));
        Assert.Equal(new[] { "流星" }, BlessingManager.Instance.GetPlayerBlessings().Select(b => b.name));
        // The curio starts with 3 uses, and one is spent when the map opens before the save, so 2
        // are left.
        Assert.Equal(2, CurioManager.Instance.GetPlayerCurios().Single().CurrentUsageCount);
        Assert.Equal(steps, GameProgressManager.Instance.GetCurrentStepCount());
        Assert.Empty(Errors);
    }

    [Fact]
    public void WithoutASavedRunLoadingIsRefusedAndAClearedSlotStaysEmpty()
    {
        Boot();
        AddManager<GameSessionSaveManager>("GameSessionSaveManager");

        // Nothing has been saved since Boot, so loading is refused.
        Assert.False(GameSessionSaveManager.Instance.LoadSession());

        // A session is written first so that the deletion has something to clear; the restart then
        // shows the cleared slot was written to disk.
        GameSessionSaveManager.Instance.SaveCurrentSession();
        Save.DeleteSlot(0);
        Restart();
        // Added again because the restart removes the manager that was added before it.
        AddManager<GameSessionSaveManager>("GameSessionSaveManager");

        Assert.True(Save.gameProgress.GetSlot(0).isEmpty);
        Assert.False(GameSessionSaveManager.Instance.LoadSession());
        Assert.Empty(Errors);
    }
}
