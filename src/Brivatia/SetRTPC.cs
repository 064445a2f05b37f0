/*
 * Wraps one serialized RTPC setting so it can be applied, interpolated from the RTPC's default, or
 * reset, either on an audio object or globally through AudioGameSyncManager. The constructor reads
 * the default once. Every setter then routes by the isGlobal flag: plain sets go through
 * SetValueWithParameters, and priority sets go to the priority-aware setters.
 */
using UnityEngine;
using System;
using AK.Wwise;
using Brivatia;

namespace brivatia
{
    public class SetRTPC
    {
        [Serializable]
        public class Data
        {
            public AK.Wwise.RTPC RTPC;
            public float value;
            public bool isGlobal;
            public InterpolationType interpolation = InterpolationType.FromDefault;
        }

        [Serializable]
        public class DataList : DefaultValueList<Data> { }

        public enum InterpolationType
        {
            None,
            FromDefault
        }

        /// <summary>
        /// Captured once in the constructor; later changes to the RTPC are not read again.
        /// </summary>
        private float defaultValue;

        /// <summary>
        /// Global writes go to AudioGameSyncManager's SetRtpcValueMax. A non-global call with no
        /// audio object raises an error dialog and sends nothing.
        /// </summary>
        public static void SetValueWithParameters( float value, AK.Wwise.RTPC rtpc, bool isGlobal, AudioObject audioObject )
        {
            if ( isGlobal )
            {
                AudioGameSyncManager.instance.SetRtpcValueMax( rtpc.Id, value );
            }
            else
            {
                if ( audioObject == null )
                {
                    DebugManager.PostErrorDialog( "SetValueWithParameters",
                        $"null AudioObject passed into non-global RTPC setter of RTPC",
                        "ok", true );
                    return;
                }
                audioObject?.SetRtpcValue( rtpc.Id, value );
            }
        }
        public SetRTPC( Data _data ) : this( _data, null )
        {

        }
        public SetRTPC( Data _data, AudioObject _audioObject )
        {
            data = _data;
            int numValues = 0;
            // Reads the RTPC's value with no game object as the start point for FromDefault
            // interpolation; data.RTPC must not be null here.
            AkSoundEngine.GetRTPCValue( data.RTPC.Id, null, 0, out defaultValue, ref numValues );

            audioObject = _audioObject;
        }

        public AudioObject audioObject { get; set; }
        public SetRTPC.Data data { get; private set; }

        void SetValue( float value )
        {
            SetValueWithParameters( value, data.RTPC, data.isGlobal, audioObject );
        }
        void SetValueWithPriority( float value, int priority, float priorityRelevance )
        {
            if ( data.isGlobal )
            {
                AudioGameSyncManager.instance.SetRtpcValueWithPriority( data.RTPC.Id, value, priority, priorityRelevance );
            }
            else
            {
                // priorityRelevance is passed only on the global path.
                audioObject.SetRtpcValueWithPriority( data.RTPC.Id, value, priority );
            }
        }

        public void SetValue()
        {
            SetValue( data.value );
        }
        public void SetValueWithPriority( int priority, float priorityRelevance )
        {
            SetValueWithPriority( data.value, priority, priorityRelevance );
        }

        public void InterpolateValue( float amount )
        {
            float interpolatedValue = data.value;
            // Example: default 0, value 100 and amount 0.25 give 25; an amount of 1.5 is clamped
            // to 1 and gives 100. With None, amount is ignored.
            if ( data.interpolation == InterpolationType.FromDefault )
            {
                interpolatedValue = Mathf.Lerp( defaultValue, data.value, Mathf.Clamp01( amount ) );
            }
            SetValue( interpolatedValue );
        }
        public void InterpolateValueWithPriority( float amount, int priority, float priorityRelevance )
        {
            float interpolatedValue = data.value;
            if ( data.interpolation == InterpolationType.FromDefault )
            {
                interpolatedValue = Mathf.Lerp( defaultValue, data.value, Mathf.Clamp01( amount ) );
            }
            SetValueWithPriority( interpolatedValue, priority, priorityRelevance );
        }

        public void RevertValue()
        {
            if ( data.isGlobal )
            {
                // Resets the RTPC through the sound engine, either globally or on the audio
                // object's GameObject.
                AkSoundEngine.ResetRTPCValue( data.RTPC.Id );
            }
            else
            {
                AkSoundEngine.ResetRTPCValue( data.RTPC.Id, audioObject.gameObject );
            }
        }
    }
}
