using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Turns a transform (this one, or one handed to SetTarget) smoothly toward a target each
    /// frame, damping yaw and pitch separately; with no target it settles back to its parent's
    /// forward. Runs in LateUpdate, after the owner has moved and chosen its target.
    /// </summary>
    public class LerpingLooker : MonoBehaviour
    {
        [Header("Where the eye sits relative to the turning transform's pivot (parent space)")]
        public Vector3 eyeOffset = Vector3.zero;

        [Header("How long (seconds) yaw and pitch take to settle on the target")]
        public float yawDampPeriod = 0.2f;
        public float pitchDampPeriod = 0.2f;

        /// <summary>
        /// Keep the yaw in world space, so the parent turning does not swing the look with it;
        /// otherwise yaw and pitch are relative to the parent.
        /// </summary>
        [Header("Keep the look's yaw in world space, so turning the parent does not swing it")]
        public bool ignoreParentYaw = false;

        [Header("Limit the look to these ranges (degrees from the parent's forward)")]
        public bool restrictAngleRange = true;
        public Vector2 yawRange = new Vector2(-90.0f, 90.0f);
        public Vector2 pitchRange = new Vector2(-60.0f, 60.0f);

        private const float MinDampPeriod = 0.0001f;

        private Transform targetTransform;
        private bool hasTargetPosition;
        private Vector3 targetPosition;
        private Transform turningTransform;

        private Transform anglesFor;
        private float yaw;
        private float pitch;
        private float yawVelocity;
        private float pitchVelocity;

        /// <summary>
        /// Follow a transform with this object's own transform; null settles back to rest.
        /// </summary>
        public void SetTarget(Transform target)
        {
            targetTransform = target;
            hasTargetPosition = false;
            turningTransform = null;
        }

        /// <summary>
        /// Look at a world position by turning turnThis (this transform when null); a null
        /// position settles back to rest.
        /// </summary>
        public void SetTarget(Vector3? target, Transform turnThis)
        {
            targetTransform = null;
            hasTargetPosition = target.HasValue;
            targetPosition = target.HasValue ? target.Value : Vector3.zero;
            turningTransform = turnThis;
        }

        private void LateUpdate()
        {
            float elapsed = Time.deltaTime;
            if (elapsed <= 0.0f)
            {
                return;
            }

            Transform turning = turningTransform ? turningTransform : transform;
            if (turning != anglesFor)
            {
                // Start from where the transform points now, so taking it over does not snap.
                Vector3 euler = ignoreParentYaw ? turning.eulerAngles : turning.localEulerAngles;
                yaw = euler.y;
                pitch = Mathf.DeltaAngle(0.0f, euler.x);
                yawVelocity = 0.0f;
                pitchVelocity = 0.0f;
                anglesFor = turning;
            }

            Transform parent = turning.parent;
            Quaternion parentRotation = parent ? parent.rotation : Quaternion.identity;
            float restYaw = ignoreParentYaw ? parentRotation.eulerAngles.y : 0.0f;

            float wantedYaw = restYaw;
            float wantedPitch = 0.0f;
            bool hasTarget = targetTransform ? true : hasTargetPosition;
            if (hasTarget)
            {
                Vector3 lookAt = targetTransform ? targetTransform.position : targetPosition;
                Vector3 eye = turning.position + parentRotation * eyeOffset;
                Vector3 dir = lookAt - eye;
                if (!ignoreParentYaw)
                {
                    dir = Quaternion.Inverse(parentRotation) * dir;
                }

                float flat = Mathf.Sqrt(dir.x * dir.x + dir.z * dir.z);
                if (flat > 0.0001f || Mathf.Abs(dir.y) > 0.0001f)
                {
                    wantedYaw = flat > 0.0001f ? Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg : yaw;
                    // A positive pitch about x looks down, so a target above gives a negative one.
                    wantedPitch = -Mathf.Atan2(dir.y, flat) * Mathf.Rad2Deg;
                }
                else
                {
                    // The target sits on the eye: hold the current look.
                    wantedYaw = yaw;
                    wantedPitch = pitch;
                }
            }

            if (restrictAngleRange)
            {
                float relativeYaw = Mathf.Clamp(Mathf.DeltaAngle(restYaw, wantedYaw), yawRange.x, yawRange.y);
                wantedYaw = restYaw + relativeYaw;
                wantedPitch = Mathf.Clamp(Mathf.DeltaAngle(0.0f, wantedPitch), pitchRange.x, pitchRange.y);
            }

            yaw = Mathf.SmoothDampAngle(yaw, wantedYaw, ref yawVelocity, Mathf.Max(MinDampPeriod, yawDampPeriod), Mathf.Infinity, elapsed);
            pitch = Mathf.SmoothDampAngle(pitch, wantedPitch, ref pitchVelocity, Mathf.Max(MinDampPeriod, pitchDampPeriod), Mathf.Infinity, elapsed);

            Quaternion look = Quaternion.Euler(pitch, yaw, 0.0f);
            if (ignoreParentYaw)
            {
                turning.rotation = look;
            }
            else
            {
                turning.localRotation = look;
            }
        }
    }
}
