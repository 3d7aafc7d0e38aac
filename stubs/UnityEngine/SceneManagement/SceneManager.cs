// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager: scenes are built by callbacks
// registered with Engine.RegisterScene and load over a couple of frames.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        private sealed class PendingOperation
        {
            public AsyncOperation operation;
            public string sceneName;
            public LoadSceneMode mode;
            public SceneData unloadTarget;
            public int stage;
        }

        private static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        private static readonly List<SceneData> loadedScenes = new List<SceneData>();
        private static readonly Dictionary<string, Action<Scene>> builders = new Dictionary<string, Action<Scene>>();
        private static readonly List<PendingOperation> pending = new List<PendingOperation>();
        private static SceneData activeScene;
        private static SceneData buildingScene;
        private static SceneData dontDestroyScene;
        private static int nextHandle;

        public static event Action<Scene> sceneUnloaded;

        static SceneManager() => Reset();

        public static int sceneCount => loadedScenes.Count;

        public static Scene GetActiveScene() => activeScene?.Handle ?? default;

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = DataOf(scene);
            if (data == null || !data.loaded || data == dontDestroyScene) return false;
            activeScene = data;
            return true;
        }

        public static Scene GetSceneAt(int index) => loadedScenes[index].Handle;

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData data in loadedScenes)
                if (data.name == name) return data.Handle;
            return default;
        }

        /// <summary>
        /// Any name is accepted and queued here, and a name with no registered builder still loads
        /// as an empty scene; Unity logs an error and returns null for a scene not in the build.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new PendingOperation { operation = new AsyncOperation(), sceneName = sceneName, mode = mode };
            pending.Add(op);
            return op.operation;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = DataOf(scene);
            if (data == null || !data.loaded || data == dontDestroyScene)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            if (loadedScenes.Count <= 1)
            {
                Debug.LogError("Unloading the last loaded scene is not supported.");
                return null;
            }
            var op = new PendingOperation { operation = new AsyncOperation(), unloadTarget = data };
            pending.Add(op);
            return op.operation;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            SceneData data = DataOf(scene);
            if (data == null || !data.loaded) throw new ArgumentException("Invalid Scene");
            if (go == null) throw new ArgumentException("Invalid GameObject");
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            MoveRoot(go, data);
        }

        // ---- stand-in internals ----

        internal static SceneData DontDestroyScene => dontDestroyScene ??= NewScene("DontDestroyOnLoad");

        internal static SceneData DataOf(Scene scene) =>
            scenes.TryGetValue(scene.Id, out SceneData data) ? data : null;

        private static SceneData NewScene(string name)
        {
            var data = new SceneData { handle = ++nextHandle, name = name, loaded = true };
            scenes[data.handle] = data;
            return data;
        }

        internal static void Register(string sceneName, Action<Scene> build) => builders[sceneName] = build;

        // New GameObjects go into the scene being built, else the active one.
        internal static void AddRoot(GameObject go, SceneData scene)
        {
            scene ??= buildingScene ?? activeScene ?? (loadedScenes.Count > 0 ? loadedScenes[0] : DontDestroyScene);
            scene.roots.Add(go);
            go.sceneData = scene;
        }

        internal static void AddNewRoot(GameObject go, bool isRoot)
        {
            if (isRoot) AddRoot(go, null);
        }

        internal static void MoveRoot(GameObject go, SceneData target)
        {
            go.sceneData?.roots.Remove(go);
            target.roots.Add(go);
            go.sceneData = target;
        }

        // Every live GameObject in loaded scenes (and DontDestroyOnLoad), depth first in hierarchy order.
        internal static List<GameObject> AllGameObjects()
        {
            var result = new List<GameObject>();
            foreach (SceneData data in loadedScenes) Collect(data, result);
            if (dontDestroyScene != null) Collect(dontDestroyScene, result);
            return result;
        }

        private static void Collect(SceneData data, List<GameObject> result)
        {
            foreach (GameObject root in data.roots.ToArray()) CollectTree(root, result);
        }

        private static void CollectTree(GameObject go, List<GameObject> result)
        {
            if (go.isDestroyed) return;
            result.Add(go);
            foreach (Transform child in go.transform.ChildList) CollectTree(child.gameObject, result);
        }

        // Runs from the frame loop each frame: moves the first pending load or unload on by one step.
        internal static void ProcessPending()
        {
            if (pending.Count == 0) return;
            PendingOperation op = pending[0];
            if (op.unloadTarget != null)
            {
                pending.RemoveAt(0);
                Unload(op.unloadTarget);
                op.operation.Complete();
                return;
            }
            if (op.stage == 0)
            {
                op.stage = 1;
                return;
            }
            pending.RemoveAt(0);
            Load(op.sceneName, op.mode);
            op.operation.Complete();
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in loadedScenes.ToArray()) Unload(old);

            SceneData data = NewScene(sceneName);
            loadedScenes.Add(data);
            if (mode == LoadSceneMode.Single || activeScene == null) activeScene = data;

            if (builders.TryGetValue(sceneName, out Action<Scene> build))
            {
                SceneData previous = buildingScene;
                buildingScene = data;
                Engine.BeginDefer();
                try
                {
                    build(data.Handle);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    buildingScene = previous;
                    Engine.EndDefer();
                }
            }
        }

        private static void Unload(SceneData data)
        {
            if (!data.loaded) return;
            foreach (GameObject root in data.roots.ToArray()) Engine.DestroyNow(root);
            data.roots.Clear();
            data.loaded = false;
            data.unloaded = true;
            loadedScenes.Remove(data);
            if (activeScene == data) activeScene = loadedScenes.Count > 0 ? loadedScenes[0] : null;
            Raise(sceneUnloaded, data.Handle);
        }

        // Each handler runs even when an earlier one throws; the exception is logged, as Unity does.
        private static void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null) return;
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        internal static IEnumerable<GameObject> AllRootsForReset()
        {
            var roots = new List<GameObject>();
            foreach (SceneData data in loadedScenes) roots.AddRange(data.roots);
            if (dontDestroyScene != null) roots.AddRange(dontDestroyScene.roots);
            return roots;
        }

        internal static void Reset()
        {
            scenes.Clear();
            loadedScenes.Clear();
            builders.Clear();
            pending.Clear();
            dontDestroyScene = null;
            buildingScene = null;
            activeScene = NewScene("Main");
            loadedScenes.Add(activeScene);
        }
    }
}
