/*
 * Describes one debug command: its name, its description and the reflected method to call, with
 * TargetInstance as the object it runs on (null by default). A null description is stored as an
 * empty string, so ToString prints "Name - ".
 */
using System;
using System.Reflection;

public class CommandInfo
{
    public string Name;
    public string Description;
    public MethodInfo Method;
    public object TargetInstance;

    public Type DeclaringType => Method?.DeclaringType;

    public CommandInfo(string name, MethodInfo method, object targetInstance = null, string description = null)
    {
        Name = name;
        Method = method;
        TargetInstance = targetInstance;
        Description = description ?? "";
    }

    public override string ToString()
    {
        return $"{Name} - {Description}";
    }
}
