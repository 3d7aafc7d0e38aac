/*
 * Drives the in-game debug console end to end: each test boots the game, opens the console with a
 * simulated click, types command lines into its GUI, then checks the console's output lines, the
 * objects the commands create and the errors that GameTest collects. Sun commands need a
 * SunManager fed by a PoolManager and a PoolInitializer, which AddSunManager builds from in-memory
 * assets before any command is typed.
 */
using System.Collections.Generic;
using System.Linq;
using ObjectPoolSystem;
using UnityEngine;
using Xunit;

/// <summary>A command typed into the debug console runs and its output is logged.</summary>
public class ConsoleTests : GameTest
{
    /// <summary>
    /// xUnit makes a new instance for each Fact, so every test starts with a freshly booted game
    /// and the console already open.
    /// </summary>
    public ConsoleTests()
    {
        // The boot scene holds the game's console.
        Boot();
        Engine.Step(30);
        // A click on the "cheat mode" button at the bottom left (30..250, 960..1030 from the top) opens the console.
        Engine.SetMousePosition(new Vector3(140f, Screen.height - 995f, 0f));
        // Press and release happen on separate frames, so the GUI sees a button-down and then a
        // button-up.
        Engine.SetMouseButton(0, true);
        Engine.Step();
        Engine.SetMouseButton(0, false);
        Engine.Step();
    }

    /// <summary>
    /// Rebuilt on each read; Output[^1] is the newest line and Output[^2] the one before it.
    /// </summary>
    private static List<string> Output => DebugConsole.Instance.GetOutputLines().ToList();

    /// <summary>Clicks the console's input field, types the line and presses 执行, or Return.</summary>
    private static void Type(string line, bool pressReturn = false)
    {
        Engine.ClickGuiControl("调试输入");
        Engine.TypeGuiText(line);
        Engine.Step();
        if (!pressReturn)
        {
            Engine.ClickGuiControl("执行");
            Engine.Step();
            return;
        }
        Engine.SetKey(KeyCode.Return, true);
        Engine.Step();
        // Return must be consumed by the console's GUI code in that frame; if the event is left
        // unused, the key did not submit the line.
        Assert.Equal(EventType.Used, Event.current.type);
        Engine.SetKey(KeyCode.Return, false);
        Engine.Step();
    }

    /// <summary>The sun manager with one sun kind and its pool.</summary>
    private static SunConfigSO AddSunManager(PoolConfig poolConfig = null)
    {
        // The template stays inactive, so its own Sun never runs and only pooled copies act.
        var template = new GameObject("Sun");
        template.SetActive(false);
        template.AddComponent<Sun>();
        var config = ScriptableObject.CreateInstance<SunConfigSO>();
        config.sunName = "Sun";
        config.poolName = "Pool_Sun";
        var pools = ScriptableObject.CreateInstance<PoolConfigurationAsset>();
        // With no PoolConfig given, the pool uses a default one; the capacity test passes
        // maxCapacity = 1.
        pools.poolConfigs.Add(new PoolConfigurationAsset.PoolConfigData { poolName = config.poolName, prefab = template, config = poolConfig ?? new PoolConfig() });
        var database = ScriptableObject.CreateInstance<SunDatabaseSO>();
        database.suns.Add(config);
        AddManager<PoolManager>("PoolManager");
        // AddManager applies this before activation, so PoolInitializer already holds the pool
        // asset when it wakes.
        AddManager<PoolInitializer>("PoolInitializer", p => Engine.SetField(p, "configAssets", new List<PoolConfigurationAsset> { pools }));
        AddManager<SunManager>("SunManager", m => m.sunDatabase = database);
        return config;
    }

    [Fact]
    public void SunSpawnCommandSpawnsASunAndLogsIt()
    {
        SunConfigSO config = AddSunManager();

        Type("sun/spawn Normal 1 2 0");
        Engine.Step(60);

        // FindObjectsOfType skips inactive objects, so the inactive template is not counted and
        // Single sees only the spawned sun.
        Sun sun = UnityEngine.Object.FindObjectsOfType<Sun>().Single();
        Assert.True(sun.gameObject.activeInHierarchy);
        Assert.Same(config, sun.Config);
        Assert.Equal(2f, sun.transform.position.y, 3);
        Assert.Equal(1f, sun.transform.localScale.x, 3);
        // The console first echoes the typed line after "> ", then adds the command's reply.
        Assert.Equal("> sun/spawn Normal 1 2 0", Output[^2]);
        Assert.Contains("生成 Normal 类型的阳光", Output[^1]);
        Assert.Empty(Errors);
    }

    [Fact]
    public void APoolAtItsCapacityGivesNoFurtherSun()
    {
        AddSunManager(new PoolConfig { maxCapacity = 1 });

        Type("sun/spawn Normal 1 2 0");
        // With a capacity of 1, the second spawn finds the pool full.
        Type("sun/spawn Normal 3 2 0");
        Engine.Step(60);

        Assert.Single(UnityEngine.Object.FindObjectsOfType<Sun>());
        // Errors holds every log entry that is neither Log nor Warning, so the failed pool request
        // must have been logged at error level.
        Assert.Contains(Errors, e => e.Contains("无法从对象池 Pool_Sun 获取阳光对象"));
    }

    [Fact]
    public void CommandsRegisteredByAManagerAndByAttributeBothRun()
    {
        AddManager<TextExplanationManager>("TextExplanationManager", m => m.explanationConfig = ScriptableObject.CreateInstance<TextExplanationConfigSO>());

        Type("explain/add 坚果墙 挡住僵尸的墙");
        // This line is submitted with Return, so both ways of sending a line are covered.
        Type("explain/get 坚果墙", pressReturn: true);

        Assert.Equal("坚果墙 -> 挡住僵尸的墙", Output[^1]);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AnUnknownCommandOrBadArgumentsAreAnsweredAndNothingRuns()
    {
        // No managers exist in this test, yet an unknown name is still answered.
        Type("sun/explode");
        Assert.Contains("未知命令: sun/explode", Output[^1]);

        // The command is known, but with no SunManager present it only reports that it cannot run.
        Type("sun/spawn Normal 0 0 0");
        Assert.Contains("无法执行", Output[^1]);

        AddManager<SunManager>("SunManager");
        // "left" cannot be parsed as the x coordinate, so the parameter error comes first and the
        // usage line follows it.
        Type("sun/spawn Normal left 0 0");
        Assert.Contains("参数错误", Output[^2]);
        Assert.Equal("在指定位置生成阳光。用法: sun/spawn <SunType> <x> <y> <z>", Output[^1]);
        Assert.Empty(Errors);
    }
}
