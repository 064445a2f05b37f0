// Stands in for the Unity engine (UnityEngine.Component): a part of a GameObject; the GetComponent family
// forwards to the GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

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

        /// <summary>The GameObject became active in the hierarchy, or this was added to an active one.</summary>
        internal virtual void OnHierarchyActivated()
        {
        }

        /// <summary>The GameObject stopped being active in the hierarchy.</summary>
        internal virtual void OnHierarchyDeactivated()
        {
        }

        /// <summary>Called once when the component is destroyed, before it is marked destroyed.</summary>
        internal virtual void OnDestroying()
        {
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
                OnEnabledChanged();
            }
        }

        internal virtual void OnEnabledChanged()
        {
        }

        public bool isActiveAndEnabled
        {
            get { return IsActiveAndEnabled(); }
        }

        internal virtual bool IsActiveAndEnabled()
        {
            return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
        }
    }
}
