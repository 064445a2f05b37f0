// Stands in for the Unity engine (UnityEngine.JsonUtility, its rules): which fields of a type JsonUtility
// serializes and how each value type is treated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal enum JsonKind
    {
        Skip,
        Number,
        Bool,
        String,
        Enum,
        UnityStruct,
        EngineObject,
        Composite,
        Array,
        List
    }

    internal static class JsonFields
    {
        public const int MaxDepth = 10;

        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly object s_Lock = new object();

        /// <summary>Unity's built-in structs that serialize as plain objects, with their members' names.</summary>
        private static readonly Dictionary<string, string[]> s_UnityStructs = new Dictionary<string, string[]>
        {
            { "UnityEngine.Vector2", new[] { "x", "y" } },
            { "UnityEngine.Vector3", new[] { "x", "y", "z" } },
            { "UnityEngine.Vector4", new[] { "x", "y", "z", "w" } },
            { "UnityEngine.Vector2Int", new[] { "x", "y" } },
            { "UnityEngine.Vector3Int", new[] { "x", "y", "z" } },
            { "UnityEngine.Quaternion", new[] { "x", "y", "z", "w" } },
            { "UnityEngine.Color", new[] { "r", "g", "b", "a" } },
        };

        public static string[] UnityStructMembers(Type type)
        {
            string[] names;
            return type.FullName != null && s_UnityStructs.TryGetValue(type.FullName, out names) ? names : null;
        }

        public static bool IsNumber(Type t)
        {
            return t == typeof(int) || t == typeof(float) || t == typeof(double) || t == typeof(long) || t == typeof(uint)
                || t == typeof(ulong) || t == typeof(short) || t == typeof(ushort) || t == typeof(byte) || t == typeof(sbyte)
                || t == typeof(char);
        }

        /// <summary>A class or struct whose fields are serialized (the root object may be any such type).</summary>
        public static bool IsComposite(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t.IsArray || t.IsPointer || t == typeof(string) || t == typeof(decimal))
            {
                return false;
            }
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || typeof(IEnumerable).IsAssignableFrom(t))
            {
                return false;
            }
            return t.IsClass || (t.IsValueType && Nullable.GetUnderlyingType(t) == null);
        }

        public static JsonKind KindOf(Type t)
        {
            if (IsNumber(t)) return JsonKind.Number;
            if (t == typeof(bool)) return JsonKind.Bool;
            if (t == typeof(string)) return JsonKind.String;
            if (t.IsEnum) return JsonKind.Enum;
            if (UnityStructMembers(t) != null) return JsonKind.UnityStruct;
            if (typeof(Object).IsAssignableFrom(t)) return JsonKind.EngineObject;
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsElement(t.GetElementType()) ? JsonKind.Array : JsonKind.Skip;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsElement(t.GetGenericArguments()[0]) ? JsonKind.List : JsonKind.Skip;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                return JsonKind.Skip;
            }
            if (IsComposite(t) && t.IsDefined(typeof(SerializableAttribute), false))
            {
                return JsonKind.Composite;
            }
            return JsonKind.Skip;
        }

        /// <summary>Arrays and lists may hold anything serializable except other arrays and lists.</summary>
        private static bool IsElement(Type t)
        {
            JsonKind k = KindOf(t);
            return k != JsonKind.Skip && k != JsonKind.Array && k != JsonKind.List;
        }

        /// <summary>The serialized fields of a type, those of its base classes first.</summary>
        public static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Lock)
            {
                FieldInfo[] cached;
                if (s_Fields.TryGetValue(type, out cached))
                {
                    return cached;
                }
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    // The engine's own object classes (Object, MonoBehaviour, ...) hold nothing of the script's;
                    // a package's serializable class (a Wwise event, say) is written like the game's own.
                    if (t.Assembly == typeof(JsonFields).Assembly && typeof(Object).IsAssignableFrom(t))
                    {
                        break;
                    }
                    chain.Insert(0, t);
                }
                List<FieldInfo> fields = new List<FieldInfo>();
                HashSet<string> names = new HashSet<string>();
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(CompilerGeneratedAttribute), false) && !f.IsDefined(typeof(SerializeField), false))
                        {
                            continue;
                        }
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                        {
                            continue;
                        }
                        if (KindOf(f.FieldType) == JsonKind.Skip || !names.Add(f.Name))
                        {
                            continue;
                        }
                        fields.Add(f);
                    }
                }
                cached = fields.ToArray();
                s_Fields[type] = cached;
                return cached;
            }
        }

        public static object NewInstance(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        /// <summary>Reads a member of a Unity struct, field or property.</summary>
        public static object GetMember(object boxed, string name)
        {
            Type t = boxed.GetType();
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public);
            if (f != null)
            {
                return f.GetValue(boxed);
            }
            PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            return p != null && p.CanRead ? p.GetValue(boxed) : null;
        }

        /// <summary>Sets a member of a boxed Unity struct, field or property.</summary>
        public static void SetMember(object boxed, string name, double value)
        {
            Type t = boxed.GetType();
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public);
            if (f != null)
            {
                f.SetValue(boxed, Convert.ChangeType(value, f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
                return;
            }
            PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            if (p != null && p.CanWrite)
            {
                p.SetValue(boxed, Convert.ChangeType(value, p.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
