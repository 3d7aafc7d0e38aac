/*
 * Builds the persistent first scene in code instead of loading one made in the editor. Load first
 * invokes every static method marked with RuntimeInitializeOnLoadMethod in the assembly that holds
 * TransitionManager. It then creates the shared PrefabSceneConfig, registers Build under SceneName
 * and starts loading that scene asynchronously. Build creates the camera, event, save, time-scale,
 * world-entity and debug-console objects, fills intro and loading text assets, and lays out a
 * canvas hierarchy. It then wires TransitionManager, SceneLayerManager and PrefabTransitionManager
 * to those objects, setting some fields by name through Engine.SetField and the others directly.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 启动场景：以真实的类搭建第一个场景中的对象（转场、界面层级、存档与时间缩放管理器），代替 Unity 编辑器中的场景
/// </summary>
public static class BootScene
{
    /// <summary>
    /// Build is registered under this name, and Load asks SceneManager to load the scene by the
    /// same name.
    /// </summary>
    public const string SceneName = "Scene_Persistent";
    /// <summary>
    /// Handed to TransitionManager.startScene as the scene to go to after the boot scene.
    /// </summary>
    public const string StartScene = "Scene_Home";

    /// <summary>
    /// Each entry becomes one IntroTextData shown for lineDuration seconds, so the defaults give
    /// two entries of one second each.
    /// </summary>
    public static readonly string[] IntroLines =
    {
        "很久很久以前，僵尸来到了草坪。",
        "植物们决定守护家园。",
    };

    /// <summary>The config shared by SceneLayerManager and PrefabTransitionManager.</summary>
    public static PrefabSceneConfig SceneConfig { get; private set; }

    /// <summary>Registers the first scene and loads it, as the engine does when the game starts.</summary>
    public static void Load(bool enableIntro = true, float lineDuration = 1f)
    {
        // The engine runs the [RuntimeInitializeOnLoadMethod] methods before the first scene loads.
        foreach (var type in typeof(TransitionManager).Assembly.GetTypes())
        {
            // Both public and non-public static methods are scanned. Invoke passes no arguments,
            // so a matching method that takes parameters would make Invoke throw.
            foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Passing false means only an attribute declared on the method itself counts.
                if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false)) method.Invoke(null, null);
            }
        }
        // Created before the scene is registered, so Build and anything reading SceneConfig share
        // this one instance.
        SceneConfig = ScriptableObject.CreateInstance<PrefabSceneConfig>();
        // The scene argument is ignored; Build uses the enableIntro and lineDuration values
        // captured from Load.
        Engine.RegisterScene(SceneName, scene => Build(enableIntro, lineDuration));
        SceneManager.LoadSceneAsync(SceneName);
    }

    private static void Build(bool enableIntro, float lineDuration)
    {
        // The MainCamera tag is what Unity's Camera.main looks for.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.orthographic = true;
        // Every scene change puts the camera back at the spawn point and clears the event queue.
        camera.gameObject.AddComponent<CameraFollowPlayer>();
        new GameObject("EventQueueManager").AddComponent<EventQueueManager>();
        // Kept in a variable so it can be handed to TransitionManager.mainEventSystem below.
        var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();

        new GameObject("SaveSystem").AddComponent<SaveSystem>();
        new GameObject("TimeScaleManager").AddComponent<TimeScaleManager>();
        // SceneLayerManager restarts the world's entities whenever the last screen closes.
        new GameObject("WorldEntityManager").AddComponent<WorldEntityManager_G>();
        // The game's debug console lives for the whole session; managers register their commands in it.
        var console = new GameObject("DebugConsole");
        console.AddComponent<DebugConsole>();
        console.AddComponent<DebugConsoleUI>();

        var introTexts = ScriptableObject.CreateInstance<IntroTextCollection>();
        foreach (string line in IntroLines)
        {
            // Every intro line gets the same display duration.
            introTexts.introTexts.Add(new IntroTextData { text = line, displayDuration = lineDuration });
        }
        var loadingTexts = ScriptableObject.CreateInstance<LoadingTexts>();
        loadingTexts.loadingTexts = new List<LoadingTexts.LoadingText>
        {
            new LoadingTexts.LoadingText { title = "加载中", description = "向日葵正在收集阳光……" },
        };

        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        var introPanel = Child(canvas.gameObject, "IntroPanel");
        var introText = Child(introPanel, "IntroText");
        // LoadingFade holds the slider and loading texts as children, so the fade CanvasGroup on
        // it also affects them.
        var fade = Child(canvas.gameObject, "LoadingFade");

        var transition = new GameObject("TransitionManager").AddComponent<TransitionManager>();
        // The field names are passed as strings, so they must match TransitionManager's field
        // names exactly.
        Engine.SetField(transition, "enableIntroSequence", enableIntro);
        Engine.SetField(transition, "introTextCollection", introTexts);
        Engine.SetField(transition, "introPanel", introPanel);
        Engine.SetField(transition, "introPanelCanvasGroup", introPanel.AddComponent<CanvasGroup>());
        Engine.SetField(transition, "introText", introText.AddComponent<TextMeshProUGUI>());
        Engine.SetField(transition, "introTextCanvasGroup", introText.AddComponent<CanvasGroup>());
        Engine.SetField(transition, "loadingTexts", loadingTexts);
        Engine.SetField(transition, "fadeCanvasGroup", fade.AddComponent<CanvasGroup>());
        // These public members are assigned directly rather than through Engine.SetField.
        transition.startScene = StartScene;
        transition.mainCamera = camera;
        transition.mainEventSystem = eventSystem;
        transition.loadingSlider = Child(fade, "LoadingSlider").AddComponent<Slider>();
        transition.loadingText_Title = Child(fade, "LoadingTitle").AddComponent<TextMeshProUGUI>();
        transition.loadingText_description = Child(fade, "LoadingDescription").AddComponent<TextMeshProUGUI>();

        var layers = new GameObject("SceneLayerManager").AddComponent<SceneLayerManager>();
        // Both layer managers receive the same SceneConfig instance.
        layers.sceneConfig = SceneConfig;
        var prefabFade = Child(canvas.gameObject, "PrefabFade");
        // The manager finds the shatter effect of battle transitions beside it when it wakes.
        var prefabsObject = new GameObject("PrefabTransitionManager");
        // Order matters: AddComponent on an active object runs Awake at once, so the effect must
        // already be attached when PrefabTransitionManager is added.
        prefabsObject.AddComponent<ScreenShatterEffect>();
        var prefabs = prefabsObject.AddComponent<PrefabTransitionManager>();
        prefabs.sceneConfig = SceneConfig;
        Engine.SetField(prefabs, "prefabFadeCanvasGroup", prefabFade.AddComponent<CanvasGroup>());
        // PrefabFade gets its own Canvas nested inside the main canvas.
        Engine.SetField(prefabs, "prefabFadeCanvas", prefabFade.AddComponent<Canvas>());
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        // Passing false keeps the child's local transform at its defaults relative to the parent.
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
