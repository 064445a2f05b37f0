// Stands in for the Timeline package's attributes (UnityEngine.Timeline.TrackClipTypeAttribute,
// TrackBindingTypeAttribute, TrackColorAttribute, CustomStyleAttribute): they tell the editor what a track holds and
// binds to and how to draw it; CreateDefaultClip reads the clip type, nothing reads the others here.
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
        public TrackBindingTypeAttribute(Type type)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CustomStyleAttribute : Attribute
    {
        public CustomStyleAttribute(string ussStyle)
        {
        }
    }
}
