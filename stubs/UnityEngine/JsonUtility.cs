// Stand-in for Unity's UnityEngine.JsonUtility: Unity's field rules on top of Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static partial class JsonUtility
    {
        private static readonly UnityFieldResolver resolver = new UnityFieldResolver();

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            if (!IsObjectType(obj.GetType())) return "{}";

            UnityFieldResolver.depth = 0;
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                writer.IndentChar = ' ';
                CreateSerializer().Serialize(writer, obj);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            Type type = typeof(T);
            if (!IsObjectType(type) || type.IsAbstract || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");

            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                try
                {
                    return (T)CreateSerializer().Deserialize(reader, type);
                }
                catch (JsonException e)
                {
                    throw new ArgumentException("JSON parse error: " + e.Message, e);
                }
            }
        }

        private static JsonSerializer CreateSerializer()
        {
            return new JsonSerializer
            {
                ContractResolver = resolver,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore,
                MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
                Culture = CultureInfo.InvariantCulture,
            };
        }

        // Only a class or struct can be the top level; primitives, strings and collections cannot.
        // A [Serializable] class of the game's own counts as an object even when it is a collection.
        private static bool IsObjectType(Type type)
        {
            return !type.IsPrimitive && !type.IsEnum && type != typeof(string) && type != typeof(decimal)
                && (!typeof(IEnumerable).IsAssignableFrom(type)
                    || !(type.Namespace ?? "").StartsWith("System", StringComparison.Ordinal) && type.IsDefined(typeof(SerializableAttribute), false));
        }

        internal static object CreateInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        private sealed class UnityFieldResolver : DefaultContractResolver
        {
            // Unity stops serializing nested objects below this depth.
            private const int MaxDepth = 10;
            private static readonly HashSet<string> unityStructs = new HashSet<string>
            {
                "Vector2", "Vector3", "Vector2Int", "Quaternion",
                "Color", "Color32", "Rect", "Bounds", "Matrix4x4",
            };

            [ThreadStatic] internal static int depth;

            protected override JsonContract CreateContract(Type objectType)
            {
                if (objectType.IsPrimitive || objectType.IsEnum || objectType == typeof(string) || IsListOrArray(objectType))
                {
                    // byte[] is written as a list of numbers, as Unity does, not as base64.
                    return objectType.IsArray ? CreateArrayContract(objectType) : base.CreateContract(objectType);
                }
                if (!IsObjectType(objectType)) return base.CreateContract(objectType);
                return CreateObjectContract(objectType);
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (!objectType.IsAbstract && !objectType.IsInterface)
                {
                    contract.DefaultCreator = () => CreateInstance(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                contract.OverrideCreator = null;
                contract.ExtensionDataGetter = null;
                contract.ExtensionDataSetter = null;
                contract.OnSerializingCallbacks.Add((o, c) => depth++);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                contract.OnSerializedCallbacks.Add((o, c) => depth--);
                return contract;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
                    chain.Insert(0, t);

                var members = new List<MemberInfo>();
                var names = new HashSet<string>();
                foreach (Type t in chain)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true)) continue;
                        if (!IsSerializableFieldType(field.FieldType, true)) continue;
                        if (names.Add(field.Name)) members.Add(field);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                Type type = ((FieldInfo)member).FieldType;
                property.PropertyName = member.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                property.ShouldSerialize = null;
                property.GetIsSpecified = null;
                property.SetIsSpecified = null;
                property.ValueProvider = new UnityValueProvider(property.ValueProvider, type);
                if (typeof(Object).IsAssignableFrom(type)) property.Converter = ObjectReferenceConverter.Instance;
                else if (typeof(Object).IsAssignableFrom(ElementType(type) ?? typeof(void))) property.ItemConverter = ObjectReferenceConverter.Instance;
                return property;
            }

            private static bool IsEngineBase(Type type)
            {
                return typeof(Object).IsAssignableFrom(type) && type.Namespace != null && type.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);
            }

            private static bool IsListOrArray(Type type)
            {
                return type.IsArray && type.GetArrayRank() == 1
                    || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            }

            private static Type ElementType(Type type)
            {
                if (type.IsArray) return type.GetElementType();
                return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            }

            internal static bool IsNestedObject(Type type)
            {
                return !type.IsPrimitive && !type.IsEnum && type != typeof(string) && !IsListOrArray(type) && !typeof(Object).IsAssignableFrom(type);
            }

            private static bool IsSerializableFieldType(Type type, bool allowCollection)
            {
                if (type.IsPrimitive) return type != typeof(IntPtr) && type != typeof(UIntPtr);
                if (type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
                if (IsListOrArray(type)) return allowCollection && IsSerializableFieldType(ElementType(type), false);
                if (type.IsAbstract || type.IsInterface || type.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(type)) return false;
                if (type.Namespace == "UnityEngine" && type.IsValueType && unityStructs.Contains(type.Name)) return true;
                // System types such as Dictionary, HashSet or DateTime carry [Serializable] but Unity skips them.
                if (type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
                return type.IsDefined(typeof(SerializableAttribute), false);
            }

            // Writes "" for a null string, [] for a null list and a default object for a null nested class.
            private sealed class UnityValueProvider : IValueProvider
            {
                private readonly IValueProvider inner;
                private readonly Type type;

                public UnityValueProvider(IValueProvider inner, Type type)
                {
                    this.inner = inner;
                    this.type = type;
                }

                public void SetValue(object target, object value)
                {
                    inner.SetValue(target, value);
                }

                public object GetValue(object target)
                {
                    object value = inner.GetValue(target);
                    if (IsNestedObject(type) && depth >= MaxDepth) return null;
                    if (value != null) return value;
                    if (type == typeof(string)) return "";
                    if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
                    if (typeof(Object).IsAssignableFrom(type)) return ObjectReferenceConverter.NullReference;
                    return CreateInstance(type);
                }
            }
        }

        // Engine object references are written as {"instanceID": n} and read back as null.
        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();
            public static readonly object NullReference = new object();

            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object obj ? obj.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                reader.Skip();
                return null;
            }
        }
    }
}
