// Stand-in for Unity's UnityEngine.GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool active = true;
        internal SceneData sceneData;

        public GameObject(string name) : this(name, false, true)
        {
            SceneManager.AddNewRoot(this, true);
        }

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0, true)
        {
            SceneManager.AddNewRoot(this, true);
            foreach (Type t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        internal GameObject(string name, bool rect, bool silent)
        {
            this.name = name;
            Transform t = rect ? new RectTransform() : new Transform();
            t.Attach(this);
            components.Add(t);
            transform = t;
        }

        internal List<Component> ComponentList => components;

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any integer is stored as the layer here, unlike Unity, which logs an error and refuses a
        /// value outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored as the tag here, unlike Unity, which throws when the tag assigned
        /// is not defined in the project; CompareTag in this stub is likewise a plain string
        /// comparison with no check that the tag exists.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public Scene scene
        {
            get
            {
                Transform t = transform;
                while (t.parent != null) t = t.parent;
                return t.gameObject.sceneData?.Handle ?? default;
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        // ---- active state ----

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.active) return false;
                return !isDestroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value || isDestroyed) return;
            bool was = activeInHierarchy;
            active = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) Engine.Activate(this);
            else Engine.Deactivate(this);
        }

        internal void SetActiveSilently(bool value) => active = value;

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return null;
            if (componentType == typeof(RectTransform))
            {
                if (transform is RectTransform existing) return existing;
                ReplaceTransform();
                return transform;
            }
            AddRequired(componentType);
            Component c = AddComponentSilently(componentType);
            if (activeInHierarchy) Engine.ActivateComponent(c);
            return c;
        }

        private void AddRequired(Type componentType)
        {
            foreach (Attribute a in Attribute.GetCustomAttributes(componentType, true))
            {
                if (a.GetType().Name != "RequireComponent") continue;
                foreach (var f in a.GetType().GetFields())
                {
                    if (f.FieldType != typeof(Type) || f.GetValue(a) is not Type required) continue;
                    if (required.IsAbstract || GetComponent(required) != null) continue;
                    AddComponent(required);
                }
            }
        }

        internal Component AddComponentSilently(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            components.Add(c);
            Engine.Register(c);
            return c;
        }

        private void ReplaceTransform()
        {
            Transform old = transform;
            var rt = new RectTransform();
            rt.Attach(this);
            rt.TakeOver(old);
            components[components.IndexOf(old)] = rt;
            transform = rt;
            old.isDestroyed = true;
        }

        internal void RemoveComponent(Component c) => components.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (!c.isDestroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (GameObject go in SelfAndDescendants(includeInactive))
            {
                T found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (GameObject go in SelfAndDescendants(includeInactive)) list.AddRange(go.GetComponents<T>());
            return list.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        private IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.ChildList.ToArray())
                foreach (GameObject go in child.gameObject.SelfAndDescendants(includeInactive))
                    yield return go;
        }

        // ---- finding ----

        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            bool fromRoot = name.StartsWith("/");
            foreach (GameObject go in SceneManager.AllGameObjects())
            {
                if (go.activeInHierarchy && MatchesPath(go, path, fromRoot)) return go;
            }
            return null;
        }

        private static bool MatchesPath(GameObject go, string[] path, bool fromRoot)
        {
            Transform t = go.transform;
            int i = path.Length - 1;
            for (; i >= 0 && path[i].Length > 0; i--)
            {
                if (t == null || t.name != path[i]) return false;
                t = t.parent;
            }
            return !fromRoot || t == null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            SceneManager.AllGameObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();

        // ---- messages ----

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is not MonoBehaviour || c.isDestroyed) continue;
                received |= Engine.CallMessage(c, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }
}
