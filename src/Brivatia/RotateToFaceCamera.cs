/*
 * Each LateUpdate rotates a target, which is optionalTarget or else this transform. The target
 * either copies the main camera's forward and up axes or turns to point its forward axis at the
 * camera. In the pointing mode, optionalUpAxisAim can set the up direction. yawOnly flattens the
 * forward direction onto the horizontal plane and uses world up.
 */
using UnityEngine;

namespace brivatia
{
    public class RotateToFaceCamera : MonoBehaviour
    {
        public bool simplyMimicTheRotationOfCamera = true;

        public Transform optionalTarget;
        public Transform optionalUpAxisAim;



        public bool yawOnly = false;
        void LateUpdate()
        {
            Transform targetTransform = optionalTarget ? optionalTarget : this.transform;

            Vector3 forward;
            Vector3 up;

            if (simplyMimicTheRotationOfCamera)
            {
                forward = AppManager.MainCamera.transform.forward;
                up = AppManager.MainCamera.transform.up;
            }
            else
            {
                // This vector runs from the target to the camera, so the target's forward axis
                // faces the camera instead of looking the same way the camera looks.
                forward = (AppManager.MainCamera.transform.position - targetTransform.position);
                if (optionalUpAxisAim)
                {
                    up = (optionalUpAxisAim.position - targetTransform.position);
                }
                else
                {
                    up = Vector3.up;
                }
            }

            if (yawOnly)
            {
                // Removing the vertical part leaves only a turn about world up, so the target
                // never tilts.
                forward.y = 0;
                up = Vector3.up;
            }

            targetTransform.rotation = Quaternion.LookRotation(forward, up);
        }
    }
}
