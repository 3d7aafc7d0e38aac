using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine with its own save folder, and can boot the game as the
/// start example does.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "pvz-tests-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> Errors = new List<string>();
    private readonly Action<string, LogType> onLog;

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
}
