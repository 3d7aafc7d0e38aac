/*
 * Singleton that owns Time.timeScale. It keeps one scale per id and rewrites the global value from
 * their product on every add and every successful remove.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 时间缩放管理器：按 id 叠加时间缩放修饰，Time.timeScale 为所有修饰的乘积，无修饰时为 1
/// </summary>
public class TimeScaleManager : Singleton<TimeScaleManager>
{
    private readonly Dictionary<string, float> modifiers = new Dictionary<string, float>();

    public void AddModifier(string id, float scale)
    {
        // Re-adding an id replaces its scale instead of stacking; pause 0 and slow 0.5 give 0
        // until pause is removed, then 0.5.
        modifiers[id] = scale;
        Apply();
    }

    public void RemoveModifier(string id)
    {
        if (modifiers.Remove(id)) Apply();
    }

    public bool HasModifier(string id)
    {
        return modifiers.ContainsKey(id);
    }

    private void Apply()
    {
        float scale = 1f;
        foreach (float value in modifiers.Values)
        {
            scale *= value;
        }
        Time.timeScale = scale;
    }
}
