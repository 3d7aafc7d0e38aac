/*
 * Drives the game's UI screens end to end in the test engine: collection codices, the settings
 * screen, credits, tutorial dialogues, keyword explanations and system popups. Each test boots the
 * game and builds the screen objects a prefab would hold, wiring their serialized fields by name.
 * It then triggers them as a player or the game would, through pointer clicks, slider and dropdown
 * values, or game events. Time moves by stepping frames or running seconds, and StepUntil waits on
 * conditions such as a screen being loaded or closed. Assertions read back visible texts, saved
 * JSON files and global engine state, and most tests also expect no logged errors.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The collections, settings, credits, tutorials, keyword explanations and system popups.</summary>
public class UiTests : GameTest
{
    // ---- collections ----

    private T AddCodex<T>(PrefabSceneType type) where T : BaseCollectionUIManager
    {
        // Builds the codex screen on the popup layer and gives it an item template whose only
        // wired part is a name text. Content is set as the product container, which is where
        // ItemNames later finds the rows, and Progress is the found-over-total line.
        var codex = AddScreen<T>(type, SceneLayer.Popup);
        GameObject item = Template("CollectionItem");
        var itemUI = item.AddComponent<BaseCollectionItemUI>();
        Engine.SetField(itemUI, "tmpText_Name", Text(item, "Name"));
        Engine.SetField(codex, "collectionItemPrefab", item);
        Engine.SetField(codex, "productContainer", Child(codex.gameObject, "Content").GetComponent<RectTransform>());
        Engine.SetField(codex, "tmpText_Progress", Text(codex.gameObject, "Progress"));
        return codex;
    }

    /// <summary>
    /// Reads the name text of every item row in the loaded codex, inactive ones included, in
    /// hierarchy order, so the assertions also check the order the codex lays the rows out in.
    /// </summary>
    private static List<string> ItemNames(PrefabSceneType type) =>
        Loaded(type).GetComponentsInChildren<BaseCollectionItemUI>(true).Select(i => i.GetComponentInChildren<TMP_Text>(true).text).ToList();

    private static string Progress(PrefabSceneType type) => Loaded(type).transform.Find("Progress").GetComponent<TMP_Text>().text;

    /// <summary>Clicks a codex button of that kind, as on the home screen, and returns the percentage it showed.</summary>
    private static string Click(CollectionOpenButton.CollectionType kind)
    {
        // The object stays inactive while its components are added, so their Awake and OnEnable
        // wait. Activating it afterwards runs them with the button, text and kind already set.
        var go = new GameObject(kind + "Button");
        go.SetActive(false);
        var button = go.AddComponent<Button>();
        var opener = go.AddComponent<CollectionOpenButton>();
        Engine.SetField(opener, "targetButton", button);
        Engine.SetField(opener, "progressText", Text(go, "Percent"));
        Engine.SetField(opener, "collectionType", kind);
        go.SetActive(true);
        // The returned text is the percentage the button writes for its kind; for example, one of
        // two curios found gives 50.0%.
        button.OnPointerClick(LeftClick());
        return go.transform.Find("Percent").GetComponent<TMP_Text>().text;
    }

    [Fact]
    public void TheCollectionButtonsOpenTheCodexListingItsItemsAndFoundOverTotal()
    {
        Boot();
        var plants = ScriptableObject.CreateInstance<PlantDatabase>();
        // The plants are added with ID 2 first and ID 1 second. The expected listing puts ID 1
        // first, which shows the codex orders its rows rather than keeping insertion order.
        foreach ((int id, string name) in new[] { (2, "向日葵"), (1, "豌豆射手") })
        {
            var plant = ScriptableObject.CreateInstance<PlantSO>();
            plant.ID = id;
            plant.ChineseName = name;
            plants.plants.Add(plant);
        }
        new GameObject("PlantManager").AddComponent<PlantManager>().plantDatabase = plants;
        var curios = ScriptableObject.CreateInstance<CurioCollectionSO>();
        foreach (string name in new[] { "锈蚀钟表", "宇宙计数器" })
        {
            var curio = ScriptableObject.CreateInstance<CurioSO>();
            curio.CurioName = name;
            curios.Curios.Add(curio);
        }
        var curioManager = new GameObject("CurioManager").AddComponent<CurioManager>();
        curioManager.AllCurioCollections.Add(curios);
        new GameObject("PlantCollectionManager").AddComponent<PlantCollectionManager>();
        new GameObject("CurioCollectionManager").AddComponent<CurioCollectionManager>();
        AddCodex<PlantCollectionUIManager>(PrefabSceneType.PlantCollection);
        AddCodex<CurioCollectionUIManager>(PrefabSceneType.CurioCollection);

        // Only the second curio is given to the player, so the curio codex should report one of
        // two found.
        curioManager.AddCuriosToPlayer(new List<CurioSO> { curios.Curios[1] }, CurioEffectEvent.EffectMode.None);
        Click(CollectionOpenButton.CollectionType.Plant);
        string curioPercent = Click(CollectionOpenButton.CollectionType.Curio);
        // The clicks only request the screens. The wait covers their loading, and the extra 30
        // frames let the codices fill their rows and progress texts.
        StepUntil(() => Loaded(PrefabSceneType.PlantCollection) != null && Loaded(PrefabSceneType.CurioCollection) != null);
        Engine.Step(30);

        Assert.Equal(new[] { "豌豆射手", "向日葵" }, ItemNames(PrefabSceneType.PlantCollection));
        Assert.Equal("2/2 (100.0%)", Progress(PrefabSceneType.PlantCollection));
        // The unfound curio shows as a placeholder, and the found one, though added second, is
        // expected ahead of it. One of two gives 1/2 (50.0%), the same figure the home-screen
        // button returned.
        Assert.Equal(new[] { "宇宙计数器", "？？？" }, ItemNames(PrefabSceneType.CurioCollection));
        Assert.Equal("1/2 (50.0%)", Progress(PrefabSceneType.CurioCollection));
        Assert.Equal("50.0%", curioPercent);
        // Giving the curio must also have been written to the account save, where its name
        // appears.
        string account = File.ReadAllText(Path.Combine(DataPath, "SaveData", "AccountData.json"));
        Assert.Contains("宇宙计数器", account);
        Assert.Empty(Errors);
    }

    // ---- settings ----

    private SettingsUIManager AddSettingsScreen()
    {
        var manager = AddScreen<SettingsUIManager>(PrefabSceneType.Settings, SceneLayer.Popup);
        GameObject screen = manager.gameObject;
        // Each tab is wired through a naming pattern: the tab prefix plus Toggle, ParentContent
        // and GenerateContent. These take the group's tab toggle, the group object, and its
        // Content child as the place controls are generated into.
        foreach ((string tab, string group) in new[] { ("image", "Graphics"), ("audio", "Audio"), ("game", "Game") })
        {
            Engine.SetField(manager, tab + "Toggle", Part<ImageToggle>(screen, group + "Tab"));
            GameObject parent = Child(screen, group);
            Engine.SetField(manager, tab + "ParentContent", parent);
            Engine.SetField(manager, tab + "GenerateContent", Child(parent, "Content").transform);
        }
        Engine.SetField(manager, "currentGroupText", Text(screen, "GroupTitle"));

        // Dropdown settings clone this template, so its name text and dropdown are what Control
        // later finds.
        GameObject dropdown = Template("SettingDropdown");
        var dropdownUI = dropdown.AddComponent<SettingDropdownUI>();
        Engine.SetField(dropdownUI, "nameText", Text(dropdown, "Name"));
        Engine.SetField(dropdownUI, "dropdown", Part<TMP_Dropdown>(dropdown, "Dropdown"));
        Engine.SetField(manager, "dropdownPrefab", dropdown);

        // Slider settings clone this template, which adds a value text beside the name and slider.
        GameObject slider = Template("SettingSlider");
        var sliderUI = slider.AddComponent<SettingSliderUI>();
        Engine.SetField(sliderUI, "nameText", Text(slider, "Name"));
        Engine.SetField(sliderUI, "slider", Part<Slider>(slider, "Slider"));
        Engine.SetField(sliderUI, "valueText", Text(slider, "Value"));
        Engine.SetField(manager, "sliderPrefab", slider);
        return manager;
    }

    /// <summary>The control (a Slider or TMP_Dropdown) of the setting shown under this name, once built.</summary>
    private static T Control<T>(string displayName) where T : Component
    {
        // Returns null until the settings screen exists, so it can serve directly as a StepUntil
        // condition.
        GameObject screen = Loaded(PrefabSceneType.Settings);
        if (screen == null) return null;
        // Matches by the start of the Name text placed under the same parent as the control, and
        // the first match in hierarchy order wins.
        return screen.GetComponentsInChildren<T>(true)
            .FirstOrDefault(c => c.transform.parent.Find("Name").GetComponent<TMP_Text>().text.StartsWith(displayName));
    }

    private string SettingsFile => Path.Combine(DataPath, "SaveData", "Player", "PlayerSettings.json");

    [Fact]
    public void ChangingASettingsControlSavesPlayerSettingsAndAppliesIt()
    {
        Boot();
        AddSettingsScreen();

        SceneLayerManager.Instance.OpenScene(PrefabSceneType.Settings);
        // Controls are searched including inactive ones, so both are found whichever tab is
        // showing.
        StepUntil(() => Control<Slider>("目标帧率") != null && Control<TMP_Dropdown>("静音") != null);
        // Clicking the audio tab should swap the group title and show the Audio group. The values
        // are then set straight on the controls, which fires their change listeners as a drag or
        // pick would.
        Loaded(PrefabSceneType.Settings).transform.Find("AudioTab").GetComponent<ImageToggle>().OnPointerClick(LeftClick());
        Control<Slider>("目标帧率").value = 75;
        // Dropdown index 1 is expected to mean mute on, giving a saved true and a listener volume
        // of 0.
        Control<TMP_Dropdown>("静音").value = 1;

        Assert.Equal("音频设置", Loaded(PrefabSceneType.Settings).transform.Find("GroupTitle").GetComponent<TMP_Text>().text);
        Assert.True(Loaded(PrefabSceneType.Settings).transform.Find("Audio").gameObject.activeSelf);
        // The file on disk already holds both values right after the changes, so saving happens on
        // change, with no separate save step.
        var saved = JsonUtility.FromJson<PlayerSettings>(File.ReadAllText(SettingsFile));
        Assert.Equal(75, saved.targetFrameRate);
        Assert.True(saved.mute);
        Assert.Equal(75, Application.targetFrameRate);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Empty(Errors);
    }

    [Fact]
    public void MovingTheSoundVolumeSliderSetsAPlayingSoundToTheChosenVolume()
    {
        Boot();
        var sounds = ScriptableObject.CreateInstance<AudioClipDataSO>();
        // The clip's own volume is 0.8 and the sound setting is expected to scale it, so a slider
        // at 0.5 gives 0.8 × 0.5 = 0.4 on the playing source.
        sounds.audioClips.Add(new AudioClipData { clipName = "Rain", audioClip = new AudioClip(), loop = true, volume = 0.8f });
        Persistent<AudioManager>("AudioManager", m => Engine.SetField(m, "audioDataSOs", new List<AudioClipDataSO> { sounds }));
        AddSettingsScreen();
        AudioManager.Instance.PlaySound("Rain");
        // The playing source is told apart as the only one with a clip assigned.
        AudioSource rain = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.clip != null);

        SceneLayerManager.Instance.OpenScene(PrefabSceneType.Settings);
        StepUntil(() => Control<Slider>("音效音量") != null);
        // Unity's Slider raises its change event only when the value differs. Moving to 0.6 first
        // guarantees that the move to 0.5 fires it, even if 0.5 was already the slider's value.
        Control<Slider>("音效音量").value = 0.6f;
        Control<Slider>("音效音量").value = 0.5f;

        // Compared to three decimal places to absorb float rounding in the product.
        Assert.Equal(0.4f, rain.volume, 3);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ASavedResolutionOutOfRangeIsIgnoredWhileTheOtherSettingsApply()
    {
        // The settings file is written before boot so that the game reads it at start. windowMode
        // 1 must still apply even though the resolution index is rejected.
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
        File.WriteAllText(SettingsFile, JsonUtility.ToJson(new PlayerSettings { resolutionIndex = 9, windowMode = 1 }));
        // The machine's screen before the game starts.
        Screen.SetResolution(1280, 720, FullScreenMode.FullScreenWindow);

        Boot();

        // The index is out of range, so the default 1920x1080 stands.
        Assert.Equal((1920, 1080), (Screen.width, Screen.height));
        // The window mode from the same file applies, though its resolution entry was skipped.
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        Assert.Empty(Errors);
    }

    // ---- tutorials and popups ----

    /// <summary>The tutorial manager with its dialogue group, in the persistent scene as the boot scene would hold it.</summary>
    private static void AddTutorialManager()
    {
        // The callback wires the dialogue group, its click catcher, the panel and the dialogue
        // text onto the manager placed in the persistent scene.
        Persistent<TutorialManager>("TutorialManager", manager =>
        {
            GameObject group = Child(manager.gameObject, "TutorialDialogueGroup");
            Engine.SetField(manager, "tutorialDialogueParent", group);
            Engine.SetField(manager, "canvasGroup", group.AddComponent<CanvasGroup>());
            Engine.SetField(manager, "clickDetectionImage", Part<Image>(group, "ClickDetectionImage"));
            GameObject panel = Child(group, "DialoguePanel");
            Engine.SetField(manager, "dialoguePanelParent", panel);
            Engine.SetField(manager, "dialogueText", Text(panel, "DialogueText"));
        });
        // One step lets the new manager start before a test triggers any tutorial.
        Engine.Step();
    }

    /// <summary>
    /// Looked up by name on each use. GameObject.Find sees only active objects, so this is null
    /// once the group is gone or hidden.
    /// </summary>
    private static GameObject TutorialGroup => GameObject.Find("TutorialDialogueGroup");

    /// <summary>Clicks through the tutorials on show, a click every two seconds, and returns the lines read.</summary>
    private static List<string> ReadTutorials()
    {
        var read = new List<string>();
        // At most 60 rounds of two seconds, 120 seconds of game time, so a tutorial that never
        // closes ends the loop instead of hanging the test.
        for (int i = 0; i < 60 && TutorialGroup != null; i++)
        {
            Engine.RunSeconds(2f);
            if (TutorialGroup == null) break;
            string line = TutorialGroup.transform.Find("DialoguePanel/DialogueText").GetComponent<TMP_Text>().text;
            // A line still showing after the previous click is recorded once, so the list counts
            // distinct consecutive lines.
            if (read.Count == 0 || read[^1] != line) read.Add(line);
            // Clicks the click catcher to advance the dialogue. Once the last line is dismissed
            // the group goes away and the loop stops.
            TutorialGroup.transform.Find("ClickDetectionImage").GetComponent<Button>().OnPointerClick(LeftClick());
        }
        return read;
    }

    /// <summary>
    /// Button captions come in child order, so assertions check both the captions and their order.
    /// </summary>
    private static List<string> PopupButtons() =>
        Popup.Find("Buttons").GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<TMP_Text>().text).ToList();

    // ---- credits ----

    [Fact]
    public void TheCreditGuideTalksAsksThenTheCreditsScrollToTheEndAndClose()
    {
        Boot();
        AddTutorialManager();
        AddPopupScreen();
        // The credits screen sits on the system layer, and its single section and entry must
        // appear in the built text.
        var credits = AddScreen<CreditsScroller>(PrefabSceneType.Credit, SceneLayer.System);
        var data = ScriptableObject.CreateInstance<CreditsData>();
        data.sections.Add(new CreditsData.CreditSection { sectionTitle = "程序", entries = { new CreditsData.CreditEntry { name = "时轮逆旅" } } });
        // 3000 px of content in a 1000 px viewport leaves 2000 px to scroll. At 500 px per second
        // that takes about four seconds, so two seconds in the position should be near halfway,
        // and the 0.4 to 0.6 range allows for that.
        data.normalScrollSpeed = 500f;
        Engine.SetField(credits, "creditsData", data);
        var scroll = Part<ScrollRect>(credits.gameObject, "Scroll");
        scroll.viewport = Child(scroll.gameObject, "Viewport").GetComponent<RectTransform>();
        scroll.viewport.sizeDelta = new Vector2(1920f, 1000f);
        scroll.content = Child(scroll.viewport.gameObject, "Content").GetComponent<RectTransform>();
        scroll.content.sizeDelta = new Vector2(1920f, 3000f);
        Engine.SetField(credits, "scrollRect", scroll);
        Engine.SetField(credits, "creditsText", Text(scroll.content.gameObject, "CreditsText"));
        var guideButton = new GameObject("CreditGuideButton").AddComponent<Button>();
        // The guide's method is hooked to a plain button, so the flow starts from a click.
        guideButton.onClick.AddListener(new GameObject("CreditGuide").AddComponent<CreditGuide>().ShowCreditGuide);

        guideButton.OnPointerClick(LeftClick());
        // The guide's four lines are read first, and its question then arrives as a two-button
        // popup.
        List<string> read = ReadTutorials();
        StepUntil(() => Popup != null && PopupButtons().Count == 2);
        List<string> choices = PopupButtons();
        ClickPopupButton("查看");
        StepUntil(() => Loaded(PrefabSceneType.Credit) != null);
        var shown = Loaded(PrefabSceneType.Credit).GetComponentInChildren<ScrollRect>();
        Engine.RunSeconds(2f);
        string text = shown.GetComponentInChildren<TMP_Text>().text;
        float halfway = shown.verticalNormalizedPosition;
        // Up to 600 frames for the credits to scroll to the end and close on their own.
        StepUntil(() => Loaded(PrefabSceneType.Credit) == null, 600);

        Assert.Equal(4, read.Count);
        Assert.Equal("你好，我是时轮逆旅。", read[0]);
        Assert.Equal("你可以选择查看感谢清单，了解所有为这个游戏做出贡献的人。", read[3]);
        Assert.Equal(new[] { "查看", "暂不查看" }, choices);
        Assert.Contains("时轮逆旅", text);
        Assert.InRange(halfway, 0.4f, 0.6f);
        // Once the credits close, the popup must be gone and the time scale back at 1.
        Assert.Null(Loaded(PrefabSceneType.SystemPopup));
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Errors);
    }

    // ---- tutorials ----

    /// <summary>The tutorial manager and the prologue in the persistent scene, as the boot scene would hold them.</summary>
    private static void AddPrologue()
    {
        AddTutorialManager();
        Persistent<PrologueTutorial>("PrologueTutorial");
        Engine.Step();
    }

    [Fact]
    public void GlobalTutorialsQueueOnSceneAndScreenEventsAndShowOnlyOnce()
    {
        Boot();
        AddPrologue();
        AddScreen<CanvasGroup>(PrefabSceneType.MainMenu, SceneLayer.Menu);
        var sceneLoads = new List<string>();
        // Records each loaded scene name so the second transition below can be awaited.
        EventHandler.AfterSceneLoadEvent += sceneLoads.Add;

        // The first start-scene transition and the main-menu screen each queue a tutorial.
        // ReadTutorials reads both: eight lines, with the main-menu part starting at the sixth.
        EventHandler.CallTransitionEvent(BootScene.StartScene);
        StepUntil(() => TutorialGroup != null);
        SceneLayerManager.Instance.OpenScene(PrefabSceneType.MainMenu);
        List<string> read = ReadTutorials();
        SceneLayerManager.Instance.CloseScene(PrefabSceneType.MainMenu);
        StepUntil(() => Loaded(PrefabSceneType.MainMenu) == null);
        // The same transition and screen are repeated after both tutorials are completed, so
        // nothing should show this time.
        EventHandler.CallTransitionEvent(BootScene.StartScene);
        // Waits up to 1200 frames for the second load event.
        StepUntil(() => sceneLoads.Count == 2, 1200);
        SceneLayerManager.Instance.OpenScene(PrefabSceneType.MainMenu);
        StepUntil(() => Loaded(PrefabSceneType.MainMenu) != null);
        Engine.Step(60);
        // The event is static, so the handler is removed to stop this list collecting loads from
        // later tests.
        EventHandler.AfterSceneLoadEvent -= sceneLoads.Add;

        Assert.Equal(8, read.Count);
        Assert.Equal("我，马蹄金，负责引导你的新手教程。", read[0]);
        Assert.Equal("这里是主界面。", read[5]);
        Assert.Null(TutorialGroup);
        // Completed tutorials are stored in account data in the order they were shown.
        Assert.Equal(new[] { "tutorial_basic_controls", "tutorial_basic_mainmenu" }, SaveSystem.Instance.accountData.completedGlobalTutorials);
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Errors);
    }

    [Fact]
    public void APrologueWorldShowsEachIslandHintOncePerRun()
    {
        Boot();
        AddPrologue();
        var world = ScriptableObject.CreateInstance<WorldConfig>();
        world.hasPrologueTutorial = true;
        // A grid cell whose navigation data is a foe island, the cell whose hints are tested.
        var foe = new SceneNaviGridCell(0, 0) { sceneNaviData = ScriptableObject.CreateInstance<SceneNaviData>() };
        foe.sceneNaviData.sceneType = SceneNaviType.Foe;

        GameProgressManagerHandler.CallWorldStarted(world);
        SceneNaviEventHandler.CallCellReached(foe);
        List<string> firstRun = ReadTutorials();
        // Reaching the same cell again in the same run must not bring the hints back, which is
        // checked after 30 frames.
        SceneNaviEventHandler.CallCellReached(foe);
        Engine.Step(30);
        bool repeated = TutorialGroup != null;
        // Ending the world and starting it again begins a new run, where the same eight lines are
        // expected again.
        GameProgressManagerHandler.CallWorldEnded(world);
        GameProgressManagerHandler.CallWorldStarted(world);
        SceneNaviEventHandler.CallCellReached(foe);
        List<string> secondRun = ReadTutorials();
        GameProgressManagerHandler.CallWorldEnded(world);

        Assert.Equal(8, firstRun.Count);
        Assert.Equal("刚才那个界面是位面导览界面。", firstRun[0]);
        Assert.Equal("现在我们在战斗岛屿，战斗岛屿需要战胜普通敌人。", firstRun[6]);
        Assert.False(repeated, "the hints show once in a run");
        Assert.Equal(firstRun, secondRun);
        Assert.Empty(Errors);
    }

    // ---- keyword explanations ----

    [Fact]
    public void TappingAKeywordOpensItsExplanationAndTheCloseButtonClosesIt()
    {
        Boot();
        var config = ScriptableObject.CreateInstance<TextExplanationConfigSO>();
        config.explanations.Add(new TextExplanationConfigSO.ExplanationPair { targetText = "护盾", explanation = "抵挡等量的伤害。" });
        AddManager<TextExplanationManager>("TextExplanationManager", m => m.explanationConfig = config);
        var explanation = AddScreen<TextExplanationUIManager>(PrefabSceneType.TextExplanation, SceneLayer.Popup);
        Engine.SetField(explanation, "explanationTitleText", Text(explanation.gameObject, "Title"));
        Engine.SetField(explanation, "explanationContentText", Text(explanation.gameObject, "Content"));
        Engine.SetField(explanation, "closeImage", Part<Image>(explanation.gameObject, "Close"));
        // A card's description: one line of 15 characters over 300 px wide, centred at (500, 300).
        var card = new GameObject("BlessingCard", typeof(RectTransform)).AddComponent<Canvas>();
        var description = Text(card.gameObject, "Description");
        description.rectTransform.sizeDelta = new Vector2(300f, 40f);
        description.transform.position = new Vector3(500f, 300f, 0f);
        // The manager rewrites the description with link markup for known keywords. The
        // TMPTextClickHandler that Tap uses is expected on the description after this call.
        description.text = TextExplanationManager.Instance.ProcessExplanationText("获得一层护盾，持续到战斗结束。", description);

        void Tap(float x)
        {
            // The mouse is moved and a frame stepped before the click, so anything reading the
            // pointer sees the tapped spot. The event carries the same position.
            Engine.SetMousePosition(new Vector3(x, 300f, 0f));
            Engine.Step();
            description.GetComponent<TMPTextClickHandler>().OnPointerClick(new PointerEventData(EventSystem.current) { position = new Vector2(x, 300f) });
            Engine.Step(30);
        }
        // The line spans x 350 to 650, so 360 falls near its left end, on plain text before the
        // keyword.
        Tap(360f); // on "获得"
        bool openedOffTheKeyword = Loaded(PrefabSceneType.TextExplanation) != null;
        Tap(450f); // on "护盾", characters 4 and 5 (440 to 480)
        StepUntil(() => Loaded(PrefabSceneType.TextExplanation) != null);
        Engine.Step(10);
        // The explanation screen is expected to show the keyword as its title and its explanation
        // as the content.
        Transform shown = Loaded(PrefabSceneType.TextExplanation).transform;
        string title = shown.Find("Title").GetComponent<TMP_Text>().text;
        string content = shown.Find("Content").GetComponent<TMP_Text>().text;
        shown.Find("Close").GetComponent<Button>().OnPointerClick(LeftClick());
        StepUntil(() => Loaded(PrefabSceneType.TextExplanation) == null);

        Assert.False(openedOffTheKeyword, "a tap beside the keyword opens nothing");
        Assert.Equal("护盾", title);
        Assert.Equal("抵挡等量的伤害。", content);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AKeywordInsideALongerOneIsLinkedOnlyWhereItStandsAlone()
    {
        Boot();
        var config = ScriptableObject.CreateInstance<TextExplanationConfigSO>();
        config.explanations.Add(new TextExplanationConfigSO.ExplanationPair { targetText = "盾", explanation = "护盾的简称。" });
        config.explanations.Add(new TextExplanationConfigSO.ExplanationPair { targetText = "护盾", explanation = "抵挡等量的伤害。" });
        AddManager<TextExplanationManager>("TextExplanationManager", m => m.explanationConfig = config);

        // Both 护盾 and 盾 are configured. Where they overlap the longer match is linked and its
        // inner character is not linked again, while the later standalone 盾 gets its own link.
        // Each link id is the keyword itself.
        string text = TextExplanationManager.Instance.ProcessExplanationText("获得一层护盾，盾破时回复。");

        Assert.Equal("获得一层<u><link=\"护盾\">护盾</link></u>，<u><link=\"盾\">盾</link></u>破时回复。", text);
    }

    // ---- system popups ----

    [Fact]
    public void AConfirmPopupShowsItsTextAndRunsOnlyTheChosenButtonsAction()
    {
        Boot();
        AddPopupScreen();
        int confirmed = 0;

        // The third argument is the title and the first is the content. The counter records how
        // often the action runs.
        SystemPopupManager.Instance.ShowConfirmPopup("确定要放弃本局游戏吗？", () => confirmed++, "放弃游戏");
        StepUntil(() => Popup != null && PopupButtons().Count == 2);
        string title = Popup.Find("Title").GetComponent<TMP_Text>().text;
        string content = Popup.Find("Content").GetComponent<TMP_Text>().text;
        List<string> buttons = PopupButtons();
        // Cancelling closes the popup without calling the action, so the counter stays at 0.
        ClickPopupButton("取消");
        StepUntil(() => Popup == null);
        int afterCancel = confirmed;
        SystemPopupManager.Instance.ShowConfirmPopup("确定要放弃本局游戏吗？", () => confirmed++, "放弃游戏");
        StepUntil(() => Popup != null && PopupButtons().Count == 2);
        // On the second showing, confirming runs the action exactly once.
        ClickPopupButton("确认");
        StepUntil(() => Popup == null);

        Assert.Equal("放弃游戏", title);
        Assert.Equal("确定要放弃本局游戏吗？", content);
        Assert.Equal(new[] { "确认", "取消" }, buttons);
        Assert.Equal(0, afterCancel);
        Assert.Equal(1, confirmed);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AnInfoPopupAndAPopupWithoutOptionsEachOfferOneClosingButtonAndShowInTurn()
    {
        Boot();
        AddPopupScreen();

        // Two popups are requested back to back, and the second waits until the first closes.
        SystemPopupManager.Instance.ShowInfoPopup("队伍中至少需要一株植物。");
        SystemPopupManager.Instance.ShowPopup("未选择世界。");
        StepUntil(() => Popup != null && PopupButtons().Count == 1);
        string first = Popup.Find("Content").GetComponent<TMP_Text>().text;
        List<string> firstButtons = PopupButtons();
        ClickPopupButton("确认");
        // The wait also needs the content to change, so a first popup still closing is not
        // mistaken for the second.
        StepUntil(() => Popup != null && Popup.Find("Content").GetComponent<TMP_Text>().text != first && PopupButtons().Count == 1);
        string second = Popup.Find("Content").GetComponent<TMP_Text>().text;
        List<string> secondButtons = PopupButtons();
        // A popup shown without options offers only the cancel caption, which closes it.
        ClickPopupButton("取消");
        StepUntil(() => Popup == null);

        Assert.Equal("队伍中至少需要一株植物。", first);
        Assert.Equal(new[] { "确认" }, firstButtons);
        Assert.Equal("未选择世界。", second);
        Assert.Equal(new[] { "取消" }, secondButtons);
        Assert.Empty(Errors);
    }
}
