/*
 * Per-clip behaviour that starts a Wwise event on the audio object assigned by the mixer while its
 * clip is playing, and stops that event on pause. eventId holds the playing id, and 0 means
 * nothing is active. Because of this, ProcessFrame posts at most once per play and
 * OnBehaviourPause only stops an event it started. The track mixer reads the RTPC and volume
 * fields; this class does not use them.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace brivatia
{
    [Serializable]
    public class AudioEventPlayableBehaviour : PlayableBehaviour
    {
        public AK.Wwise.Event startEvent;
        public AK.Wwise.Event stopEvent;
        [Tooltip("This RTPC will behave like a volume slider when the track blends in, out, or with another track - it will fade from 0 at the start of the blend to whatever value is set on the curve")]
        public AK.Wwise.RTPC volumeRtpc;
        [Tooltip("This RTPC will not be affected by in/out blends (but will interpolate if blended with another track that has the same RTPC)")]
        public AK.Wwise.RTPC rtpc;

        public float parameterValue;
        public float volumeValue = 1;

        public AudioObject audioObject { get; set; }

        /// <summary>
        /// Stays zero until ProcessFrame posts the start event, and is reset to zero on pause so
        /// that the next play posts again.
        /// </summary>
        uint eventId;


        public override void OnBehaviourPause( Playable playable, FrameData info )
        {
            if ( !Application.isPlaying )
            {
                return;
            }

            if ( eventId != 0 && audioObject != null )
            {
                // A valid stop event pairs with the PostStartEvent call below; otherwise the start
                // event is stopped by its playing id.
                if ( stopEvent.IsValid() )
                {
                    AudioEventInterface.PostStopEvent( stopEvent, audioObject );
                }
                else
                {
                    AudioEventInterface.StopEvent( startEvent, audioObject, eventId );
                }
                eventId = 0;
            }
        }

        public override void ProcessFrame( Playable playable, FrameData info, object playerData )
        {
            if ( !Application.isPlaying )
            {
                return;
            }

            if ( info.effectivePlayState == PlayState.Playing )
            {
                if ( audioObject != null && eventId == 0 )
                {
                    if ( stopEvent.IsValid() )
                    {
                        eventId = AudioEventInterface.PostStartEvent( startEvent, audioObject );
                    }
                    else
                    {
                        eventId = AudioEventInterface.PostEvent( startEvent, audioObject );
                    }
                }
            }
        }
    }
}
