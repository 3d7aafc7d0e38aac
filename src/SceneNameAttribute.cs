using UnityEngine;

/// <summary>
/// 场景名特性：标记 string 字段为场景名，供 Inspector 以场景下拉框显示
/// </summary>
public class SceneNameAttribute : PropertyAttribute
{
}
