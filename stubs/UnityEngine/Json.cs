// Stand-in for UnityEngine's JsonUtility, on Newtonsoft.Json with the engine's rules: fields only (public or
// [SerializeField]), [NonSerialized] skipped, nested classes only when [Serializable], List<T> and arrays, enums as
// ints, engine object references and dictionaries skipped, null strings and lists written empty, objects made with
// their parameterless constructor (or left uninitialized), unknown keys ignored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        /// <summary>
        /// The type is deserialized with no check on what it is, unlike Unity, where FromJson
        /// throws an ArgumentException for a type derived from UnityEngine.Object, such as a
        /// MonoBehaviour, and only FromJsonOverwrite can fill such an object.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            return JsonConvert.DeserializeObject(json, type, settings);
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, settings);
        }

        internal static bool IsSerializableType(Type t, bool inCollection = false)
        {
            if (t.IsEnum || t == typeof(string)) return true;
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsArray) return !inCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), true);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !inCollection && IsSerializableType(t.GetGenericArguments()[0], true);
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType || t.IsPointer) return false;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            if (t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System")) return false;
            return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);
        }

        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (Type k = objectType; k != null && k != typeof(object); k = k.BaseType)
                {
                    if (typeof(Object).IsAssignableFrom(k) && k.Namespace == "UnityEngine") break;
                    chain.Insert(0, k);
                }
                var members = new List<MemberInfo>();
                foreach (var k in chain)
                    foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (IsSerializableType(f.FieldType)) members.Add(f);
                    }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                p.ValueProvider = new EmptyForNull((FieldInfo)member, p.ValueProvider);
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType)
                {
                    var ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    contract.DefaultCreator = ctor != null ? (Func<object>)(() => ctor.Invoke(null)) : () => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }
        }

        // Writes a null string as "" and a null list or array as [], as the engine does.
        sealed class EmptyForNull : IValueProvider
        {
            readonly FieldInfo field;
            readonly IValueProvider inner;
            public EmptyForNull(FieldInfo field, IValueProvider inner) { this.field = field; this.inner = inner; }
            public void SetValue(object target, object value) { inner.SetValue(target, value); }
            public object GetValue(object target)
            {
                object v = inner.GetValue(target);
                if (v != null) return v;
                Type t = field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (typeof(IList).IsAssignableFrom(t)) return Activator.CreateInstance(t);
                return null;
            }
        }
    }
}
