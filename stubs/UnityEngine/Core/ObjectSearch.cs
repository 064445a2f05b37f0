// Stands in for the Unity engine: the object searches (FindObjectsOfType, GameObject.Find, tags) over the
// loaded scenes, the DontDestroyOnLoad scene included; inactive objects only when asked for.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class ObjectSearch
    {
        /// <summary>Every GameObject of the loaded scenes in hierarchy order.</summary>
        static IEnumerable<GameObject> AllGameObjects(bool includeInactive)
        {
            foreach (SceneData scene in SceneManager.LoadedWithDontDestroy())
            {
                foreach (GameObject root in scene.roots.ToArray())
                {
                    foreach (GameObject go in Walk(root, includeInactive))
                    {
                        yield return go;
                    }
                }
            }
        }

        static IEnumerable<GameObject> Walk(GameObject go, bool includeInactive)
        {
            if (go.m_Destroyed || (!includeInactive && !go.m_ActiveSelf))
            {
                yield break;
            }
            yield return go;
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                foreach (GameObject g in Walk(child.m_GameObject, includeInactive))
                {
                    yield return g;
                }
            }
        }

        internal static List<Object> FindAll(Type type, bool includeInactive, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            bool gameObjects = type.IsAssignableFrom(typeof(GameObject));
            bool components = typeof(Component).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(Component)) || type.IsInterface;
            if (gameObjects || components)
            {
                foreach (GameObject go in AllGameObjects(includeInactive))
                {
                    if (gameObjects)
                    {
                        found.Add(go);
                    }
                    if (components)
                    {
                        foreach (Component c in go.m_Components)
                        {
                            if (!c.m_Destroyed && type.IsInstanceOfType(c))
                            {
                                found.Add(c);
                            }
                        }
                    }
                    if (firstOnly && found.Count > 0)
                    {
                        return found;
                    }
                }
            }
            foreach (ScriptableObject so in ScriptableObject.s_Live)
            {
                if (!so.m_Destroyed && type.IsInstanceOfType(so))
                {
                    found.Add(so);
                }
            }
            return found;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in AllGameObjects(false))
                {
                    if (go.name == name)
                    {
                        return go;
                    }
                }
                return null;
            }
            // A path: its first part names a root object ("/A/B" must start at a root, "A/B" may start anywhere).
            bool fromRoot = name[0] == '/';
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? "" : path.Substring(slash + 1);
            foreach (SceneData scene in SceneManager.LoadedWithDontDestroy())
            {
                foreach (GameObject root in scene.roots.ToArray())
                {
                    IEnumerable<GameObject> starts = fromRoot ? new[] { root } : Walk(root, true);
                    foreach (GameObject start in starts)
                    {
                        if (start.name != first)
                        {
                            continue;
                        }
                        Transform t = rest.Length > 0 ? start.m_Transform.Find(rest) : start.m_Transform;
                        if (t != null && t.m_GameObject.activeInHierarchy)
                        {
                            return t.m_GameObject;
                        }
                    }
                }
            }
            return null;
        }

        internal static List<GameObject> WithTag(string tag, bool firstOnly)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in AllGameObjects(false))
            {
                if (go.CompareTag(tag))
                {
                    found.Add(go);
                    if (firstOnly)
                    {
                        break;
                    }
                }
            }
            return found;
        }
    }

    /// <summary>GameObject.CreatePrimitive: the object and the mesh, renderer and collider stand-ins, where they exist.</summary>
    internal static class Primitives
    {
        /// <summary>
        /// Unlike Unity, which always adds a MeshFilter with the primitive's mesh, a MeshRenderer
        /// and a collider, this stub skips any of these types it lacks and never assigns a mesh.
        /// </summary>
        internal static GameObject Create(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            AddIfPresent(go, "UnityEngine.MeshFilter");
            AddIfPresent(go, "UnityEngine.MeshRenderer");
            switch (type)
            {
                case PrimitiveType.Sphere:
                    AddIfPresent(go, "UnityEngine.SphereCollider");
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    AddIfPresent(go, "UnityEngine.CapsuleCollider");
                    break;
                case PrimitiveType.Cube:
                    AddIfPresent(go, "UnityEngine.BoxCollider");
                    break;
                default:
                    AddIfPresent(go, "UnityEngine.MeshCollider");
                    break;
            }
            return go;
        }

        static void AddIfPresent(GameObject go, string typeName)
        {
            Type t = typeof(Object).Assembly.GetType(typeName);
            if (t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
            {
                go.AddComponent(t);
            }
        }
    }
}
