/*
 * Holds the tunable settings of one pool: capacity bounds and growth step, prewarming, automatic
 * shrinking and its timing, statistics, priority and locking.
 */
using UnityEngine;

namespace ObjectPoolSystem
{
    /// <summary>
    /// 对象池配置
    /// </summary>
    [System.Serializable]
    public class PoolConfig
    {
        [Header("容量设置")]
        public int initialCapacity;
        public int maxCapacity = 128;
        public int minCapacity;
        public int expansionIncrement = 1;
        
        [Header("预热设置")]
        public bool preWarm;
        public int preWarmCount;
        
        [Header("策略设置")]
        public bool enableAutoShrink = true;
        /// <summary>
        /// Measured in seconds; ObjectPool compares it with the time since its last shrink check.
        /// </summary>
        public float shrinkCheckInterval = 30f;
        public float idleTimeBeforeShrink = 60f;
        
        public bool enableStatistics = true;
        [Header("其他设置")]
        public int priority;
        public bool threadSafe;

        /// <summary>
        /// 克隆配置
        /// </summary>
        public PoolConfig Clone()
        {
            // MemberwiseClone makes a shallow copy, and every field is a value type or string, so
            // a change to the clone's settings never reaches the original.
            return (PoolConfig)MemberwiseClone();
        }
    }
}
