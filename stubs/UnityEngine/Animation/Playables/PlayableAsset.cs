// Stands in for the Unity engine (UnityEngine.Playables.PlayableAsset, IPlayableAsset, PlayableBinding): an asset
// that builds playables, its duration and the outputs it declares.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public interface IPlayableAsset
    {
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        // An asset with no set length lasts forever, as the engine reports.
        public virtual double duration { get { return PlayableBinding.DefaultDuration; } }

        public virtual IEnumerable<PlayableBinding> outputs { get { return new PlayableBinding[0]; } }
    }

    public struct PlayableBinding
    {
        public static readonly double DefaultDuration = double.PositiveInfinity;

        readonly string m_StreamName;
        readonly Object m_SourceObject;
        readonly System.Type m_OutputTargetType;

        internal PlayableBinding(string streamName, Object sourceObject, System.Type outputTargetType)
        {
            m_StreamName = streamName;
            m_SourceObject = sourceObject;
            m_OutputTargetType = outputTargetType;
        }

        public string streamName { get { return m_StreamName; } }
        public Object sourceObject { get { return m_SourceObject; } }
        public System.Type outputTargetType { get { return m_OutputTargetType; } }
    }
}
