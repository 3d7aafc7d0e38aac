// Animator扩展方法 - 用于检测动画参数

using UnityEngine;

/// <summary>
/// Animator扩展方法，用于检测参数是否存在
/// </summary>
public static class AnimatorExtensions
{
    /// <summary>
    /// 检查Animator是否包含指定的Bool参数
    /// </summary>
    /// <param name="animator">Animator组件</param>
    /// <param name="paramName">参数名称</param>
    /// <returns>如果参数存在返回true，否则返回false</returns>
    public static bool HasBoolParameter(this Animator animator, string paramName)
    {
        // A null Animator is treated as having no parameters, so the method returns false instead
        // of throwing.
        if (animator == null)
            return false;

        // Each call scans the whole parameter list in order. Names are compared with ordinal,
        // case-sensitive string equality.
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            // A parameter with the matching name but a non-Bool type does not end the search; the
            // loop keeps looking for a Bool with the same name.
            if (param.name == paramName && param.type == AnimatorControllerParameterType.Bool)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 检查Animator是否包含指定的任何类型参数
    /// </summary>
    /// <param name="animator">Animator组件</param>
    /// <param name="paramName">参数名称</param>
    /// <param name="requiredType">要求的参数类型（可选）</param>
    /// <returns>如果参数存在返回true，否则返回false</returns>
    public static bool HasParameter(this Animator animator, string paramName, AnimatorControllerParameterType? requiredType = null)
    {
        if (animator == null)
            return false;

        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            // Only the first parameter with this name is examined, so when a type is required,
            // that one entry alone decides the result.
            if (param.name == paramName)
            {
                if (!requiredType.HasValue)
                    return true;

                // Example: for a Float named Speed, asking with Bool returns false here without
                // checking any later entries.
                return param.type == requiredType.Value;
            }
        }

        return false;
    }
}
