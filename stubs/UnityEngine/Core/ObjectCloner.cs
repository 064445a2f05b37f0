// Stands in for the Unity engine: what Object.Instantiate does. A GameObject is cloned with its children and
// components: the clones are built with their constructors, then the serialized data is copied, as Unity
// copies a prefab. Game scripts give their serialized fields (public or [SerializeField], not [NonSerialized],
// not readonly, not static); the engine's own stand-ins give all their fields. References to objects inside
// the cloned hierarchy are pointed at the clone's counterparts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        const int MaxDepth = 10;
        const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly object Skip = new object();
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        sealed class Context
        {
            public readonly Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            public readonly Dictionary<object, object> memo = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            public readonly List<ISerializationCallbackReceiver> deserialized = new List<ISerializationCallbackReceiver>();
        }

        internal static Object Instantiate(Object original, Transform parent, bool keepLocal, bool hasPose, Vector3 pos, Quaternion rot)
        {
            if (Object.IsNullOrDestroyed(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject srcRoot = original as GameObject;
            if (srcRoot == null && original is Component)
            {
                srcRoot = ((Component)original).m_GameObject;
            }
            if (srcRoot != null)
            {
                return CloneHierarchy(original, srcRoot, parent, keepLocal, hasPose, pos, rot);
            }
            return CloneAsset(original);
        }

        // ---- GameObject hierarchies ----

        static Object CloneHierarchy(Object original, GameObject srcRoot, Transform parent, bool keepLocal, bool hasPose, Vector3 pos, Quaternion rot)
        {
            Context ctx = new Context();
            List<Component> sources = new List<Component>();
            GameObject root = CreateClone(srcRoot, null, ctx, sources);

            foreach (Component src in sources)
            {
                BeforeSerialize(src);
            }
            foreach (Component src in sources)
            {
                Component dst = (Component)ctx.map[src];
                if (src is Behaviour)
                {
                    ((Behaviour)dst).m_Enabled = ((Behaviour)src).m_Enabled;
                }
                dst.hideFlags = src.hideFlags;
                CopyFields(src, dst, src.GetType(), ctx, 0);
                if (dst is ISerializationCallbackReceiver)
                {
                    ctx.deserialized.Add((ISerializationCallbackReceiver)dst);
                }
            }
            AfterDeserialize(ctx);

            root.name = srcRoot.name + "(Clone)";
            Transform t = root.m_Transform;
            Transform srcT = srcRoot.m_Transform;
            SceneData scene = parent != null ? parent.m_GameObject.m_Scene : SceneManager.ActiveSceneData();
            if (hasPose)
            {
                t.AttachNew(parent, scene);
                t.position = pos;
                t.rotation = rot;
            }
            else if (parent != null && keepLocal)
            {
                t.AttachNew(parent, scene);
            }
            else
            {
                Vector3 worldPos = srcT.position;
                Quaternion worldRot = srcT.rotation;
                t.AttachNew(parent, scene);
                t.position = worldPos;
                t.rotation = worldRot;
            }

            if (root.activeInHierarchy)
            {
                Activation.HierarchyChanged(root, true);
            }
            return ctx.map[original];
        }

        /// <summary>Builds the clone objects (constructors run), children attached, nothing copied or woken yet.</summary>
        static GameObject CreateClone(GameObject src, Transform parent, Context ctx, List<Component> sources)
        {
            GameObject go = new GameObject(src.name, src.m_Transform.GetType(), src.m_ActiveSelf);
            go.m_Tag = src.m_Tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            ctx.map[src] = go;
            ctx.map[src.m_Transform] = go.m_Transform;
            go.m_Transform.CopyLocalFrom(src.m_Transform);
            sources.Add(src.m_Transform);
            for (int i = 1; i < src.m_Components.Count; i++)
            {
                Component sc = src.m_Components[i];
                if (sc.m_Destroyed)
                {
                    continue;
                }
                Component c = ComponentFactory.Create(sc.GetType());
                c.m_GameObject = go;
                go.m_Components.Add(c);
                ctx.map[sc] = c;
                sources.Add(sc);
            }
            if (parent != null)
            {
                go.m_Transform.m_Parent = parent;
                parent.m_Children.Add(go.m_Transform);
            }
            foreach (Transform child in src.m_Transform.m_Children)
            {
                CreateClone(child.m_GameObject, go.m_Transform, ctx, sources);
            }
            return go;
        }

        // ---- ScriptableObjects and other assets ----

        static Object CloneAsset(Object original)
        {
            Context ctx = new Context();
            Type type = original.GetType();
            Object clone = NewInstance(type) as Object;
            if (clone == null)
            {
                clone = (Object)RuntimeHelpers.GetUninitializedObject(type);
                clone.AssignInstanceId();
            }
            ctx.map[original] = clone;
            BeforeSerialize(original);
            clone.hideFlags = original.hideFlags;
            CopyFields(original, clone, type, ctx, 0);
            if (clone is ISerializationCallbackReceiver)
            {
                ctx.deserialized.Add((ISerializationCallbackReceiver)clone);
            }
            AfterDeserialize(ctx);
            clone.name = original.name + "(Clone)";
            ScriptableObject so = clone as ScriptableObject;
            if (so != null)
            {
                so.Register();
            }
            return clone;
        }

        static object NewInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return null;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---- Serialization callbacks ----

        static void BeforeSerialize(object source)
        {
            ISerializationCallbackReceiver r = source as ISerializationCallbackReceiver;
            if (r == null)
            {
                return;
            }
            try
            {
                r.OnBeforeSerialize();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static void AfterDeserialize(Context ctx)
        {
            foreach (ISerializationCallbackReceiver r in ctx.deserialized)
            {
                try
                {
                    r.OnAfterDeserialize();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ---- Field copying ----

        static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(GameObject);
        }

        static bool IsEngineType(Type t)
        {
            return t.Assembly == s_EngineAssembly;
        }

        static bool IsSystemType(Type t)
        {
            string asm = t.Assembly.GetName().Name;
            return t.Assembly == typeof(object).Assembly || asm.StartsWith("System", StringComparison.Ordinal)
                || asm.StartsWith("Microsoft", StringComparison.Ordinal) || asm == "netstandard" || asm == "mscorlib";
        }

        /// <summary>Copies the fields of every class level from type up to the engine's core classes.</summary>
        static void CopyFields(object src, object dst, Type type, Context ctx, int depth)
        {
            for (Type level = type; level != null && level != typeof(object) && !IsCoreType(level); level = level.BaseType)
            {
                bool engine = IsEngineType(level);
                foreach (FieldInfo f in level.GetFields(DeclaredFields))
                {
                    if (f.IsLiteral || IsNonSerialized(f))
                    {
                        continue;
                    }
                    object value;
                    if (engine)
                    {
                        value = EngineValue(f.GetValue(src), ctx);
                    }
                    else
                    {
                        if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        {
                            continue;
                        }
                        value = SerializedValue(f.GetValue(src), f.FieldType, ctx, depth);
                    }
                    if (value != Skip)
                    {
                        f.SetValue(dst, value);
                    }
                }
            }
        }

        /// <summary>
        /// A new script or asset as Unity's serializer leaves it: no serialized field is null. Strings become "",
        /// arrays and lists empty, serializable classes (and serializable engine classes such as UnityEvent) new
        /// instances, filled the same way; references to engine objects stay null.
        /// </summary>
        internal static void FillSerializedDefaults(object target)
        {
            FillDefaults(target, target.GetType(), new Context(), 0);
        }

        static void FillDefaults(object target, Type type, Context ctx, int depth)
        {
            for (Type level = type; level != null && level != typeof(object) && !IsCoreType(level) && !IsEngineType(level); level = level.BaseType)
            {
                foreach (FieldInfo f in level.GetFields(DeclaredFields))
                {
                    Type ft = f.FieldType;
                    if (f.IsLiteral || f.IsInitOnly || IsNonSerialized(f) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        || typeof(Object).IsAssignableFrom(ft))
                    {
                        continue;
                    }
                    object value = f.GetValue(target);
                    if (value == null)
                    {
                        value = SerializedValue(null, ft, ctx, depth);
                        if (value == Skip || value == null)
                        {
                            continue;
                        }
                        f.SetValue(target, value);
                    }
                    if (depth + 1 < MaxDepth && IsSerializableUserType(ft))
                    {
                        // A struct is filled through its box and stored back.
                        FillDefaults(value, ft, ctx, depth + 1);
                        if (ft.IsValueType)
                        {
                            f.SetValue(target, value);
                        }
                    }
                }
            }
        }

        /// <summary>[NonSerialized] (the NotSerialized field flag, 0x80).</summary>
        static bool IsNonSerialized(FieldInfo f)
        {
            return ((int)f.Attributes & 0x80) != 0;
        }

        static Object Remap(Object o, Context ctx)
        {
            if ((object)o == null)
            {
                return null;
            }
            Object mapped;
            return ctx.map.TryGetValue(o, out mapped) ? mapped : o;
        }

        /// <summary>A field of a game script, copied as Unity's serializer would (declared type decides).</summary>
        static object SerializedValue(object v, Type t, Context ctx, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                return Remap(v as Object, ctx);
            }
            if (t.IsInterface || t.IsPointer)
            {
                return Skip;
            }
            if (t.IsPrimitive || t.IsEnum)
            {
                return v;
            }
            if (t == typeof(string))
            {
                return v ?? "";
            }
            if (t.IsArray)
            {
                Type elem = t.GetElementType();
                if (t.GetArrayRank() != 1 || !IsSerializableElement(elem))
                {
                    return Skip;
                }
                Array source = v as Array;
                Array copy = Array.CreateInstance(elem, source != null ? source.Length : 0);
                for (int i = 0; i < copy.Length; i++)
                {
                    object e = SerializedValue(source.GetValue(i), elem, ctx, depth + 1);
                    copy.SetValue(e == Skip ? null : e, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type elem = t.GetGenericArguments()[0];
                if (!IsSerializableElement(elem))
                {
                    return Skip;
                }
                IList source = v as IList;
                IList copy = (IList)Activator.CreateInstance(t);
                if (source != null)
                {
                    foreach (object item in source)
                    {
                        object e = SerializedValue(item, elem, ctx, depth + 1);
                        copy.Add(e == Skip ? null : e);
                    }
                }
                return copy;
            }
            if (IsEngineType(t))
            {
                // Engine structs are copied by value; engine classes only when serializable (AnimationCurve, UnityEvent).
                if (!t.IsValueType && !t.IsDefined(typeof(SerializableAttribute), false))
                {
                    return Skip;
                }
                if (v == null)
                {
                    return t.IsAbstract ? Skip : (NewInstance(t) ?? Skip);
                }
                return EngineValue(v, ctx);
            }
            if (IsSerializableUserType(t))
            {
                if (depth >= MaxDepth)
                {
                    return Skip;
                }
                object copy = NewInstance(t);
                if (copy == null)
                {
                    return Skip;
                }
                if (v != null)
                {
                    BeforeSerialize(v);
                    CopyFields(v, copy, t, ctx, depth + 1);
                }
                if (copy is ISerializationCallbackReceiver)
                {
                    ctx.deserialized.Add((ISerializationCallbackReceiver)copy);
                }
                return copy;
            }
            return Skip;
        }

        static bool IsSerializableUserType(Type t)
        {
            return !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters && !IsSystemType(t) && !IsEngineType(t)
                && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsSerializableElement(Type t)
        {
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                return false;
            }
            return typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string)
                || (IsEngineType(t) && (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false))) || IsSerializableUserType(t);
        }

        /// <summary>State of an engine stand-in: copied in depth (its own classes, arrays and collections).</summary>
        static object EngineValue(object v, Context ctx)
        {
            if (v == null)
            {
                return null;
            }
            Object o = v as Object;
            if ((object)o != null)
            {
                return Remap(o, ctx);
            }
            if (v is Delegate)
            {
                return Skip;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string)
            {
                return v;
            }
            if (t.IsValueType)
            {
                if (!IsEngineType(t) && !IsSerializableUserType(t))
                {
                    return v;
                }
                // v is a fresh box: its reference fields are replaced in place.
                for (Type level = t; level != null && level != typeof(ValueType); level = level.BaseType)
                {
                    foreach (FieldInfo f in level.GetFields(DeclaredFields))
                    {
                        if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && !f.IsLiteral)
                        {
                            object fv = EngineValue(f.GetValue(v), ctx);
                            if (fv != Skip)
                            {
                                f.SetValue(v, fv);
                            }
                        }
                    }
                }
                return v;
            }
            object done;
            if (ctx.memo.TryGetValue(v, out done))
            {
                return done;
            }
            if (t.IsArray)
            {
                Array source = (Array)v;
                Array copy = (Array)source.Clone();
                ctx.memo[v] = copy;
                Type elem = t.GetElementType();
                if (source.Rank == 1 && !elem.IsPrimitive && !elem.IsEnum && elem != typeof(string))
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        object e = EngineValue(source.GetValue(i), ctx);
                        copy.SetValue(e == Skip ? null : e, i);
                    }
                }
                return copy;
            }
            if (t.IsGenericType && !IsEngineType(t))
            {
                Type def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>) || def == typeof(HashSet<>) || def == typeof(Dictionary<,>))
                {
                    return CopyCollection(v, t, ctx);
                }
                return v;
            }
            if (!IsEngineType(t))
            {
                return v;
            }
            object clone = RuntimeHelpers.GetUninitializedObject(t);
            ctx.memo[v] = clone;
            for (Type level = t; level != null && level != typeof(object); level = level.BaseType)
            {
                foreach (FieldInfo f in level.GetFields(DeclaredFields))
                {
                    if (f.IsLiteral)
                    {
                        continue;
                    }
                    object fv = IsNonSerialized(f) ? null : EngineValue(f.GetValue(v), ctx);
                    f.SetValue(clone, fv == Skip ? null : fv);
                }
            }
            return clone;
        }

        static object CopyCollection(object v, Type t, Context ctx)
        {
            object copy = Activator.CreateInstance(t);
            ctx.memo[v] = copy;
            IDictionary dict = v as IDictionary;
            if (dict != null)
            {
                IDictionary target = (IDictionary)copy;
                foreach (DictionaryEntry e in dict)
                {
                    object key = EngineValue(e.Key, ctx);
                    object value = EngineValue(e.Value, ctx);
                    if (key != Skip && key != null && value != Skip)
                    {
                        target[key] = value;
                    }
                }
                return copy;
            }
            MethodInfo add = t.GetMethod("Add");
            foreach (object item in (IEnumerable)v)
            {
                object e = EngineValue(item, ctx);
                if (e != Skip)
                {
                    add.Invoke(copy, new object[] { e });
                }
            }
            return copy;
        }
    }
}
