// Stands in for the Unity engine (UnityEngine.AnimationClip, AnimationEvent): a clip's length is kept; a clip made
// here holds no curves and no events.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }

        public AnimationEvent[] events { get { return new AnimationEvent[0]; } }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }
}
