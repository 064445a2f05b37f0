// Stands in for the Unity engine (UnityEngine.Playables.PlayableBehaviour, IPlayableBehaviour, FrameData): the
// callbacks the graph model makes on script behaviours, and the frame information passed to them.
namespace UnityEngine.Playables
{
    public interface IPlayableBehaviour
    {
    }

    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        internal PlayableBehaviour Copy()
        {
            return (PlayableBehaviour)MemberwiseClone();
        }

        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    public struct FrameData
    {
        readonly PlayState m_EffectivePlayState;

        internal FrameData(PlayState effectivePlayState)
        {
            m_EffectivePlayState = effectivePlayState;
        }

        public PlayState effectivePlayState { get { return m_EffectivePlayState; } }
    }

    public enum PlayState
    {
        Paused = 0,
        Playing = 1
    }

    public enum DirectorUpdateMode
    {
        DSPClock = 0,
        GameTime = 1,
        UnscaledGameTime = 2,
        Manual = 3
    }
}
