using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine with its own save folder, and can boot the game as the
/// start example does; below, the set-up that the test files share: managers, prefab assets, screens
/// and the parts they are made of.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "pvz-tests-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> Errors = new List<string>();
    private readonly Action<string, LogType> onLog;
    private GameObject shelf;

    protected GameTest()
    {
        Engine.Reset();
        Engine.SetPersistentDataPath(DataPath);
        onLog = (message, type) => { if (type != LogType.Log && type != LogType.Warning) Errors.Add(message); };
        Engine.LogReceived += onLog;
    }

    public virtual void Dispose()
    {
        Engine.LogReceived -= onLog;
        Engine.Reset();
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
    }

    /// <summary>Boots through BootScene and runs frames until the start scene is announced.</summary>
    protected List<string> Boot(bool enableIntro = false, float lineDuration = 1f)
    {
        var loaded = new List<string>();
        Action<string> onLoaded = loaded.Add;
        EventHandler.AfterSceneLoadEvent += onLoaded;
        BootScene.Load(enableIntro, lineDuration);
        for (int i = 0; i < 3600 && loaded.Count == 0; i++) Engine.Step();
        EventHandler.AfterSceneLoadEvent -= onLoaded;
        return loaded;
    }

    protected static void StepUntil(Func<bool> done, int maxFrames = 600)
    {
        for (int i = 0; i < maxFrames && !done(); i++) Engine.Step();
        Assert.True(done(), "condition not reached in time");
    }

    // ---- managers ----

    /// <summary>An object in the persistent scene (inactive unless asked), so it outlives scene changes.</summary>
    protected static GameObject PersistentObject(string name, bool active = false)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(active);
        SceneManager.MoveGameObjectToScene(go, SceneManager.GetSceneByName(BootScene.SceneName));
        return go;
    }

    /// <summary>A manager in the persistent scene, its fields set before Awake as saved scene data would.</summary>
    protected static T Persistent<T>(string name, Action<T> fields = null) where T : Component =>
        Wake(PersistentObject(name), fields);

    /// <summary>A manager in the active scene (no boot needed), its fields set before Awake as saved scene data would.</summary>
    protected static T AddManager<T>(string name, Action<T> fields = null) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.SetActive(false);
        return Wake(go, fields);
    }

    private static T Wake<T>(GameObject inactive, Action<T> fields) where T : Component
    {
        var component = inactive.AddComponent<T>();
        fields?.Invoke(component);
        inactive.SetActive(true);
        return component;
    }

    /// <summary>The ItemManager in the persistent scene, its database holding the cosmic fragment (the run's currency).</summary>
    protected static ItemManager AddItemManager()
    {
        var fragment = ScriptableObject.CreateInstance<ItemSO>();
        fragment.itemID = Settings.ItemName.cosmicFragmentName;
        fragment.itemName = "宇宙碎片";
        fragment.maxStackCount = 9999;
        var items = ScriptableObject.CreateInstance<ItemDatabaseSO>();
        Engine.SetField(items, "allItems", new List<ItemSO> { fragment });
        return Persistent<ItemManager>("ItemManager", m => Engine.SetField(m, "itemDatabase", items));
    }

    // ---- prefab assets and their parts ----

    /// <summary>
    /// A prefab asset: active itself, as prefab assets are, but kept under an inactive shelf in the
    /// persistent scene so it never runs; its instances wake as soon as they are made, as in Unity.
    /// </summary>
    protected GameObject Template(string name, string layer = null)
    {
        if (shelf == null) shelf = PersistentObject("Prefabs");
        GameObject go = Child(shelf, name);
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    /// <summary>A named UI child of the object.</summary>
    protected static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>A named child of the object holding a T.</summary>
    protected static T Part<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

    /// <summary>A named child of the object holding a text.</summary>
    protected static TextMeshProUGUI Text(GameObject parent, string name) => Part<TextMeshProUGUI>(parent, name);

    // ---- screens ----

    /// <summary>
    /// Registers a screen template (a prefab asset with a Canvas, named after the type) in
    /// BootScene.SceneConfig, as the prefab scene config would, and returns its root. The flags are
    /// the PrefabSceneInfo fields of the same meaning.
    /// </summary>
    protected GameObject AddScreen(PrefabSceneType type, SceneLayer layer = SceneLayer.Menu, SceneOpenMode mode = SceneOpenMode.Additive,
        bool pause = false, bool overlay = true, bool transition = true)
    {
        GameObject prefab = Template(type + "Screen");
        prefab.AddComponent<Canvas>();
        BootScene.SceneConfig.sceneInfos.Add(new PrefabSceneInfo
        {
            sceneName = type.ToString(),
            prefabSceneType = type,
            prefab = prefab,
            layer = layer,
            openMode = mode,
            pauseGameOnOpen = pause,
            isOverlayScene = overlay,
            useTransition = transition,
        });
        return prefab;
    }

    /// <summary>Registers a screen template as AddScreen does, and puts its UI manager on the root.</summary>
    protected T AddScreen<T>(PrefabSceneType type, SceneLayer layer = SceneLayer.Menu, bool pause = false) where T : Component =>
        AddScreen(type, layer, pause: pause).AddComponent<T>();

    /// <summary>The open instance of the screen, or null.</summary>
    protected static GameObject Loaded(PrefabSceneType type) => PrefabTransitionManager.Instance.GetLoadedPrefab(type);

    protected static PointerEventData LeftClick() => new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };

    /// <summary>
    /// The system popup: its manager in the persistent scene, and its screen with a title, a text and
    /// buttons made from a labelled button template.
    /// </summary>
    protected void AddPopupScreen()
    {
        Persistent<SystemPopupManager>("SystemPopupManager");
        var popup = AddScreen<SystemPopupUIManager>(PrefabSceneType.SystemPopup, SceneLayer.Popup);
        GameObject menu = Child(popup.gameObject, "SystemPopupMainMenu");
        Engine.SetField(popup, "systemPopupMainMenu", menu.GetComponent<RectTransform>());
        Engine.SetField(popup, "titleText", Text(menu, "Title"));
        Engine.SetField(popup, "contentText", Text(menu, "Content"));
        Engine.SetField(popup, "buttonParent", Child(menu, "Buttons").transform);
        GameObject button = Template("PopupButton");
        Text(button, "Label");
        Engine.SetField(popup, "defaultButtonPrefab", button.AddComponent<Button>());
    }

    /// <summary>The open popup's window (title, content, buttons), or null.</summary>
    protected static Transform Popup => Loaded(PrefabSceneType.SystemPopup)?.transform.Find("SystemPopupMainMenu");

    protected static void ClickPopupButton(string label) =>
        Popup.Find("Buttons").GetComponentsInChildren<Button>().Single(b => b.GetComponentInChildren<TMP_Text>().text == label).OnPointerClick(LeftClick());

    // ---- the hex map and its islands ----

    protected const string CellScene = "Scene_CellScene";

    /// <summary>The hex map screen: a scroll view of cells, the pigeon, the step counter and the confirm button.</summary>
    protected void AddMapScreen()
    {
        GameObject screen = AddScreen(PrefabSceneType.SceneNavi, SceneLayer.World);
        screen.AddComponent<CanvasGroup>();
        var ui = screen.AddComponent<SceneNaviUIManager>();
        var scroll = Part<ScrollRect>(screen, "Scroll");
        scroll.viewport = Child(scroll.gameObject, "Viewport").GetComponent<RectTransform>();
        scroll.viewport.sizeDelta = new Vector2(1920f, 1080f);
        scroll.content = Child(scroll.viewport.gameObject, "Content").GetComponent<RectTransform>();
        GameObject pigeon = Child(screen, "Pigeon");
        GameObject confirm = Child(screen, "Confirm");
        GameObject cell = Template("NaviCell");
        cell.AddComponent<CanvasGroup>();
        cell.AddComponent<SceneNaviCellUI>();
        GameObject line = Template("NaviLine");
        line.AddComponent<Image>();
        Engine.SetField(ui, "scrollRect", scroll);
        Engine.SetField(ui, "contentContainer", scroll.content);
        Engine.SetField(ui, "cellUIPrefab", cell);
        Engine.SetField(ui, "connectionLinePrefab", line);
        Engine.SetField(ui, "pigeonIcon", pigeon);
        Engine.SetField(ui, "pigeonIconRect", pigeon.GetComponent<RectTransform>());
        Engine.SetField(ui, "confirmButton", confirm.AddComponent<Button>());
        Engine.SetField(ui, "confirmButtonCanvasGroup", confirm.AddComponent<CanvasGroup>());
        Engine.SetField(ui, "TMPText_StepCountNumber", Text(screen, "StepCount"));
    }

    protected GameObject TabButtonPrefab()
    {
        GameObject button = Template("InteractionTab");
        button.AddComponent<CanvasGroup>();
        var tab = button.AddComponent<InteractionTabButton>();
        Engine.SetField(tab, "imagePress", Part<Image>(button, "Press"));
        return button;
    }

    /// <summary>The interaction manager with its tab buttons, and the player that the camera follows.</summary>
    protected PlayerMovement AddInteractionsAndPlayer()
    {
        Persistent<InteractionManager>("InteractionManager", m =>
        {
            Engine.SetField(m, "tabButtonsTransform", PersistentObject("InteractionTabs", active: true).transform);
            Engine.SetField(m, "tabButtonPrefab", TabButtonPrefab());
        });
        var player = Persistent<PlayerMovement>("Player", p =>
        {
            p.gameObject.tag = "Player";
            p.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
        });
        CameraFollowPlayer.Instance.target = player.transform;
        CameraFollowPlayer.Instance.mainCamera = Camera.main;
        return player;
    }

    protected static GameObject NaviExit(GameObject exit)
    {
        exit.AddComponent<BoxCollider2D>().isTrigger = true;
        var point = exit.AddComponent<InteractionPoint>();
        var device = exit.AddComponent<SceneNaviEquipment>();
        var triggered = new UnityEvent();
        Engine.AddPersistentListener(triggered, device, nameof(SceneNaviEquipment.OnInteractionTriggered));
        Engine.SetField(point, "OnInteractionTriggered", triggered);
        return exit;
    }

    protected static SceneNaviCellUI CellUI(int q, int r) =>
        Loaded(PrefabSceneType.SceneNavi).GetComponentsInChildren<SceneNaviCellUI>().Single(c => c.GetCell().q == q && c.GetCell().r == r);

    protected static bool InCellScene(string spawned) => SceneManager.GetActiveScene().name == CellScene && GameObject.Find(spawned) != null;

    /// <summary>Presses F by the island's way out, as the player does to go back to the map.</summary>
    protected static void LeaveIsland()
    {
        Engine.SetKey(KeyCode.F, true);
        Engine.Step();
        Engine.SetKey(KeyCode.F, false);
        Engine.Step();
    }

    protected static bool MapReady() =>
        Loaded(PrefabSceneType.SceneNavi) != null && CellUI(0, 0).GetComponent<CanvasGroup>().interactable;

    protected static Button ConfirmButton => Loaded(PrefabSceneType.SceneNavi).transform.Find("Confirm").GetComponent<Button>();

    /// <summary>From the start island: back to the map, then a click on the cell and on confirm, until its island is ready.</summary>
    protected static void MoveTo(int q, int r)
    {
        LeaveIsland();
        StepUntil(MapReady, 1200);
        var ready = new List<SceneNaviGridCell>();
        SceneNaviEventHandler.OnCellReady += ready.Add;
        CellUI(q, r).OnPointerClick(LeftClick());
        ConfirmButton.onClick.Invoke();
        StepUntil(() => ready.Count == 1, 1800);
        SceneNaviEventHandler.OnCellReady -= ready.Add;
        Engine.Step(30);
    }
}
