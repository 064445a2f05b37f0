using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Listener at the camera: hears from the camera it sits on, or, when its object is not a camera, from the main
    /// camera, whose position and orientation it takes each frame.
    /// </summary>
    public class CameraAudioListener : AudioListenerBase
    {
        protected override void OnUpdate()
        {
            if (GetComponent<Camera>())
            {
                return;
            }

            Camera view = Camera.main;
            if (view)
            {
                transform.SetPositionAndRotation(view.transform.position, view.transform.rotation);
            }
        }
    }
}
