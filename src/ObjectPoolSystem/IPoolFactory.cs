namespace ObjectPoolSystem
{
    /// <summary>
    /// 对象池工厂接口，用于创建/销毁/重置泛型对象
    /// 实现点：为特定类型 `T` 提供创建、销毁与重置逻辑，供池管理器调用。
    /// 使用场景：适用于实现复杂初始化或需要资源管理的对象（参考调用方）。
    /// </summary>
    /// <typeparam name="T">池化对象类型</typeparam>
    public interface IPoolFactory<T> where T : class
    {
        /// <summary>
        /// 创建一个对象实例
        /// </summary>
        /// <returns>新创建的对象</returns>
        T Create();

        /// <summary>
        /// 销毁一个对象实例
        /// </summary>
        /// <param name="obj">要销毁的对象</param>
        /// <remarks>
        /// 此方法在对象被释放时调用，实现者可在其中清理外部资源。
        /// </remarks>
        void Destroy(T obj);

        /// <summary>
        /// 重置对象到可用状态
        /// </summary>
        /// <param name="obj">要重置的对象</param>
        /// <remarks>
        /// 在对象返回池之前调用以清除对象状态（例如清空列表、重置字段）。
        /// </remarks>
        void Reset(T obj);
    }
}
