/*
 * Keeps reusable objects of type T in two collections: a stack ready to hand out and a set
 * currently lent out, and each tracked object sits in one of them. Get pops from the stack; when
 * the stack is empty and the strategy allows growth, it asks the factory for a new object. Return
 * moves an object back, resets it through the factory and may trigger a time-limited shrink. Each
 * step reports to an optional monitor, the static PoolEventInvoker events and a PoolStatistics
 * record. With threadSafe set, one lock guards the collections, while factory and callback calls
 * run outside it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace ObjectPoolSystem
{
    public class ObjectPool<T> : IDisposable where T : class
    {
        private readonly string poolName;
        private readonly IPoolFactory<T> factory;
        private readonly PoolConfig config;
        private readonly IPoolStrategy strategy;
        private readonly IPoolMonitor monitor;
        
        /// <summary>
        /// LIFO stack, so the most recently returned object is the next one handed out.
        /// </summary>
        private readonly Stack<T> availableObjects;
        /// <summary>
        /// Objects currently handed out; Return and TryReturn only accept objects found here.
        /// </summary>
        private readonly HashSet<T> activeObjects;
        private readonly PoolStatistics statistics;
        
        private bool disposed;
        public string Name => poolName;
        public PoolStatistics Statistics => statistics;
        public int AvailableCount => availableObjects.Count;
        public int ActiveCount => activeObjects.Count;
        public int TotalCount => AvailableCount + ActiveCount;

        private readonly object lockObject = new object();
        /// <summary>
        /// Starts at construction time, so no shrink can happen before shrinkCheckInterval seconds
        /// have passed.
        /// </summary>
        private DateTime lastShrinkCheck = DateTime.Now;

        public ObjectPool(
            string name, 
            IPoolFactory<T> factory, 
            PoolConfig config = null,
            IPoolStrategy strategy = null,
            IPoolMonitor monitor = null)
        {
            this.poolName = name ?? typeof(T).Name;
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
            this.config = config ?? new PoolConfig();
            this.strategy = strategy ?? new DefaultPoolStrategy(this.config);
            this.monitor = monitor;

            availableObjects = new Stack<T>(this.config.initialCapacity);
            activeObjects = new HashSet<T>();
            statistics = new PoolStatistics { PoolName = poolName };

            if (this.config.preWarm) PreWarm();
        }

        /// <summary>
        /// Throws after Dispose, whereas Return and TryReturn silently ignore the call. On success
        /// the object is recorded as active, moved into the active scene, sent OnPoolGet and
        /// counted in the statistics.
        /// </summary>
        public T Get()
        {
            if (disposed) throw new ObjectDisposedException(nameof(ObjectPool<T>));

            T obj;
            bool needCreate = false;

            if (config.threadSafe)
            {
                lock (lockObject)
                    obj = GetInternal(out needCreate);
            }
            else
            {
                obj = GetInternal(out needCreate);
            }

            // 在锁外调用可能的对象创建逻辑（避免活锁）
            if (needCreate) obj = CreateNewObject();
            // Null here means nothing was available and the strategy refused growth, so no
            // callbacks, events or statistics run for a failed Get.
            if (obj == null) return null;

            // Return parks GameObjects in PoolManager's scene, so they are moved back into the
            // active scene before use.
            EnsureMovedToActiveSceneIfNeeded(obj);

            // 通知复用
            switch (obj)
            {
                // If T itself implements IPoolable it gets the call; for a GameObject, only
                // IPoolable components on the root object receive OnPoolGet, not those on its
                // children.
                case IPoolable poolable:
                    poolable.OnPoolGet();
                    break;
                case GameObject go:
                {
                    var poolables = go.GetComponents<IPoolable>();
                    foreach (var p in poolables) p.OnPoolGet();
                    break;
                }
            }

            UpdateGetStatistics();
            monitor?.OnObjectGet(poolName, obj);
            PoolEventInvoker.InvokeObjectGet(poolName, obj);

            return obj;
        }

        // 内部逻辑，调用方需要在合适的锁下执行（GetInternal/ReturnInternal 仅在 Get/Return 的锁下使用）
        private T GetInternal(out bool needCreate)
        {
            needCreate = false;
            if (availableObjects.Count > 0)
            {
                var obj = availableObjects.Pop();
                activeObjects.Add(obj);
                return obj;
            }

            // 没有可用对象，需要新建
            // Returns null; needCreate is set only while the strategy allows growth. The caller
            // then creates outside the lock, and CreateNewObject registers the new object as active.
            needCreate = strategy.ShouldExpand(TotalCount, ActiveCount);

            // When the stack is empty every known object is active, so the strategy's 80% test
            // always holds and only maxCapacity decides. An empty pool passes 0 >= 0 and creates
            // its first object; with 128 objects all active and maxCapacity 128, needCreate stays
            // false.
            return null;
        }

        /// <summary>
        /// Returns false with no side effects for null, a disposed pool or an object not currently
        /// active; only an active object falls through to Return.
        /// </summary>
        public bool TryReturn(T obj)
        {
            if (disposed || obj == null) return false;

            bool contains;
            if (config.threadSafe)
            {
                lock (lockObject) contains = activeObjects.Contains(obj);
            }
            else
            {
                contains = activeObjects.Contains(obj);
            }

            if (!contains) return false;

            Return(obj);
            return true;
        }

        /// <summary>
        /// An IPoolable that fails CanReturn is destroyed instead of pooled; an object not found
        /// among the active ones is logged and otherwise ignored.
        /// </summary>
        public void Return(T obj)
        {
            if (disposed || obj == null) return;

            // 在进入锁前先做一次校验，降低持锁时间
            if (obj is IPoolable poolable && !poolable.CanReturn())
            {
                Debug.LogWarning($"[Pool] Object failed validation, destroying instead of returning: {obj}");
                DestroyObject(obj);
                return;
            }

            bool success;
            if (config.threadSafe)
            {
                lock (lockObject) success = ReturnInternal(obj);
            }
            else
            {
                success = ReturnInternal(obj);
            }

            if (success)
            {
                // 1) 设置父物体为空，确保对象脱离父物体层级
                if (obj is GameObject gameObj)
                {
                    // Detaching first allows the move to PoolManager's scene, since Unity moves
                    // only root objects between scenes. This path needs PoolManager.Instance to be
                    // set, and factory.Reset may then reparent the object under the factory's
                    // parent.
                    gameObj.transform.SetParent(null);
                    UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(gameObj, PoolManager.Instance.gameObject.scene);
                }

                // 2) 调用 OnPoolReturn 回调
                if (obj is IPoolable p)
                    p.OnPoolReturn();
                
                // 3) 调用 factory.Reset
                factory.Reset(obj);

                UpdateReturnStatistics();
                monitor?.OnObjectReturn(poolName, obj);
                PoolEventInvoker.InvokeObjectReturn(poolName, obj);
                
                // 在归还后执行收缩检查（将收缩放在锁外）
                CheckAndShrink();
            }
        }

        /// <summary>
        /// Membership in activeObjects proves ownership, so a double return or a foreign object
        /// fails here and is never pushed twice.
        /// </summary>
        private bool ReturnInternal(T obj)
        {
            if (!activeObjects.Remove(obj))
            {
                Debug.Log($"[Pool] Trying to return object that wasn't from this pool: {obj}");
                return false;
            }

            availableObjects.Push(obj);
            return true;
        }

        // 确保被获取的对象在需要时被移动到当前活跃场景
        private void EnsureMovedToActiveSceneIfNeeded(T obj)
        {
            if (obj == null) return;

            var activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();

            switch (obj)
            {
                case GameObject go:
                {
                    if (go != null && go.scene != activeScene)
                        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(go, activeScene);
                    break;
                }
                // For component pools the owning GameObject is moved, because scenes hold
                // GameObjects rather than components.
                case Component comp:
                {
                    if (comp != null && comp.gameObject != null)
                    {
                        var go = comp.gameObject;
                        if (go.scene != activeScene)
                            UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(go, activeScene);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// 通用异步获取对象（返回类型为 T）。
        /// 内部使用原有的同步 Get() 包装为异步操作，便于上层以 await 风格调用。
        /// </summary>
        public Task<T> GetAsync() { return Task.FromResult(Get()); }

        /// <summary>
        /// 通用异步归还对象。
        /// </summary>
        public void ReturnAsync(T obj) { Return(obj); }

        /// <summary>
        /// Calls Get count times, so the list can contain nulls once the pool stops growing; a
        /// negative count throws from the List constructor.
        /// </summary>
        public List<T> GetMultiple(int count)
        {
            var results = new List<T>(count);
            for (var i = 0; i < count; i++) results.Add(Get());

            return results;
        }

        public void ReturnMultiple(IEnumerable<T> objects) { foreach (var obj in objects) Return(obj); }

        /// <summary>
        /// CreateNewObject registers each object as active, so it is moved straight to the
        /// available stack. The count is capped at maxCapacity, so preWarmCount 200 with
        /// maxCapacity 128 creates 128. Each call adds that many on top of what already exists.
        /// </summary>
        public void PreWarm()
        {
            int toCreate = Math.Min(config.preWarmCount, config.maxCapacity);
            for (var i = 0; i < toCreate; i++)
            {
                var obj = CreateNewObject();
                if (config.threadSafe)
                {
                    lock (lockObject)
                    {
                        activeObjects.Remove(obj);
                        availableObjects.Push(obj);
                    }
                }
                else
                {
                    activeObjects.Remove(obj);
                    availableObjects.Push(obj);
                }
            }
        }

        /// <summary>
        /// Destroys only the objects in the available stack; handed-out objects stay in the active
        /// set, and the statistics counters are reset.
        /// </summary>
        public void Clear()
        {
            if (config.threadSafe)
            {
                lock (lockObject)
                {
                    ClearInternal();
                }
            }
            else
            {
                ClearInternal();
            }
        }

        private void ClearInternal()
        {
            while (availableObjects.Count > 0)
            {
                var obj = availableObjects.Pop();
                // DestroyObject takes the same lock again, which is allowed because a C# lock is
                // re-entrant for the thread that holds it.
                DestroyObject(obj);
            }
            statistics.Reset();
        }

        /// <summary>
        /// The new object counts as active at once; Get keeps it that way and PreWarm moves it to
        /// the stack. The pool name goes to T itself if it implements IPoolNameInitializable.
        /// Otherwise, for a GameObject, it goes to such components returned by
        /// GetComponentsInChildren.
        /// </summary>
        private T CreateNewObject()
        {
            var obj = factory.Create();
            
            // 将新创建的对象添加到 activeObjects
            if (config.threadSafe)
            {
                lock (lockObject)
                {
                    activeObjects.Add(obj);
                    statistics.TotalCreated++;
                }
            }
            else
            {
                activeObjects.Add(obj);
                statistics.TotalCreated++;
            }
            
            monitor?.OnObjectCreated(poolName, obj);
            PoolEventInvoker.InvokeObjectCreated(poolName, obj);

            // 通知初始化回调
            switch (obj)
            {
                case IPoolNameInitializable poolNameInitializable:
                    poolNameInitializable.SetPoolName(poolName);
                    break;
                case GameObject go:
                {
                    var pis = go.GetComponentsInChildren<IPoolNameInitializable>();
                    foreach (var pi in pis) pi.SetPoolName(poolName);
                    break;
                }
            }

            return obj;
        }

        /// <summary>
        /// Calls OnPoolDestroy before the factory destroys the object, then drops it from the
        /// active set, which does nothing for objects popped from the available stack.
        /// </summary>
        private void DestroyObject(T obj)
        {
            if (obj is IPoolable p) p.OnPoolDestroy();
            factory.Destroy(obj);
            if (config.threadSafe)
            {
                lock (lockObject)
                {
                    activeObjects.Remove(obj);
                    statistics.TotalDestroyed++;
                }
            }
            else
            {
                activeObjects.Remove(obj);
                statistics.TotalDestroyed++;
            }

            monitor?.OnObjectDestroyed(poolName, obj);
            PoolEventInvoker.InvokeObjectDestroyed(poolName, obj);
        }

        /// <summary>
        /// Runs at most once per shrinkCheckInterval seconds. The decision uses total and active
        /// counts, but the amount comes from the available count. With 20 objects, 4 active and
        /// minCapacity 0, 4 &lt;= 6 passes, and GetShrinkCount(16) destroys 8 available objects.
        /// </summary>
        private void CheckAndShrink()
        {
            var now = DateTime.Now;
            if ((now - lastShrinkCheck).TotalSeconds < config.shrinkCheckInterval) return;

            lastShrinkCheck = now;
            if (!strategy.ShouldShrink(TotalCount, ActiveCount)) return;

            var shrinkCount = strategy.GetShrinkCount(AvailableCount);
            for (var i = 0; i < shrinkCount; i++)
            {
                var obj = PopAvailable();
                if (obj == null) break;
                DestroyObject(obj);
            }
        }

        private T PopAvailable()
        {
            // Returns null on an empty stack, which ends the shrink loop early.
            if (!config.threadSafe) return availableObjects.Count > 0 ? availableObjects.Pop() : null;
            lock (lockObject) return availableObjects.Count > 0 ? availableObjects.Pop() : null;
        }

        /// <summary>
        /// Takes a snapshot of size and active count at each get and return; destroying an object
        /// does not refresh these two fields.
        /// </summary>
        private void UpdateGetStatistics()
        {
            statistics.TotalGetCount++;
            statistics.LastGetTime = DateTime.Now;
            statistics.CurrentPoolSize = TotalCount;
            statistics.ActiveObjects = ActiveCount;
        }

        private void UpdateReturnStatistics()
        {
            statistics.TotalReturnCount++;
            statistics.LastReturnTime = DateTime.Now;
            statistics.CurrentPoolSize = TotalCount;
            statistics.ActiveObjects = ActiveCount;
        }

        /// <summary>
        /// Clear destroys only available objects. The factory is then disposed, with any exception
        /// logged rather than thrown, so disposed is still set. A repeat call returns at once.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            Clear();
            // 如果工厂实现了 IDisposable，也释放工厂资源
            if (factory is IDisposable df)
            {
                try { df.Dispose(); } catch (Exception ex) { Debug.LogWarning($"Factory.Dispose threw: {ex}"); }
            }
            disposed = true;
        }
    }
}
