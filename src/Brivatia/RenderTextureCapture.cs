using UnityEngine;
using static UnityEngine.Rendering.RenderTargetIdentifier;

namespace brivatia
{
    /// <summary>
    /// Renders a camera into its target texture when an event is raised or when a level stream
    /// finishes loading.
    /// </summary>
    public class RenderTextureCapture : MonoBehaviour
    {
        #region Members
        /// <summary>
        /// The depth capture camera.
        /// </summary>
        public Camera renderTextureCamera;

        /// <summary>
        /// The depth capture event. This event should be raised before rendering a new frame of the scene. 
        /// </summary>
        public EventData depthCaptureEvent;
        /// <summary>
        /// When set, a capture is taken each time the stream manager goes from busy to idle.
        /// </summary>
        public bool recaptureOnLevelLoaded = false;
        bool isBusyLoadingLevel;
        #endregion

        #region Methods
        /// <summary>
        /// Use this for adding event listeners.
        /// </summary>
        public void OnEnable()
        {
            EventManager.AddEventListener(depthCaptureEvent, CaptureDepth);
        }
        /// <summary>
        /// Use this for removing event listeners.
        /// </summary>
        void OnDisable()
        {
            EventManager.RemoveEventListener(depthCaptureEvent);
        }
        private void Update()
        {
            if (recaptureOnLevelLoaded) {
                // Records that a load started so only the busy to idle change triggers a capture.
                if (AppManagerSomerville.singleton.streamManager.IsBusy() && !isBusyLoadingLevel) {
                    isBusyLoadingLevel = true;
                }

                // Capturing once per finished load avoids rendering the camera every frame.
                if (!AppManagerSomerville.singleton.streamManager.IsBusy() && isBusyLoadingLevel) {
                    CaptureDepth();
                    isBusyLoadingLevel = false;
                }
            }

        }
        /// <summary>
        /// Once the event has been raised, this method should be called to update the RenderTexture with the latest depth information.
        /// </summary>
        public void CaptureDepth()
        {
            // The camera stays disabled between captures so it renders only on demand.
            renderTextureCamera.enabled = true;
            renderTextureCamera.Render();
            renderTextureCamera.enabled = false;
        }
        #endregion
    }

}
