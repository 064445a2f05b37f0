// Stands in for the Unity engine (UnityEngine.Resources, UnityEngine.TextAsset): there are no assets, so every
// Load answers null, and UnloadUnusedAssets has nothing to do and returns an operation already done.
using System;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            return null;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }
}
