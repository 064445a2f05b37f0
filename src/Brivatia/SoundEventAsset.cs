using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// A sound made of Wwise events: playing posts the start event; stopping posts the stop event, or, without one,
    /// stops the playing start event.
    /// </summary>
    public class SoundEventAsset : SoundAsset
    {
        [SerializeField]
        internal AK.Wwise.Event _startEvent;

        [SerializeField]
        internal AK.Wwise.Event _stopEvent;

        public PlaybackType _playbackType = PlaybackType.Default;

        internal override ISoundInstance Play(GameObject gameObject)
        {
            if (_startEvent == null || !_startEvent.IsValid())
            {
                return null;
            }

            return SoundEventInstance.Post(this, gameObject);
        }
    }
}
