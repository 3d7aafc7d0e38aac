/*
 * Checks how the layer manager opens, orders, pauses, queues and closes prefab screens. Screens
 * are set up with AddScreen and opened by type or by name. The tests wait for IsSceneActive, step
 * the engine further so fades can finish, and then check the instances, the top scene,
 * Time.timeScale and the logged errors. Other tests drive screens through a PrefabTransition, a
 * SceneUIHelper button and the dim mask. The last test loads a whole scene through a Transition
 * behind the loading screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Screens ("prefab scenes") open on their layer, pause the game, close and go back.</summary>
public class ScreenTests : GameTest
{
    /// <summary>
    /// Reads the singleton on every access, so it follows the instance made by the constructor's
    /// Boot.
    /// </summary>
    private static SceneLayerManager Layers => SceneLayerManager.Instance;

    public ScreenTests()
    {
        // xUnit builds a new class instance for each test, so each test starts from its own fresh
        // boot.
        Boot();
    }

    /// <summary>
    /// Unity names an instantiated prefab with "(Clone)", so this finds the live screen; it returns
    /// null once the screen is destroyed.
    /// </summary>
    private static GameObject Instance(PrefabSceneType type) => GameObject.Find(type + "Screen(Clone)");

    [Fact]
    public void OpeningAScreenInstantiatesItOnItsLayerAndPausesUntilItCloses()
    {
        AddScreen(PrefabSceneType.MainMenu, SceneLayer.Menu, SceneOpenMode.Additive, pause: false);
        AddScreen(PrefabSceneType.Settings, SceneLayer.Popup, SceneOpenMode.Additive, pause: true);
        var loaded = new List<PrefabSceneType>();
        EventHandler.AfterPrefabLoadEvent += loaded.Add;

        // Settings opens before MainMenu, yet it sits on the higher Popup layer, so it stays on
        // top while the load events follow open order.
        Layers.OpenScene(PrefabSceneType.Settings);
        StepUntil(() => Layers.IsSceneActive("Settings"));
        Layers.OpenScene(PrefabSceneType.MainMenu);
        StepUntil(() => Layers.IsSceneActive("MainMenu"));
        Engine.Step(30);
        EventHandler.AfterPrefabLoadEvent -= loaded.Add;

        Assert.Equal(new[] { PrefabSceneType.Settings, PrefabSceneType.MainMenu }, loaded);
        Assert.Equal("Settings", Layers.GetTopScene());
        Assert.True(Instance(PrefabSceneType.Settings).GetComponent<Canvas>().sortingOrder
            > Instance(PrefabSceneType.MainMenu).GetComponent<Canvas>().sortingOrder);
        Assert.Equal(0f, Time.timeScale);

        Layers.CloseScene(PrefabSceneType.Settings);
        StepUntil(() => !Layers.IsSceneActive("Settings"));
        Engine.Step(30);

        Assert.Null(Instance(PrefabSceneType.Settings));
        Assert.Equal("MainMenu", Layers.GetTopScene());
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Errors);
    }

    [Fact]
    public void GoBackClosesTheTopStackedScreen()
    {
        // Both screens use Stack mode on the same Menu layer, which is what GoBack pops.
        AddScreen(PrefabSceneType.MainMenu, SceneLayer.Menu, SceneOpenMode.Stack, pause: false);
        AddScreen(PrefabSceneType.Settings, SceneLayer.Menu, SceneOpenMode.Stack, pause: false);
        Layers.OpenScene(PrefabSceneType.MainMenu);
        StepUntil(() => Layers.IsSceneActive("MainMenu"));
        Layers.OpenScene(PrefabSceneType.Settings);
        StepUntil(() => Layers.IsSceneActive("Settings"));

        Layers.GoBack();
        StepUntil(() => !Layers.IsSceneActive("Settings"));

        Assert.Equal("MainMenu", Layers.GetTopScene());
        Assert.NotNull(Instance(PrefabSceneType.MainMenu));
    }

    [Fact]
    public void AnUnknownSceneLogsAnErrorAndOpensNothing()
    {
        // The string overload with a name that has no scene info logs the error and leaves the top
        // scene empty.
        Layers.OpenScene("NoSuchScreen");
        Engine.Step(10);

        Assert.Contains("Scene info not found: NoSuchScreen", Errors);
        Assert.True(string.IsNullOrEmpty(Layers.GetTopScene()));
    }

    [Fact]
    public void ASecondOpenWhileTheFirstIsBusyIsQueuedUntilItCloses()
    {
        AddScreen(PrefabSceneType.Settings, SceneLayer.Popup, SceneOpenMode.Additive, pause: false);
        int opened = 0;
        Layers.OpenScene(PrefabSceneType.Settings, () => opened++);
        Layers.OpenScene(PrefabSceneType.Settings, () => opened++);
        StepUntil(() => Layers.IsSceneActive("Settings"));
        Engine.Step(30);
        Assert.Equal(1, opened);

        Layers.CloseScene(PrefabSceneType.Settings);
        // Closing the screen lets the held open run, which reopens Settings and calls the second
        // callback.
        StepUntil(() => opened == 2);
        Engine.Step(30);

        Assert.True(Layers.IsSceneActive("Settings"));
        Assert.NotNull(Instance(PrefabSceneType.Settings));
    }

    [Fact]
    public void ADimmingScreenOpenedWhileTheMaskFadesOutKeepsTheMask()
    {
        // The mask starts inactive and is put into the private field, so the test can read its
        // alpha directly.
        var mask = new GameObject("DimBackground").AddComponent<CanvasGroup>();
        mask.gameObject.SetActive(false);
        Engine.SetField(Layers, "dimBackgroundCanvasGroup", mask);
        AddScreen(PrefabSceneType.Settings, SceneLayer.Popup, SceneOpenMode.Additive, pause: false);
        AddScreen(PrefabSceneType.MainMenu, SceneLayer.Popup, SceneOpenMode.Additive, pause: false, transition: false);
        // Turns on dimming for all screens set up above, including MainMenu, which opens without a
        // transition.
        BootScene.SceneConfig.sceneInfos.ForEach(info => info.dimBackground = true);
        Layers.OpenScene(PrefabSceneType.Settings);
        // Waits until the mask has faded in past 0.49, close to its full 0.5.
        StepUntil(() => Layers.IsSceneActive("Settings") && mask.alpha > 0.49f);

        Layers.CloseScene(PrefabSceneType.Settings);
        StepUntil(() => !Layers.IsSceneActive("Settings"));
        // Opened right after Settings closes, while the mask may still be fading out, so the mask
        // must end shown at 0.5.
        Layers.OpenScene(PrefabSceneType.MainMenu);
        Engine.Step(60);

        Assert.True(Layers.IsSceneActive("MainMenu"));
        Assert.True(mask.gameObject.activeSelf);
        Assert.Equal(0.5f, mask.alpha);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AFadingScreenOpenedWithABlackScreenOverrideShowsFully()
    {
        AddScreen(PrefabSceneType.Settings, SceneLayer.Popup, SceneOpenMode.Additive, pause: false);
        var button = new GameObject("SettingsButton").AddComponent<PrefabTransition>();
        button.targetPrefabType = PrefabSceneType.Settings;
        button.useTransitionOverride = true;

        button.Invoke();
        StepUntil(() => Layers.IsSceneActive("Settings"));
        Engine.Step(60);

        CanvasGroup group = Instance(PrefabSceneType.Settings).GetComponent<CanvasGroup>();
        // A screen with no CanvasGroup passes; otherwise its alpha must be fully 1.
        Assert.True(group == null || group.alpha == 1f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AButtonWithASceneUIHelperTogglesItsScreen()
    {
        AddScreen(PrefabSceneType.Settings, SceneLayer.Popup, SceneOpenMode.Additive, pause: false);
        var button = new GameObject("SettingsButton");
        // Components are added while the object is inactive, so the helper's setup waits until
        // activation, when its target and operation are already set.
        button.SetActive(false);
        button.AddComponent<Button>();
        var helper = button.AddComponent<SceneUIHelper>();
        helper.targetPrefabType = PrefabSceneType.Settings;
        helper.operation = SceneUIHelper.SceneOperation.Toggle;
        button.SetActive(true);

        // The first click opens Settings and the second closes it, as Toggle does.
        ExecuteEvents.Execute(button, LeftClick(), ExecuteEvents.pointerClickHandler);
        StepUntil(() => Layers.IsSceneActive("Settings"));
        ExecuteEvents.Execute(button, LeftClick(), ExecuteEvents.pointerClickHandler);
        StepUntil(() => !Layers.IsSceneActive("Settings"));

        Assert.Null(Instance(PrefabSceneType.Settings));
    }

    [Fact]
    public void ATransitionLoadsItsTargetSceneBehindTheLoadingScreen()
    {
        // Loading Scene_Level creates an object named Lawn, which proves the scene's content was
        // built.
        Engine.RegisterScene("Scene_Level", scene => new GameObject("Lawn"));
        var loaded = new List<string>();
        EventHandler.AfterSceneLoadEvent += loaded.Add;

        var door = new GameObject("Door").AddComponent<Transition>();
        door.targetScene = "Scene_Level";
        door.translateToTargetScene();
        StepUntil(() => loaded.Count > 0);
        Engine.Step(60);
        EventHandler.AfterSceneLoadEvent -= loaded.Add;

        Assert.Equal(new[] { "Scene_Level" }, loaded);
        Assert.Equal("Scene_Level", SceneManager.GetActiveScene().name);
        // The start scene must be unloaded, the loading fade gone and time running once the
        // transition ends.
        Assert.False(SceneManager.GetSceneByName(BootScene.StartScene).isLoaded);
        Assert.NotNull(GameObject.Find("Lawn"));
        Assert.Null(GameObject.Find("LoadingFade"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Empty(Errors);
    }
}
