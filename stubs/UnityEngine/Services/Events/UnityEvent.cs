// Stands in for the Unity engine (UnityEngine.Events: UnityEventBase, UnityEvent, UnityEvent<T0>,
// UnityEvent<T0, T1>, UnityAction): listeners added at run time are called in the order added. There are no
// persistent (inspector-set) listeners, since no scene data is loaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_Calls = new List<Delegate>();

        internal void AddCall(Delegate call)
        {
            if (call != null)
            {
                m_Calls.Add(call);
            }
        }

        internal void RemoveCall(Delegate call)
        {
            // As in Unity, every registration of the same target and method is removed.
            if (call != null)
            {
                m_Calls.RemoveAll(c => c.Equals(call));
            }
        }

        /// <summary>The listeners at the moment of the call, so a listener may add or remove listeners.</summary>
        internal Delegate[] CallsSnapshot()
        {
            return m_Calls.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in CallsSnapshot())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in CallsSnapshot())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate call in CallsSnapshot())
            {
                ((UnityAction<T0, T1>)call)(arg0, arg1);
            }
        }
    }
}
