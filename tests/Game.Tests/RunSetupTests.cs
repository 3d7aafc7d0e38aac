/*
 * Covers the screens that set up a run: the world selector, the difficulty menu and its
 * force-unlock popup, starting a run, the team builder and the zombie preview. Each test registers
 * screen templates and persistent managers built from in-memory ScriptableObjects and UI parts. It
 * then opens a screen through SceneLayerManager, drives it with pointer events and timed frames,
 * and checks the state left behind. That state includes the shared TemporaryPlayerInfo asset, the
 * saved account data, the managers and the Errors list. Choices made in the UI land in playerInfo,
 * and tests can also preset them there to skip a screen.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Choose a world and a difficulty, start a run, build the team, preview a world's zombies.</summary>
public class RunSetupTests : GameTest
{
    /// <summary>
    /// One asset per test instance; tests set selectedWorld on it directly when they do not go
    /// through the world selector.
    /// </summary>
    private readonly TemporaryPlayerInfo playerInfo = ScriptableObject.CreateInstance<TemporaryPlayerInfo>();

    public RunSetupTests()
    {
        // Boot must come first, because Persistent moves objects into the boot scene, which has to
        // be loaded before SceneManager can find it by name.
        Boot();
        // The persistent scene's managers that choosing a run goes through.
        Persistent<TemporaryPlayerInfoManager>("TemporaryPlayerInfoManager", m => m.playerInfo = playerInfo);
        Persistent<AudioManager>("AudioManager");
    }

    // ---- what the scenes and assets hold ----

    private static void Open(PrefabSceneType type)
    {
        SceneLayerManager.Instance.OpenScene(type);
        // StepUntil fails the test if the screen is not active within 600 frames; the 5 extra
        // frames let the screen's start-up code run.
        StepUntil(() => SceneLayerManager.Instance.IsSceneActive(type));
        Engine.Step(5);
    }

    private static Image Picture(GameObject parent, string name)
    {
        var image = Part<Image>(parent, name);
        image.material = new Material((Shader)null);
        return image;
    }

    /// <summary>
    /// The asset name and worldName are both set to the given name.
    /// </summary>
    private static WorldConfig World(string name, int unlockLevel)
    {
        var world = ScriptableObject.CreateInstance<WorldConfig>();
        world.name = name;
        world.worldName = name;
        world.unlockLevel = unlockLevel;
        return world;
    }

    /// <summary>
    /// The live account data of the save system; tests change and read it directly.
    /// </summary>
    private static AccountData Account => SaveSystem.Instance.accountData;

    /// <summary>
    /// Arguments in order: difficulty number, required player level, recommended player level.
    /// </summary>
    private static DifficultyOption Difficulty(int number, int requireLevel, int recommendedLevel) =>
        new DifficultyOption { difficultyNumber = number, requirePlayerLevel = requireLevel, recommendedPlayerLevel = recommendedLevel };

    /// <summary>
    /// Throws if no popup is open, because Popup is then null.
    /// </summary>
    private static string PopupTitle => Popup.Find("Title").GetComponent<TMP_Text>().text;

    // ---- choosing a world ----

    private void AddWorldSelectMenu(params WorldConfig[] worlds)
    {
        GameObject screen = AddScreen(PrefabSceneType.WorldSelectMenu);
        GameObject button = Template("WorldButton");
        button.AddComponent<CanvasGroup>();
        var worldButton = button.AddComponent<WorldButton>();
        // The private fields are filled in before any instance exists, so every button cloned from
        // this template carries them.
        Engine.SetField(worldButton, "worldButton", button.AddComponent<Button>());
        Engine.SetField(worldButton, "worldNameText", Text(button, "Name"));
        Engine.SetField(worldButton, "worldLevelText", Text(button, "Level"));
        Engine.SetField(worldButton, "lockIcon", Child(button, "Lock"));

        var selector = screen.AddComponent<WorldSelector>();
        selector.worldButtonPrefab = button;
        selector.worldGroup = Child(screen, "WorldGroup").GetComponent<RectTransform>();
        selector.BGImage = Picture(screen, "Background");
        selector.fullScreenEffectImg = Picture(screen, "FullScreenEffect");
        selector.nextworldButton = Part<Button>(screen, "Next");
        selector.previousworldButton = Part<Button>(screen, "Previous");
        selector.confirmButton = Part<Button>(screen, "Confirm");
        Engine.SetField(selector, "startupTitleText", Text(screen, "Title"));
        // Worlds go in exactly in the order given; the tests pass them out of order on purpose.
        Engine.SetField(selector, "worldConfigs", worlds.ToList());
        // The confirm button opens the world's detail menu.
        var toDetails = screen.AddComponent<PrefabTransition>();
        toDetails.targetPrefabType = PrefabSceneType.WorldDetailDataMenu;
        // Added as a persistent listener, as a saved scene would wire it, so clicking confirm runs
        // the transition to the world's detail menu.
        Engine.AddPersistentListener(selector.confirmButton.onClick, toDetails, nameof(PrefabTransition.Invoke));
    }

    /// <summary>Opens the world menu and waits for its intro to end.</summary>
    private static WorldSelector OpenWorldSelectMenu()
    {
        Open(PrefabSceneType.WorldSelectMenu);
        // Six seconds of frames cover the menu's intro before any click.
        Engine.RunSeconds(6f);
        return Loaded(PrefabSceneType.WorldSelectMenu).GetComponent<WorldSelector>();
    }

    /// <summary>
    /// The extra 0.2 s ensures the turning animation has finished before the next click or read.
    /// </summary>
    private static void WaitForTheWorldsToTurn(WorldSelector selector) => Engine.RunSeconds(selector.moveDuration + 0.2f);

    private static Button WorldButtonOf(WorldSelector selector, int index) =>
        selector.worldGroup.Find(index.ToString()).GetComponent<Button>();

    [Fact]
    public void TurningToAWorldAndConfirmingSelectsItAndOpensItsDetails()
    {
        // Level 3 meets all three unlock levels (1, 2 and 3), so every world can be confirmed.
        Account.playerLevel = 3;
        WorldConfig tomb = World("古墓", 1), meadow = World("草原", 2), swamp = World("沼泽", 3);
        // The worlds are passed as swamp, tomb, meadow. The assertions expect the selector to
        // start on tomb, Next to reach meadow and button 0 to be tomb. Previous from tomb should
        // wrap round to swamp, which means the worlds are ordered by unlock level and the ends
        // join.
        AddWorldSelectMenu(swamp, tomb, meadow);
        AddScreen(PrefabSceneType.WorldDetailDataMenu);

        WorldSelector selector = OpenWorldSelectMenu();
        WorldConfig first = playerInfo.selectedWorld;
        selector.nextworldButton.OnPointerClick(LeftClick());
        WaitForTheWorldsToTurn(selector);
        WorldConfig afterNext = playerInfo.selectedWorld;
        WorldButtonOf(selector, 0).OnPointerClick(LeftClick());
        WaitForTheWorldsToTurn(selector);
        WorldConfig afterButton = playerInfo.selectedWorld;
        selector.previousworldButton.OnPointerClick(LeftClick());
        WaitForTheWorldsToTurn(selector);
        selector.confirmButton.OnPointerClick(LeftClick());
        StepUntil(() => SceneLayerManager.Instance.IsSceneActive(PrefabSceneType.WorldDetailDataMenu));

        Assert.Same(tomb, first);
        Assert.Same(meadow, afterNext);
        Assert.Same(tomb, afterButton);
        Assert.Same(swamp, playerInfo.selectedWorld);
        Assert.Same(swamp, selector.GetCurrentSelectedWorld());
        Assert.Empty(Errors);
    }

    [Fact]
    public void AWorldAboveThePlayersLevelCanBeViewedButNotConfirmed()
    {
        WorldConfig meadow = World("草原", 1), tomb = World("古墓", 5);
        AddWorldSelectMenu(tomb, meadow);
        AddScreen(PrefabSceneType.WorldDetailDataMenu);

        WorldSelector selector = OpenWorldSelectMenu();
        // Read before any turning; index 1 is the tomb, since the worlds sort by unlock level.
        bool lockedButtonClickable = WorldButtonOf(selector, 1).interactable;
        selector.nextworldButton.OnPointerClick(LeftClick());
        WaitForTheWorldsToTurn(selector);
        selector.confirmButton.OnPointerClick(LeftClick());
        // The 60 frames give a transition time to start, and the test checks that none does.
        Engine.Step(60);

        // The default level of 1 is below the tomb's 5, so the tomb stays locked.
        Assert.Equal(1, Account.playerLevel);
        Assert.False(lockedButtonClickable);
        // Turning to a locked world still records it as selected; only confirming is blocked.
        Assert.Same(tomb, playerInfo.selectedWorld);
        Assert.False(selector.confirmButton.interactable);
        Assert.False(SceneLayerManager.Instance.IsSceneActive(PrefabSceneType.WorldDetailDataMenu));
        Assert.Empty(Errors);
    }

    [Fact]
    public void ASingleWorldShowsItsButtonWhole()
    {
        AddWorldSelectMenu(World("草原", 1));

        Transform button = WorldButtonOf(OpenWorldSelectMenu(), 0).transform;

        // With only one world, its button must be fully opaque and at unit scale.
        Assert.Equal(1f, button.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(Vector3.one, button.localScale);
        Assert.Empty(Errors);
    }

    // ---- choosing a difficulty ----

    private void AddWorldDetailMenu()
    {
        GameObject screen = AddScreen(PrefabSceneType.WorldDetailDataMenu);
        GameObject toggle = Template("DifficultyToggle");
        var difficultyToggle = toggle.AddComponent<DifficultyToggle>();
        difficultyToggle.background = Part<Image>(toggle, "Background");
        difficultyToggle.imgOutline3 = Part<Image>(toggle, "Outline");
        difficultyToggle.tmpDifficulty = Text(toggle, "Numeral");
        difficultyToggle.lockIcon = Part<Image>(toggle, "Lock");

        // The toggles are created under this child and named Difficulty_1, Difficulty_2 and so on,
        // which is how Toggle finds them.
        var system = Part<DifficultySelectionSystem>(screen, "Difficulties");
        system.difficultyTogglePrefab = toggle;
        var ui = screen.AddComponent<DifficultySelectionUIManager>();
        ui.difficultySystem = system;
        ui.backgroundImage = Picture(screen, "Background");
        ui.tmpWorldName = Text(screen, "WorldName");
        ui.tmpWorldDetailedName = Text(screen, "WorldDetailedName");
        ui.tmpCurrentDifficulty = Text(screen, "CurrentDifficulty");
        ui.tmpRecommendedLevel = Text(screen, "RecommendedLevel");
        // The Start Game button calls the UI manager through a persistent listener, as in a saved
        // scene.
        Engine.AddPersistentListener(Part<Button>(screen, "StartGame").onClick, ui, nameof(DifficultySelectionUIManager.OnStartGameButtonClicked));
    }

    private static void PressStartGame() =>
        Loaded(PrefabSceneType.WorldDetailDataMenu).transform.Find("StartGame").GetComponent<Button>().OnPointerClick(LeftClick());

    private static DifficultySelectionUIManager DetailMenu => Loaded(PrefabSceneType.WorldDetailDataMenu).GetComponent<DifficultySelectionUIManager>();

    private static DifficultyToggle Toggle(int number) =>
        Loaded(PrefabSceneType.WorldDetailDataMenu).transform.Find("Difficulties/Difficulty_" + number).GetComponent<DifficultyToggle>();

    /// <summary>A world of three difficulties; the third needs level 10.</summary>
    private WorldConfig ChooseWorldWithThreeDifficulties()
    {
        WorldConfig world = World("草原", 1);
        // Difficulty III needs level 10, far above the default level 1, so it starts locked.
        world.availableDifficulties = new List<DifficultyOption> { Difficulty(1, 1, 1), Difficulty(2, 1, 3), Difficulty(3, 10, 12) };
        playerInfo.selectedWorld = world;
        return world;
    }

    [Fact]
    public void ClickingADifficultySelectsItAndShowsItsNumberAndRecommendedLevel()
    {
        WorldConfig world = ChooseWorldWithThreeDifficulties();
        AddWorldDetailMenu();

        Open(PrefabSceneType.WorldDetailDataMenu);
        // Opening the menu selects the first option before any click.
        DifficultyOption byDefault = playerInfo.selectedDifficulty;
        Toggle(2).OnPointerClick(LeftClick());
        Engine.Step(30);

        Assert.Same(world.availableDifficulties[0], byDefault);
        Assert.Same(world.availableDifficulties[1], playerInfo.selectedDifficulty);
        // GetCurrentDifficulty is zero-based, so clicking toggle 2 gives index 1.
        Assert.Equal(1, DetailMenu.difficultySystem.GetCurrentDifficulty());
        Assert.Equal("2", DetailMenu.tmpCurrentDifficulty.text);
        // The recommended level comes from Difficulty(2, 1, 3), whose third argument is 3.
        Assert.Equal("3", DetailMenu.tmpRecommendedLevel.text);
        Assert.Equal("草原", DetailMenu.tmpWorldName.text);
        // The toggles show their numbers as Roman numerals.
        Assert.Equal(new[] { "I", "II", "III" }, Enumerable.Range(1, 3).Select(n => Toggle(n).tmpDifficulty.text));
        Assert.Empty(Errors);
    }

    [Fact]
    public void ReopeningTheMenuKeepsTheDifficultyChosenBefore()
    {
        WorldConfig world = ChooseWorldWithThreeDifficulties();
        AddWorldDetailMenu();
        Open(PrefabSceneType.WorldDetailDataMenu);
        Toggle(2).OnPointerClick(LeftClick());
        SceneLayerManager.Instance.CloseScene(PrefabSceneType.WorldDetailDataMenu);
        // Waiting until the instance is gone means the reopened menu is a new instance, not the
        // old one.
        StepUntil(() => Loaded(PrefabSceneType.WorldDetailDataMenu) == null);

        Open(PrefabSceneType.WorldDetailDataMenu);

        // The choice lives in playerInfo, not in the screen, and the new instance is expected to
        // show it again.
        Assert.Same(world.availableDifficulties[1], playerInfo.selectedDifficulty);
        Assert.Equal(1, DetailMenu.difficultySystem.GetCurrentDifficulty());
        Assert.Equal("2", DetailMenu.tmpCurrentDifficulty.text);
        Assert.Empty(Errors);
    }

    [Fact]
    public void FiveQuickClicksOnALockedDifficultyOfferToForceItOpenAndTheChoiceIsSaved()
    {
        WorldConfig world = ChooseWorldWithThreeDifficulties();
        AddWorldDetailMenu();
        AddPopupScreen();
        Open(PrefabSceneType.WorldDetailDataMenu);

        Toggle(3).OnPointerClick(LeftClick());
        // The clicks are 0.2 s apart, so all five fall within 0.8 s, well inside the 1.5 s window.
        Engine.RunSeconds(0.2f);
        // A single click on a locked toggle leaves the default option selected.
        DifficultyOption afterALockedClick = playerInfo.selectedDifficulty;
        for (int i = 0; i < 4; i++)
        {
            Toggle(3).OnPointerClick(LeftClick());
            Engine.RunSeconds(0.2f);
        }
        // Wait for the popup's two buttons to exist, so its title and buttons are ready to read
        // and click.
        StepUntil(() => Popup != null && Popup.Find("Buttons").childCount == 2);
        string title = PopupTitle;
        ClickPopupButton("确认开启");
        StepUntil(() => Popup == null);
        // Once force-opened, difficulty III can be selected like an unlocked one.
        Toggle(3).OnPointerClick(LeftClick());
        Engine.Step(30);

        Assert.Same(world.availableDifficulties[0], afterALockedClick);
        Assert.Equal("极度困难模式", title);
        // The force-unlock is recorded under the key "M1_3" both in memory and in AccountData.json
        // under the test's own save folder, so it has been saved to disk.
        Assert.Contains("M1_3", Account.forceUnlockedDifficulties);
        Assert.Contains("M1_3", File.ReadAllText(Path.Combine(DataPath, "SaveData", "AccountData.json")));
        Assert.Same(world.availableDifficulties[2], playerInfo.selectedDifficulty);
        Assert.Equal("3", DetailMenu.tmpCurrentDifficulty.text);
        Assert.Empty(Errors);
    }

    [Fact]
    public void LockedClicksMoreThanASecondAndAHalfApartDoNotCount()
    {
        ChooseWorldWithThreeDifficulties();
        AddWorldDetailMenu();
        AddPopupScreen();
        Open(PrefabSceneType.WorldDetailDataMenu);

        for (int i = 0; i < 5; i++)
        {
            Toggle(3).OnPointerClick(LeftClick());
            // At 1.6 s apart, no two clicks fall within the 1.5 s window, so no run of five clicks
            // ever builds up.
            Engine.RunSeconds(1.6f);
        }

        Assert.Null(Popup);
        Assert.Empty(Account.forceUnlockedDifficulties);
        Assert.Empty(Errors);
    }

    // ---- starting a run ----

    private CurioSO ownedCurio;

    /// <summary>The persistent managers a run is set up through, and the map screen it opens.</summary>
    private void AddRunManagers()
    {
        Persistent<TeamManager>("TeamManager");
        Persistent<GameProgressManager>("GameProgressManager");
        Persistent<SceneNaviManager>("SceneNaviManager");
        Persistent<DifficultyManager>("DifficultyManager");
        Persistent<BattleModifierSystem>("BattleModifierSystem");
        AddItemManager();
        var curios = ScriptableObject.CreateInstance<CurioCollectionSO>();
        ownedCurio = ScriptableObject.CreateInstance<CurioSO>();
        // Two curios exist and the player owns one; after a run starts the player is expected to
        // own none and both are offered again.
        curios.Curios = new List<CurioSO> { ownedCurio, ScriptableObject.CreateInstance<CurioSO>() };
        Persistent<CurioManager>("CurioManager", m => m.AllCurioCollections.Add(curios));
        AddScreen(PrefabSceneType.SceneNavi);
        // The map and team screens are registered as bare canvases, so the start button can open
        // either one.
        AddScreen(PrefabSceneType.TeamScene);
    }

    /// <summary>A world of one plane with one map, and difficulties I (no change) and II (harder battles).</summary>
    private WorldConfig ChooseWorldWithAMap()
    {
        WorldConfig world = World("草原", 1);
        world.worldPlane = ScriptableObject.CreateInstance<WorldPlane>();
        world.worldPlane.planeName = "第一位面";
        // The single variant's map config is expected to become SceneNaviManager.worldConfig.
        world.worldPlane.variants.Add(new WorldPlane.PlaneVariant
        {
            variantName = "草坪",
            sceneNaviConfig = ScriptableObject.CreateInstance<SceneNaviWorldConfig>(),
        });
        DifficultyOption harder = Difficulty(2, 1, 5);
        // These two modifiers are expected to appear in BattleModifierSystem with source
        // "Difficulty" once the run starts.
        harder.modifiers.zombieCountMultiplier = 1.5f;
        harder.modifiers.waveCountAddition = 1;
        world.availableDifficulties = new List<DifficultyOption> { Difficulty(1, 1, 1), harder };
        playerInfo.selectedWorld = world;
        return world;
    }

    private static GameProgressManager Progress => GameProgressManager.Instance;

    [Fact]
    public void StartingARunSetsUpTeamUsesStepsFragmentsPoolsAndDifficultyThenOpensTheMap()
    {
        AddRunManagers();
        AddPopupScreen();
        WorldConfig world = ChooseWorldWithAMap();
        AddWorldDetailMenu();
        TeamManager.Instance.AddPlantToTeam(7);
        // The team order 7 then 3 is expected back unchanged from GetGameStartTeam.
        TeamManager.Instance.AddPlantToTeam(3);
        // Left over from an earlier run.
        ItemManager.Instance.SetItemCount(Settings.ItemName.cosmicFragmentName, 999);
        CurioManager.Instance.AddCurioToPlayer(ownedCurio);
        Open(PrefabSceneType.WorldDetailDataMenu);
        // Picks difficulty II, the one with modifiers.
        Toggle(2).OnPointerClick(LeftClick());

        PressStartGame();
        // Start Game is expected to open the hex map screen once the run is set up.
        StepUntil(() => SceneLayerManager.Instance.IsSceneActive(PrefabSceneType.SceneNavi));

        Assert.True(Progress.IsGameRunning());
        Assert.Same(world, Progress.GetCurrentWorld());
        Assert.Equal(new[] { 7, 3 }, Progress.GetGameStartTeam());
        Assert.Equal(5, Progress.GetPlantRemainingUses(7));
        Assert.Equal(4, Progress.GetPlantRemainingUses(3));
        Assert.Equal(Settings.Step.initialStepCount, Progress.GetCurrentStepCount());
        // The 999 fragments left from before are replaced by the session's starting count.
        Assert.Equal(Settings.InitSessionItemCount.cosmicFragment, ItemManager.Instance.GetItemCount(Settings.ItemName.cosmicFragmentName));
        Assert.Empty(CurioManager.Instance.GetPlayerCurios());
        Assert.Equal(2, CurioManager.Instance.GetAvailableCurios().Count);
        // Only modifiers from the difficulty are checked; other sources are ignored.
        var modifiers = BattleModifierSystem.Instance.GetActiveModifiers().Where(m => m.source == "Difficulty").ToList();
        Assert.Equal(1.5f, modifiers.Single(m => m.modifierType == BattleModifierType.ZombieCountMultiplier).value);
        Assert.Equal(1f, modifiers.Single(m => m.modifierType == BattleModifierType.WaveCountAddition).value);
        GameSessionData session = Progress.GetCurrentSessionData();
        Assert.Same(world, session.selectedWorld);
        Assert.Same(world.availableDifficulties[1], session.selectedDifficulty);
        Assert.Same(world.worldPlane.variants[0].sceneNaviConfig, SceneNaviManager.Instance.worldConfig);
        // Starting the run also places the player on a map cell.
        Assert.NotNull(SceneNaviManager.Instance.currentCell);
        Assert.Empty(Errors);
    }

    [Fact]
    public void WithoutAWorldADifficultyOrATeamTheStartButtonExplainsAndNoRunStarts()
    {
        AddRunManagers();
        AddPopupScreen();
        AddWorldDetailMenu();
        Open(PrefabSceneType.WorldDetailDataMenu);
        // Collects each popup's content text in order, one entry per press.
        var said = new List<string>();
        void PressStartAndRead()
        {
            PressStartGame();
            // Waits until the popup has buttons, so its content text has been filled in.
            StepUntil(() => Popup != null && Popup.Find("Buttons").childCount > 0);
            said.Add(Popup.Find("Content").GetComponent<TMP_Text>().text);
        }

        // Nothing is chosen yet, so the first refusal is about the world.
        PressStartAndRead();
        ClickPopupButton("确认");
        StepUntil(() => Popup == null);
        // A difficulty chosen in one world is not kept for a world where none can be chosen.
        ChooseWorldWithAMap();
        EventHandler.CallSelectWorldEvent(playerInfo.selectedWorld);
        WorldConfig world = ChooseWorldWithAMap();
        // Every difficulty now needs level 10 against the default level 1, so this world offers
        // none.
        world.availableDifficulties.ForEach(d => d.requirePlayerLevel = 10);
        EventHandler.CallSelectWorldEvent(world);
        PressStartAndRead();
        ClickPopupButton("确认");
        StepUntil(() => Popup == null);
        // The team is still empty, since no plants were added, so the last two presses hit the
        // team check.
        ChooseWorldWithAMap();
        EventHandler.CallSelectWorldEvent(playerInfo.selectedWorld);
        PressStartAndRead();
        ClickPopupButton("取消");
        StepUntil(() => Popup == null);
        // The 30 extra frames give a cancelled start time to show up if it happened.
        Engine.Step(30);
        bool startedOnCancel = Progress.IsGameRunning();
        PressStartAndRead();
        // This button leads to the team screen instead of starting a run.
        ClickPopupButton("前往编队");
        StepUntil(() => SceneLayerManager.Instance.IsSceneActive(PrefabSceneType.TeamScene));

        string teamNotFull = "当前编队未满，无法开始游戏！\n是否前往编队界面？";
        Assert.Equal(new[] { "未选择世界，无法开始游戏！", "未选择难度，无法开始游戏！", teamNotFull, teamNotFull }, said);
        Assert.False(startedOnCancel);
        Assert.False(Progress.IsGameRunning());
        Assert.False(SceneLayerManager.Instance.IsSceneActive(PrefabSceneType.SceneNavi));
    }

    // ---- building the team ----

    private void AddTeamScreen(int plants)
    {
        var database = ScriptableObject.CreateInstance<PlantDatabase>();
        // Plant IDs run from 1 to plants, each with a name made from its ID.
        for (int id = 1; id <= plants; id++)
        {
            var plant = ScriptableObject.CreateInstance<PlantSO>();
            plant.ID = id;
            plant.ChineseName = "植物" + id;
            database.plants.Add(plant);
        }
        Persistent<PlantManager>("PlantManager", m => m.plantDatabase = database);
        Persistent<TeamManager>("TeamManager");

        GameObject screen = AddScreen(PrefabSceneType.TeamScene);
        screen.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
        GameObject seed = Template("TeamSeed");
        var seedUI = seed.AddComponent<TeamSeedUI>();
        Engine.SetField(seedUI, "img_Seed", Part<Image>(seed, "Seed"));
        Engine.SetField(seedUI, "outline", Part<Image>(seed, "Outline"));
        GameObject position = Child(seed, "Position");
        Engine.SetField(seedUI, "positionGroup", position.AddComponent<CanvasGroup>());
        Engine.SetField(seedUI, "txt_Position", Text(position, "Number"));
        GameObject card = Template("SelectedCard");
        var cardUI = card.AddComponent<SelectedPlantCardUI>();
        Engine.SetField(cardUI, "txt_Name", Text(card, "Name"));

        var team = screen.AddComponent<TeamUIManager>();
        GameObject seedsPanel = Child(screen, "SeedsPanel");
        Engine.SetField(team, "teamSeedUIPrefab", seed);
        Engine.SetField(team, "selectedPlantCardPrefab", card);
        Engine.SetField(team, "seedsContainer", Child(seedsPanel, "Seeds").transform);
        Engine.SetField(team, "selectedCardsContainer", Child(screen, "SelectedCards").GetComponent<RectTransform>());
        Engine.SetField(team, "seedsPanel", seedsPanel);
    }

    private static Transform TeamScreen => Loaded(PrefabSceneType.TeamScene).transform;

    private static TeamSeedUI Seed(int plantId) =>
        TeamScreen.GetComponentsInChildren<TeamSeedUI>().Single(s => s.GetPlantData().ID == plantId);

    private static SelectedPlantCardUI Card(int plantId) =>
        TeamScreen.Find("SelectedCards").GetComponentsInChildren<SelectedPlantCardUI>().Single(c => c.GetPlantData().ID == plantId);

    /// <summary>
    /// A copy of the current team's IDs, in slot order.
    /// </summary>
    private static List<int> Team => TeamManager.Instance.GetCurrentTeam().teamPlantIds.ToList();

    private static string PositionShown(int plantId) => Seed(plantId).transform.Find("Position/Number").GetComponent<TMP_Text>().text;

    [Fact]
    public void ClickingSeedsLinesThemUpAndDraggingACardMovesItInTheTeam()
    {
        AddTeamScreen(4);
        Open(PrefabSceneType.TeamScene);

        // Picking seeds 1, 2 and 3 fills the slots in click order.
        foreach (int id in new[] { 1, 2, 3 }) Seed(id).OnPointerClick(LeftClick());
        Engine.RunSeconds(1f);
        List<int> picked = Team;
        SelectedPlantCardUI first = Card(1);
        var pointer = LeftClick();
        first.OnBeginDrag(pointer);
        // The slots lie 150 px apart from 300 px left of the screen's centre: 810 px is the second.
        foreach (float x in new[] { 700f, 810f })
        {
            // The pointer is kept at the screen's vertical centre; the first x is only a step
            // along the way.
            pointer.position = new Vector2(x, Screen.height / 2f);
            first.OnDrag(pointer);
        }
        first.OnEndDrag(pointer);
        Engine.RunSeconds(1f);
        List<int> dragged = Team;
        // Clicking an already picked seed removes that plant, and the remaining plants close up
        // the gap.
        Seed(2).OnPointerClick(LeftClick());
        Engine.RunSeconds(1f);

        Assert.Equal(new[] { 1, 2, 3 }, picked);
        // Dropping card 1 on the second slot swaps it with plant 2.
        Assert.Equal(new[] { 2, 1, 3 }, dragged);
        Assert.Equal(new[] { 1, 3 }, Team);
        Assert.False(Seed(2).IsSelected());
        // The position numbers are one-based and follow the team after the removal.
        Assert.Equal("1", PositionShown(1));
        Assert.Equal("2", PositionShown(3));
        Assert.Equal(2, TeamScreen.Find("SelectedCards").GetComponentsInChildren<SelectedPlantCardUI>().Length);
        Assert.Empty(Errors);
    }

    [Fact]
    public void APlantPickedAgainWhileItsCardLeavesGetsANewCard()
    {
        AddTeamScreen(4);
        Open(PrefabSceneType.TeamScene);

        Seed(1).OnPointerClick(LeftClick());
        Engine.RunSeconds(1f);
        // The second click unpicks plant 1. The third comes 0.1 s later, while the old card is
        // still leaving, and must give one new card rather than two.
        Seed(1).OnPointerClick(LeftClick());
        Engine.RunSeconds(0.1f);
        Seed(1).OnPointerClick(LeftClick());
        Engine.RunSeconds(1f);

        Assert.Equal(new[] { 1 }, Team);
        Assert.Single(TeamScreen.Find("SelectedCards").GetComponentsInChildren<SelectedPlantCardUI>());
        Assert.Empty(Errors);
    }

    [Fact]
    public void AFifthPlantIsRefusedAndTheTeamKeepsItsFour()
    {
        AddTeamScreen(5);
        Open(PrefabSceneType.TeamScene);

        // The team holds at most four plants, so the fifth click is refused.
        foreach (int id in new[] { 1, 2, 3, 4, 5 }) Seed(id).OnPointerClick(LeftClick());
        Engine.RunSeconds(1f);

        Assert.Equal(new[] { 1, 2, 3, 4 }, Team);
        Assert.False(Seed(5).IsSelected());
        Assert.Equal(4, TeamScreen.Find("SelectedCards").GetComponentsInChildren<SelectedPlantCardUI>().Length);
        Assert.Empty(Errors);
    }

    // ---- previewing a world's zombies ----

    private static ZombieSO Zombie(string name)
    {
        var zombie = ScriptableObject.CreateInstance<ZombieSO>();
        zombie.ChineseName = name;
        return zombie;
    }

    private static WorldPlane.PlaneVariant MapWith(params GridTypeZombieSpawnInfo[] spawns)
    {
        var config = ScriptableObject.CreateInstance<WorldZombieSpawnConfig>();
        config.spawnConfigs.AddRange(spawns);
        var map = ScriptableObject.CreateInstance<SceneNaviWorldConfig>();
        map.zombieSpawnConfig = config;
        return new WorldPlane.PlaneVariant { sceneNaviConfig = map };
    }

    private static List<ZombieSpawnWeight> Weighted(params ZombieSO[] zombies) =>
        zombies.Select(z => new ZombieSpawnWeight { zombieSO = z, weight = 1f }).ToList();

    [Fact]
    public void TheDetailMenuShowsOneCardForEachKindOfZombieAcrossTheWorldsMaps()
    {
        ZombieSO walker = Zombie("普通僵尸"), cone = Zombie("路障僵尸"), bucket = Zombie("铁桶僵尸"), gargantuar = Zombie("巨人僵尸");
        WorldConfig world = World("草原", 1);
        world.worldPlane = ScriptableObject.CreateInstance<WorldPlane>();
        // This map lists the walker in two entries, and adds an elite (bucket) and a boss
        // (gargantuar).
        world.worldPlane.variants.Add(MapWith(
            new GridTypeZombieSpawnInfo { zombieSpawns = Weighted(walker, cone), eliteZombieSpawns = Weighted(bucket) },
            new GridTypeZombieSpawnInfo { zombieSpawns = Weighted(walker), bossZombies = new List<ZombieSO> { gargantuar } }));
        // The second map repeats the cone and the walker, and lists the cone again as an elite, so
        // duplicates occur both within a map and across maps.
        world.worldPlane.variants.Add(MapWith(new GridTypeZombieSpawnInfo { zombieSpawns = Weighted(cone, walker), eliteZombieSpawns = Weighted(cone) }));
        // This variant has no map config and is expected to be skipped without logging an error.
        world.worldPlane.variants.Add(new WorldPlane.PlaneVariant { variantName = "未配置" });
        playerInfo.selectedWorld = world;

        GameObject screen = AddScreen(PrefabSceneType.WorldDetailDataMenu);
        GameObject card = Template("ZombieCard");
        Engine.SetField(card.AddComponent<ZombieCardUI>(), "txt_ZombieName", Text(card, "Name"));
        var preview = screen.AddComponent<WorldZombiePreviewManager>();
        Engine.SetField(preview, "zombieCardContainer", Child(screen, "ZombieCards").transform);
        Engine.SetField(preview, "zombieCardPrefab", card);

        Open(PrefabSceneType.WorldDetailDataMenu);
        List<string> shown = Loaded(PrefabSceneType.WorldDetailDataMenu).transform.Find("ZombieCards")
            .GetComponentsInChildren<ZombieCardUI>().Select(c => c.GetComponentInChildren<TMP_Text>().text).ToList();

        // The card order is not checked, so the names are sorted by ordinal comparison; each of
        // the four zombies must appear exactly once.
        Assert.Equal(new[] { "巨人僵尸", "普通僵尸", "路障僵尸", "铁桶僵尸" }, shown.OrderBy(n => n, System.StringComparer.Ordinal));
        Assert.Empty(Errors);
    }
}
