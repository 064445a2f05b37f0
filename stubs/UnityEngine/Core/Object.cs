// Stands in for the Unity engine (UnityEngine.Object): identity, Unity's null semantics for destroyed objects,
// Instantiate, Destroy and the object searches, run by the stand-in player loop (EngineLoop).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_lastInstanceId;

        internal int m_InstanceId;
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;
        string m_Name = "";

        public Object()
        {
            AssignInstanceId();
        }

        internal void AssignInstanceId()
        {
            // Objects made at run time get negative ids in Unity; any unique value will do.
            m_InstanceId = Interlocked.Decrement(ref s_lastInstanceId);
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        /// <summary>
        /// This base getter never checks m_Destroyed, so a destroyed object still gives its name
        /// here; Unity throws MissingReferenceException when the name of a destroyed object is
        /// read.
        /// </summary>
        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value ?? ""; }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_InstanceId;
        }

        /// <summary>True for a C# null and for an object that has been destroyed.</summary>
        internal static bool IsNullOrDestroyed(Object o)
        {
            return (object)o == null || o.m_Destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNullOrDestroyed(x);
            bool yNull = IsNullOrDestroyed(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNullOrDestroyed(exists);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)ObjectCloner.Instantiate(original, null, false, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)ObjectCloner.Instantiate(original, parent, true, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)ObjectCloner.Instantiate(original, null, false, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)ObjectCloner.Instantiate(original, parent, false, true, position, rotation);
        }

        // ---- Destroy ----

        /// <summary>The object goes at the end of the frame; until then it still compares non-null.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNullOrDestroyed(obj))
            {
                return;
            }
            Destruction.Queue(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNullOrDestroyed(obj))
            {
                return;
            }
            Destruction.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNullOrDestroyed(target))
            {
                return;
            }
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go == null)
            {
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SceneManagement.SceneManager.MoveRootToScene(go, SceneManagement.SceneManager.DontDestroyOnLoadScene());
        }

        // ---- Searches ----

        public static T FindObjectOfType<T>() where T : Object
        {
            List<Object> found = ObjectSearch.FindAll(typeof(T), false, true);
            return found.Count > 0 ? (T)found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>(false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<Object> found = ObjectSearch.FindAll(typeof(T), includeInactive, false);
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                result[i] = (T)found[i];
            }
            return result;
        }
    }
}
