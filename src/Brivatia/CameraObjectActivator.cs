/*
 * Each LateUpdate, late in execution order, decides whether a referenced virtual camera, or
 * optionally any of a list of extra cameras, is live according to CameraManager, optionally
 * requiring nonzero weight. It then switches the referenced objects on or off to match. Camera
 * references resolve lazily from GUID references and are retried while unresolved. Depending on
 * style, it toggles whole GameObjects or only SedimentChunk drawing, and debug logging prints only
 * when the state changes.
 */
using Cinemachine;
using System.Collections.Generic;
using UnityEngine;
using Brivatia;


namespace brivatia
{
    // Last execute so all objects have had their transforms updated via cienmachine
    // and we've only done 1 assembly render per frame
    [DefaultExecutionOrder(+15500)]
    public class CameraObjectActivator : MonoBehaviour
    {
        public bool showDebug;

        public enum eStyle
        {
            GameObjectsOnly,
            SedimentChunkRenderersOnly,
        }

        /// <summary>
        /// Picks whether items are toggled as GameObjects or through SedimentChunk.disableDrawing.
        /// </summary>
        public eStyle style;

        [Header("Camera to check")]
        [ComponentGuidType(typeof(CinemachineVirtualCamera))]
        public ComponentGuidReference virtualCameraRef;
        CinemachineVirtualCamera _vCam;

        [Header("Check other cameras too?")]
        public bool checkAdditionalCameras;
        [ComponentGuidArrayType(typeof(CinemachineVirtualCamera))]
        public ComponentGuidReferenceArray additionalCameras;
        /// <summary>
        /// Kept parallel to additionalCameras.items; entries stay null until they resolve.
        /// </summary>
        List<CinemachineVirtualCamera> _additionalVCams = new List<CinemachineVirtualCamera>();

        /// <summary>
        /// When set, a camera counts only if its weight is above 0 as well as being active.
        /// </summary>
        public bool checkWeight;

        [Header("Objects to turn on with camera")]
        [ComponentGuidArrayType(typeof(Transform))]
        public ComponentGuidReferenceArray enableOnCameraActive;

        [Header("Objects to turn off when camera active")]
        [ComponentGuidArrayType(typeof(Transform))]
        public ComponentGuidReferenceArray disableOnCameraActive;


        /// <summary>
        /// Starts at -1 so the first frame always logs its state.
        /// </summary>
        int debugShown = -1;
        /// <summary>
        /// A null camera is never active.
        /// </summary>
        bool IsCameraActive(CinemachineVirtualCamera cam)
        {
            if (cam)
            {
                if (CameraManager.IsCameraActive(cam))
                {
                    if (!checkWeight || CameraManager.GetCameraWeight(cam) > 0)
                        return true;
                }
            }
            return false;
        }

        bool IsAnyCameraActive()
        {
            if (IsCameraActive(_vCam))
                return true;

            if (checkAdditionalCameras)
            {
                for (int camIdx = 0; camIdx < _additionalVCams.Count; camIdx++)
                {
                    if (IsCameraActive(_additionalVCams[camIdx]))
                        return true;
                }
            }

            return false;
        }

        void LateUpdate()
        {
            // If the main camera is unresolved and there are no extra cameras, the frame is
            // skipped and all objects keep their current state. With extra cameras enabled it goes
            // on with _vCam still null.
            if (!_vCam)
            {
                _vCam = virtualCameraRef.GetComponent<CinemachineVirtualCamera>();
                if (!_vCam && !checkAdditionalCameras)
                {
                    return;
                }
            }

            if (checkAdditionalCameras)
            {
                // When the count changes, the list is recreated full of nulls and re-resolved
                // below; a list of matching length keeps its old entries.
                if (_additionalVCams == null || _additionalVCams.Count != additionalCameras.items.Length)
                {
                    _additionalVCams = new List<CinemachineVirtualCamera>();
                    for (int camIdx = 0; camIdx < additionalCameras.items.Length; camIdx++)
                    {
                        _additionalVCams.Add(null);
                    }
                }

                // Resolve any unresolved additional cams
                for (int camIdx = 0; camIdx < _additionalVCams.Count; camIdx++)
                {
                    // Unresolved entries are retried every frame until they resolve.
                    if (_additionalVCams[camIdx] == null)
                    {
                        _additionalVCams[camIdx] = additionalCameras.items[camIdx].GetComponent<CinemachineVirtualCamera>();
                    }
                }
            }

            bool activeCam = IsAnyCameraActive();

            if (showDebug)
            {
                int debugValue = (activeCam) ? 1 : 0;
                if (debugValue != debugShown)
                {
                    debugShown = debugValue;
                    Debug.Log($"{this.name} {((debugValue == 1) ? "ACTIVE" : "OFF")}");
                }
            }

            // Applied every frame, not only on change. An item in both lists ends up following the
            // disable list, because it runs last.
            for (int i = 0; i < enableOnCameraActive.items.Length; i++)
                DoSetActive(enableOnCameraActive.items[i], (activeCam));

            for (int i = 0; i < disableOnCameraActive.items.Length; i++)
                DoSetActive(disableOnCameraActive.items[i], (!activeCam));
        }

        T ResolveItem<T>(ComponentGuidReference itemRef) where T : Component
        {
            return itemRef.GetComponent<T>();
        }

        void DoSetActive(ComponentGuidReference itemRef, bool wantedActive)
        {
            // Null references and items without the needed component are skipped.
            if (itemRef != null)
            {
                switch (style)
                {
                    case eStyle.GameObjectsOnly:
                    {
                        var trans = itemRef.GetComponent<Transform>();
                        if (trans)
                        {
                            Utils.EnsureActive(trans.gameObject, wantedActive);
                        }
                        break;
                    }

                    // Only drawing is toggled; the chunk's GameObject stays active.
                    case eStyle.SedimentChunkRenderersOnly: {
                        var chunk = itemRef.GetComponent<SedimentChunk>();
                        if (chunk)
                        {
                            chunk.disableDrawing = !wantedActive;
                        }
                        break;
                    }
                }
            }

        }
    }
}
