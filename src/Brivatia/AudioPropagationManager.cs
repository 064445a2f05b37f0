using System.Collections.Generic;

namespace Brivatia
{
    /// <summary>
    /// Keeps the set of audio objects whose sound is to be tested against the scene for occlusion.
    /// </summary>
    public static class AudioPropagationManager
    {
        private static readonly HashSet<AudioObjectHandle> sceneTestedObjects = new HashSet<AudioObjectHandle>();

        public static void AddAudioObjectToSceneTesting(AudioObjectHandle audioObject)
        {
            if (audioObject.isValid)
            {
                sceneTestedObjects.Add(audioObject);
            }
        }

        /// <summary>
        /// Removing an object that was never added does nothing.
        /// </summary>
        public static void RemoveAudioObjectFromSceneTesting(AudioObjectHandle audioObject)
        {
            sceneTestedObjects.Remove(audioObject);
        }
    }
}
