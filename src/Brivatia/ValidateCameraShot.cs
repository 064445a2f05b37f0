/*
 * Registers this virtual camera with the camera manager, then turns it each LateUpdate to keep the
 * player inside a central safe box of its view. Update calls Init every frame, re-activating the
 * camera, until the app singleton and a player entity both exist; LateUpdate does nothing before
 * that. Afterwards LateUpdate builds a box at the player's depth along the camera forward, sized
 * as the safe-zone fraction of the frustum there, and tests the player against it. Outside the box
 * the camera turns toward a push-back point, faster the further out the player is; inside, its
 * local rotation eases back to identity.
 */
using brivatia;
using UnityEngine;
using Cinemachine;

namespace brivatia
{
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class ValidateCameraShot : MonoBehaviour
    {
        /// <summary>
        /// Fraction of the frustum height treated as safe, with the field below doing the same for
        /// width: 0.5 keeps the middle half.
        /// </summary>
        [RangeAttribute(0,1)]
        public float m_VerticalSafeZone = 0.5f;

        [RangeAttribute(0, 1)]
        public float m_HorizantalSafeZone = 0.5f;

        public bool m_Debug = false;

        bool m_ActivateCamera = true;
        public bool m_AllowedToAdjustPlayerPosition = false;


        CinemachineVirtualCamera m_VCam;
        #region MonoBehaviour Functions
        void Awake()
        {
            m_VCam = GetComponent<CinemachineVirtualCamera>();
        }

        void Init() {
            var cameraManager = default(CameraManager);
            if (AppManagerSomerville.singleton != null && AppManagerSomerville.singleton.gameStatus != null && AppManagerSomerville.singleton.gameStatus.cameraManager != null)
            {
                cameraManager = AppManagerSomerville.singleton.gameStatus.cameraManager;
            } 
            if (cameraManager != null && m_VCam != null)
            {
                cameraManager.ActivateExternalCamera(m_VCam, camType: CameraManager.eExternalCameraType.None);
            }

            // The first Update with a player stops further Init calls. Until then activation is
            // retried every frame. Without the singleton, activation is also retried next frame.
            if (AppManagerSomerville.singleton == null)
                return;
            var playerEntity = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity();
            if (playerEntity == null)
                return;

            m_ActivateCamera = false; // stop trying to activate the camera in future updates

        }

        // Update is called once per frame
        void Update()
        {
            if (m_ActivateCamera) {
                Init();
            }
        }

        private void LateUpdate()
        {
            if (m_ActivateCamera)
                return;

            EntityPlayer playerEntity = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity();
            if (playerEntity == null)
                return;

            Vector3 target = playerEntity.transform.position;




            float distance = Vector3.Distance(transform.position, target);

            float angle = Vector3.Angle(transform.forward, Vector3.Normalize(target - transform.position));
            // Depth is the target's distance along the camera's forward axis: 10 units away and 60
            // degrees off-axis gives 10 × cos 60 = 5.
            float depth = distance * Mathf.Cos(angle * Mathf.Deg2Rad);
            // With a 60 degree vertical field of view at depth 5, this is 2 × 5 × tan 30, about
            // 5.77; an aspect of 16/9 makes the width about 10.26.
            float frustumHeight = 2.0f * depth * Mathf.Tan(m_VCam.m_Lens.FieldOfView * 0.5f * Mathf.Deg2Rad);
            float frustumWidth = frustumHeight * m_VCam.m_Lens.Aspect;


            Vector3 cageTarget = transform.position + transform.forward * depth;

            Vector3 topRight = cageTarget + ((m_VerticalSafeZone * frustumHeight) * 0.5f) * transform.up - ((frustumWidth * m_HorizantalSafeZone) * 0.5f) * transform.right;
            Vector3 bottomRight = cageTarget + ((m_VerticalSafeZone * frustumHeight) * 0.5f) * transform.up + ((frustumWidth * m_HorizantalSafeZone) * 0.5f) * transform.right;
            Vector3 topLeft = cageTarget - ((m_VerticalSafeZone * frustumHeight) * 0.5f) * transform.up - ((frustumWidth * m_HorizantalSafeZone)* 0.5f) * transform.right;
            Vector3 bottomLeft = cageTarget - ((m_VerticalSafeZone * frustumHeight) * 0.5f) * transform.up + ((frustumWidth * m_HorizantalSafeZone) * 0.5f) * transform.right;


            // find if our target is valid
            Vector3 intersection;
            // The box is the safe fraction of the frustum across and up, 1 unit deep, and centred
            // on the camera axis at the target's depth; the intersection it outputs drives both
            // distances below.
            if (Utils.PointInOBB(target, cageTarget, transform.rotation, new Vector3(frustumWidth * m_HorizantalSafeZone, (m_VerticalSafeZone * frustumHeight), 1), out intersection) == false)
            {
                // if not cast a point between the cage and target that will be pushed back towards the cage, the closer we are to an edge the stronger we do this..
                Vector3 pushBackPoint = Vector3.Normalize((cageTarget + Vector3.Normalize(target - cageTarget) * Vector3.Distance(intersection, target)) - transform.position);

                // The turn rate grows with the square of the intersection-to-target distance: a
                // distance of 2 gives 0.8 × 4 = 3.2 degrees per second.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(pushBackPoint), 0.8f * Vector3.Distance(intersection, target)  * Vector3.Distance(intersection, target) * Time.deltaTime);

                return;
            }

            // The return rate is 10 divided by the target's distance from the box centre: at 2
            // units it is 5 degrees per second, and nearer the centre it is faster.
            transform.localRotation = Quaternion.RotateTowards(transform.localRotation, Quaternion.identity, 10.0f / Vector3.Distance(target, cageTarget) * Time.deltaTime);
        }
        #endregion

    }
}
