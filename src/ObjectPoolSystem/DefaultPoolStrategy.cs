/*
 * Decides pool growth and shrinkage from PoolConfig limits, using fixed thresholds of 80% active
 * to grow and 30% active to shrink.
 */
using System;
using UnityEngine;

namespace ObjectPoolSystem
{
    public class DefaultPoolStrategy : IPoolStrategy
    {
        private readonly PoolConfig config;

        public DefaultPoolStrategy(PoolConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// With 10 objects, 8 active and maxCapacity 128, 8 &gt;= 8.0 and 10 &lt; 128, so it
        /// returns true; with 7 active it returns false.
        /// </summary>
        public bool ShouldExpand(int currentCount, int activeCount)
        {
            // 当活跃对象接近总数时扩容
            return activeCount >= currentCount * 0.8f && currentCount < config.maxCapacity;
        }

        public bool ShouldShrink(int currentCount, int activeCount)
        {
            return config.enableAutoShrink && 
                   activeCount <= currentCount * 0.3f && 
                   currentCount > config.minCapacity;
        }

        public int GetExpansionCount(int currentCount)
        {
            return Math.Min(config.expansionIncrement, config.maxCapacity - currentCount);
        }

        /// <summary>
        /// Halves the pool but never goes below minCapacity. With 10 objects and minCapacity 3 the
        /// target is 5, so 5 are removed; with minCapacity 8 only 2 are removed.
        /// </summary>
        public int GetShrinkCount(int currentCount)
        {
            var targetCount = Math.Max(config.minCapacity, currentCount / 2);
            return currentCount - targetCount;
        }
    }
}
