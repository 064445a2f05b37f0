/*
 * Track mixer that, each frame in play mode, turns its clips' RTPC values into weighted values and
 * sends them to the bound audio object or globally. Consecutive inputs that drive the same valid
 * RTPC are crossfaded instead of scaled.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace brivatia
{
    public class AudioParameterPlayableBehaviourMixer : PlayableBehaviour
    {
        AudioObject audioObject;

        public override void ProcessFrame( Playable playable, FrameData info, object playerData )
        {
            if ( !Application.isPlaying )
            {
                return;
            }

            var boundGameObject = playerData as GameObject;

            AudioPlayableUtils.EnsureAudioObject( info.effectivePlayState, boundGameObject, ref audioObject );

            int inputCount = playable.GetInputCount();
            AudioParameterPlayableBehaviour prevBehavior = null;
            for ( int i = 0; i < inputCount; i++ )
            {
                ScriptPlayable<AudioParameterPlayableBehaviour> inputPlayable = (ScriptPlayable<AudioParameterPlayableBehaviour>)playable.GetInput( i );
                AudioParameterPlayableBehaviour input = inputPlayable.GetBehaviour();
                float inputWeight = playable.GetInputWeight( i );

                // A lone clip scales its value by weight: a value of 4 at weight 0.5 sends 2.
                float mixValue = input.value * inputWeight;

                uint rtpcId;
                bool sameRtpcAsPrevious = AudioPlayableUtils.AreRTPCsValidAndEqual( input.rtpc, prevBehavior?.rtpc, out rtpcId );
                if ( sameRtpcAsPrevious )
                {
                    // Crossfade between neighbouring clips: previous 2, this 8 and weight 0.5 give
                    // 5.
                    mixValue = Mathf.Lerp( prevBehavior.value, input.value, inputWeight );
                }

                // With no audio object, for example when nothing is bound, values are sent
                // globally instead. An inactive clip on the previous clip's parameter sends
                // nothing, so it cannot override the active clip's value.
                if ( inputWeight > 0f || !sameRtpcAsPrevious )
                {
                    // A clip's isGlobal flag also forces the global path even when an audio object
                    // exists.
                    SetRTPC.SetValueWithParameters( mixValue, input.rtpc, audioObject == null || input.isGlobal, audioObject );
                }

                prevBehavior = input;
            }
        }
    }
}
