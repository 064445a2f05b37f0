/*
 * Holds a set of filter assets and answers whether an event may play by asking a private copy of
 * each filter in turn. Init must run before CanPlayEvent and Update, since both walk the instance
 * list it builds. Update forwards to every copy so each can reset its own state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [System.Serializable]
    public class AudioEventFilter
    {
        public AudioEventFilterData[] filters;

        private List<AudioEventFilterData> filterInstances;
        private AudioObject audioObject;

        public virtual void Init(AudioObject _audioObject)
        {
            this.filterInstances = new List<AudioEventFilterData>(this.filters.Length);
            this.audioObject = _audioObject;

            for (int i = 0; i < this.filters.Length; i++)
            {
                // Each asset is cloned, so state such as remembered events belongs to this owner
                // and not to the shared asset.
                AudioEventFilterData filterInstance = GameObject.Instantiate(this.filters[i]);
                this.filterInstances.Add(filterInstance);
                filterInstance.Init(this.audioObject);
            }
        }

        public bool CanPlayEvent(AK.Wwise.Event eventToPlay)
        {
            for (int i = 0; i < this.filterInstances.Count; i++)
            {
                // The loop stops at the first refusal, so later filters neither see nor record the
                // event. With no filters, every event passes.
                if (!this.filterInstances[i].CanPlayEvent(eventToPlay))
                    return false;
            }
            return true;
        }

        public void Update()
        {
            for (int i = 0; i < this.filterInstances.Count; i++)
            {
                this.filterInstances[i].Update();
            }
        }
    }
}
