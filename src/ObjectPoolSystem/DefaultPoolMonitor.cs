/*
 * Implements every IPoolMonitor callback as a no-op, so a pool given this monitor behaves the same
 * as one given no monitor.
 */
using UnityEngine;

namespace ObjectPoolSystem
{
    public class DefaultPoolMonitor : IPoolMonitor
    {
        public void OnObjectCreated(string poolName, object obj)
        {
        }

        public void OnObjectDestroyed(string poolName, object obj)
        {
        }

        public void OnObjectGet(string poolName, object obj)
        {
        }

        public void OnObjectReturn(string poolName, object obj)
        {
        }
    }
}
