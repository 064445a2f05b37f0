// Stands in for the Unity engine: activation of a GameObject hierarchy (Awake/OnEnable/OnDisable in
// hierarchy order), component creation and the component searches of GameObject and Component.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Activation
    {
        /// <summary>The objects under root (root included) whose own active flags don't stop the change.</summary>
        internal static List<GameObject> AffectedSubtree(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            Collect(root, list);
            return list;
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    Collect(child.m_GameObject, list);
                }
            }
        }

        /// <summary>root's activeInHierarchy became nowActive: tell every component below. Activation goes in
        /// [DefaultExecutionOrder] order, then hierarchy order (parents first); deactivation in hierarchy order.</summary>
        internal static void HierarchyChanged(GameObject root, bool nowActive)
        {
            List<Component> all = new List<Component>();
            foreach (GameObject go in AffectedSubtree(root))
            {
                all.AddRange(go.m_Components);
            }
            if (nowActive)
            {
                Component[] sorted = all.ToArray();
                int[] orders = new int[sorted.Length];
                int[] index = new int[sorted.Length];
                for (int i = 0; i < sorted.Length; i++)
                {
                    orders[i] = sorted[i].Info.order;
                    index[i] = i;
                }
                Array.Sort(index, (a, b) => orders[a] != orders[b] ? orders[a].CompareTo(orders[b]) : a.CompareTo(b));
                all.Clear();
                foreach (int i in index)
                {
                    all.Add(sorted[i]);
                }
            }
            foreach (Component c in all)
            {
                GameObject go = c.m_GameObject;
                // A script may change the hierarchy from its callbacks: check again before each one.
                if (c.m_Destroyed || go == null || go.activeInHierarchy != nowActive)
                {
                    continue;
                }
                if (nowActive)
                {
                    c.OnHierarchyActivated();
                }
                else
                {
                    c.OnHierarchyDeactivated();
                }
            }
        }
    }

    internal static class ComponentFactory
    {
        /// <summary>A new component of that type, built with its constructor so field initialisers run.</summary>
        internal static Component Create(Type type)
        {
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                c = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                c.AssignInstanceId();
                if (c is Behaviour)
                {
                    ((Behaviour)c).m_Enabled = true;
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                c = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                c.AssignInstanceId();
            }
            ObjectCloner.FillSerializedDefaults(c);
            return c;
        }

        static readonly Dictionary<Type, List<Type>> s_Required = new Dictionary<Type, List<Type>>();

        /// <summary>The types named by [RequireComponent] on the class and its bases.</summary>
        internal static List<Type> RequiredComponents(Type type)
        {
            List<Type> list;
            if (s_Required.TryGetValue(type, out list))
            {
                return list;
            }
            list = new List<Type>();
            foreach (object attr in type.GetCustomAttributes(true))
            {
                Type at = attr.GetType();
                if (at.Name != "RequireComponent" && at.Name != "RequireComponentAttribute")
                {
                    continue;
                }
                foreach (FieldInfo f in at.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    AddRequired(list, f.FieldType == typeof(Type) ? f.GetValue(attr) as Type : null, type);
                }
            }
            s_Required[type] = list;
            return list;
        }

        static void AddRequired(List<Type> list, Type t, Type owner)
        {
            if (t != null && t != owner && typeof(Component).IsAssignableFrom(t) && !list.Contains(t))
            {
                list.Add(t);
            }
        }
    }

    internal static class ComponentQuery
    {
        internal static Component First(GameObject go, Type type)
        {
            if (go == null || type == null)
            {
                return null;
            }
            foreach (Component c in go.m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        internal static void AllOn(GameObject go, Type type, List<Component> found)
        {
            foreach (Component c in go.m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    found.Add(c);
                }
            }
        }

        internal static Component FirstInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!includeInactive && !go.ActiveSelfUpTheChain())
            {
                return null;
            }
            Component c = First(go, type);
            if (c != null)
            {
                return c;
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf)
                {
                    continue;
                }
                c = FirstInChildren(child.m_GameObject, type, includeInactive);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        internal static void AllInChildren(GameObject go, Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !go.ActiveSelfUpTheChain())
            {
                return;
            }
            AllOn(go, type, found);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (includeInactive || child.m_GameObject.m_ActiveSelf)
                {
                    AllInChildren(child.m_GameObject, type, includeInactive, found);
                }
            }
        }

        internal static Component FirstInParent(GameObject go, Type type, bool includeInactive)
        {
            for (Transform t = go.m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.ActiveSelfUpTheChain())
                {
                    continue;
                }
                Component c = First(t.m_GameObject, type);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        internal static T[] ToArray<T>(List<Component> found)
        {
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                result[i] = (T)(object)found[i];
            }
            return result;
        }
    }
}
