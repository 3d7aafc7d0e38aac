/*
 * Broadcasts activity from every ObjectPool through four static events, each carrying the pool
 * name and the object involved. Because the events are static, subscribers hear all pools and stay
 * referenced until they unsubscribe. With no subscribers, the Invoke methods do nothing.
 */
using System;

namespace ObjectPoolSystem
{
    public static class PoolEventInvoker
    {
        public static event Action<string, object> OnObjectCreated;
        public static event Action<string, object> OnObjectDestroyed;
        public static event Action<string, object> OnObjectGet;
        public static event Action<string, object> OnObjectReturn;

        public static void InvokeObjectCreated(string poolName, object obj) { OnObjectCreated?.Invoke(poolName, obj); }
        public static void InvokeObjectDestroyed(string poolName, object obj) { OnObjectDestroyed?.Invoke(poolName, obj); }
        public static void InvokeObjectGet(string poolName, object obj) { OnObjectGet?.Invoke(poolName, obj); }
        public static void InvokeObjectReturn(string poolName, object obj) { OnObjectReturn?.Invoke(poolName, obj); }
    }
}
