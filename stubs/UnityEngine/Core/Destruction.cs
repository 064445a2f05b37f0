// Stands in for the Unity engine: Object.Destroy (at the end of the frame) and DestroyImmediate, with
// OnDisable then OnDestroy over the whole hierarchy, as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Destruction
    {
        static readonly List<Object> s_Queue = new List<Object>();

        internal static void Queue(Object obj)
        {
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (obj.m_DestroyQueued)
            {
                return;
            }
            obj.m_DestroyQueued = true;
            s_Queue.Add(obj);
        }

        /// <summary>End of frame: destroys what was queued, including what the OnDestroy calls queue.</summary>
        internal static void ProcessQueue()
        {
            for (int guard = 0; guard < 64 && s_Queue.Count > 0; guard++)
            {
                Object[] due = s_Queue.ToArray();
                s_Queue.Clear();
                foreach (Object o in due)
                {
                    DestroyNow(o);
                }
            }
        }

        static readonly HashSet<Object> s_InProgress = new HashSet<Object>();

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed || !s_InProgress.Add(obj))
            {
                return;
            }
            try
            {
                DestroyOne(obj);
            }
            finally
            {
                s_InProgress.Remove(obj);
            }
        }

        static void DestroyOne(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                DestroyComponent(c);
                return;
            }
            ScriptableObject so = obj as ScriptableObject;
            if (so != null)
            {
                so.OnDestroying();
            }
            obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            c.OnDestroying();
            if (c.m_GameObject != null)
            {
                c.m_GameObject.RemoveComponent(c);
            }
            c.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            CollectAll(root, all);
            // The hierarchy is switched off first (OnDisable everywhere), then every script gets OnDestroy.
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed)
                    {
                        c.PrepareDestroy();
                    }
                }
            }
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed)
                    {
                        c.OnDestroying();
                    }
                }
            }
            if (root.m_Destroyed)
            {
                return;
            }
            root.m_Transform.DetachForDestroy();
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
                go.m_Destroyed = true;
            }
        }

        static void CollectAll(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                CollectAll(child.m_GameObject, list);
            }
        }

        internal static void Clear()
        {
            s_Queue.Clear();
        }
    }
}
