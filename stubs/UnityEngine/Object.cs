// Stand-in for Unity's UnityEngine.Object (the engine is not to be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        private static int nextInstanceId;

        private int instanceId = ++nextInstanceId;
        private string objectName = "";
        internal bool isDestroyed;
        internal bool isDestroying;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;

        public int GetInstanceID() => instanceId;

        public override string ToString() => isDestroyed ? "null" : $"{name} ({GetType().FullName})";

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other)
        {
            if (other != null && other is not Object) return false;
            return Same(this, other as Object);
        }

        private static bool IsNull(Object o) => o is null || o.isDestroyed;

        private static bool Same(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) => Same(a, b);
        public static bool operator !=(Object a, Object b) => !Same(a, b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- destruction ----

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in FindAll(typeof(T), false)) return (T)o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in FindAll(typeof(T), false)) list.Add((T)o);
            return list.ToArray();
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in SceneManagement.SceneManager.AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject)))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.ComponentList.ToArray())
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- instantiation ----

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject || original is Component)
            {
                Transform src = GameObjectOf(original).transform;
                return CloneInScene(original, null, src.position, src.rotation, true);
            }
            return (T)CloneAsset(original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original is GameObject || original is Component)
            {
                if (!worldPositionStays)
                    return CloneInScene(original, parent, default, default, false);
                Transform src = GameObjectOf(original).transform;
                return CloneInScene(original, parent, src.position, src.rotation, true);
            }
            return (T)CloneAsset(original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => CloneInScene(original, null, position, rotation, true);

        private static GameObject GameObjectOf(Object o) => o as GameObject ?? (o as Component)?.gameObject;

        private static T CloneInScene<T>(T original, Transform parent, Vector3 position, Quaternion rotation, bool setWorld)
            where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = GameObjectOf(original);
            if (srcRoot == null) throw new ArgumentException($"Cannot instantiate {original.GetType().Name} on its own.");

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CreateCloneTree(srcRoot, map);
            clone.name = srcRoot.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && c is not Transform)
                    CopySerializedFields(c, (Component)pair.Value, map);

            Transform t = clone.transform;
            t.CopyLocalFrom(srcRoot.transform);
            if (parent != null) t.SetParentSilently(parent);
            if (setWorld)
            {
                t.position = position;
                t.rotation = rotation;
            }
            SceneManagement.SceneManager.AddNewRoot(clone, t.parent == null);
            if (parent != null) Engine.ChildrenChanged(parent);
            if (clone.activeInHierarchy) Engine.Activate(clone);
            return (T)map[original];
        }

        private static GameObject CreateCloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, true);
            map[src] = go;
            go.SetActiveSilently(src.activeSelf);
            go.layer = src.layer;
            go.tag = src.tag;
            map[src.transform] = go.transform;
            if (go.transform is RectTransform rt) rt.CopyRectFrom((RectTransform)src.transform);
            foreach (Component c in src.ComponentList)
            {
                if (c is Transform || c.isDestroyed) continue;
                Component copy = go.AddComponentSilently(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.ChildList)
            {
                GameObject childClone = CreateCloneTree(child.gameObject, map);
                childClone.transform.CopyLocalFrom(child);
                childClone.transform.SetParentSilently(go.transform);
            }
            return go;
        }

        private static Object CloneAsset(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopySerializedFields(original, copy, map);
            }
            else
            {
                copy = (Object)original.MemberwiseClone();
                copy.instanceId = ++nextInstanceId;
                map[original] = copy;
                CopySerializedFields(original, copy, map);
            }
            copy.objectName = original.objectName + "(Clone)";
            if (copy is ScriptableObject so) Engine.InitScriptableObject(so);
            return copy;
        }

        // ---- serialized field copying (what a prefab or scene would carry) ----

        private static readonly Dictionary<Type, FieldInfo[]> serializedFieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsStandInType(Type t)
        {
            if (t.Assembly != typeof(Object).Assembly) return false;
            string ns = t.Namespace ?? "";
            return ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro") || ns.StartsWith("DG.") || ns.StartsWith("Spine");
        }

        private static bool IsEngineBookkeeping(Type declaring) =>
            declaring == typeof(Object) || declaring == typeof(Component) || declaring == typeof(Behaviour) ||
            declaring == typeof(MonoBehaviour) || declaring == typeof(ScriptableObject) ||
            declaring == typeof(GameObject) || declaring == typeof(Transform) || declaring == typeof(RectTransform);

        private static FieldInfo[] SerializedFields(Type type)
        {
            if (serializedFieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (IsEngineBookkeeping(t)) continue;
                bool standIn = IsStandInType(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (standIn)
                    {
                        list.Add(f);
                        continue;
                    }
                    if (f.IsInitOnly) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (!IsSerializableType(f.FieldType, 0)) continue;
                    list.Add(f);
                }
            }
            cached = list.ToArray();
            serializedFieldCache[type] = cached;
            return cached;
        }

        private static bool IsSerializableType(Type t, int depth)
        {
            if (depth > 2) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !t.IsArray) return false;
            // An array of arrays passes here when the inner element type does, so jagged arrays
            // get copied, whereas Unity does not serialize jagged or multidimensional arrays.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            if (IsStandInType(t)) return true;
            if (t.IsGenericType || (t.Namespace ?? "").StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static void CopySerializedFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    // A null field stays null in the copy. Unity's serializer gives a new instance
                    // for a null field of a Serializable class, list or array, so a clone there
                    // holds no null for these.
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string:
                case Delegate:
                    return value;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10) return value;
            if (value is Array array)
            {
                if (!NeedsDeepCopy(t.GetElementType()) && t.GetElementType().IsValueType) return array.Clone();
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            // Dictionaries, and below them other generic collections, are copied when they sit
            // inside a copied object; Unity does not serialize these, so its clone does not carry
            // them over.
            if (value is IDictionary dict && t.IsGenericType)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) copy[CopyValue(e.Key, map, depth + 1)] = CopyValue(e.Value, map, depth + 1);
                return copy;
            }
            if (t.IsGenericType && t.Namespace == "System.Collections.Generic" && value is IEnumerable)
            {
                Type items = typeof(IEnumerable<>).MakeGenericType(t.GetGenericArguments()[0]);
                return t.GetConstructor(new[] { items }) != null ? Activator.CreateInstance(t, value) : value;
            }
            if (!NeedsDeepCopy(t)) return value;
            if (!IsStandInType(t) && !t.IsDefined(typeof(SerializableAttribute), false)) return value;
            if ((t.Namespace ?? "").StartsWith("System")) return value;

            object result = t.IsValueType ? value : CreateBlank(t);
            for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
            {
                bool standIn = IsStandInType(bt);
                foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    // Every field of a struct is kept, private ones without SerializeField too;
                    // Unity's copy keeps only the fields it serializes and leaves the others at
                    // their defaults.
                    if (!standIn && !t.IsValueType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
                }
            }
            return result;
        }

        private static object CreateBlank(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        private static readonly Dictionary<Type, bool> deepCopyCache = new Dictionary<Type, bool>();

        // True when a value of this type may hold references that a copy must not share.
        private static bool NeedsDeepCopy(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsPointer) return false;
            if (!t.IsValueType) return true;
            if (deepCopyCache.TryGetValue(t, out bool known)) return known;
            deepCopyCache[t] = false;
            bool needs = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.FieldType != t && NeedsDeepCopy(f.FieldType)) { needs = true; break; }
            deepCopyCache[t] = needs;
            return needs;
        }
    }
}
