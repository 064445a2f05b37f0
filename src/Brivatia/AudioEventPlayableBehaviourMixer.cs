/*
 * Track mixer for audio-event clips. Each frame in play mode it keeps one registered audio object
 * for the bound GameObject and hands it to every clip behaviour. It then blends their RTPC and
 * volume RTPC values by input weight and commits them in one batch. The audio object is
 * unregistered and dropped when every clip's local time has reached its duration, or when the
 * graph stops or is destroyed.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace brivatia
{
    public class AudioEventPlayableBehaviourMixer : PlayableBehaviour
    {
        AudioObject audioObject;
        GameObject boundGameObject;

        public override void ProcessFrame( Playable playable, FrameData info, object playerData )
        {
            if ( !Application.isPlaying )
            {
                return;
            }

            boundGameObject = playerData as GameObject;

            // Registers an audio object when playing with a bound object, and unregisters it on
            // pause.
            AudioPlayableUtils.EnsureAudioObject( info.effectivePlayState, boundGameObject, ref audioObject );

            if ( audioObject != null )
            {
                int inputCount = playable.GetInputCount();
                int finishedCount = 0;
                AudioEventPlayableBehaviour prevBehaviour = null;
                for ( int i = 0; i < inputCount; i++ )
                {
                    float mixerWeight = playable.GetInputWeight( i );
                    ScriptPlayable<AudioEventPlayableBehaviour> inputPlayable = (ScriptPlayable<AudioEventPlayableBehaviour>)playable.GetInput( i );
                    AudioEventPlayableBehaviour input = inputPlayable.GetBehaviour();
                    // Clip behaviours only post or stop events once they hold this object.
                    input.audioObject = audioObject;

                    if ( inputPlayable.GetTime() >= inputPlayable.GetDuration() )
                    {
                        ++finishedCount;
                    }

                    uint id;
                    // When this input and the one before it drive the same valid RTPC, the value
                    // crossfades by this input's weight: previous 0, this 10 and weight 0.25 give
                    // 2.5.
                    if ( AudioPlayableUtils.AreRTPCsValidAndEqual( prevBehaviour?.rtpc, input.rtpc, out id ) )
                    {
                        float interpolatedValue = Mathf.Lerp( prevBehaviour.parameterValue, input.parameterValue, mixerWeight );
                        audioObject.SetRtpcValue( id, interpolatedValue );
                    }
                    else if ( input.rtpc != null )
                    {
                        audioObject.SetRtpcValue( input.rtpc.Id, input.parameterValue );
                    }

                    uint volumeRtpcId;
                    if ( AudioPlayableUtils.AreRTPCsValidAndEqual( prevBehaviour?.volumeRtpc, input.volumeRtpc, out volumeRtpcId ) )
                    {
                        float interpolatedValue = Mathf.Lerp( prevBehaviour.volumeValue, input.volumeValue, mixerWeight );
                        audioObject.SetRtpcValue( volumeRtpcId, interpolatedValue );
                    }
                    else if ( input.volumeRtpc != null )
                    {
                        // Outside a same-RTPC blend the volume scales with weight, so a clip
                        // fading in from weight 0 to 1 ramps a volumeValue of 1 from 0 up to 1.
                        audioObject.SetRtpcValue( input.volumeRtpc.Id, input.volumeValue * mixerWeight );
                    }

                    prevBehaviour = input;
                }
                audioObject.CommitRtpcValues();

                // no need to process any more if all clips are finished
                if ( finishedCount >= inputCount )
                {
                    UnregisterAudioObject();
                }
            }

            base.ProcessFrame( playable, info, playerData );
        }

        void UnregisterAudioObject()
        {
            // Only releases an object that is still marked in use, and clears the field so that
            // the next playing frame registers a new one.
            if ( audioObject != null && audioObject.isInUse )
            {
                AudioObjectManager.Unregister( audioObject );
                audioObject = null;
            }
        }

        public override void OnGraphStop( Playable playable )
        {
            base.OnGraphStop( playable );
            // director has entered STOPPED mode
            UnregisterAudioObject();
        }

        public override void OnPlayableDestroy( Playable playable )
        {
            base.OnPlayableDestroy( playable );
            // director is being Destroyed
            UnregisterAudioObject();
        }
    }
}
