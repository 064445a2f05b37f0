// Stands in for the Visual Effect Graph's property binders (UnityEngine.VFX.Utility: VFXBinderBase,
// VFXBinderAttribute, VFXPropertyBindingAttribute, ExposedProperty): the base of the game's binders and the
// attributes and property names they use.
using System;

namespace UnityEngine.VFX.Utility
{
    public abstract class VFXBinderBase : MonoBehaviour
    {
        public abstract bool IsValid(VisualEffect component);

        public abstract void UpdateBinding(VisualEffect component);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class VFXBinderAttribute : Attribute
    {
        private readonly string menuPath;

        public VFXBinderAttribute(string menuPath)
        {
            this.menuPath = menuPath;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class VFXPropertyBindingAttribute : Attribute
    {
        private readonly string[] editorTypes;

        public VFXPropertyBindingAttribute(params string[] editorTypes)
        {
            this.editorTypes = editorTypes;
        }
    }

    // A graph property name and its id, as Shader.PropertyToID gives it.
    [Serializable]
    public class ExposedProperty
    {
        private string m_Name;

        private ExposedProperty(string name)
        {
            m_Name = name;
        }

        public static implicit operator ExposedProperty(string name)
        {
            return new ExposedProperty(name);
        }

        public static implicit operator int(ExposedProperty property)
        {
            return Shader.PropertyToID(property.m_Name);
        }
    }
}
