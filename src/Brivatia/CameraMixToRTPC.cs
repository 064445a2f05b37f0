/*
 * Each frame, sends a Wwise RTPC the weight that a referenced Cinemachine virtual camera has in
 * the global mixing camera, remapped from mixRange to rtpcSendRange. The camera is found through a
 * ComponentGuidReference. If it cannot be found at Start, the component listens for it to be
 * added, and it drops the camera when the reference is removed. The RTPC is set globally or on
 * this game object's own registered audio object.
 */
using UnityEngine;
using Cinemachine;

namespace brivatia
{
    public class CameraMixToRTPC : MonoBehaviour
    {
        [Header("Camera")]
        [Tooltip("Is this a global RTPC or is it bound to a particular Audio Object? " +
            "If this is set to false, the Audio Object will be the shared one for the GameObject " +
            "this component is attached to.")]
        public bool isGlobal = true;
        [Tooltip("This is the camera whose mix value is sent to the specified RTPC")]
        [ComponentGuidType(typeof(CinemachineVirtualCameraBase))]
        public ComponentGuidReference virtualCameraRef;

        [Header("Remapping")]
        [Tooltip("The range of the virtual camera mix value to be remapped. This is from 0 to 1.")]
        public Vector2 mixRange = new Vector2(0f, 1f);
        /// <summary>
        /// The range may be reversed: with (1, 0), a weight at mixRange.x sends 1 and a weight at
        /// mixRange.y sends 0.
        /// </summary>
        [Tooltip("The range sent to the RTPC. This is remapped from the mixRange values linearly, and can be reversed.")]
        public Vector2 rtpcSendRange = new Vector2(0f, 1f);

        [Header("Wwise Data")]
        [Tooltip("This is the RTPC used to transmit the camera mix value to Wwise")]
        public AK.Wwise.RTPC rtpc;

        private AudioObject audioObject;

        private CinemachineVirtualCameraBase virtualCamera;

        /// <summary>
        /// Records whether OnGuidAdded was subscribed, so teardown unsubscribes only what setup
        /// added.
        /// </summary>
        private bool virtualCameraRefOnGuidAddedUsed;

        private void OnValidate()
        {
            // Both ends are clamped to 0..1 and x is pulled down to y, so (0.8, 0.3) becomes (0.3,
            // 0.3).
            mixRange.x = Mathf.Clamp01(mixRange.x);
            mixRange.y = Mathf.Clamp01(mixRange.y);
            mixRange.x = Mathf.Min(mixRange.x, mixRange.y);
        }

        private void Start()
        {
            if (!isGlobal)
            {
                // Left null for a global RTPC, and passed through as null to the RTPC call.
                audioObject = AudioObjectManager.Register(gameObject);
            }

            SetupVirtualCamera();
        }

        private void OnDestroy()
        {
            if (audioObject != null)
            {
                AudioObjectManager.Unregister(audioObject.gameObject);
            }

            TeardownVirtualCamera();
        }

        private void SetupVirtualCamera()
        {
            virtualCamera = virtualCameraRef.GetComponent<CinemachineVirtualCameraBase>();

            // if the virtual camera reference isn't assigned, then listen to when it becomes available
            if (virtualCamera == null)
            {
                virtualCameraRef.OnGuidAdded += VirtualCameraAdded;
                virtualCameraRefOnGuidAddedUsed = true;
            }
            // The removal event is always subscribed, whether or not the camera was found.
            virtualCameraRef.OnGuidRemoved += VirtualCameraRemoved;
        }

        private void TeardownVirtualCamera()
        {
            if (virtualCameraRefOnGuidAddedUsed)
            {
                virtualCameraRef.OnGuidAdded -= VirtualCameraAdded;
            }

            virtualCameraRef.OnGuidRemoved -= VirtualCameraRemoved;
        }

        private void VirtualCameraAdded(GameObject virtualCameraGameObject)
        {
            // if the virtual camera was assigned to this component via the inspector,
            // it's a little redundant, plus it errors because the GameObject returned
            // from the event is bugged
            if (!virtualCamera)
            {
                virtualCamera = virtualCameraGameObject.GetComponent<CinemachineVirtualCameraBase>();
            }
        }

        private void VirtualCameraRemoved()
        {
            virtualCamera = null;
        }

        private void Update()
        {
            // Defaults to 0 when there is no camera, no active global mixer, or no mixing camera,
            // so the RTPC still receives the remapped value for 0 each frame.
            float mix = 0f;
            if (virtualCamera && GlobalCameraMixer.GlobalCameraMixerActive)
            {
                CinemachineMixingCamera globalCamMixer = GlobalCameraMixer.Instance.GetGlobalCameraMixerCam();
                if (globalCamMixer)
                {
                    mix = globalCamMixer.GetWeight(virtualCamera);
                }
            }

            // The tooltip describes a linear remap; for example, mixRange (0.2, 0.6) and
            // rtpcSendRange (0, 100) with weight 0.4 send 50.
            SetRTPC.SetValueWithParameters(MathUtils.RemapClamped(mix, mixRange.x, mixRange.y,
                rtpcSendRange.x, rtpcSendRange.y), rtpc, isGlobal, audioObject);
        }
    }
}
