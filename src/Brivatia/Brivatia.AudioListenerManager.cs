using System.Collections.Generic;

namespace Brivatia
{
    /// <summary>
    /// Knows the active listeners (each AudioListenerBase while enabled) by the listener asset they answer to, and
    /// which listener each emitter is heard by: the one its override names, else the default listener.
    /// </summary>
    public static class AudioListenerManager
    {
        private static readonly List<AudioListenerBase> activeListeners = new List<AudioListenerBase>();
        private static readonly Dictionary<AudioObjectHandle, AudioListenerAsset> emitterOverrides = new Dictionary<AudioObjectHandle, AudioListenerAsset>();

        /// <summary>
        /// Finds the first active listener that answers to the asset; false (and null) for a null asset or when
        /// none is active.
        /// </summary>
        public static bool FindListener(AudioListenerAsset listenerAsset, out AudioListenerBase listener)
        {
            listener = null;
            if (!listenerAsset)
            {
                return false;
            }

            for (int i = 0; i < activeListeners.Count; ++i)
            {
                AudioListenerBase candidate = activeListeners[i];
                if (candidate && candidate.listenerAsset == listenerAsset)
                {
                    listener = candidate;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Makes the emitter heard by the listener of the asset; a null asset removes the override, so the emitter
        /// goes back to the default listener. The asset is looked up each time, so its listener may appear later.
        /// </summary>
        public static void OverrideListenerForObject(AudioListenerAsset listenerAsset, AudioObjectHandle emitter)
        {
            if (!emitter.isValid)
            {
                return;
            }

            if (listenerAsset)
            {
                emitterOverrides[emitter] = listenerAsset;
            }
            else
            {
                emitterOverrides.Remove(emitter);
            }
        }

        /// <summary>
        /// Sets listener to the listener the emitter is heard by, the override's or else the first active listener
        /// whose asset is the default one; returns false, leaving listener as it was, when there is none.
        /// </summary>
        public static bool FindListenerForEmitter(AudioObjectHandle emitter, ref AudioListenerBase listener)
        {
            AudioListenerAsset overrideAsset;
            AudioListenerBase found;
            if (emitterOverrides.TryGetValue(emitter, out overrideAsset) && FindListener(overrideAsset, out found))
            {
                listener = found;
                return true;
            }

            for (int i = 0; i < activeListeners.Count; ++i)
            {
                AudioListenerBase candidate = activeListeners[i];
                if (candidate && candidate.listenerAsset && candidate.listenerAsset.isDefaultListener)
                {
                    listener = candidate;
                    return true;
                }
            }

            return false;
        }

        internal static void AddListener(AudioListenerBase listener)
        {
            if (!activeListeners.Contains(listener))
            {
                activeListeners.Add(listener);
            }
        }

        internal static void RemoveListener(AudioListenerBase listener)
        {
            activeListeners.Remove(listener);
        }

        /// <summary>
        /// Drops the override of an emitter whose audio object was released.
        /// </summary>
        internal static void ForgetEmitter(AudioObjectHandle emitter)
        {
            emitterOverrides.Remove(emitter);
        }
    }
}
