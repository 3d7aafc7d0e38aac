/// <summary>
/// Members take implicit values 0 to 10 in declared order, so inserting or reordering a path shifts
/// every stored or serialized numeric value.
/// </summary>
public enum Paths
{
    /// <summary>
    /// 不朽
    /// </summary>
    不朽,
    /// <summary>
    /// 丰饶
    /// </summary>
    丰饶,
    /// <summary>
    /// 同谐
    /// </summary>
    同谐,
    /// <summary>
    /// 存护
    /// </summary>
    存护,
    /// <summary>
    /// 巡猎
    /// </summary>
    巡猎,
    /// <summary>
    /// 智识
    /// </summary>
    智识,
    /// <summary>
    /// 欢愉
    /// </summary>
    欢愉,
    /// <summary>
    /// 毁灭
    /// </summary>
    毁灭,
    /// <summary>
    /// 虚无
    /// </summary>
    虚无,
    /// <summary>
    /// 记忆
    /// </summary>
    记忆,
    /// <summary>
    /// 贪饕
    /// </summary>
    贪饕
}
