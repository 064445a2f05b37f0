/*
 * Subclasses Brivatia.CameraAudioListener under this namespace, adding only an empty OnValidate.
 */
using UnityEngine;

namespace brivatia
{
    public class CameraAudioListener : Brivatia.CameraAudioListener
    {
        private void OnValidate()
        {
        }
    }
}
