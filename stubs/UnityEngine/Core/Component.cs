// Stands in for the Unity engine (UnityEngine.Component, UnityEngine.Behaviour): a part of a GameObject; the
// GetComponent family forwards to the GameObject. Every component goes through the player loop's life cycle:
// Awake, OnEnable, Start, the updates, OnDisable, OnDestroy, found by name (scripts and the engine stand-ins
// alike; a Component without "enabled" counts as enabled).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        ScriptInfo m_Info;
        internal readonly long m_Seq;
        internal bool m_Awoken;
        internal bool m_Live;
        internal bool m_Started;
        internal bool m_StartQueued;

        public Component()
        {
            m_Seq = ScriptRegistry.NextSeq();
        }

        internal ScriptInfo Info
        {
            get
            {
                if (m_Info == null)
                {
                    m_Info = ScriptInfo.Get(GetType());
                }
                return m_Info;
            }
        }

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject != null ? m_GameObject.m_Transform : null; }
        }

        internal override string GetName()
        {
            return m_GameObject != null ? m_GameObject.name : base.GetName();
        }

        internal override void SetName(string value)
        {
            if (m_GameObject != null)
            {
                m_GameObject.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        public string tag
        {
            get { return m_GameObject.m_Tag; }
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.CompareTag(tag);
        }

        internal virtual bool IsEnabledSelf()
        {
            return true;
        }

        /// <summary>The GameObject became active in the hierarchy, or this was added to an active one:
        /// Awake the first time, then OnEnable if enabled.</summary>
        internal virtual void OnHierarchyActivated()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Messages.Call(this, Info.Awake);
                if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
                {
                    return;
                }
            }
            if (IsEnabledSelf() && !m_Live)
            {
                GoLive();
            }
        }

        /// <summary>The GameObject stopped being active in the hierarchy.</summary>
        internal virtual void OnHierarchyDeactivated()
        {
            if (m_Live)
            {
                GoDormant();
            }
        }

        /// <summary>enabled changed on an awake component of an active object.</summary>
        internal void EnabledChanged()
        {
            if (!m_Awoken || m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (IsEnabledSelf() && !m_Live)
            {
                GoLive();
            }
            else if (!IsEnabledSelf() && m_Live)
            {
                GoDormant();
            }
        }

        void GoLive()
        {
            m_Live = true;
            ScriptRegistry.Add(this);
            Messages.Call(this, Info.OnEnable);
        }

        void GoDormant()
        {
            m_Live = false;
            ScriptRegistry.Remove(this);
            Messages.Call(this, Info.OnDisable);
        }

        /// <summary>First half of destruction: OnDisable if enabled on an active object.</summary>
        internal virtual void PrepareDestroy()
        {
            if (m_Live)
            {
                GoDormant();
            }
        }

        /// <summary>Destruction: OnDisable if still enabled, then OnDestroy if it was ever awake.</summary>
        internal void OnDestroying()
        {
            PrepareDestroy();
            if (m_Awoken)
            {
                Messages.Call(this, Info.OnDestroy);
            }
        }

        internal void RunStart()
        {
            m_Started = true;
            IEnumerator routine = Messages.Call(this, Info.Start) as IEnumerator;
            MonoBehaviour mb = this as MonoBehaviour;
            if (routine != null && mb != null && !m_Destroyed && m_GameObject.activeInHierarchy)
            {
                Coroutines.Start(mb, routine);
            }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)ComponentQuery.FirstInParent(m_GameObject, typeof(T), false);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = (T)(object)ComponentQuery.First(m_GameObject, typeof(T));
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = ComponentQuery.First(m_GameObject, type);
            return component != null;
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                EnabledChanged();
            }
        }

        internal override bool IsEnabledSelf()
        {
            return m_Enabled;
        }

        /// <summary>True from just before OnEnable to just before OnDisable, as in Unity.</summary>
        public bool isActiveAndEnabled
        {
            get { return m_Live; }
        }
    }
}
