/*
 * Applies a list of RTPC settings as a group, with one SetRTPC per data item in list order.
 * Assigning audioObject pushes the same object to every item, so local settings target it. Each
 * operation (set, set with priority, interpolate, interpolate with priority, revert) comes in
 * three forms: over all items, over local non-global items only, and over global items only. Each
 * form walks the items in order and calls the matching SetRTPC method.
 */
using System.Collections.Generic;

namespace brivatia
{
    class SetRTPCArray
    {
        private AudioObject _audioObject;

        public SetRTPCArray( IList<SetRTPC.Data> dataItems )
        {
            // Items start without an audio object, so local operations need audioObject assigned
            // first; a plain set on a local item without one raises an error dialog and sends
            // nothing.
            items = new SetRTPC[dataItems.Count];
            for ( int i = 0; i < dataItems.Count; ++i )
            {
                items[i] = new SetRTPC( dataItems[i] );
            }
        }

        public SetRTPC[] items { get; private set; }

        /// <summary>
        /// True while a non-null audio object is assigned; only the audioObject setter changes it.
        /// </summary>
        public bool hasGameObject { get; private set; }
        public AudioObject audioObject
        {
            get => _audioObject;
            set
            {
                _audioObject = value;
                hasGameObject = _audioObject != null;

                // Keeps every item in step, so a later reassignment, or a null, also reaches each
                // item.
                for ( int i = 0; i < items.Length; ++i )
                {
                    items[i].audioObject = _audioObject;
                }
            }
        }

        /// <summary>
        /// Each item goes to its own target according to its isGlobal flag.
        /// </summary>
        public void SetValues()
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                items[i].SetValue();
            }
        }
        public void SetValuesWithPriority( int priority, float priorityRelevance )
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                items[i].SetValueWithPriority( priority, priorityRelevance );
            }
        }

        /// <summary>
        /// For FromDefault items, amount is clamped to 0..1 per item; None items send their fixed
        /// value.
        /// </summary>
        public void InterpolateValues( float amount )
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                items[i].InterpolateValue( amount );
            }
        }
        public void InterpolateValuesWithPriority( float amount, int priority, float priorityRelevance )
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                items[i].InterpolateValueWithPriority( amount, priority, priorityRelevance );
            }
        }

        public void RevertValues()
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                items[i].RevertValue();
            }
        }

        /// <summary>
        /// Skips global items, so global RTPCs are left untouched while the per-object ones are
        /// applied.
        /// </summary>
        public void SetLocalValues()
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                if ( !items[i].data.isGlobal )
                {
                    items[i].SetValue();
                }
            }
        }
        public void SetLocalValuesWithPriority( int priority, float priorityRelevance )
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                if ( !items[i].data.isGlobal )
                {
                    items[i].SetValueWithPriority( priority, priorityRelevance );
                }
            }
        }

        public void InterpolateLocalValues( float amount )
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                if ( !items[i].data.isGlobal )
                {
                    items[i].InterpolateValue( amount );
                }
            }
        }
        public void InterpolateLocalValuesWithPriority( float amount, int priority, float priorityRelevance )
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                if ( !items[i].data.isGlobal )
                {
                    items[i].InterpolateValueWithPriority( amount, priority, priorityRelevance );
                }
            }
        }

        /// <summary>
        /// Resets only the per-object RTPCs, on the assigned audio object's GameObject.
        /// </summary>
        public void RevertLocalValues()
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                if ( !items[i].data.isGlobal )
                {
                    items[i].RevertValue();
                }
            }
        }

        /// <summary>
        /// Applies only global items; these never use the audio object, so this works before one is
        /// assigned.
        /// </summary>
        public void SetGlobalValues()
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                if ( items[i].data.isGlobal )
                {
                    items[i].SetValue();
                }
            }
        }
        public void SetGlobalValuesWithPriority( int priority, float priorityRelevance )
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                if ( items[i].data.isGlobal )
                {
                    items[i].SetValueWithPriority( priority, priorityRelevance );
                }
            }
        }

        public void InterpolateGlobalValues( float amount )
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                if ( items[i].data.isGlobal )
                {
                    items[i].InterpolateValue( amount );
                }
            }
        }
        public void InterpolateGlobalValuesWithPriority( float amount, int priority, float priorityRelevance )
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                if ( items[i].data.isGlobal )
                {
                    items[i].InterpolateValueWithPriority( amount, priority, priorityRelevance );
                }
            }
        }

        /// <summary>
        /// Resets global items through the sound engine's global reset and leaves per-object values
        /// as they are.
        /// </summary>
        public void RevertGlobalValues()
        {
            for ( int i = 0; i < items.Length; ++i )
            {
                if ( items[i].data.isGlobal )
                {
                    items[i].RevertValue();
                }
            }
        }
    }
}
