/*
 * Holds counters and timestamps for one pool, which ObjectPool updates on create, destroy, get and
 * return.
 */
using System;
using System.Collections.Generic;

namespace ObjectPoolSystem
{
    /// <summary>
    /// 对象池统计信息
    /// </summary>
    public class PoolStatistics
    {
        public string PoolName { get; set; }
        public int TotalCreated { get; set; }
        public int TotalDestroyed { get; set; }
        public int CurrentPoolSize { get; set; }
        public int ActiveObjects { get; set; }
        /// <summary>
        /// Derived from the two snapshot fields, so it is only as current as the last get or
        /// return.
        /// </summary>
        public int AvailableObjects => CurrentPoolSize - ActiveObjects;
        public DateTime LastGetTime { get; set; }
        public DateTime LastReturnTime { get; set; }
        public long TotalGetCount { get; set; }
        public long TotalReturnCount { get; set; }
        public Dictionary<string, object> CustomData { get; set; } = new Dictionary<string, object>();
        
        /// <summary>
        /// 命中率（0-1之间）
        /// </summary>
        public float HitRate
        {
            get
            {
                // With no gets there is no ratio, so 0 is reported instead of dividing by zero;
                // with 10 gets and 7 returns the rate is 0.7.
                if (TotalGetCount <= 0) return 0;
                // 使用返回次数与获取次数的比率来近似复用情况
                return (float)TotalReturnCount / TotalGetCount;
            }
        }

        /// <summary>
        /// Leaves PoolName, CurrentPoolSize and ActiveObjects untouched, so the size snapshot
        /// survives a reset.
        /// </summary>
        public void Reset()
        {
            TotalCreated = 0;
            TotalDestroyed = 0;
            TotalGetCount = 0;
            TotalReturnCount = 0;
            LastGetTime = default;
            LastReturnTime = default;
            CustomData.Clear();
        }
    }
}
