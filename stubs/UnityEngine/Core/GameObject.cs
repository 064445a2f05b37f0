// Stands in for the Unity engine (UnityEngine.GameObject): a real hierarchy of components with activation,
// scene membership, tags and layers; searches cover the loaded scenes.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal Transform m_Transform;
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;
        internal string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            Build(name, typeof(Transform));
            SceneManager.AddRoot(this, SceneManager.ActiveSceneData());
            m_Transform.OnHierarchyActivated();
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            if (components == null)
            {
                return;
            }
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        /// <summary>Used by Instantiate: a detached object with a transform of the given type and no scene yet.</summary>
        internal GameObject(string name, Type transformType, bool activeSelf)
        {
            m_ActiveSelf = activeSelf;
            Build(name, transformType);
        }

        void Build(string objectName, Type transformType)
        {
            this.name = objectName;
            Transform t = (Transform)ComponentFactory.Create(transformType);
            t.m_GameObject = this;
            m_Transform = t;
            m_Components.Add(t);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and fails otherwise.
        /// </summary>
        public int layer { get; set; }

        /// <summary>"Untagged" until set (the start program tags its cameras and player, e.g. "MainCamera").</summary>
        public string tag
        {
            get { return m_Tag; }
            // Any other string is kept as given; Unity throws for a tag not defined in the
            // project's tag list.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool CompareTag(string tag)
        {
            // An undefined tag just gives false here, where Unity logs an error.
            return m_Tag == tag;
        }

        public Scene scene
        {
            get { return m_Scene != null ? new Scene(m_Scene.handle) : default(Scene); }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        /// <summary>False inside a prefab asset: it is in no scene and gets no messages.</summary>
        public bool activeInHierarchy
        {
            get { return ActiveSelfUpTheChain() && !(m_Scene != null && m_Scene.isPrefabAssets); }
        }

        /// <summary>This object and all its parents active: what GetComponent(s)InChildren/InParent look at, so
        /// they answer on a prefab asset as on a scene object.</summary>
        internal bool ActiveSelfUpTheChain()
        {
            if (m_Destroyed)
            {
                return false;
            }
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.m_ActiveSelf)
                {
                    return false;
                }
            }
            return true;
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now)
            {
                Activation.HierarchyChanged(this, now);
            }
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed)
            {
                return null;
            }
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract
                || componentType.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a component type that can be added.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return ReplaceTransform(componentType);
            }
            foreach (Type required in ComponentFactory.RequiredComponents(componentType))
            {
                if (ComponentQuery.First(this, required) == null && !required.IsAbstract)
                {
                    AddComponent(required);
                }
            }
            Component c = ComponentFactory.Create(componentType);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (activeInHierarchy)
            {
                c.OnHierarchyActivated();
            }
            return c;
        }

        Component ReplaceTransform(Type transformType)
        {
            if (transformType.IsInstanceOfType(m_Transform))
            {
                Debug.LogError("AddComponent: " + name + " already has a " + transformType.Name + ".");
                return null;
            }
            Transform old = m_Transform;
            Transform t = (Transform)ComponentFactory.Create(transformType);
            t.m_GameObject = this;
            t.TakeOver(old);
            m_Transform = t;
            m_Components[0] = t;
            old.m_Destroyed = true;
            if (activeInHierarchy)
            {
                t.OnHierarchyActivated();
            }
            return t;
        }

        internal void RemoveComponent(Component c)
        {
            m_Components.Remove(c);
        }

        public T GetComponent<T>()
        {
            return (T)(object)ComponentQuery.First(this, typeof(T));
        }

        public T[] GetComponents<T>()
        {
            List<Component> found = new List<Component>();
            ComponentQuery.AllOn(this, typeof(T), found);
            return ComponentQuery.ToArray<T>(found);
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)ComponentQuery.FirstInChildren(this, typeof(T), false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)ComponentQuery.FirstInChildren(this, typeof(T), includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<Component> found = new List<Component>();
            ComponentQuery.AllInChildren(this, typeof(T), includeInactive, found);
            return ComponentQuery.ToArray<T>(found);
        }


        // ---- Messages ----

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            Messages.Send(this, methodName, value, true, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Messages.Send(this, methodName, null, false, options);
        }

        // ---- Searches ----

        public static GameObject Find(string name)
        {
            return ObjectSearch.FindGameObject(name);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            List<GameObject> found = ObjectSearch.WithTag(tag, true);
            return found.Count > 0 ? found[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return ObjectSearch.WithTag(tag, false).ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            return Primitives.Create(type);
        }
    }
}
