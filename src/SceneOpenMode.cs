/// <summary>
/// 场景打开方式
/// </summary>
public enum SceneOpenMode
{
    /// <summary>
    /// 单一场景模式：清除所有场景，加载新场景
    /// </summary>
    Single,

    /// <summary>
    /// 叠加场景模式：保留当前场景，加载新场景到上一层
    /// </summary>
    Additive,

    /// <summary>
    /// 替换场景模式：卸载最后一层场景，加载新场景
    /// </summary>
    Replace,

    /// <summary>
    /// 堆栈场景模式：加载新场景到最下层
    /// </summary>
    Stack,

    /// <summary>
    /// 置顶场景模式：加载新场景到最上层
    /// </summary>
    Above
}
