/*
 * Builds, resets and destroys pooled instances of a prefab, returns the component T of each
 * instance, and keeps a set of every GameObject it creates. The constructor checks that the prefab
 * carries T and records PoolManager's scene, or the active scene when PoolManager.Instance is
 * null. It then subscribes to two static scene events. When a scene is about to unload or has
 * unloaded, tracked objects still in that scene are moved into the recorded scene and deactivated.
 * Dispose must run to detach those handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ObjectPoolSystem
{
    public class ComponentFactory<T> : IPoolFactory<T>, IDisposable where T : Component
    {
        private readonly GameObject prefab;
        private readonly Transform parent;
        // 管理器所在场景（统一以场景为单位处理）
        private readonly Scene managerScene;
        private bool disposed;
        
        // 用于追踪已创建对象的集合，以便在切换场景时批量处理
        private readonly HashSet<GameObject> createdObjects = new HashSet<GameObject>();

        public ComponentFactory(GameObject prefab, Transform parent = null)
        {
            this.prefab = prefab ?? throw new ArgumentNullException(nameof(prefab));
            this.parent = parent;
            
            // Failing early lets Create rely on GetComponent<T> returning a component for every
            // instance.
            if (prefab.GetComponent<T>() == null) 
                throw new ArgumentException("Prefab must have component of type " + typeof(T).Name);
            
            // 添加安全检查，确保PoolManager.Instance存在
            if (PoolManager.Instance != null) 
                managerScene = PoolManager.Instance.gameObject.scene;
            else
            {
                // 如果PoolManager.Instance为null，使用当前活动场景作为备选
                managerScene = SceneManager.GetActiveScene();
            }
            
            // 订阅场景卸载事件（以场景为单位处理）
            EventHandler.BeforeSceneUnloadEvent += OnBeforeSceneUnload;     // 把切换出去的场景的对象放到PoolManager的场景上
            SceneManager.sceneUnloaded += OnSceneUnloadedFallback;    // 兼容的事件
        }

        public T Create()
        {
            var obj = UnityEngine.Object.Instantiate(prefab, parent);
            // Instances start inactive, so none is visible or running until something activates
            // it.
            obj.SetActive(false);
            
            // 确保创建的对象在正确的场景中
            var currentScene = SceneManager.GetActiveScene();
            // Root instances are moved into the active scene; parented ones stay in the parent's scene.
            if (obj.transform.parent == null) SceneManager.MoveGameObjectToScene(obj, currentScene);
            
            // 跟踪创建的对象
            createdObjects.Add(obj);
            
            return obj.GetComponent<T>();
        }

        public void Destroy(T obj)
        {
            if (obj == null || obj.gameObject == null) return;
            
            // 从跟踪集合中移除
            createdObjects.Remove(obj.gameObject);
            
            UnityEngine.Object.Destroy(obj.gameObject);
        }

        /// <summary>
        /// Restores a returned instance: deactivated, reparented under the factory's parent when
        /// one was given, and with local position, rotation and scale reset.
        /// </summary>
        public void Reset(T obj)
        {
            if (obj == null || obj.gameObject == null) return;
            var go = obj.gameObject;
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            // 只模拟OnPoolReturn，不处理场景转移
            if (obj is IPoolable resettable) resettable.OnPoolReturn();
        }

        private void OnBeforeSceneUnload()
        {
            var activeScene = SceneManager.GetActiveScene();
            MoveObjectsOutOfScene(activeScene);
        }
        
        private void OnSceneUnloaded(Scene unloadedScene) { MoveObjectsOutOfScene(unloadedScene); }

        private void MoveObjectsOutOfScene(Scene sceneToCheck)
        {
            // Iterates over a copy because entries are removed inside the loop, which would break
            // enumeration of the set itself. Destroyed objects compare equal to null under Unity's
            // equality and are pruned.
            foreach (var go in createdObjects.ToArray())
            {
                if (go == null) createdObjects.Remove(go);
                else if (go.scene == sceneToCheck)
                {
                    // 把切换场景的对象放到PoolManager的场景上
                    SceneManager.MoveGameObjectToScene(go, managerScene);
                    go.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Both handlers sit on static events, so until this runs the factory stays subscribed and
        /// keeps relocating its objects on every scene change. The -= lines use the same handlers
        /// as the constructor's += lines, which is what removes them, and a repeat call does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;

            // 取消订阅场景卸载事件（以场景为单位）
            EventHandler.BeforeSceneUnloadEvent -= OnBeforeSceneUnload;
            SceneManager.sceneUnloaded -= OnSceneUnloadedFallback;
            
            // 清理跟踪集合
            createdObjects.Clear();

            disposed = true;
        }

        // 包装器以实现 UnityAction<Scene> 签名
        private void OnSceneUnloadedFallback(Scene s) { OnSceneUnloaded(s); }
    }
}
