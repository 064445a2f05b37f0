using System;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// One playing of a SoundEventAsset: the start event posted on a game object with an end-of-event callback,
    /// which marks it finished.
    /// </summary>
    internal sealed class SoundEventInstance : ISoundInstance
    {
        private static readonly AK.Wwise.CallbackFlags endOfEventFlags = new AK.Wwise.CallbackFlags { value = (uint)AkCallbackType.AK_EndOfEvent };

        private readonly SoundEventAsset asset;
        private readonly GameObject gameObject;
        private uint playingId;
        private bool stopRequested;

        public bool isFinished { get; private set; }

        public event Action<ISoundInstance> finished;

        private SoundEventInstance(SoundEventAsset asset, GameObject gameObject)
        {
            this.asset = asset;
            this.gameObject = gameObject;
        }

        /// <summary>
        /// Posts the asset's start event on the game object; null when the sound engine gives no playing id.
        /// </summary>
        internal static SoundEventInstance Post(SoundEventAsset asset, GameObject gameObject)
        {
            SoundEventInstance instance = new SoundEventInstance(asset, gameObject);
            instance.playingId = asset._startEvent.Post(gameObject, endOfEventFlags, instance.OnEventCallback);
            return instance.playingId != AkSoundEngine.AK_INVALID_PLAYING_ID ? instance : null;
        }

        /// <summary>
        /// Only the first call acts. A one-shot is left to play out; otherwise the stop event is posted on the same
        /// game object, or, without a valid stop event, the start event's playing id is stopped.
        /// </summary>
        public void Stop()
        {
            if (isFinished || stopRequested || asset._playbackType == SoundAsset.PlaybackType.OneShotOnly)
            {
                return;
            }

            stopRequested = true;
            if (asset._stopEvent != null && asset._stopEvent.IsValid())
            {
                asset._stopEvent.Post(gameObject);
            }
            else
            {
                AkSoundEngine.ExecuteActionOnPlayingID(AkActionOnEventType.AkActionOnEventType_Stop, playingId);
            }
        }

        private void OnEventCallback(object cookie, AkCallbackType type, AkCallbackInfo info)
        {
            if (type != AkCallbackType.AK_EndOfEvent || isFinished)
            {
                return;
            }

            isFinished = true;
            finished?.Invoke(this);
        }
    }
}
