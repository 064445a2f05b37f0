// Stands in for the Unity engine (UnityEngine.Playables.PlayableAsset, PlayableBinding): an asset that builds
// playables, its duration and the outputs it declares.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        // An asset with no set length lasts forever, as the engine reports.
        public virtual double duration { get { return double.PositiveInfinity; } }

        public virtual IEnumerable<PlayableBinding> outputs { get { return new PlayableBinding[0]; } }
    }

    public struct PlayableBinding
    {
        readonly string m_StreamName;
        readonly Object m_SourceObject;

        internal PlayableBinding(string streamName, Object sourceObject)
        {
            m_StreamName = streamName;
            m_SourceObject = sourceObject;
        }

        public string streamName { get { return m_StreamName; } }
        public Object sourceObject { get { return m_SourceObject; } }
    }
}
