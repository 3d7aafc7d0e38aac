// Stand-in for Unity's UnityEngine.SceneManagement.Scene and LoadSceneMode.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene : IEquatable<Scene>
    {
        private readonly int sceneHandle;

        internal Scene(int handle) => sceneHandle = handle;

        internal int Id => sceneHandle;

        private SceneData Data => SceneManager.DataOf(this);

        public string name => Data?.name;
        public bool isLoaded => Data != null && Data.loaded;

        public bool IsValid() => Data != null && !Data.unloaded;

        /// <summary>
        /// An unloaded or unknown scene gives an empty array here; Unity throws an
        /// ArgumentException for a scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() =>
            Data == null ? Array.Empty<GameObject>() : Data.roots.FindAll(go => !go.isDestroyed).ToArray();

        public static bool operator ==(Scene a, Scene b) => a.sceneHandle == b.sceneHandle;
        public static bool operator !=(Scene a, Scene b) => a.sceneHandle != b.sceneHandle;
        public bool Equals(Scene other) => sceneHandle == other.sceneHandle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => sceneHandle;
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    // What the stand-in keeps for each scene.
    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public bool loaded;
        public bool unloaded;
        public readonly List<GameObject> roots = new List<GameObject>();
        public Scene Handle => new Scene(handle);
    }
}
