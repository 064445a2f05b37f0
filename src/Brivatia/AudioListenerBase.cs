using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Base of the listener components. While enabled a listener is known to AudioListenerManager under its
    /// listener asset; each frame, after the game's updates, it places itself (OnUpdate) and sends its position and
    /// orientation to the sound engine.
    /// </summary>
    public class AudioListenerBase : MonoBehaviour
    {
        [Tooltip("The listener asset this listener answers to.")]
        [SerializeField]
        private AudioListenerAsset _listenerAsset;

        internal AudioListenerAsset listenerAsset => _listenerAsset;

        protected virtual void OnEnable()
        {
            AudioListenerManager.AddListener(this);
        }

        protected virtual void OnDisable()
        {
            AudioListenerManager.RemoveListener(this);
        }

        /// <summary>
        /// Places the listener for this frame; the base leaves it where it is.
        /// </summary>
        protected virtual void OnUpdate()
        {
        }

        private void LateUpdate()
        {
            OnUpdate();
            AkSoundEngine.SetObjectPosition(gameObject, transform);
        }
    }
}
