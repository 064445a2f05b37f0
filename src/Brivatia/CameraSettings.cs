using Cinemachine;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Per-zone camera behaviour settings read by other systems; this component holds data only.
    /// </summary>
    public class CameraSettings : MonoBehaviour
    {

        public enum eCameraStyle
        {
            /// <summary>
            /// No particular camera style
            /// </summary>
            None,
            /// <summary>
            /// In side on style but following the travel along any path you use
            /// </summary>
            SideOnPathFollowingMode,
            /// <summary>
            /// In side on style but only take yaw from target point
            /// </summary>
            StaticSideOnUsingBespokeYaw
        }

        [Header("How Camera handles during path use")]
        public eCameraStyle cameraStyle = eCameraStyle.StaticSideOnUsingBespokeYaw;

        [Header("Do you want to restore the yaw when player exits?")]
        public bool restoreOriginalYawOnExit = false;

        /// <summary>
        /// Yaw in degrees, used when the style takes its yaw from the target point.
        /// </summary>
        public float bespokeCameraYaw = 90.0f;

        /// <summary>
        /// Zero means keep the camera's own distance and height; any non-zero value replaces it.
        /// </summary>
        [Header("To override camera setting set to non zero value")]
        public float overrideCameraDistance = 0.0f;
        public float overrideCameraHeight = 0.0f;

        [Header("Is the camera facing the wrong direction e.g. backward instead of forward")]
        public bool flipView180 = false;

        [Header("Lock the camera Y position")]
        public bool lockCameraYAxis = false;
    }
}
