// Stands in for Steamworks.NET's callback system (Steamworks.Callback<T>): handlers registered with Create receive
// the results that the stand-in's calls queue, when SteamAPI.RunCallbacks runs.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate m_Func;

        private Callback(DispatchDelegate func)
        {
            m_Func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            CallbackDispatcher.Register(typeof(T), param => callback.m_Func((T)param));
            return callback;
        }
    }

    /// <summary>The queue of pending callback results and the handlers registered per result type.</summary>
    internal static class CallbackDispatcher
    {
        private static readonly Dictionary<Type, List<Action<object>>> s_handlers = new Dictionary<Type, List<Action<object>>>();
        private static readonly Queue<object> s_queued = new Queue<object>();

        public static void Register(Type type, Action<object> handler)
        {
            List<Action<object>> list;
            if (!s_handlers.TryGetValue(type, out list))
            {
                list = new List<Action<object>>();
                s_handlers[type] = list;
            }
            list.Add(handler);
        }

        public static void Queue(object result)
        {
            s_queued.Enqueue(result);
        }

        public static void RunQueued()
        {
            int count = s_queued.Count;
            for (int i = 0; i < count; ++i)
            {
                object result = s_queued.Dequeue();
                List<Action<object>> list;
                if (s_handlers.TryGetValue(result.GetType(), out list))
                {
                    foreach (Action<object> handler in list.ToArray())
                    {
                        handler(result);
                    }
                }
            }
        }

        public static void Clear()
        {
            s_queued.Clear();
        }
    }
}
