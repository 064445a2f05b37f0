/*
 * Timeline track for AudioParameterClip clips bound to a GameObject. When Timeline builds its
 * mixer, each clip with a valid RTPC is relabelled with that RTPC's name, and an
 * AudioParameterPlayableBehaviourMixer with inputCount inputs is returned to blend the clips'
 * values.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace brivatia
{
    [TrackClipType( typeof( AudioParameterClip ) )]
    [TrackBindingType( typeof( GameObject ) )]
    [TrackColor( 0.596f, 0.984f, 0.596f )]
    public class AudioGameSyncTrack : TrackAsset
    {
        public override Playable CreateTrackMixer( PlayableGraph graph, GameObject go, int inputCount )
        {
            var clips = GetClips();
            foreach ( var timelineClip in clips )
            {
                var audioClip = (AudioParameterClip)timelineClip.asset;
                if ( audioClip.data != null && audioClip.data.rtpc != null && audioClip.data.rtpc.IsValid() )
                {
                    timelineClip.displayName = "RTPC: " + audioClip.data.rtpc.Name;
                }
            }
            return ScriptPlayable<AudioParameterPlayableBehaviourMixer>.Create( graph, inputCount );
        }
    }
}
