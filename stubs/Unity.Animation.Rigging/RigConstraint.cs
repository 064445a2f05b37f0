// Stands in for the Animation Rigging package (UnityEngine.Animations.Rigging.RigConstraint<TJob, TData, TBinder>,
// IWeightedAnimationJob, IAnimationJobData, AnimationJobBinder<TJob, TData>): the types a custom constraint is built
// from. No rig builder runs, so no job is created or evaluated.
namespace UnityEngine.Animations.Rigging
{
    public interface IWeightedAnimationJob : IAnimationJob
    {
        FloatProperty jobWeight { get; set; }
    }

    public interface IAnimationJobData
    {
        bool IsValid();
        void SetDefaultValues();
    }

    public abstract class AnimationJobBinder<TJob, TData>
        where TJob : struct, IAnimationJob
        where TData : struct, IAnimationJobData
    {
        public abstract TJob Create(Animator animator, ref TData data, Component component);
        public abstract void Destroy(TJob job);
    }

    public class RigConstraint<TJob, TData, TBinder> : MonoBehaviour
        where TJob : struct, IWeightedAnimationJob
        where TData : struct, IAnimationJobData
        where TBinder : AnimationJobBinder<TJob, TData>, new()
    {
    }
}
