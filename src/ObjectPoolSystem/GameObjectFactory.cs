/*
 * Creates, resets and destroys plain GameObject instances of a prefab for a pool, tracking every
 * instance it creates. Unlike the component factory, it leaves new instances where instantiation
 * places them. When a scene is about to unload or has unloaded, it hands each tracked object still
 * in that scene to PoolHelper.Return. Before an unload it skips any scene that TransitionManager
 * reports as cached. Dispose detaches the static event handlers and forgets the tracked set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObjectPoolSystem
{
    public class GameObjectFactory : IPoolFactory<GameObject>, IDisposable
    {
        private readonly GameObject prefab;
        private readonly Transform parent;
        // 管理器所在场景（统一以场景为单位处理）
        private readonly Scene managerScene;
        private bool disposed;

        // 用于追踪已创建对象的集合，以便在切换场景时批量处理
        private readonly HashSet<GameObject> createdObjects = new HashSet<GameObject>();

        public GameObjectFactory(GameObject prefab, Transform parent = null)
        {
            this.prefab = prefab ?? throw new ArgumentNullException(nameof(prefab));
            this.parent = parent;
            
            // 添加安全检查，确保PoolManager.Instance存在
            if (PoolManager.Instance != null)
                managerScene = PoolManager.Instance.gameObject.scene;
            else
            {
                // 如果PoolManager.Instance为null，使用当前活动场景作为备选
                managerScene = SceneManager.GetActiveScene();
            }
            
            EventHandler.BeforeSceneUnloadEvent += OnBeforeSceneUnload;     // 把切换出去的场景的对象归池
            SceneManager.sceneUnloaded += OnSceneUnloadedFallback;      // 兼容的事件
        }

        public GameObject Create()
        {
            // Instances start inactive and are not moved to the active scene here; ObjectPool.Get
            // moves them when it hands them out.
            var obj = UnityEngine.Object.Instantiate(prefab, parent);
            obj.SetActive(false);
            
            // 跟踪创建的对象
            createdObjects.Add(obj);
            
            return obj;
        }

        /// <summary>
        /// Untracks the object before destroying it so later scene sweeps never meet it; a null
        /// argument is ignored.
        /// </summary>
        public void Destroy(GameObject obj)
        {
            if (obj == null) return;
            
            // 从跟踪集合中移除
            createdObjects.Remove(obj);
            
            UnityEngine.Object.Destroy(obj);
        }

        public void Reset(GameObject obj)
        {
            if (obj == null) return;
            obj.SetActive(false);
            if (parent != null) obj.transform.SetParent(parent);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;
            var resettables = obj.GetComponentsInChildren<IPoolable>();
            foreach (var r in resettables) r.OnPoolReturn();
        }

        private void OnBeforeSceneUnload()
        {
            // Relies on the TransitionManager singleton being available whenever this event fires.
            var activeScene = SceneManager.GetActiveScene();
            // 如果场景在 TransitionManager 的缓存中，则不处理（由缓存系统统一管理）
            if (Singleton<TransitionManager>.Instance.IsSceneCached(activeScene.name)) return;

            // 把切换出去的场景的对象归池
            MoveObjectsOutOfScene(activeScene);
        }
        
        private void OnSceneUnloaded(Scene unloadedScene) { MoveObjectsOutOfScene(unloadedScene); }

        private void MoveObjectsOutOfScene(Scene sceneToCheck)
        {
            // A copy is iterated because destroyed entries are removed from the set during the
            // loop.
            foreach (var go in createdObjects.ToArray())
            {
                if (go == null) createdObjects.Remove(go);
                else if (go.scene == sceneToCheck) PoolHelper.Return(go.gameObject);
            }
        }
        
        private void MoveObjectOutOfScene(GameObject gameObject)
        {
            // 将对象转移到PoolManager的场景上
            SceneManager.MoveGameObjectToScene(gameObject, managerScene);
        }

        /// <summary>
        /// 实现IDisposable接口，确保在不再使用时释放资源
        /// </summary>
        public void Dispose()
        {
            // Repeat calls return at once; the -= lines use the same handlers as the constructor's
            // += lines, which is what removes them.
            if (disposed) return;

            // 取消订阅场景卸载事件，然后清理资源
            EventHandler.BeforeSceneUnloadEvent -= OnBeforeSceneUnload;
            SceneManager.sceneUnloaded -= OnSceneUnloadedFallback;

            // 清理跟踪集合
            createdObjects.Clear();

            disposed = true;
        }

        // 包装器以实现 UnityAction<Scene> 签名
        private void OnSceneUnloadedFallback(Scene scene) { OnSceneUnloaded(scene); }
    }
}
