/*
 * Keeps a case-insensitive table of console commands, filled at Awake by scanning this assembly
 * for methods marked [DebugCommand] and by RegisterCommand delegates. It also keeps a list of
 * output lines that a UI reads. ExecuteCommandString splits the input on whitespace and treats the
 * first word as the command name. It finds a target object for instance methods, converts the
 * remaining words to parameter values, invokes the method by reflection and logs any non-null
 * return value. Lookup, target and argument problems are written to the output instead of thrown.
 * Exceptions from the command itself reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>
/// 调试控制台
/// 管理命令注册、命令行解析执行与输出缓冲，界面由DebugConsoleUI绘制
/// </summary>
public class DebugConsole : Singleton<DebugConsole>
{
    /// <summary>
    /// Command names are matched ignoring case; a later registration under the same name replaces
    /// the earlier one.
    /// </summary>
    private readonly Dictionary<string, CommandInfo> commands = new Dictionary<string, CommandInfo>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Lines build up until ClearOutput is called. Log stores a null message as an empty string.
    /// </summary>
    private readonly List<string> outputLines = new List<string>();

    protected override void Awake()
    {
        base.Awake();
        // A destroyed duplicate must not scan.
        if (GetInstance() != this) return;

        ScanAndRegisterAllCommands();
    }

    /// <summary>
    /// 输出一行到控制台
    /// </summary>
    public void Log(string message)
    {
        outputLines.Add(message ?? "");
    }

    public IEnumerable<string> GetOutputLines() => outputLines;

    public void ClearOutput()
    {
        outputLines.Clear();
    }

    /// <summary>
    /// 手动注册命令，执行时把命令名之后的参数原样交给handler
    /// </summary>
    public void RegisterCommand(string name, Action<string[]> handler, string description)
    {
        if (string.IsNullOrWhiteSpace(name) || handler == null) return;
        // Stores the delegate's method and target, so the command runs through the same reflection
        // path as scanned ones. The single string[] parameter of Action<string[]> receives the raw
        // arguments in TryBuildArguments.
        commands[name.Trim()] = new CommandInfo(name.Trim(), handler.Method, handler.Target, description);
    }

    public IEnumerable<CommandInfo> GetAllCommands()
    {
        // Sorted by name, ignoring case, for listing.
        return commands.Values.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// 扫描游戏程序集中所有带[DebugCommand]的方法并注册
    /// </summary>
    public void ScanAndRegisterAllCommands()
    {
        Type[] types;
        try
        {
            types = typeof(DebugConsole).Assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            // If some types fail to load, the types that did load are still scanned.
            types = e.Types.Where(t => t != null).ToArray();
        }

        // DeclaredOnly registers an inherited method once, while scanning its declaring type,
        // rather than again for each derived type.
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static |
                                   BindingFlags.Instance | BindingFlags.DeclaredOnly;
        foreach (Type type in types)
        {
            // Methods on open generic types cannot be invoked, so those types are skipped, as are
            // generic method definitions below.
            if (type.ContainsGenericParameters) continue;

            foreach (MethodInfo method in type.GetMethods(flags))
            {
                var attr = method.GetCustomAttribute<DebugCommandAttribute>();
                if (attr == null || method.IsGenericMethodDefinition) continue;

                // An empty or whitespace attribute Name falls back to the method name. The stored
                // target stays null for now.
                string name = string.IsNullOrWhiteSpace(attr.Name) ? method.Name : attr.Name.Trim();
                // Instance targets are looked up when the command runs, since the objects come and
                // go with scenes.
                commands[name] = new CommandInfo(name, method, null, attr.Description);
            }
        }
    }

    /// <summary>
    /// 解析并执行一行命令，命令的输出写入控制台
    /// </summary>
    public void ExecuteCommandString(string input)
    {
        List<string> tokens = Tokenize(input);
        // Empty or whitespace-only input does nothing.
        if (tokens.Count == 0) return;

        string name = tokens[0];
        string[] args = tokens.Skip(1).ToArray();

        // The lookup ignores case, so HELP and help find the same command.
        if (!commands.TryGetValue(name, out CommandInfo command))
        {
            Log($"<color=#FF5555>未知命令: {name}</color>（点击“帮助”查看所有命令）");
            return;
        }

        MethodInfo method = command.Method;
        object target = null;
        // Static methods run without a target.
        if (!method.IsStatic)
        {
            target = ResolveTarget(command);
            if (target == null)
            {
                Log($"<color=#FF5555>命令 {command.Name} 无法执行: 场景中没有 {method.DeclaringType.Name} 实例</color>");
                return;
            }
        }

        if (!TryBuildArguments(method, args, out object[] values, out string error))
        {
            Log($"<color=#FF5555>{error}</color>");
            // On an argument error, the command's description, if it has one, is logged after the
            // error as usage help.
            if (!string.IsNullOrEmpty(command.Description)) Log(command.Description);
            return;
        }

        object result;
        try
        {
            result = method.Invoke(target, values);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            // The command's own exception is rethrown so the UI reports its real message.
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            // The language cannot tell that Throw() never returns, so this throw ends the block
            // and keeps result assigned on every path.
            throw;
        }

        // Void methods and null results log nothing. Any other result is logged through ToString.
        if (method.ReturnType != typeof(void) && result != null)
        {
            Log(result.ToString());
        }
    }

    /// <summary>
    /// Splits on whitespace.
    /// </summary>
    private static List<string> Tokenize(string input)
    {
        // Null input becomes empty. A null separator array splits on any whitespace and empty
        // entries are dropped, so quotes do not group words: say "a b" gives the tokens say, "a
        // and b".
        return (input ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    private static object ResolveTarget(CommandInfo command)
    {
        Type type = command.Method.DeclaringType;

        // A destroyed Unity object compares equal to null through its overloaded operator.
        if (command.TargetInstance is UnityEngine.Object unityTarget)
        {
            // A cached or registered target is reused while it is alive. A destroyed Unity object
            // falls through to a fresh scene search.
            if (unityTarget != null) return unityTarget;
        }
        else if (command.TargetInstance != null)
        {
            return command.TargetInstance;
        }

        object found = null;
        // Only MonoBehaviour types can be found. For any other type, found stays null and the
        // command reports that there is no instance.
        if (typeof(MonoBehaviour).IsAssignableFrom(type))
        {
            // FindObjectsOfType skips inactive objects, so a command on a disabled object reports
            // that there is no instance.
            found = FindObjectsOfType<MonoBehaviour>().FirstOrDefault(type.IsInstanceOfType);
        }

        // The result is cached on the CommandInfo even when it is null, so a later call searches
        // again only when the cached object is null or destroyed.
        command.TargetInstance = found;
        return found;
    }

    /// <summary>
    /// Converts the string arguments to the method's parameter types. A lone string[] parameter
    /// takes the arguments as they are; surplus words go into a last string parameter.
    /// </summary>
    private static bool TryBuildArguments(MethodInfo method, string[] args, out object[] values, out string error)
    {
        ParameterInfo[] parameters = method.GetParameters();
        values = new object[parameters.Length];
        error = null;

        // A lone string[] parameter receives all the arguments, even when there are none.
        if (parameters.Length == 1 && parameters[0].ParameterType == typeof(string[]))
        {
            values[0] = args;
            return true;
        }

        if (args.Length > parameters.Length)
        {
            // Surplus words are joined with single spaces into the last string parameter. For
            // (float x, string msg) and the input 2 hello big world, the arguments become 2 and
            // "hello big world".
            if (parameters.Length > 0 && parameters[parameters.Length - 1].ParameterType == typeof(string))
            {
                int last = parameters.Length - 1;
                args = args.Take(last).Append(string.Join(" ", args.Skip(last))).ToArray();
            }
            else
            {
                error = $"参数过多: 需要 {parameters.Length} 个，收到 {args.Length} 个";
                return false;
            }
        }

        for (int i = 0; i < parameters.Length; i++)
        {
            ParameterInfo p = parameters[i];
            // No default values are applied, so a two-parameter method called with one word
            // reports the second parameter as missing.
            if (i >= args.Length)
            {
                error = $"参数不足: 缺少参数 {p.Name} ({p.ParameterType.Name})";
                return false;
            }

            if (!TryParseValue(args[i], p.ParameterType, out values[i]))
            {
                error = $"参数错误: \"{args[i]}\" 无法转换为 {p.ParameterType.Name} ({p.Name})";
                return false;
            }
        }
        return true;
    }

    private static bool TryParseValue(string text, Type type, out object value)
    {
        value = null;
        // Only string and float parameters can be converted, and any other parameter type fails
        // with an argument error.
        if (type == typeof(string))
        {
            value = text;
            return true;
        }
        // Uses the invariant culture, so 1.5 parses and 1,5 fails whatever the system locale.
        if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
        {
            value = f;
            return true;
        }
        return false;
    }
}
