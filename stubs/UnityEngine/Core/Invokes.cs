// Stands in for the Unity engine: the timer behind MonoBehaviour.Invoke and InvokeRepeating (scaled time,
// run by the player loop just before Update).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Invokes
    {
        sealed class Pending
        {
            public MonoBehaviour target;
            public string methodName;
            public double dueTime;
            public float repeatRate;
            public bool cancelled;
        }

        static readonly List<Pending> s_Pending = new List<Pending>();

        internal static void Add(MonoBehaviour target, string methodName, float time, float repeatRate)
        {
            if (repeatRate >= 0f && repeatRate <= 0.00001f)
            {
                Debug.LogError("Invoke repeat rate has to be larger than 0.00001F");
                return;
            }
            Pending p = new Pending();
            p.target = target;
            p.methodName = methodName;
            p.dueTime = Time.s_Time + Math.Max(0f, time);
            p.repeatRate = repeatRate;
            s_Pending.Add(p);
        }

        internal static void CancelAll(MonoBehaviour target, string methodName = null)
        {
            for (int i = s_Pending.Count - 1; i >= 0; i--)
            {
                if (s_Pending[i].target == (object)target && (methodName == null || s_Pending[i].methodName == methodName))
                {
                    s_Pending[i].cancelled = true;
                    s_Pending.RemoveAt(i);
                }
            }
        }

        internal static void Run()
        {
            if (s_Pending.Count == 0)
            {
                return;
            }
            foreach (Pending p in s_Pending.ToArray())
            {
                if (p.cancelled || p.dueTime > Time.s_Time)
                {
                    continue;
                }
                if (p.repeatRate > 0f)
                {
                    p.dueTime += p.repeatRate;
                }
                else
                {
                    p.cancelled = true;
                    s_Pending.Remove(p);
                }
                if (Object.IsNullOrDestroyed(p.target))
                {
                    continue;
                }
                MethodInfo m = Messages.FindMethod(p.target.GetType(), p.methodName, Type.EmptyTypes);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + p.target.GetType().Name + "." + p.methodName + " couldn't be called.");
                    continue;
                }
                Messages.Call(p.target, m);
            }
        }

        internal static void Clear()
        {
            s_Pending.Clear();
        }
    }
}
