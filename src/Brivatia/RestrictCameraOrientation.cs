/*
 * Keeps a Cinemachine virtual camera's aim within yaw and pitch limits by pointing its LookAt at a
 * proxy transform that it moves every LateUpdate. The first Update gathers the tracked dolly body,
 * the dolly tracker, or a camera zone found from the parent, and finds or creates the proxy,
 * caching the original LookAt target. LateUpdate then puts the proxy in LookAt and picks a routine
 * for the dolly path, the camera zone, or fixed world axes. Each routine measures the
 * camera-to-target direction against a reference forward, clamps yaw and pitch, and places the
 * proxy at the target's distance along the clamped direction. UseNewUpdateCode routes the dolly
 * and zone cases through CalcRestrictions instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;

namespace brivatia
{
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class RestrictCameraOrientation : MonoBehaviour
    {
        public enum eUpdateMode {
            Default,
            UseNewUpdateCode,
            UseOriginalCode
        }


        private CinemachineVirtualCamera m_VCam;
        private CinemachineTrackedDolly m_DollyTracker;
        /// <summary>
        /// Taken from this GameObject; dolly routing needs both this and the virtual camera's
        /// tracked dolly body.
        /// </summary>
        private CinemachineDollyTracker m_CameraPathDollyTracker = null;
        /// <summary>
        /// Only searched for when the virtual camera has no tracked dolly body.
        /// </summary>
        private CameraZone3D m_CamZone3D = null;

        [HideInInspector]
        public Transform m_TargetPos;          // cached new target position
        [HideInInspector]
        public Transform m_CachedLookAt;        // cached old lookat prior to restrictions being applied

        public eUpdateMode updateMode = eUpdateMode.Default;

        public enum e_RestrictionOrientation {
            GLOBAL,
            RELATIVE_TO_PATH_TANGENT
        }
        /// <summary>
        /// GLOBAL measures against fixed world axes; RELATIVE_TO_PATH_TANGENT measures against the
        /// dolly path tangent or the camera zone's axes, depending on the routine.
        /// </summary>
        public e_RestrictionOrientation  m_RestrictionOrientationType = e_RestrictionOrientation.RELATIVE_TO_PATH_TANGENT;

        /// <summary>
        /// The three restrict flags are read only by CalcRestrictions; the other routines clamp yaw
        /// and pitch regardless of them.
        /// </summary>
        [Space]
        [ConditionalHideAttribute("updateMode", ConditionalHideAttribute.Comparer.Equals, 1)]
        public bool restrictYaw = true;
        /// <summary>
        /// Yaw limits in degrees either side of the reference forward; positive turns toward the
        /// reference's right, as Vector3.SignedAngle about up reports it.
        /// </summary>
        [RangeAttribute(0,180)]
        public float m_PositiveYaw = 90;
        [RangeAttribute(-180, 0)]
        public float m_NegativeYaw = -90;

        [Space]
        [ConditionalHideAttribute("updateMode", ConditionalHideAttribute.Comparer.Equals, 1)]
        public bool restrictPitchDownPositive = true;
        /// <summary>
        /// In CalcRestrictions, positive pitch is downward, since a positive rotation about world
        /// right tilts forward down; the other routines apply this limit to targets above the
        /// camera.
        /// </summary>
        [RangeAttribute(0,180  )]
        public float m_PositivePitch = 90;

        [Space]
        [ConditionalHideAttribute("updateMode", ConditionalHideAttribute.Comparer.Equals, 1)]
        public bool restrictPitchUpNegative = true;
        /// <summary>
        /// In CalcRestrictions this bounds upward pitch; the other routines use its absolute value
        /// for targets below the camera.
        /// </summary>
        [RangeAttribute(-180, 0)]
        public float m_NegativePitch = -90;

        Quaternion m_Debug_TargetPitchDir = Quaternion.identity;
        Quaternion m_Debug_TargetYawDir = Quaternion.identity;
        Quaternion m_Debug_FinalPitchDir = Quaternion.identity;
        Quaternion m_Debug_FinalYawDir = Quaternion.identity;

        /// <summary>
        /// Initialisation waits for the first Update; LateUpdate returns early until then.
        /// </summary>
        private bool isInitialised = false;
        /// <summary>
        /// Looked up by transform.Find among this transform's direct children, and also used to
        /// name a created proxy.
        /// </summary>
        const string CameraTargetName = "RestrictedLookAtTarget";


        #region MonoBehaviour Functions
        private void OnValidate()
        {
        }

        /// <summary>
        /// Order matters: the tracked dolly body is read from m_VCam. The zone search runs only
        /// when there is no dolly body, and it starts at the virtual camera's parent, which must
        /// then exist.
        /// </summary>
        void DoInitialise() {
            m_VCam = GetComponent<CinemachineVirtualCamera>();
            m_DollyTracker = m_VCam.GetCinemachineComponent<CinemachineTrackedDolly>();
            m_CameraPathDollyTracker = GetComponent<CinemachineDollyTracker>();

            m_TargetPos = transform.Find(CameraTargetName);
            if (m_DollyTracker == null) {
                // if on a camera zone then we don't have a dolly cart, so we don't use the dolly cart to restrict the camera..instead we
                // use the camera zones forward instead..
                m_CamZone3D = m_VCam.transform.parent.gameObject.GetComponentInChildren<CameraZone3D>();
            }

            if (!m_TargetPos)
            {
                // A created proxy becomes a sibling of this camera at the world origin, and
                // DontSave keeps it out of saved scenes.
                var targetObj = new GameObject(CameraTargetName);
                targetObj.transform.parent = transform.parent;
                targetObj.transform.position = Vector3.zero;
                targetObj.transform.rotation = Quaternion.identity;
                targetObj.hideFlags = HideFlags.DontSave;
                m_TargetPos = targetObj.transform;
            }

            // Cached before LateUpdate first swaps LookAt for the proxy; if LookAt is still null
            // here, LateUpdate retries each frame.
            if (!m_CachedLookAt) m_CachedLookAt = m_VCam.LookAt;
        }

        // Update is called once per frame
        void Update()
        {
            if (!isInitialised)
            {
                isInitialised = true;
                DoInitialise();
            }

        }

        void LateUpdate() {
            if (!isInitialised)
                return;

            if (AppManagerSomerville.singleton != null && AppManagerSomerville.singleton.IsGameShuttingDown() == true && AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut() == true)
            {
                return;
            }
            // Until a real target is known, the camera keeps its own LookAt and the proxy is not
            // moved that frame.
            if (m_CachedLookAt == null) {
                m_CachedLookAt = m_VCam.LookAt;
                return;
            }

            m_VCam.LookAt = m_TargetPos;



            // Dolly routing needs both dolly components; with only one, the camera zone or default
            // routine runs instead.
            if (m_DollyTracker != null && m_CameraPathDollyTracker != null) {
                DollyTrackUpdate();
            } else {
                if (m_CamZone3D) {
                    CamZoneUpdate();
                } else
                    DefaultCamUpdate();
            }
        }
        #endregion


        /// <summary>
        /// Works in a frame whose forward is the horizontal part of the reference. Yaw is the
        /// signed angle of the target's horizontal offset from that forward, and pitch is the
        /// signed angle of its height against its horizontal length. After the enabled clamps, a
        /// point at the target's distance is turned by pitch, then yaw, and mapped back to world
        /// space. Example: reference +Z and a target 10 ahead and 10 to the right give yaw 45; with
        /// m_PositiveYaw 30 the proxy sits about 14.1 units out, 30 degrees to the right.
        /// </summary>
        void CalcRestrictions(Vector3 cameraPosition, Vector3 cameraCentreForward, Vector3 targetWorldPosition) {
            Vector3 rotCamForward = new Vector3(cameraCentreForward.x, 0, cameraCentreForward.z);
            Quaternion rotToLocal = Quaternion.FromToRotation(rotCamForward, Vector3.forward);
            Quaternion rotFromLocal = Quaternion.FromToRotation(Vector3.forward, rotCamForward);

            // use camera dolly path tangent as a basis for yaw
            Vector3 targetYawDir = rotToLocal * (targetWorldPosition - cameraPosition);
            Vector3 yawTarget = new Vector3(targetYawDir.x, 0, targetYawDir.z);
            float yawRotForwardOffset = Vector3.SignedAngle(Vector3.forward, yawTarget, Vector3.up);

            // Folding the horizontal offset onto forward makes pitch independent of yaw: a target
            // straight to the right at camera height still gives pitch 0.
            Vector3 pitchTarget = new Vector3(0, targetYawDir.y, new Vector2(targetYawDir.x, targetYawDir.z).magnitude);
            float pitchRotForwardOffset = Vector3.SignedAngle(Vector3.forward, pitchTarget, Vector3.right);


            if (restrictYaw) {
                if (yawRotForwardOffset < m_NegativeYaw)
                    yawRotForwardOffset = m_NegativeYaw;
                if (yawRotForwardOffset > m_PositiveYaw)
                    yawRotForwardOffset = m_PositiveYaw;
            }

            if (restrictPitchUpNegative) {
                if (pitchRotForwardOffset < m_NegativePitch) {
                    pitchRotForwardOffset = m_NegativePitch;
                }
            }

            if (restrictPitchDownPositive) {
                if (pitchRotForwardOffset > m_PositivePitch) {
                    pitchRotForwardOffset = m_PositivePitch;
                }
            }


            float distance = (targetWorldPosition - cameraPosition).magnitude;
            Vector3 p = Vector3.forward * distance;
            Quaternion rotPitch = Quaternion.AngleAxis(pitchRotForwardOffset, Vector3.right);
            Quaternion rotYaw = Quaternion.AngleAxis(yawRotForwardOffset, Vector3.up);

            p = rotPitch * p;
            p = rotYaw * p;

            // The offset is added to this transform's position; both callers pass that same
            // position as cameraPosition.
            m_TargetPos.position = rotFromLocal * p + transform.position;
        }

        void DollyTrackUpdate() {
            // calc tracks forward
            Vector3 cameraDollyForward = m_RestrictionOrientationType == e_RestrictionOrientation.GLOBAL?Vector3.right:
                m_DollyTracker.m_Path.EvaluateTangentAtUnit(m_DollyTracker.m_PathPosition, CinemachinePathBase.PositionUnits.Normalized).normalized;
            // The restriction forward is the path tangent turned a quarter turn about up, keeping
            // its height: tangent +X gives +Z, and tangent +Z gives -X. GLOBAL uses world X and Z
            // instead.
            Vector3 restrictionForward = m_RestrictionOrientationType == e_RestrictionOrientation.GLOBAL ? Vector3.forward : new Vector3(-cameraDollyForward.z, cameraDollyForward.y, cameraDollyForward.x);  // primary facing direction we are restricting the camera too..
            // Despite its name, this starts as a copy of restrictionForward; the code below
            // measures yaw from it and aims the proxy along it.
            Vector3 restrictionRight = restrictionForward;



            // The newer path hands the restriction forward to CalcRestrictions and skips
            // everything below.
            if (updateMode == eUpdateMode.UseNewUpdateCode) {
                CalcRestrictions(transform.position, restrictionForward, m_CachedLookAt.position);
                return;
            }

            restrictionRight.y = 0;
            restrictionRight.Normalize();
            cameraDollyForward.y = 0;
            cameraDollyForward.Normalize();

            Vector3 cameraLocalPosition = Vector3.zero;


            // The camera-side position comes from the game path at its stored percentage, or in
            // zone mode from the Follow target. A percentage of -1 or a missing Follow skips the
            // frame, and with neither source the position stays at the origin.
            if (m_CameraPathDollyTracker.m_GamePath) {
                if (m_CameraPathDollyTracker.m_GamePathPerc == -1) {
                    return;
                }
                Vector3 cameraRotDir;
                m_CameraPathDollyTracker.m_GamePath.CalcPositionAndDirection(m_CameraPathDollyTracker.m_GamePathPerc, out cameraLocalPosition, out cameraRotDir);
            } else if (m_CameraPathDollyTracker.m_Zone) {
                if (m_VCam.Follow == null)
                    return;

                cameraLocalPosition = m_VCam.Follow.position;
            }

            // Flattened direction from the camera to that position; it is used only for the flip
            // test below.
            Vector3 pathDir = cameraLocalPosition - transform.position;
            pathDir.y = 0;
            pathDir.Normalize();



            // do restriction based on lookat position
            Vector3 lookAtDir = Vector3.Normalize(m_CachedLookAt.position - transform.position);
            Vector3 lookAtRight = Vector3.Cross(Vector3.up, lookAtDir).normalized;
            Vector3 lookAtUp = Vector3.Cross(lookAtDir, lookAtRight).normalized;
            Vector3 lookAtDirYaw = Vector3.Normalize(new Vector3(lookAtDir.x, 0, lookAtDir.z));


            // push restrictions in the same direction as the restricted target
            // check to see if the camera is behind us, if so the reverse the direction we calculate for the restriction...
            // by doing dot product of Cameras Forward vs Restricted direction..if less than 0 the object we guide the
            // camera to follow it behind, so we need to reverse the direction of the restrictions as well..

            if (Vector3.Dot(pathDir, restrictionForward) < 0) {
                // Example: restriction forward +Z with the tracked position straight behind the
                // camera gives a dot of -1, so yaw is measured from -Z and pitch turns about the
                // reversed tangent.
                cameraDollyForward = -cameraDollyForward;
                restrictionRight = -restrictionRight;
            }


            float targetYaw = Vector3.SignedAngle(restrictionRight, lookAtDirYaw, Vector3.up);          // compare restriction direction to player yaw angle
            m_Debug_TargetYawDir = Quaternion.AngleAxis(targetYaw, Vector3.up);
            // Example: a target 100 degrees off the reference with limits -90 and 90 is clamped to
            // 90.
            targetYaw = Mathf.Clamp(targetYaw, m_NegativeYaw, m_PositiveYaw);
            Quaternion finalRot = Quaternion.AngleAxis(targetYaw, Vector3.up);
            m_Debug_FinalYawDir = finalRot;


            // The angle between the target direction's up vector and world up equals the target's
            // elevation above or below the horizontal: 0 for a level target, and 30 for one 30
            // degrees up or down.
            float angle = Vector3.Angle(lookAtUp, Vector3.up);
            // The sign of the target's height picks the case: a target above the camera uses
            // m_PositivePitch and turns about the negated tangent, and one below uses the absolute
            // m_NegativePitch and the tangent itself.
            m_Debug_TargetPitchDir = Quaternion.AngleAxis(angle, Vector3.Dot(lookAtDir, Vector3.up) > 0 ? -cameraDollyForward : cameraDollyForward);
            angle = Mathf.Clamp(angle, 0, Vector3.Dot(lookAtDir, Vector3.up) > 0 ? m_PositivePitch : Mathf.Abs(m_NegativePitch));  // limit with min/max
            Quaternion finalRot2 = Quaternion.AngleAxis(angle, Vector3.Dot(lookAtDir, Vector3.up) > 0 ? -cameraDollyForward : cameraDollyForward);      // rotate around axis relative to direction our target is facing in our facing direction
            m_Debug_FinalPitchDir = finalRot2;



            // The reference is turned by the clamped pitch first, then the clamped yaw, and scaled
            // to the camera-to-target distance, so only the direction to the target is limited.
            m_TargetPos.position = transform.position + (finalRot * finalRot2 * restrictionRight) * Vector3.Distance(transform.position, m_CachedLookAt.position);
        }

        /// <summary>
        /// Same scheme as the dolly routine, but the reference is the camera zone's forward and
        /// right (world Z and X under GLOBAL). Pitch turns about that right axis, and the flip test
        /// uses the direction from the camera to the zone's position.
        /// </summary>
        void CamZoneUpdate() {
            // calc tracks forward
            Vector3 cameraDollyForward = Vector3.forward;
            Vector3 cameraDollyRight = Vector3.right;

            // A zone found here is used from the next frame on; this frame leaves the proxy where
            // it was.
            if (m_CamZone3D == null) {
                // attempt to find camera zone
                m_CamZone3D = m_VCam.transform.parent.gameObject.GetComponentInChildren<CameraZone3D>();
                return;
            }

            if (updateMode == eUpdateMode.UseNewUpdateCode) {
                // The zone's forward is passed as is, so GLOBAL has no effect in the newer path.
                CalcRestrictions(transform.position, m_CamZone3D.transform.forward, m_CachedLookAt.position);
                return;
            }


            cameraDollyForward = m_RestrictionOrientationType == e_RestrictionOrientation.GLOBAL ? Vector3.forward : m_CamZone3D.transform.forward;
            cameraDollyRight = m_RestrictionOrientationType == e_RestrictionOrientation.GLOBAL ? Vector3.right : m_CamZone3D.transform.right;


            float restrictionPositiveYaw = m_PositiveYaw;
            float restrictionNegativeYaw = m_NegativeYaw;

            // push restrictions in the same direction as the restricted target
            // check to see if the camera is behind us, if so the reverse the direction we calculate for the restriction...
            // by doing dot product of Cameras Forward vs Restricted direction..if less than 0 the object we guide the
            // camera to follow it behind, so we need to reverse the direction of the restrictions as well..

            if (Vector3.Dot(Vector3.Normalize(m_CamZone3D.transform.position - transform.position), cameraDollyForward) < 0) {
                // On a flip the yaw limits change sign too: limits -30 and 60 become 30 and -60,
                // and the clamp below reorders them into the range -60 to 30.
                cameraDollyForward = -cameraDollyForward;
                cameraDollyRight = -cameraDollyRight;
                restrictionPositiveYaw = -restrictionPositiveYaw;
                restrictionNegativeYaw = -restrictionNegativeYaw;
            }


            Quaternion lookRotationPos = Quaternion.AngleAxis(-m_PositivePitch, cameraDollyRight);
            Quaternion lookRotationNeg = Quaternion.AngleAxis(-m_NegativePitch, cameraDollyRight);



            Vector3 lookAtDir = Vector3.Normalize(m_CachedLookAt.position - transform.position);

            Vector3 lookAtRight = Vector3.Cross(Vector3.up, lookAtDir).normalized;
            Vector3 lookAtUp = Vector3.Cross(lookAtDir, lookAtRight).normalized;



            Vector3 lookAtDirYaw = Vector3.Normalize(new Vector3(lookAtDir.x, 0, lookAtDir.z));

            // target yaw
            float targetYaw = Vector3.SignedAngle(cameraDollyForward, lookAtDirYaw, Vector3.up);          // compare dolly path tangent to player yaw angle
            m_Debug_TargetYawDir = Quaternion.AngleAxis(targetYaw, Vector3.up);
            // retrieve clamped to valid angle
            targetYaw = Mathf.Clamp(targetYaw,
                restrictionNegativeYaw < restrictionPositiveYaw ? restrictionNegativeYaw : restrictionPositiveYaw,
                restrictionNegativeYaw < restrictionPositiveYaw ? restrictionPositiveYaw : restrictionNegativeYaw);
            Quaternion finalRot = Quaternion.AngleAxis(targetYaw, Vector3.up);
            m_Debug_FinalYawDir = finalRot;


            // target pitch


            float angle = Vector3.Angle(lookAtUp, Vector3.up);
            // Pitch follows the dolly rules but rotates about the zone's right axis, negated for
            // targets above the camera.
            m_Debug_TargetPitchDir = Quaternion.AngleAxis(angle, Vector3.Dot(lookAtDir, Vector3.up) > 0 ? -cameraDollyRight : cameraDollyRight);
            angle = Mathf.Clamp(angle, 0, Vector3.Dot(lookAtDir, Vector3.up) > 0 ? m_PositivePitch : Mathf.Abs(m_NegativePitch));  // limit with min/max
            Quaternion finalRot2 = Quaternion.AngleAxis(angle, Vector3.Dot(lookAtDir, Vector3.up) > 0 ? -cameraDollyRight : cameraDollyRight);      // rotate around axis relative to direction our target is facing in our facing direction
            m_Debug_FinalPitchDir = finalRot2;



            // The proxy lies along the zone forward turned by the clamped pitch and then the
            // clamped yaw, at the camera-to-target distance.
            m_TargetPos.position = transform.position + (finalRot * finalRot2 * cameraDollyForward) * Vector3.Distance(transform.position, m_CachedLookAt.position);


        }


        /// <summary>
        /// Fallback when there is neither a dolly nor a zone. The reference is always world Z with
        /// world X as the pitch axis, the yaw limits are never flipped, and neither updateMode nor
        /// the orientation type is read. Example: a level target due east (+X) gives yaw 90; with
        /// m_PositiveYaw 45 the proxy turns to 45 degrees between +Z and +X.
        /// </summary>
        void DefaultCamUpdate() {
            // calc tracks forward
            Vector3 cameraDollyForward = Vector3.forward;
            Vector3 cameraDollyRight = Vector3.right;



            float restrictionPositiveYaw = m_PositiveYaw;
            float restrictionNegativeYaw = m_NegativeYaw;




            Quaternion lookRotationPos = Quaternion.AngleAxis(-m_PositivePitch, cameraDollyRight);
            Quaternion lookRotationNeg = Quaternion.AngleAxis(-m_NegativePitch, cameraDollyRight);



            Vector3 lookAtDir = Vector3.Normalize(m_CachedLookAt.position - transform.position);

            Vector3 lookAtRight = Vector3.Cross(Vector3.up, lookAtDir).normalized;
            Vector3 lookAtUp = Vector3.Cross(lookAtDir, lookAtRight).normalized;



            Vector3 lookAtDirYaw = Vector3.Normalize(new Vector3(lookAtDir.x, 0, lookAtDir.z));

            // target yaw
            float targetYaw = Vector3.SignedAngle(cameraDollyForward, lookAtDirYaw, Vector3.up);          // compare dolly path tangent to player yaw angle
            m_Debug_TargetYawDir = Quaternion.AngleAxis(targetYaw, Vector3.up);
            // retrieve clamped to valid angle
            targetYaw = Mathf.Clamp(targetYaw,
                restrictionNegativeYaw < restrictionPositiveYaw ? restrictionNegativeYaw : restrictionPositiveYaw,
                restrictionNegativeYaw < restrictionPositiveYaw ? restrictionPositiveYaw : restrictionNegativeYaw);
            Quaternion finalRot = Quaternion.AngleAxis(targetYaw, Vector3.up);
            m_Debug_FinalYawDir = finalRot;


            // target pitch


            float angle = Vector3.Angle(lookAtUp, Vector3.up);
            m_Debug_TargetPitchDir = Quaternion.AngleAxis(angle, Vector3.Dot(lookAtDir, Vector3.up) > 0 ? -cameraDollyRight : cameraDollyRight);
            angle = Mathf.Clamp(angle, 0, Vector3.Dot(lookAtDir, Vector3.up) > 0 ? m_PositivePitch : Mathf.Abs(m_NegativePitch));  // limit with min/max
            Quaternion finalRot2 = Quaternion.AngleAxis(angle, Vector3.Dot(lookAtDir, Vector3.up) > 0 ? -cameraDollyRight : cameraDollyRight);      // rotate around axis relative to direction our target is facing in our facing direction
            m_Debug_FinalPitchDir = finalRot2;



            // Example: a target 20 units away and 60 degrees above the horizontal, with
            // m_PositivePitch 40, puts the proxy 20 units out at 40 degrees elevation.
            m_TargetPos.position = transform.position + (finalRot * finalRot2 * cameraDollyForward) * Vector3.Distance(transform.position, m_CachedLookAt.position);
        }


    }
}
