// Stands in for the Unity engine (UnityEngine.AnimationClip, AnimationEvent): a clip made here is empty: no curves,
// no events, no length.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get { return 0f; } }

        public AnimationEvent[] events { get { return new AnimationEvent[0]; } }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; internal set; }
        public string stringParameter { get; internal set; }
        public Object objectReferenceParameter { get; internal set; }
    }
}
