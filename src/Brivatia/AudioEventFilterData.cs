/*
 * Base filter asset: it allows every event and does nothing on Update unless a subclass overrides
 * them. Subclasses can read eventsToRemember, which defaults to 4, to size their state. Init keeps
 * the owner in the private field.
 */
using UnityEngine;

namespace brivatia
{
    public class AudioEventFilterData : ScriptableObject
    {

        [SerializeField] private int _eventsToRemember = 4;
        public int eventsToRemember
        {
            get { return this._eventsToRemember; }
        }

        public AudioObject audioObject;
        private AudioObject _audioObject;

        public virtual void Init(AudioObject audioObject)
        {
            this._audioObject = audioObject;
        }

        public virtual void Update()
        {
        }

        public virtual bool CanPlayEvent(AK.Wwise.Event eventToPlay)
        {
            return true;
        }
    }
}
