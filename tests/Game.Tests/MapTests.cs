/*
 * Drives the game's run flow end to end: moving on the hex map, leaving islands, the dodge-box
 * mini-game, and losing, winning or abandoning a run. The constructor boots the engine and
 * registers the island cell scene. It adds the map screen and the persistent managers, gives the
 * team one plant, and names the world and its plane. Each test then adds its plane variants and
 * extra screens before StartRun. The rest and mini-game progress controllers hold references to
 * this class's spawn presets, so presets filled after construction are still the ones they spawn
 * from. Tests act through map cells, LeaveIsland and MoveTo, and always finish by asserting that
 * no errors were logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Moving on the hex map, leaving an island, the mini-game cell, losing or
/// finishing a run and abandoning one.
/// </summary>
public class MapTests : GameTest
{
    /// <summary>
    /// The world the run plays. The constructor names it and gives it a plane, and AddVariant
    /// appends variants to that plane in call order.
    /// </summary>
    private readonly WorldConfig world = ScriptableObject.CreateInstance<WorldConfig>();
    /// <summary>
    /// Run settings handed to TemporaryPlayerInfoManager by reference. Later edits such as the
    /// defeat test's difficulty are therefore seen by the run.
    /// </summary>
    private readonly TemporaryPlayerInfo playerInfo = ScriptableObject.CreateInstance<TemporaryPlayerInfo>();
    /// <summary>
    /// Spawn list for rest islands, read by RestProgressController through its defaultRestPreset
    /// field. Its only entry is the NaviExit prefab.
    /// </summary>
    private readonly PrefabSpawnPreset restPreset = ScriptableObject.CreateInstance<PrefabSpawnPreset>();
    /// <summary>
    /// Spawn list for mini-game islands. It stays empty until AddMiniGameParts adds the dodge-box
    /// arena to it.
    /// </summary>
    private readonly PrefabSpawnPreset miniGamePreset = ScriptableObject.CreateInstance<PrefabSpawnPreset>();
    /// <summary>
    /// The player object from AddInteractionsAndPlayer. WalkTo and the mini-game's fall step move
    /// its transform directly.
    /// </summary>
    private PlayerMovement player;

    public MapTests()
    {
        Boot();
        // Each load of the cell scene creates a fresh object carrying a SceneDataReceiver.
        Engine.RegisterScene(CellScene, scene => new GameObject("SceneDataReceiver").AddComponent<SceneDataReceiver>());
        AddMapScreen();
        // The customName gives the spawned exit the name "NaviExit". InCellScene("NaviExit") and
        // GameObject.Find rely on that name to detect an island.
        restPreset.spawnList.Add(new PrefabSpawnPreset.SpawnData { prefab = NaviExitPrefab(), customName = "NaviExit" });

        Persistent<AttributeManager>("AttributeManager");
        Persistent<SceneNaviManager>("SceneNaviManager");
        Persistent<GameProgressManager>("GameProgressManager");
        // Passes this test's playerInfo, so world and difficulty set below or in a test reach the
        // run.
        Persistent<TemporaryPlayerInfoManager>("TemporaryPlayerInfoManager", m => m.playerInfo = playerInfo);
        Persistent<TeamManager>("TeamManager");
        // The private default preset is set by reflection, which is how the controllers get this
        // class's presets.
        Persistent<RestProgressController>("RestProgressController", c => Engine.SetField(c, "defaultRestPreset", restPreset));
        Persistent<MiniGameProgressController>("MiniGameProgressController", c => Engine.SetField(c, "defaultMiniGamePreset", miniGamePreset));
        player = AddInteractionsAndPlayer();

        TeamManager.Instance.AddPlantToTeam(1);
        playerInfo.selectedWorld = world;
        // This name is what the end-of-run report shows as the world name.
        world.worldName = "草坪";
        world.worldPlane = ScriptableObject.CreateInstance<WorldPlane>();
        world.worldPlane.planeName = "第一位面";
        // One engine step after all the setup, before any test acts.
        Engine.Step();
    }

    // ---- scene and prefab building ----

    /// <summary>The island's way out: an interaction point with the navigation device, where the player lands.</summary>
    private GameObject NaviExitPrefab() => NaviExit(Template("NaviExit"));

    /// <summary>
    /// The mini-game island's arena: the dodge-box device where the player lands, its platform off to
    /// the side, and a way out that waits for the device.
    /// </summary>
    private GameObject DodgeBoxArenaPrefab()
    {
        // The device, spawn point, platform and exit are all children of one arena template.
        GameObject arena = Template("DodgeBoxArena");
        GameObject deviceObject = Child(arena, "DodgeBox");
        // A trigger collider with an InteractionPoint makes the device an interaction spot at the
        // arena's origin. A LeaveIsland right after landing therefore reaches the device, not the
        // exit at x 6, and opens the start popup.
        deviceObject.AddComponent<BoxCollider2D>().isTrigger = true;
        deviceObject.AddComponent<InteractionPoint>();
        var device = deviceObject.AddComponent<DodgeBoxGameEquipment>();
        GameObject spawnPoint = Child(arena, "PlatformSpawn");
        // The spawn point and platform sit 20 units along x, away from the device and the exit.
        spawnPoint.transform.localPosition = new Vector3(20f, 0f, 0f);
        GameObject platform = Child(arena, "Platform");
        platform.transform.localPosition = new Vector3(20f, 0f, 0f);
        // A fall threshold of 2. The mini-game test raises the player by 3 along z, which exceeds
        // it and costs a life.
        Engine.SetField(platform.AddComponent<GamePlatform>(), "fallThreshold", 2f);
        // Box template that the spawner instantiates. Its hits on the player are delivered by
        // calling Collide.
        GameObject box = Template("Box");
        box.AddComponent<Rigidbody>();
        box.AddComponent<SphereCollider>();
        box.AddComponent<Box>();
        var spawner = Part<BoxSpawner>(platform, "BoxSpawner");
        Engine.SetField(spawner, "boxPrefab", box);
        // A 4-second game. Tests wait up to 900 steps for IsCompleted.
        Engine.SetField(device, "gameDuration", 4f);
        Engine.SetField(device, "platform", platform.transform);
        Engine.SetField(device, "playerSpawnPoint", spawnPoint.transform);
        Engine.SetField(device, "boxSpawner", spawner);
        Engine.SetField(device, "gamePlatform", platform.GetComponent<GamePlatform>());

        GameObject exit = NaviExit(Child(arena, "NaviExit"));
        exit.transform.localPosition = new Vector3(6f, 0f, 0f);
        // With the device listed as required, the way-out test shows the exit stays locked and
        // unused until the game has been played.
        Engine.SetField(exit.GetComponent<SceneNaviEquipment>(), "requiredEquipments", new List<SimulatedUniverseEquipment> { device });
        return arena;
    }

    /// <summary>
    /// The mini-game's rewards and their chests, the popup that asks to start, the camera's view modes
    /// and the item bag.
    /// </summary>
    private void AddMiniGameParts()
    {
        // The arena becomes the mini-game preset's only spawn entry.
        miniGamePreset.spawnList.Add(new PrefabSpawnPreset.SpawnData { prefab = DodgeBoxArenaPrefab() });
        var chests = ScriptableObject.CreateInstance<TreasureChestDatabase>();
        var chestList = new List<TreasureChestData>();
        // One chest template and one data entry for every TreasureChestType value, named after the
        // value. The chest manager can therefore spawn any chest type.
        foreach (TreasureChestType type in Enum.GetValues(typeof(TreasureChestType)))
        {
            GameObject chest = Template(type + "Chest");
            chest.AddComponent<BoxCollider2D>().isTrigger = true;
            chest.AddComponent<InteractionPoint>();
            chest.AddComponent<TreasureChest>();
            var data = ScriptableObject.CreateInstance<TreasureChestData>();
            Engine.SetField(data, "chestName", type + "宝箱");
            Engine.SetField(data, "chestType", type);
            Engine.SetField(data, "prefab", chest);
            chestList.Add(data);
        }
        Engine.SetField(chests, "chestDataList", chestList);
        Persistent<TreasureChestManager>("TreasureChestManager", m => Engine.SetField(m, "chestDatabase", chests));
        Persistent<ViewModeManager>("ViewModeManager");
        player.spriteRendererGroup = player.gameObject.AddComponent<SpriteRendererGroup>();

        // BlessingManager knows one path holding a single blessing.
        var path = ScriptableObject.CreateInstance<PathSO>();
        var blessing = ScriptableObject.CreateInstance<BlessingSO>();
        blessing.BlessingName = "流星";
        blessing.PathSO = path;
        var pathBlessings = ScriptableObject.CreateInstance<PathBlessingsSO>();
        pathBlessings.PathSO = path;
        pathBlessings.Blessings = new List<BlessingSO> { blessing };
        Persistent<BlessingManager>("BlessingManager", m => m.AllPathBlessings = new List<PathBlessingsSO> { pathBlessings });
        AddItemBag();

        AddPopupScreen();
        AddScreen(PrefabSceneType.ItemEffect, SceneLayer.Popup, overlay: false);
    }

    /// <summary>
    /// A plane variant on three cells in a row: the start (a rest island), the next cell of the given
    /// kind (linked to the start) and a far cell linked only to the next.
    /// </summary>
    private void AddVariant(string name, SceneNaviType next, bool nextIsEnd = false)
    {
        // Three cells in a row: (0,0) links to (1,0), (1,0) links to both neighbours, and (2,0)
        // links back to (1,0). The far cell is therefore two moves from the start, which the first
        // test uses to check that it can't be selected.
        var config = ScriptableObject.CreateInstance<SceneNaviWorldConfig>();
        config.startingCell = new Vector2Int(0, 0);
        config.gridCells.Add(Cell(0, 0, SceneNaviType.Rest, "出生点", new Vector2Int(1, 0)));
        config.gridCells.Add(Cell(1, 0, next, "下一站", new Vector2Int(0, 0), new Vector2Int(2, 0)));
        config.gridCells.Add(Cell(2, 0, SceneNaviType.Rest, "远方", new Vector2Int(1, 0)));
        // Only the middle cell can be an end cell. Leaving its island either moves on to the next
        // variant or ends the run.
        config.gridCells[1].isEndCell = nextIsEnd;
        // Variants are numbered in the order added, so the first AddVariant call is variant index
        // 0.
        world.worldPlane.variants.Add(new WorldPlane.PlaneVariant { variantName = name, sceneNaviConfig = config });
    }

    /// <summary>
    /// Builds a cell at (q, r) with fresh navi data of the given type and name. A cell only lists
    /// its own links, so AddVariant gives both ends of each link.
    /// </summary>
    private static SceneNaviGridCell Cell(int q, int r, SceneNaviType type, string name, params Vector2Int[] links)
    {
        var data = ScriptableObject.CreateInstance<SceneNaviData>();
        data.naviName = name;
        data.sceneType = type;
        var cell = new SceneNaviGridCell(q, r) { sceneNaviData = data };
        cell.connectedCells.AddRange(links);
        return cell;
    }

    /// <summary>Starts a run as the start button does, and waits until the player stands on the start island.</summary>
    private void StartRun()
    {
        GameProgressManager.Instance.StartNewGame();
        // Up to 1800 steps for the start island's exit to appear, then 30 more frames pass before
        // the test acts.
        StepUntil(() => InCellScene("NaviExit"), 1800);
        Engine.Step(30);
    }

    /// <summary>The defeat screen and the end-of-run report, with the item bag.</summary>
    private void AddEndOfRunScreens()
    {
        GameObject fail = AddScreen(PrefabSceneType.BattleFail, SceneLayer.Popup, overlay: false);
        // The confirm part is named "Confirm", which LoseTheBattle finds with GameObject.Find.
        Engine.SetField(fail.AddComponent<BattleFailUIManager>(), "confirmButton", Part<Image>(fail, "Confirm"));

        GameObject report = AddScreen(PrefabSceneType.EndGameReport, SceneLayer.Popup, overlay: false);
        report.AddComponent<CanvasGroup>();
        var ui = report.AddComponent<EndGameReportUIManager>();
        // Each report field shares its name with the child that holds its text, so ReportText can
        // look a text up by the field's name.
        foreach (string text in new[] { "Text_Result", "Text_WorldName", "Text_Difficulty", "Text_WorldPlaneName" })
        {
            Engine.SetField(ui, text, Text(report, text));
        }
        Engine.SetField(ui, "Image_Clickable", Part<Image>(report, "Clickable"));

        // The item bag gives the run an inventory, which the defeat test later finds in the save
        // file.
        AddItemBag();
    }

    /// <summary>The item bag with the run's currency.</summary>
    private static void AddItemBag()
    {
        AddItemManager();
    }

    /// <summary>Walks the player onto the point (it moves at once: the frame's trigger check then sees it there).</summary>
    private void WalkTo(Vector3 position)
    {
        player.transform.position = position;
        Engine.Step(30);
    }

    /// <summary>What the physics engine sends when a falling box touches the player (the stand-in has no 3D contacts).</summary>
    private static void Collide(Box box, GameObject other)
    {
        // Builds an empty Collision, sets its gameObject property by reflection, then calls the
        // Box's non-public OnCollisionEnter with it.
        var collision = new Collision();
        typeof(Collision).GetProperty(nameof(Collision.gameObject)).SetValue(collision, other);
        typeof(Box).GetMethod("OnCollisionEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(box, new object[] { collision });
    }

    /// <summary>
    /// Reads the named text child of the loaded end-of-run report. LoseTheBattle and the other
    /// tests wait until Text_Result is non-empty before reading.
    /// </summary>
    private static string ReportText(string name) =>
        Loaded(PrefabSceneType.EndGameReport).transform.Find(name).GetComponent<TMP_Text>().text;

    // ---- moving on the map ----

    [Fact]
    public void ConfirmingAnUnlockedCellSpendsAStepAndEntersItsIsland()
    {
        AddVariant("雨林", SceneNaviType.Rest);
        StartRun();
        // Leaving the start island opens the map.
        LeaveIsland();
        StepUntil(MapReady, 1200);
        int steps = GameProgressManager.Instance.GetCurrentStepCount();
        var reached = new List<SceneNaviGridCell>();
        // Records every cell the navigation reports as ready. The handler is removed again before
        // the assertions.
        SceneNaviEventHandler.OnCellReady += reached.Add;

        // The far cell is clicked first. It isn't linked to the start, so confirm must stay
        // disabled.
        CellUI(2, 0).OnPointerClick(LeftClick());
        bool farSelectable = ConfirmButton.interactable;
        CellUI(1, 0).OnPointerClick(LeftClick());
        // Selecting the neighbour and confirming should cost exactly one step.
        ConfirmButton.onClick.Invoke();
        StepUntil(() => reached.Count == 1, 1800);
        SceneNaviEventHandler.OnCellReady -= reached.Add;

        SceneNaviGridCell next = world.worldPlane.variants[0].sceneNaviConfig.GetCell(1, 0);
        Assert.False(farSelectable);
        Assert.Same(next, reached[0]);
        Assert.Equal(steps - 1, GameProgressManager.Instance.GetCurrentStepCount());
        Assert.Same(next, SceneNaviManager.Instance.GetCurrentCell());
        Assert.True(next.isVisited);
        Assert.True(world.worldPlane.IsCellVisited(1, 0));
        // Visiting (1,0) unlocks its linked neighbour (2,0).
        Assert.True(world.worldPlane.variants[0].sceneNaviConfig.GetCell(2, 0).isUnlocked);
        Assert.True(InCellScene("NaviExit"));
        // The map screen closes once the chosen island has been entered.
        Assert.Null(Loaded(PrefabSceneType.SceneNavi));
        Assert.Empty(Errors);
    }

    // ---- leaving an island ----

    [Fact]
    public void LeavingTheEndCellsIslandCompletesTheVariantAndTheMapShowsTheNext()
    {
        // Variant 0's middle cell is the end cell, and variant 1 is where the run continues.
        AddVariant("雨林", SceneNaviType.Rest, nextIsEnd: true);
        AddVariant("沙漠", SceneNaviType.Rest);
        StartRun();
        MoveTo(1, 0);

        LeaveIsland();
        // Leaving the end cell's island switches to variant index 1. The player then lands on that
        // variant's start cell.
        StepUntil(() => GameProgressManager.Instance.GetCurrentVariantIndex() == 1, 1200);
        StepUntil(() => GameProgressManager.Instance.GetActiveIslandCell() != null && InCellScene("NaviExit"), 1800);

        SceneNaviWorldConfig desert = world.worldPlane.variants[1].sceneNaviConfig;
        Assert.True(GameProgressManager.Instance.IsGameRunning());
        Assert.Same(desert, SceneNaviManager.Instance.worldConfig);
        Assert.Same(desert.GetCell(0, 0), GameProgressManager.Instance.GetActiveIslandCell());
        Assert.Same(desert.GetCell(0, 0), SceneNaviManager.Instance.GetCurrentCell());
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheWayOutOfAMiniGameIslandRefusesUntilTheGameIsPlayed()
    {
        AddVariant("雨林", SceneNaviType.Game);
        AddMiniGameParts();
        StartRun();
        MoveTo(1, 0);
        var exit = GameObject.Find("NaviExit").GetComponent<SceneNaviEquipment>();

        // Standing on the arena's way out and trying to leave is refused while the dodge-box game
        // is unplayed.
        WalkTo(exit.transform.position);
        LeaveIsland();
        Engine.Step(60);

        Assert.False(exit.IsUnlocked);
        Assert.False(exit.IsUsed);
        Assert.Null(Loaded(PrefabSceneType.SceneNavi));
        Assert.Equal(SceneNaviType.Game, GameProgressManager.Instance.GetActiveIslandCell().sceneNaviData.sceneType);
        Assert.Empty(Errors);
    }

    // ---- the mini-game cell ----

    [Fact]
    public void TheDodgeBoxGameCostsALifePerHitOrFallThenItsChestGivesTheReward()
    {
        AddVariant("雨林", SceneNaviType.Game);
        AddMiniGameParts();
        StartRun();
        MoveTo(1, 0);
        var device = GameObject.Find("DodgeBox").GetComponent<DodgeBoxGameEquipment>();
        // Fragment count before the game, compared against after opening the fragment chest.
        int fragments = ItemManager.Instance.GetItemCount(Settings.ItemName.cosmicFragmentName);

        LeaveIsland();
        // The start popup counts as ready once its three buttons exist.
        StepUntil(() => Loaded(PrefabSceneType.SystemPopup)?.GetComponentsInChildren<Button>().Length == 3);
        ClickPopupButton("开始");
        // Waits until the game runs and the spawner has dropped at least one box.
        StepUntil(() => device.IsGameRunning() && UnityEngine.Object.FindObjectOfType<Box>() != null, 600);
        Collide(UnityEngine.Object.FindObjectOfType<Box>(), player.gameObject);
        // Lives after the hit (2). Lives after the fall below (1) shows that each costs one.
        int livesAfterHit = device.GetCurrentLives();
        Engine.RunSeconds(0.6f);
        // A rise of 3 along z, beyond the platform's fall threshold of 2.
        player.transform.position += new Vector3(0f, 0f, 3f);
        Engine.Step();
        int livesAfterFall = device.GetCurrentLives();
        StepUntil(() => device.IsCompleted, 900);
        List<TreasureChest> chests = TreasureChestManager.Instance.GetActiveChests();
        // After completion one chest of each type is active. The fragment chest is picked by type.
        TreasureChest fragmentChest = chests.Single(c => c.ChestData.ChestType == TreasureChestType.CosmicFragment);
        WalkTo(fragmentChest.transform.position);
        // Interacting on the fragment chest opens it. Unity's == then reports the destroyed chest
        // as null, and the fragments grow by MiniGameFragmentReward.
        LeaveIsland();
        Engine.Step(30);

        Assert.Equal(new[] { 2, 1 }, new[] { livesAfterHit, livesAfterFall });
        Assert.Equal(new[] { TreasureChestType.Blessing, TreasureChestType.CosmicFragment }, chests.Select(c => c.ChestData.ChestType));
        Assert.True(fragmentChest == null);
        Assert.Equal(fragments + GameAttributes.MiniGameFragmentReward, ItemManager.Instance.GetItemCount(Settings.ItemName.cosmicFragmentName));
        // No boxes remain once the game has ended.
        Assert.Null(UnityEngine.Object.FindObjectOfType<Box>());
        Assert.True(GameObject.Find("NaviExit").GetComponent<SceneNaviEquipment>().IsUnlocked);
        Assert.Empty(Errors);
    }

    [Fact]
    public void StartingTheDodgeBoxGameAgainDuringItsTransitionRunsItOnce()
    {
        AddVariant("雨林", SceneNaviType.Game);
        AddMiniGameParts();
        StartRun();
        MoveTo(1, 0);
        var device = GameObject.Find("DodgeBox").GetComponent<DodgeBoxGameEquipment>();

        // The second LeaveIsland and start click come right after the first start, while that
        // start is still under way.
        for (int i = 0; i < 2; i++)
        {
            LeaveIsland();
            StepUntil(() => Loaded(PrefabSceneType.SystemPopup)?.GetComponentsInChildren<Button>().Length == 3);
            ClickPopupButton("开始");
        }
        StepUntil(() => device.IsCompleted, 900);
        Engine.Step(60);

        Assert.Equal(3, TreasureChestManager.Instance.GetActiveChests().Count);
        Assert.Empty(Errors);
    }

    // ---- losing a run and its report ----

    [Fact]
    public void ConfirmingADefeatEndsTheRunReportsItAndTheReportReturnsHome()
    {
        AddVariant("雨林", SceneNaviType.Rest);
        AddEndOfRunScreens();
        // Difficulty 2 shows on the report as the numeral "II".
        playerInfo.selectedDifficulty = new DifficultyOption { difficultyNumber = 2 };
        StartRun();
        var ended = new List<WorldConfig>();
        // Collects every world-ended event. Exactly one is expected for the lost run.
        GameProgressManagerHandler.OnWorldEnded += ended.Add;

        LoseTheBattle();
        GameProgressManagerHandler.OnWorldEnded -= ended.Add;
        GameSessionData session = GameProgressManager.Instance.GetCurrentSessionData();
        // The report's four texts are read before the report is clicked away.
        string[] report = { ReportText("Text_Result"), ReportText("Text_WorldName"), ReportText("Text_Difficulty"), ReportText("Text_WorldPlaneName") };
        Engine.Step(30);

        Loaded(PrefabSceneType.EndGameReport).transform.Find("Clickable").GetComponent<Button>().OnPointerClick(LeftClick());
        // Clicking the report leads back to Scene_Home and unloads the report.
        StepUntil(() => SceneManager.GetActiveScene().name == "Scene_Home" && Loaded(PrefabSceneType.EndGameReport) == null, 1200);

        Assert.False(GameProgressManager.Instance.IsGameRunning());
        Assert.Equal(new[] { world }, ended);
        Assert.Equal(GameEndReason.BattleDefeat, session.endReason);
        Assert.False(session.isVictory);
        // Result, world name, difficulty numeral, then the variant's name in the plane field.
        Assert.Equal(new[] { "游戏失败", "草坪", "II", "雨林" }, report);
        // The run's item inventory is stored in the current save slot and written to
        // GameProgress.json under DataPath.
        Assert.True(SaveSystem.Instance.gameProgress.GetCurrentSlot().HasGameData<ItemInventoryData>());
        Assert.Contains("ItemInventoryData", System.IO.File.ReadAllText(System.IO.Path.Combine(DataPath, "SaveData", "Player", "GameProgress.json")));
        Assert.Empty(Errors);
    }

    /// <summary>Confirms the defeat screen that a lost battle opens, as the player does.</summary>
    private static void LoseTheBattle()
    {
        // Opens the BattleFail screen through the load event, as a lost battle does.
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.BattleFail);
        StepUntil(() => GameObject.Find("Confirm")?.GetComponent<Button>() != null);
        GameObject.Find("Confirm").GetComponent<Button>().OnPointerClick(LeftClick());
        // The report counts as ready only once its result text has been filled.
        StepUntil(() => Loaded(PrefabSceneType.EndGameReport) != null && ReportText("Text_Result") != "", 600);
    }

    [Fact]
    public void AnIslandLostInTheLastRunDoesNotEndTheNextRun()
    {
        // The first run is lost on an end cell's island. The second run must still start at (0,0)
        // and open the map, not an end-of-run report.
        AddVariant("雨林", SceneNaviType.Rest, nextIsEnd: true);
        AddEndOfRunScreens();
        StartRun();
        MoveTo(1, 0);
        LoseTheBattle();
        Engine.Step(30);
        Loaded(PrefabSceneType.EndGameReport).transform.Find("Clickable").GetComponent<Button>().OnPointerClick(LeftClick());
        StepUntil(() => SceneManager.GetActiveScene().name == "Scene_Home", 1200);

        StartRun();
        LeaveIsland();
        StepUntil(MapReady, 1200);
        Engine.Step(60);

        Assert.True(GameProgressManager.Instance.IsGameRunning());
        Assert.Null(Loaded(PrefabSceneType.EndGameReport));
        Assert.Same(world.worldPlane.variants[0].sceneNaviConfig.GetCell(0, 0), SceneNaviManager.Instance.GetCurrentCell());
        Assert.Empty(Errors);
    }

    [Fact]
    public void FinishingTheLastVariantWinsTheRun()
    {
        // A single variant whose middle cell is the end, so leaving that island finishes the last
        // variant.
        AddVariant("雨林", SceneNaviType.Rest, nextIsEnd: true);
        AddEndOfRunScreens();
        StartRun();
        MoveTo(1, 0);

        LeaveIsland();
        StepUntil(() => Loaded(PrefabSceneType.EndGameReport) != null && ReportText("Text_Result") != "", 1200);
        Engine.Step(120);

        Assert.False(GameProgressManager.Instance.IsGameRunning());
        Assert.Null(Loaded(PrefabSceneType.SceneNavi));
        Assert.True(GameProgressManager.Instance.GetCurrentSessionData().isVictory);
        Assert.Equal("游戏胜利", ReportText("Text_Result"));
        Assert.Empty(Errors);
    }

    // ---- abandoning a run ----

    [Fact]
    public void AbandoningARunOnAnIslandEndsItWithoutGoingBackToTheMap()
    {
        AddVariant("雨林", SceneNaviType.Rest);
        AddEndOfRunScreens();
        StartRun();
        var ended = new List<WorldConfig>();
        GameProgressManagerHandler.OnWorldEnded += ended.Add;

        // Abandons the run while it is on the start island.
        GameProgressManager.Instance.InterruptGame();
        StepUntil(() => Loaded(PrefabSceneType.EndGameReport) != null && ReportText("Text_Result") != "", 600);
        Engine.Step(60);
        // A second interrupt after the report must not end the world again; ended holds one entry.
        GameProgressManager.Instance.InterruptGame();
        Engine.Step(60);
        GameProgressManagerHandler.OnWorldEnded -= ended.Add;

        Assert.False(GameProgressManager.Instance.IsGameRunning());
        Assert.Equal(new[] { world }, ended);
        Assert.Equal(GameEndReason.Interrupted, GameProgressManager.Instance.GetCurrentSessionData().endReason);
        Assert.Equal("游戏中断", ReportText("Text_Result"));
        // After an interrupt there is no active island, and the map is not reopened.
        Assert.Null(GameProgressManager.Instance.GetActiveIslandCell());
        Assert.Null(Loaded(PrefabSceneType.SceneNavi));
        Assert.Empty(Errors);
    }
}
