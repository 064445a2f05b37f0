// Stands in for the Unity engine (UnityEngine.Resources, UnityEngine.TextAsset): the assets are the text files the
// project ships in its Resources folder (src/Resources, copied beside the program): Load answers a TextAsset of
// <path>.txt there when a text asset is asked for, else null. UnloadUnusedAssets has nothing to do and returns an
// operation already done.
using System;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string m_Text = string.Empty;

        public TextAsset()
        {
        }

        public TextAsset(string text)
        {
            m_Text = text;
        }

        public string text
        {
            get { return m_Text; }
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) || !File.Exists(file))
            {
                return null;
            }
            TextAsset asset = new TextAsset(File.ReadAllText(file));
            asset.name = Path.GetFileName(path);
            return asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }
}
