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
        public enum EvaluationType
        {
            Evaluate = 0,
            Playback = 1
        }

        readonly double m_DeltaTime;
        readonly float m_Weight;
        readonly EvaluationType m_EvaluationType;
        readonly PlayState m_EffectivePlayState;

        internal FrameData(double deltaTime, float weight, EvaluationType evaluationType, PlayState effectivePlayState)
        {
            m_DeltaTime = deltaTime;
            m_Weight = weight;
            m_EvaluationType = evaluationType;
            m_EffectivePlayState = effectivePlayState;
        }

        public float deltaTime { get { return (float)m_DeltaTime; } }
        public float weight { get { return m_Weight; } }
        public float effectiveWeight { get { return m_Weight; } }
        public EvaluationType evaluationType { get { return m_EvaluationType; } }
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

    public enum DirectorWrapMode
    {
        Hold = 0,
        Loop = 1,
        None = 2
    }
}
