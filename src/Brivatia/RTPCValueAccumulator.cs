/*
 * Collects the RTPC values written during a frame, keyed by RTPC id, and resolves several writes
 * to one id either by priority or by keeping the largest value. CommitRtpcValues sends each
 * resolved value to Wwise, on the assigned GameObject if there is one and globally otherwise. It
 * then clears the set so that the next frame starts empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
    public class RTPCValueAccumulator
    {
        public GameObject gameObject
        {
            set
            {
                _gameObject = value;
                // CommitRtpcValues reads this flag, which is set only here, to choose between
                // per-object and global calls.
                hasGameObject = _gameObject != null;
            }
            get => _gameObject;
        }
        public RTPCValueAccumulator( int _maxRtpcs )
        {
            maxRtpcs = _maxRtpcs;
            // maxRtpcs is used only as the dictionary's initial capacity.
            rtpcValues = new Dictionary<uint, PrioritisedValue>( maxRtpcs );
        }

        public void SetRtpcValueWithPriority( uint rtpcId, float value, int priority, float priorityRelevance )
        {
            if ( rtpcValues.ContainsKey( rtpcId ) )
            {
                PrioritisedValue prioritisedValue = rtpcValues[rtpcId];
                prioritisedValue.TrySetValue( value, priority, priorityRelevance );
                // PrioritisedValue is a struct, so the changed copy must be written back into the
                // dictionary.
                rtpcValues[rtpcId] = prioritisedValue;
            }
            else
            {
                PrioritisedValue prioritisedValue = new PrioritisedValue( value, priority, priorityRelevance );
                rtpcValues.Add( rtpcId, prioritisedValue );
            }
        }

        public void SetRtpcValueMax( uint rtpcId, float value )
        {
            if ( rtpcValues.ContainsKey( rtpcId ) )
            {
                PrioritisedValue prioritisedValue = rtpcValues[rtpcId];
                // Only the raw value is maxed; an entry's priority, runner-up and relevance stay
                // as they were.
                prioritisedValue.value = Mathf.Max( prioritisedValue.value, value );
                rtpcValues[rtpcId] = prioritisedValue;
            }
            else
            {
                PrioritisedValue prioritisedValue = new PrioritisedValue( value );
                rtpcValues.Add( rtpcId, prioritisedValue );
            }            
        }

        public void CommitRtpcValues()
        {
            if ( hasGameObject )
            {
                foreach ( var rtpc in rtpcValues )
                {
                    AkSoundEngine.SetRTPCValue( rtpc.Key, rtpc.Value.prioritisedValue, gameObject );
                }
            }
            else
            {
                foreach ( var rtpc in rtpcValues )
                {
                    AkSoundEngine.SetRTPCValue( rtpc.Key, rtpc.Value.prioritisedValue );
                }
            }
            rtpcValues.Clear();
        }

        private readonly int maxRtpcs;
        private GameObject _gameObject;
        private bool hasGameObject;
        private readonly Dictionary<uint, PrioritisedValue> rtpcValues;

        /// <summary>
        /// Holds the winning value and priority plus a runner-up. The output lerps from runner-up
        /// to winner by priorityRelevance, which Mathf.Lerp clamps to 0..1. A new entry uses its
        /// own value as the runner-up, so it outputs that value.
        /// </summary>
        private struct PrioritisedValue
        {
            public PrioritisedValue( float _value )
            {
                value = _value;
                priority = 0;
                priorityRelevance = 1.0f;
                prevValue = _value;
                prevPriority = 0;
            }
            public PrioritisedValue( float _value, int _priority, float _priorityRelevance )
            {
                value = _value;
                priority = _priority;
                priorityRelevance = _priorityRelevance;
                prevValue = _value;
                prevPriority = 0;
            }
            public void TrySetValue( float _value, int _priority, float _priorityRelevance )
            {
                // A higher priority demotes the current winner: a winner of 3 at priority 1,
                // followed by 10 at priority 2 with relevance 0.5, outputs Lerp(3, 10, 0.5) = 6.5.
                if ( _priority > priority )
                {
                    prevPriority = priority;
                    prevValue = value;
                    priority = _priority;
                    value = _value;
                    priorityRelevance = _priorityRelevance;
                }
                else if ( _priority == priority )
                {
                    // An equal priority keeps the larger value and takes the newer relevance.
                    value = Mathf.Max( _value, value );
                    priorityRelevance = _priorityRelevance;
                }
                else if ( _priority > prevPriority )
                {
                    // A lower priority that is above the runner-up's priority replaces the
                    // runner-up; anything at or below it is dropped. Entries start with a
                    // runner-up priority of 0, so a first write at priority 5 followed by one at
                    // priority 3 makes the second write the runner-up.
                    prevPriority = _priority;
                    prevValue = _value;
                }
            }
            public float prioritisedValue => Mathf.Lerp( prevValue, value, priorityRelevance );

            public float value;
            public int priority;
            public float priorityRelevance;

            private float prevValue;
            private int prevPriority;
        } 
    }
}
