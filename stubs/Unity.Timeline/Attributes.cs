// Stands in for the Timeline package's attributes (UnityEngine.Timeline.TrackClipTypeAttribute,
// TrackBindingTypeAttribute, TrackColorAttribute, CustomStyleAttribute): they record what a track holds and binds to
// and how the editor draws it.
using System;

namespace UnityEngine.Timeline
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;

        public TrackClipTypeAttribute(Type clipClass)
        {
            inspectedType = clipClass;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;

        public TrackBindingTypeAttribute(Type type)
        {
            this.type = type;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        readonly Color m_Color;

        public TrackColorAttribute(float r, float g, float b)
        {
            m_Color = new Color(r, g, b);
        }

        public Color color { get { return m_Color; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomStyleAttribute : Attribute
    {
        public readonly string ussStyle;

        public CustomStyleAttribute(string ussStyle)
        {
            this.ussStyle = ussStyle;
        }
    }
}
