// Stands in for the Unity engine (UnityEngine.ScriptableObject): data objects; CreateInstance and Instantiate
// give them Awake and OnEnable, Destroy gives OnDisable and OnDestroy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();
        bool m_Registered;

        /// <summary>
        /// CreateInstance(Type) is internal in this stub, while Unity makes it public and also has
        /// a CreateInstance(string) overload, which is absent here.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        internal static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                Debug.LogError("CreateInstance: " + type + " is not a ScriptableObject class that can be created.");
                return null;
            }
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            ObjectCloner.FillSerializedDefaults(so);
            so.Register();
            return so;
        }

        /// <summary>The object now exists for the engine: Awake, then OnEnable.</summary>
        internal void Register()
        {
            if (m_Registered)
            {
                return;
            }
            m_Registered = true;
            s_Live.Add(this);
            ScriptInfo info = ScriptInfo.Get(GetType());
            Messages.Call(this, info.Awake);
            if (!m_Destroyed)
            {
                Messages.Call(this, info.OnEnable);
            }
        }

        internal void OnDestroying()
        {
            if (m_Registered)
            {
                ScriptInfo info = ScriptInfo.Get(GetType());
                Messages.Call(this, info.OnDisable);
                Messages.Call(this, info.OnDestroy);
                s_Live.Remove(this);
            }
        }
    }
}
