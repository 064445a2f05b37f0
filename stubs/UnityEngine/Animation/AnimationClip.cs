// Stands in for the Unity engine (UnityEngine.Motion, AnimationClip, AnimationEvent): a clip's settings and events
// are kept; a clip holds no curves, so it is empty and sampling it changes nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Motion : Object
    {
    }

    public class AnimationClip : Motion
    {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public AnimationClip()
        {
            frameRate = 60f;
        }

        public float length { get; set; }
        public float frameRate { get; set; }

        public AnimationEvent[] events
        {
            get { return m_Events.ToArray(); }
            set
            {
                m_Events.Clear();
                if (value != null)
                {
                    m_Events.AddRange(value);
                    m_Events.Sort((a, b) => a.time.CompareTo(b.time));
                }
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            if (evt == null)
            {
                return;
            }
            m_Events.Add(evt);
            m_Events.Sort((a, b) => a.time.CompareTo(b.time));
        }
    }

    public sealed class AnimationEvent
    {
        public AnimationEvent()
        {
            functionName = string.Empty;
            stringParameter = string.Empty;
        }

        public string functionName { get; set; }
        public float time { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }
}
