using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Names one listener of the game (the player's, the camera's...). Listener components answer to an asset, and
    /// emitters, environments and parameter helpers pick the listener they use by its asset.
    /// </summary>
    public class AudioListenerAsset : ScriptableObject
    {
        [Tooltip("Emitters with no listener override are heard by the listener of this asset.")]
        [SerializeField]
        private bool _isDefaultListener;

        internal bool isDefaultListener => _isDefaultListener;
    }
}
