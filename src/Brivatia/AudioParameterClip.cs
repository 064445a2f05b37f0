/*
 * Timeline clip asset for RTPC values: it creates a script playable from its serialized
 * AudioParameterPlayableBehaviour template and allows blending, but not looping, on the timeline.
 */
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace brivatia
{
    public class AudioParameterClip : PlayableAsset, ITimelineClipAsset
    {
        public AudioParameterPlayableBehaviour data;

        public ClipCaps clipCaps
        {
            get { return ClipCaps.Blending; }
        }

        public override Playable CreatePlayable( PlayableGraph graph, UnityEngine.GameObject owner )
        {
            return ScriptPlayable<AudioParameterPlayableBehaviour>.Create( graph, data );
        }
    }
}
