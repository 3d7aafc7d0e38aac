/*
 * Drives the boot sequence frame by frame with Engine.Step and checks what the player sees and
 * which scenes load. A line counts as shown once the IntroText CanvasGroup alpha passes 0.99. Each
 * scene load is taken from EventHandler.AfterSceneLoadEvent. Skipping is tested with a simulated
 * double click, and the boot without the intro with a probe component that logs the scene
 * lifecycle calls it gets.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The boot plays the intro lines, then loads the start scene.</summary>
public class BootTests : GameTest
{
    /// <summary>
    /// Looked up again on each use, so it follows whichever IntroText exists at that moment; with
    /// none it throws, which is why the frame loop checks with a null-safe Find first.
    /// </summary>
    private static TMP_Text IntroText => GameObject.Find("IntroText").GetComponent<TMP_Text>();

    [Fact]
    public void IntroLinesFadeInOrderThenTheStartSceneLoadsOnce()
    {
        var loaded = new List<string>();
        EventHandler.AfterSceneLoadEvent += loaded.Add;
        BootScene.Load(enableIntro: true);

        var shown = new List<string>();
        float peak = 0f;
        // Runs at most 1200 frames and stops at the first scene load, so a stalled intro fails the
        // asserts instead of looping forever.
        for (int i = 0; i < 1200 && loaded.Count == 0; i++)
        {
            Engine.Step();
            var group = GameObject.Find("IntroText")?.GetComponent<CanvasGroup>();
            if (group == null) continue;
            peak = Mathf.Max(peak, group.alpha);
            // A line is recorded only at full alpha and only when it differs from the last one
            // recorded, so a line held visible for many frames is listed once.
            if (group.alpha > 0.99f && (shown.Count == 0 || shown[^1] != IntroText.text)) shown.Add(IntroText.text);
        }
        // Extra frames after the load, so that a second load would also appear in loaded and fail
        // the single-entry check.
        Engine.Step(60);
        EventHandler.AfterSceneLoadEvent -= loaded.Add;

        Assert.Equal(BootScene.IntroLines, shown);
        Assert.Equal(new[] { BootScene.StartScene }, loaded);
        Assert.Equal(BootScene.StartScene, SceneManager.GetActiveScene().name);
        Assert.True(SceneManager.GetActiveScene().isLoaded);
        Assert.False(GameObject.Find("IntroPanel") != null, "the intro panel is hidden after the intro");
        Assert.Empty(Errors);
    }

    [Fact]
    public void ADoubleClickSkipsTheCurrentLine()
    {
        BootScene.Load(enableIntro: true, lineDuration: 30f);
        StepUntil(() => GameObject.Find("IntroText") != null && IntroText.text == BootScene.IntroLines[0]);
        Engine.Step(90);

        DoubleClick();

        // Without the skip the first line would stay for 30 seconds.
        StepUntil(() => IntroText.text == BootScene.IntroLines[1], 120);
    }

    [Fact]
    public void ADoubleClickDuringAFadeOutStillShowsTheNextLine()
    {
        BootScene.Load(enableIntro: true, lineDuration: 1f);
        StepUntil(() => GameObject.Find("IntroText") != null && IntroText.text == BootScene.IntroLines[0]);
        // Fade-in and display take a second each; half a second later the line is fading out.
        Engine.RunSeconds(2.5f);
        DoubleClick();

        // This passes only once the second line is fully faded in, so a skip that left the text
        // faded out would run out the 300 frames.
        StepUntil(() => IntroText.text == BootScene.IntroLines[1] && IntroText.GetComponent<CanvasGroup>().alpha > 0.99f, 300);
    }

    private static void DoubleClick()
    {
        // Press, release, press, release, each state held for 3 frames, 12 frames in all.
        foreach (bool down in new[] { true, false, true, false })
        {
            Engine.SetMouseButton(0, down);
            Engine.Step(3);
        }
    }

    [Fact]
    public void WithTheIntroOffTheStartSceneLoadsStraightAwayAndGetsItsLoadedAndReadyPhases()
    {
        var phases = new List<string>();
        // The builder adds the probe when the start scene loads, and the probe writes into the
        // test's own phases list.
        Engine.RegisterScene(BootScene.StartScene, scene => new GameObject("Panel").AddComponent<LifecycleProbe>().Phases = phases);
        List<string> loaded = Boot(enableIntro: false);

        Assert.Equal(new[] { BootScene.StartScene }, loaded);
        // Under 10 frames shows that the load did not wait for any intro timing.
        Assert.True(Time.frameCount < 10);
        Assert.Equal(BootScene.StartScene, SceneManager.GetActiveScene().name);
        Assert.Equal(new[] { "Loaded", "Ready" }, phases);
    }

    /// <summary>
    /// Records each ISceneLifecycle call by name; Phases must be assigned before the first call
    /// arrives.
    /// </summary>
    private class LifecycleProbe : MonoBehaviour, ISceneLifecycle
    {
        public List<string> Phases;
        public void OnSceneLoaded() => Phases.Add("Loaded");
        public void OnSceneReady() => Phases.Add("Ready");
        public void OnSceneUnloading() => Phases.Add("Unloading");
        public void OnSceneResumed() => Phases.Add("Resumed");
        public void OnScenePaused() => Phases.Add("Paused");
    }
}
