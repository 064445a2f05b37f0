/*
 * Condition that waits until a Cinemachine virtual camera is active or inactive according to
 * CameraManager. For the active case it can also require a positive blend weight. The camera is
 * exchanged with the base class as its cross-scene data component and refreshed before each check.
 */
using Cinemachine;
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_CameraActive : LogicCommand_Condition
    {
        public enum CameraState { Active, Disabled }

        public LogicCommand_CameraActive.CameraState waitForCameraState;

        public bool checkWeight;

        public CinemachineVirtualCamera vCam;

        protected override eCSRDataStyle CSRDataStyle => eCSRDataStyle.SingleComponent;

        protected override Component GetCSRDataComponent()
        {
            return vCam;
        }
        protected override void SetCSRDataComponent(Component component)
        {
            vCam = component ? component.gameObject.GetComponent<CinemachineVirtualCamera>() : null;
        }

        public override bool DoneExecuting()
        {
            base.DoneExecuting();
            // Until the app, the game status and the camera manager all exist, the condition stays
            // unmet instead of judging the camera.
            if (AppManagerSomerville.singleton == null ||
                AppManagerSomerville.singleton.gameStatus == null ||
                AppManagerSomerville.singleton.gameStatus.cameraManager == null)
            {
                return false;
            } else
            {
                EnsureRuntimeDataIsValid();
                if (CameraManager.IsCameraActive(vCam))
                {
                    if (waitForCameraState == CameraState.Active) {
                        if (!checkWeight) {
                            return true;
                        } else {
                            // With checkWeight, an active camera whose weight is exactly 0 still
                            // fails, so the condition waits until the camera contributes to the
                            // blend.
                            return (CameraManager.GetCameraWeight(vCam) > 0.0f);
                        }
                    }
                }
                else
                {
                    if (waitForCameraState == CameraState.Disabled)
                    {
                        return true;
                    }
                }
            }
            // Any mismatch between the camera's state and the awaited state falls through to
            // false.
            return false;
        }
    }
}
