using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Makes sound assets at run time from the Wwise events that components hold.
    /// </summary>
    public static class SoundAssetUtils
    {
        /// <summary>
        /// Builds, at run time, a sound asset that posts startEvent to play and stopEvent (optional) to stop. Null
        /// when startEvent is missing or names no Wwise event, so callers can fall back to another asset.
        /// </summary>
        public static SoundAsset CreateDynamicSoundAsset(AK.Wwise.Event startEvent, AK.Wwise.Event stopEvent = null)
        {
            if (startEvent == null || !startEvent.IsValid())
            {
                return null;
            }

            SoundEventAsset asset = ScriptableObject.CreateInstance<SoundEventAsset>();
            asset.name = startEvent.Name + " (Runtime created)";
            asset._startEvent = startEvent;
            asset._stopEvent = stopEvent;
            return asset;
        }
    }
}
