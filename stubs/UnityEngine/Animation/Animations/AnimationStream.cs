// Stands in for the Unity engine (UnityEngine.Animations.AnimationStream, IAnimationJob): the stream an animation
// job reads and writes. No graph runs jobs, so a stream is empty: its time step is zero.
namespace UnityEngine.Animations
{
    public interface IAnimationJob
    {
        void ProcessAnimation(AnimationStream stream);
        void ProcessRootMotion(AnimationStream stream);
    }

    public struct AnimationStream
    {
        public float deltaTime { get { return 0f; } }
    }
}
