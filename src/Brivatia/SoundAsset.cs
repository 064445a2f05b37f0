using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// A sound that SoundManager.PlaySound can play on an audio object.
    /// </summary>
    public abstract class SoundAsset : ScriptableObject
    {
        public enum PlaybackType
        {
            /// <summary>
            /// Plays until it ends or is stopped.
            /// </summary>
            Default,

            /// <summary>
            /// Fired and forgotten: it plays to its end and Stop leaves it alone.
            /// </summary>
            OneShotOnly,
        }

        /// <summary>
        /// Starts the sound on the game object; null when the sound engine did not start it.
        /// </summary>
        internal abstract ISoundInstance Play(GameObject gameObject);
    }
}
