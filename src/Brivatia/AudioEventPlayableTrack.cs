/*
 * Defines a timeline marker that posts the start or stop event of an AudioEvent component, and the
 * track that hosts AudioEventClip clips bound to a GameObject. When the track's mixer is built,
 * each clip is relabelled with its start event's name, and an AudioEventPlayableBehaviourMixer
 * with inputCount inputs is returned.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace brivatia
{
    [CustomStyle( "audioEventMarker" )]
    public class AudioEventMarker : Marker, INotification
    {
        public enum Action
        {
            Start,
            Stop,
        }

        [ComponentGuidType( typeof( AudioEvent ) )]
        public ComponentGuidReference audioEvent;
        public Action action;

        /// <summary>
        /// Every marker reports the default PropertyName as its notification id.
        /// </summary>
        public PropertyName id => new PropertyName();

        public void ExecuteAction()
        {
            // Does nothing if the reference, its GameObject or an AudioEvent component on it is
            // missing.
            if ( audioEvent != null && audioEvent.gameObject )
            {
                AudioEvent aEvent = audioEvent.gameObject.GetComponent<AudioEvent>();
                if ( aEvent )
                {
                    switch ( action )
                    {
                        case Action.Start:
                            aEvent.PostStartEvent();
                            break;
                        case Action.Stop:
                            aEvent.PostStopEvent();
                            break;
                    }
                }
            }
        }
    }

    [TrackClipType( typeof( AudioEventClip ) )]
    [TrackBindingType( typeof( GameObject ) )]
    [TrackColor( 0.925f, 0.364f, 0.341f )]
    public class AudioEventTrack : TrackAsset
    {
        public override Playable CreateTrackMixer( PlayableGraph graph, GameObject go, int inputCount )
        {
            var clips = GetClips();
            foreach ( var timelineClip in clips )
            {
                // TrackClipType limits this track to AudioEventClip assets, and this cast relies
                // on that.
                var audioClip = (AudioEventClip)timelineClip.asset;
                if ( audioClip.data != null && audioClip.data.startEvent != null && audioClip.data.startEvent.IsValid() )
                {
                    timelineClip.displayName = "Event: " + audioClip.data.startEvent.Name;
                }
            }
            return ScriptPlayable<AudioEventPlayableBehaviourMixer>.Create( graph, inputCount );
        }
    }
}
