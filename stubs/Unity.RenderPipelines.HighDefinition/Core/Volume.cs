// Stands in for the Scriptable Render Pipeline core package (UnityEngine.Rendering.Volume, VolumeComponent,
// VolumeComponentMenuAttribute, IPostProcessComponent): volumes keep their settings; nothing blends or renders.
using System;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public float weight = 1f;
    }

    public class VolumeComponent : ScriptableObject
    {
    }

    public interface IPostProcessComponent
    {
        bool IsActive();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class VolumeComponentMenuAttribute : Attribute
    {
        private readonly string m_Menu;

        public VolumeComponentMenuAttribute(string menu) { m_Menu = menu; }
    }
}
