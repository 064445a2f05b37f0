// Stands in for the Unity engine (UnityEngine.SceneManagement.Scene, LoadSceneMode): a handle to a scene held
// by the stand-in SceneManager. There are no scene files: a scene is a name, a build index and its objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    /// <summary>What the scene manager keeps about one scene.</summary>
    internal sealed class SceneData
    {
        internal readonly int handle;
        internal string name;
        internal string path;
        internal int buildIndex;
        internal bool isLoaded = true;
        /// <summary>The holder of the prefab assets: not a scene Unity would list or search.</summary>
        internal bool isPrefabAssets;
        internal readonly List<GameObject> roots = new List<GameObject>();

        internal SceneData(int handle, string name, string path, int buildIndex)
        {
            this.handle = handle;
            this.name = name;
            this.path = path;
            this.buildIndex = buildIndex;
        }
    }

    public struct Scene
    {
        readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        internal SceneData Data
        {
            get { return SceneManager.DataOf(m_Handle); }
        }

        internal int handle
        {
            get { return m_Handle; }
        }

        public string name
        {
            get { SceneData d = Data; return d != null ? d.name : null; }
        }

        public string path
        {
            get { SceneData d = Data; return d != null ? d.path : null; }
        }

        public int buildIndex
        {
            get { SceneData d = Data; return d != null ? d.buildIndex : -1; }
        }

        public bool isLoaded
        {
            get { SceneData d = Data; return d != null && d.isLoaded; }
        }

        public int rootCount
        {
            get { SceneData d = Data; return d != null ? d.roots.Count : 0; }
        }

        public bool IsValid()
        {
            SceneData d = Data;
            return d != null && d.isLoaded;
        }

        public GameObject[] GetRootGameObjects()
        {
            SceneData d = Data;
            return d != null && d.isLoaded ? d.roots.ToArray() : new GameObject[0];
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            SceneData d = Data;
            if (d != null && d.isLoaded)
            {
                rootGameObjects.AddRange(d.roots);
            }
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle == rhs.m_Handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle != rhs.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && ((Scene)other).m_Handle == m_Handle;
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }
}
