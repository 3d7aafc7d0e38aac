/*
 * Marks a method as a debug command, at most once per method, with an optional name and
 * description that both default to null.
 */
using System;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class DebugCommandAttribute : Attribute
{
    public string Name { get; }
    public string Description { get; }

    public DebugCommandAttribute(string name = null, string description = null)
    {
        Name = name;
        Description = description;
    }
}
