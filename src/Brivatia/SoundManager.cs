using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Plays sound assets on registered audio objects through the Wwise sound engine.
    /// </summary>
    public static class SoundManager
    {
        /// <summary>
        /// Plays the sound asset on the game object of the audio object handle. Returns null, with nothing played,
        /// for a null asset, a handle that names no registered object, or a sound the engine did not start.
        /// </summary>
        public static ISoundInstance PlaySound(SoundAsset soundAsset, AudioObjectHandle audioObject)
        {
            if (!soundAsset)
            {
                return null;
            }

            GameObject gameObject = AudioObjectManager.GetGameObject(audioObject);
            if (gameObject == null)
            {
                return null;
            }

            return soundAsset.Play(gameObject);
        }
    }
}
