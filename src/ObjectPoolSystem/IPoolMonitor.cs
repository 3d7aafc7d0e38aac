namespace ObjectPoolSystem
{
    /// <summary>
    /// 对象池监控接口，用于监控对象的创建/销毁/获取/归还事件
    /// 实现点：可实现此接口以接收池内对象生命周期事件并进行统计或调试。
    /// 使用场景：用于观察与分析池的使用情况（参考实现者说明）。
    /// </summary>
    public interface IPoolMonitor
    {
        /// <summary>
        /// 对象创建时触发
        /// </summary>
        /// <param name="poolName">池名称</param>
        /// <param name="obj">创建的对象</param>
        void OnObjectCreated(string poolName, object obj);

        /// <summary>
        /// 对象销毁时触发
        /// </summary>
        /// <param name="poolName">池名称</param>
        /// <param name="obj">销毁的对象</param>
        void OnObjectDestroyed(string poolName, object obj);

        /// <summary>
        /// 从池中获取对象时触发
        /// </summary>
        /// <param name="poolName">池名称</param>
        /// <param name="obj">获取的对象</param>
        void OnObjectGet(string poolName, object obj);

        /// <summary>
        /// 对象归还到池中时触发
        /// </summary>
        /// <param name="poolName">池名称</param>
        /// <param name="obj">归还的对象</param>
        void OnObjectReturn(string poolName, object obj);
    }
}
