/*
 * Timeline clip asset for audio events: each clip builds a script playable whose
 * AudioEventPlayableBehaviour comes from the serialized data template, and tells the Timeline
 * editor that the clip supports looping and blending.
 */
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace brivatia
{
    public class AudioEventClip : PlayableAsset, ITimelineClipAsset
    {
        public AudioEventPlayableBehaviour data;

        public ClipCaps clipCaps
        {
            get { return ClipCaps.Looping | ClipCaps.Blending; }
        }

        public override double duration
        {
            get { return base.duration; }
        }

        public override Playable CreatePlayable( PlayableGraph graph, UnityEngine.GameObject owner )
        {
            return ScriptPlayable<AudioEventPlayableBehaviour>.Create( graph, data );
        }
    }
}
