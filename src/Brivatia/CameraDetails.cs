/*
 * Places a Cinemachine virtual camera around a target: OnUpdate turns the look and follow offsets
 * by the manager's yaw about world up, adds the target position, moves the look-at and follow
 * transforms there, and snaps the camera on the first call.
 */
using UnityEngine;
using Cinemachine;

namespace brivatia
{
    public class CameraDetails : MonoBehaviour
    {
        public CameraManager.eMode mode;
        public CameraManager.eStyle style = CameraManager.eStyle.Behind;

        public Vector3 followOffset;

        public Vector3 lookOffset;

        public CinemachineVirtualCamera cinemachineCamera;
        public Transform cinemachineLookAtTransform;
        public Transform cinemachineFollowTransform;

        /// <summary>
        /// Cleared after the first OnUpdate, so ForceCameraPosition runs only once.
        /// </summary>
        bool m_FirstCall = true;

        public void OnUpdate(CameraManager manager, float elapsed, Transform target, EntityComponentPathFollower path_follower)
        {
            var rotation = Quaternion.AngleAxis(manager.GetYaw(style), Vector3.up);

            var follow_offset = manager.GetFollowOffset(style, followOffset);

            SetCamera(rotation * lookOffset + target.position, rotation * follow_offset + target.position);

            var newPosition = rotation * follow_offset + target.position;
            var newLook = rotation * lookOffset + target.position;

            if (m_FirstCall)
            {
                // Aims from the follow point toward the look point, so the camera starts in place.
                cinemachineCamera.ForceCameraPosition(newPosition, 
                    Quaternion.LookRotation(Vector3.Normalize(newLook - newPosition)));

                m_FirstCall = false;
            }
        }

        void SetCamera(Vector3 look, Vector3 follow)
        {
            cinemachineLookAtTransform.position = look;
            cinemachineFollowTransform.position = follow;
        }

        /// <summary>
        /// Uses the style's fixed yaw and raw followOffset rather than the manager's values; at yaw
        /// 90, (0,0,-5) becomes (-5,0,0).
        /// </summary>
        public Vector3 TranslatedFollowOffset() {
            return Quaternion.AngleAxis(CameraManager.GetStyleYaw(style), Vector3.up) * followOffset;
        }
        public Vector3 TranslatedLookAtOffset() {
            return Quaternion.AngleAxis(CameraManager.GetStyleYaw(style), Vector3.up) * lookOffset;
        }
    }
}
