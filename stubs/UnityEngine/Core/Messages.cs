// Stands in for the Unity engine: how the player finds and calls script messages (Awake, Update, ...) by name,
// private ones included, on the most-derived class first, and SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The messages of one script class, found once, and its [DefaultExecutionOrder].</summary>
    internal sealed class ScriptInfo
    {
        static readonly Dictionary<Type, ScriptInfo> s_Cache = new Dictionary<Type, ScriptInfo>();

        internal readonly MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit;
        internal readonly MethodInfo OnTransformParentChanged;
        internal readonly int order;

        ScriptInfo(Type t)
        {
            Type[] none = Type.EmptyTypes;
            Awake = Messages.FindMethod(t, "Awake", none);
            OnEnable = Messages.FindMethod(t, "OnEnable", none);
            Start = Messages.FindMethod(t, "Start", none);
            FixedUpdate = Messages.FindMethod(t, "FixedUpdate", none);
            Update = Messages.FindMethod(t, "Update", none);
            LateUpdate = Messages.FindMethod(t, "LateUpdate", none);
            OnGUI = Messages.FindMethod(t, "OnGUI", none);
            OnDisable = Messages.FindMethod(t, "OnDisable", none);
            OnDestroy = Messages.FindMethod(t, "OnDestroy", none);
            OnApplicationQuit = Messages.FindMethod(t, "OnApplicationQuit", none);
            OnTransformParentChanged = Messages.FindMethod(t, "OnTransformParentChanged", none);
            DefaultExecutionOrder attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true);
            order = attr != null ? attr.order : 0;
        }

        internal static ScriptInfo Get(Type t)
        {
            ScriptInfo info;
            if (!s_Cache.TryGetValue(t, out info))
            {
                info = new ScriptInfo(t);
                s_Cache[t] = info;
            }
            return info;
        }
    }

    internal static class Messages
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The instance method of that name and those parameters, searched on the class, then its bases.</summary>
        internal static MethodInfo FindMethod(Type t, string name, Type[] parameters)
        {
            for (Type c = t; c != null && c != typeof(Object); c = c.BaseType)
            {
                MethodInfo m = c.GetMethod(name, Declared, null, parameters, null);
                if (m != null && !m.IsGenericMethodDefinition && !m.IsAbstract)
                {
                    return m;
                }
            }
            return null;
        }

        /// <summary>Calls a message; an exception is logged and the loop goes on, as in Unity.</summary>
        internal static object Call(Object target, MethodInfo m)
        {
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return null;
        }

        /// <summary>OnTransformParentChanged to the scripts of a reparented object and of its children, if active.</summary>
        internal static void ParentChanged(Transform t)
        {
            if (!t.m_GameObject.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in t.m_GameObject.m_Components.ToArray())
            {
                if (!c.m_Destroyed)
                {
                    Call(c, c.Info.OnTransformParentChanged);
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                ParentChanged(child);
            }
        }

        /// <summary>Calls a one-argument or argument-less method of that name on every script of the object.</summary>
        internal static void Send(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed)
                {
                    continue;
                }
                MethodInfo m = FindReceiver(mb.GetType(), methodName, value);
                if (m == null)
                {
                    continue;
                }
                received = true;
                try
                {
                    m.Invoke(mb, m.GetParameters().Length == 1 ? new object[] { value } : null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        static MethodInfo FindReceiver(Type t, string name, object value)
        {
            for (Type c = t; c != null && c != typeof(Object); c = c.BaseType)
            {
                foreach (MethodInfo m in c.GetMethods(Declared))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.IsAbstract)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0)
                    {
                        return m;
                    }
                    if (ps.Length == 1)
                    {
                        Type p = ps[0].ParameterType;
                        if (value == null ? !p.IsValueType : p.IsInstanceOfType(value))
                        {
                            return m;
                        }
                    }
                }
            }
            return null;
        }
    }
}
