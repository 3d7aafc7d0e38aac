using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 启动示例：扮演引擎的角色，搭建第一个场景并运行帧循环，直到起始场景加载并激活，再运行若干帧后退出
/// 用法：dotnet run --project host -- [额外帧数] [存档目录]
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        int extraFrames = args.Length > 0 ? int.Parse(args[0]) : 60;
        string dataPath = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "pvz-roguelike-host");
        Engine.SetPersistentDataPath(dataPath);

        bool started = false;
        EventHandler.AfterSceneLoadEvent += name => started |= name == BootScene.StartScene;
        BootScene.Load();

        // The intro lasts a few seconds of unscaled time; a minute of frames is plenty.
        for (int frame = 0; frame < 60 * 60 && !started; frame++)
        {
            Engine.Step();
        }
        if (!started || SceneManager.GetActiveScene().name != BootScene.StartScene)
        {
            Console.WriteLine($"Boot failed: the start scene {BootScene.StartScene} is not loaded and active.");
            return 1;
        }

        Console.WriteLine($"Started: {BootScene.StartScene} is loaded and active after {Time.frameCount} frames.");
        Engine.Step(extraFrames);
        Engine.Quit();
        return 0;
    }
}
