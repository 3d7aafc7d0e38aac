namespace ObjectPoolSystem
{
    /// <summary>
    /// 对象池策略接口，定义池的扩展与收缩策略
    /// 实现点：提供对池容量增长与缩减的决策逻辑，由池管理器在需要时调用。
    /// 使用场景：用于在不同资源占用情况下自动调节池大小（参考池管理器实现）。
    /// </summary>
    public interface IPoolStrategy
    {
        /// <summary>
        /// 判断在当前状态下是否应该扩展池
        /// </summary>
        /// <param name="currentCount">当前对象总数</param>
        /// <param name="activeCount">当前活跃对象数</param>
        /// <returns>是否应该扩展</returns>
        bool ShouldExpand(int currentCount, int activeCount);

        /// <summary>
        /// 判断在当前状态下是否应该收缩池
        /// </summary>
        /// <param name="currentCount">当前对象总数</param>
        /// <param name="activeCount">当前活跃对象数</param>
        /// <returns>是否应该收缩</returns>
        bool ShouldShrink(int currentCount, int activeCount);

        /// <summary>
        /// 获取扩展时新增的对象数量
        /// </summary>
        /// <param name="currentCount">当前对象总数</param>
        /// <returns>新增对象数量</returns>
        int GetExpansionCount(int currentCount);

        /// <summary>
        /// 获取收缩时移除的对象数量
        /// </summary>
        /// <param name="currentCount">当前对象总数</param>
        /// <returns>移除对象数量</returns>
        int GetShrinkCount(int currentCount);
    }
}
