/*
 * Switches groups of GameObjects on and off depending on whether a watched Cinemachine virtual
 * camera is live. Each LateUpdate checks the single camera reference first, then the list, and
 * stops at the first active camera. IsCameraActive resolves each reference to a
 * CinemachineVirtualCamera and asks CameraManager about it. Objects change only while some camera
 * is active: items in the enable list are activated and items in the disable list are deactivated.
 * When no camera is active nothing is touched, so the objects keep their last state.
 */
using UnityEngine;
using System.Collections.Generic;
using Cinemachine;

namespace brivatia
{
    public class CameraBasedActivator : MonoBehaviour
    {
        [Header("The Cinemachine camera we are testing")]
        public Object cinemachineCamera;
        [Header("or test if any of a group of cameras are active")]
        public List<Object> cameraList;

        /// <summary>
        /// When true, a camera that CameraManager reports as active still counts as inactive unless
        /// its blend weight is above zero.
        /// </summary>
        public bool checkWeight = true;

        [Header("When camera active ...")]
        public List<GameObject> objectsToEnable;
        public List<GameObject> objectsToDisable;

        /// <summary>
        /// Returns false for a null reference or for one that does not resolve to a
        /// CinemachineVirtualCamera.
        /// </summary>
        bool IsCameraActive(Object camRef)
        {
            bool thisCameraIsActive = false;

            if (camRef != null)
            {
                CinemachineVirtualCamera camera = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CinemachineVirtualCamera>(camRef, false);

                if (camera)
                {
                    thisCameraIsActive = CameraManager.IsCameraActive(camera);

                    if (thisCameraIsActive && checkWeight)
                    {
                        thisCameraIsActive = CameraManager.GetCameraWeight(camera) > 0;
                    }
                }
            }

            return thisCameraIsActive;
        }

        void LateUpdate()
        {
            bool currentState = false;

            if(IsCameraActive(cinemachineCamera))
            {
                currentState = true;
            }

            if(currentState == false && cameraList != null && cameraList.Count > 0)
            {
                for(int i =0; i < cameraList.Count;i++)
                {
                    if (IsCameraActive(cameraList[i]))
                    {
                        currentState = true;
                        break;
                    }
                }
            }

            if (currentState)
            {
                for (int i = 0; i < objectsToEnable.Count; i++)
                {
                    Utils.EnsureActive(objectsToEnable[i], currentState);
                }

                for (int i = 0; i < objectsToDisable.Count; i++)
                {
                    Utils.EnsureActive(objectsToDisable[i], !currentState);
                }
            }
        }
    }
}
