/*
 * Tracks whether each of an entity's feet is on the ground and raises footstepDetectedEvent with a
 * FootInfo holding impact point, normal, collider, surface material, slope and impact speed.
 * OnOwnerInitialised sizes the per-foot arrays, attaches tracker transforms under skeleton bones
 * for two- or four-footed setups, adds this GameObject as a message target of the animator's audio
 * event listener and hashes the planted parameter names. Each late update, UpdateFeet refreshes
 * every FootInfo by raycasts, capsule overlaps or animator parameters. FireFootstepEvents then
 * raises the event for feet that just landed fast enough. Footstep raises the event for a single
 * foot directly, outside that cycle.
 */
using System.Collections.Generic;
using UnityEngine;
using IngameDebugConsole;

namespace brivatia
{
    public class EntityComponentFootstepDetector : EntityComponent
    {
        /// <summary>
        /// Contains public, user-visible details on the ground impact.
        /// This structure can be obtained during the footstepDetectedEvent, or from the GetFootInfoAtIndex() method.
        /// </summary>
        public class FootInfo
        {
            /// <summary>
            /// The collider that the foot impacted on.
            /// </summary>
            public Collider groundCollider;

            /// <summary>
            /// The point in world space where the foot impacted.
            /// </summary>
            public Vector3 impactPosition;

            /// <summary>
            /// The surface normal of the collider that the foot impacted on.
            /// </summary>
            public Vector3 surfaceNormal;

            /// <summary>
            /// The previous position of the foot from the last frame, in world space coordinates.
            /// </summary>
            public Vector3 previousPosition;

            /// <summary>
            /// The previous position of the foot from the last frame, in entity space coordinates.
            /// </summary>
            public Vector3 previousPositionEntityLocal;

            /// <summary>
            /// How fast the foot was travelling when it hit the floor.
            /// </summary>
            public float impactSpeed;

            /// <summary>
            /// Is the foot currently in contact with the ground?
            /// </summary>
            public bool isOnGround;

            /// <summary>
            /// Was the foot on the ground last frame?
            /// </summary>
            public bool wasOnGround;

            /// <summary>
            /// Indicates whether this is the first frame that the foot has been on the ground for.
            /// This becomes true as soon as the foot either impacts the floor, or the animation parameter hits its threshold.
            /// </summary>
            public bool justHitGround => isOnGround && !wasOnGround;

            /// <summary>
            /// The surface material asset (or null, if none) that this foot came into contact with.
            /// </summary>
            public SurfaceMaterialAsset surfaceMaterial;

            /// <summary>
            /// How steep does the detected slope/surface normal that this foot hit ground on?
            /// Values are expressed in radians. Positive and negative values indicate uphill or downhill slopes respectively.
            /// </summary>
            public float slopeAngleRadians;
        }

        public enum DetectionMethod
        {
            Raycast,
            Capsulecast,
            AnimationVariable
        }

        /// <summary>
        /// Sizes every per-foot array; skeleton trackers are attached only for exactly 2 or 4 feet.
        /// </summary>
        [Header("Feet Setup")] [Min(2)] public int footCount = 2;

        [Header("Raycast Config")]
        [Tooltip("How far below the feet does the ground need to be to be registered as an impact")]
        public float raycastDistance = 0.2f;

        /// <summary>
        /// The ray reaches raycastDistance times this past the foot; e.g. 0.2 times 1.5 ends 0.3
        /// beyond the ball of the foot, measured along the ray from the hip.
        /// </summary>
        [Tooltip(
            "A multiplier on the above value that makes the footstep detection less sensitive to the foot moving away from the surface. Larger values are less sensitive.")]
        [Min(1f)]
        public float raycastStayInContactMultiplier = 1.5f;

        /// <summary>
        /// Compared with the dot product of the hit normal and the foot's up axis, both in entity
        /// space; 0.7 allows about 45 degrees of tilt.
        /// </summary>
        [Tooltip(
            "How upright the foot has to be relative to the ground to detect a footstep. 0 is completely perpendicular (broken ankle time), 1 is completely level on the surface.")]
        [Range(0f, 1f)]
        public float footUprightnessForFootstep = 0.7f;

        /// <summary>
        /// Radius of the capsule overlapped between heel and ball of foot in Capsulecast mode.
        /// </summary>
        [Header("Capsulecast Config")] public float capsulecastRadius = 0.025f;

        /// <summary>
        /// An animator value strictly above this counts as planted; a value at or below it counts
        /// as lifted.
        /// </summary>
        [Header("Animation Parameter Detection Config")]
        [Range(0f, 1f)]
        public float footPlantedThreshold = 0.75f;

        [Tooltip(
            "If the foot count is 4 or less, you can assign a biped skeleton runtime instance to make sure the correct feet transforms are used. Biped Skeleton Runtime Instances can also be used with quadrupeds")]
        [ConditionalHide("footCount", 5, comparer = ConditionalHideAttribute.Comparer.SmallerThan)]
        public BipedSkeletonRuntimeInstance bipedSkeletonRuntimeInstance;

        [Header("Detection Config")]
        public DetectionMethod detectionMethod;

        /// <summary>
        /// Compared with impactSpeed, which cannot exceed 1 because foot velocity is clamped to
        /// magnitude 1. Values above 1 therefore stop every event from FireFootstepEvents.
        /// </summary>
        [InspectorNote(
            "In m/s, how fast does the foot have to be travelling when it hits the ground to be considered a footstep? Lower values will make footstep events more likely.")]
        [Min(0f)]
        public float footImpactSpeedThreshold = 0.1f;

        [Tooltip("Which layers should be used when raycasting for footstep collisions.")]
        public LayerMask layersToCheck;

        /// <summary>
        /// All four arrays share foot indices. Ball and heel entries are tracker children made by
        /// AttachEntitySpaceTrackerTransform; hip entries are bones used as ray origins.
        /// </summary>
        private FootInfo[] feet;
        private Transform[] ballsOfFeetTransforms;
        private Transform[] heelTransforms;
        private Transform[] hipTransforms;

        /// <summary>
        /// Returns the live FootInfo that the update methods rewrite each frame, or null for an
        /// index outside 0 to footCount-1.
        /// </summary>
        public EntityComponentFootstepDetector.FootInfo GetFootInfoAtIndex(int footIndex)
        {
            if (footIndex >= 0 && footIndex < feet.Length)
            {
                return feet[footIndex];
            }

            return null;
        }

        /// <summary>
        /// The tracker sits at the bone's origin but starts with this component's world rotation.
        /// Its right, up and forward axes therefore begin aligned with the entity and then turn
        /// with the bone.
        /// </summary>
        private Transform AttachEntitySpaceTrackerTransform(Transform parent)
        {
            GameObject entitySpaceTrackerTransform = new GameObject(parent.name + " footstep tracker");

            entitySpaceTrackerTransform.transform.SetParent(parent, worldPositionStays: false);
            entitySpaceTrackerTransform.transform.localPosition = Vector3.zero;
            entitySpaceTrackerTransform.transform.rotation = transform.rotation;

            return entitySpaceTrackerTransform.transform;
        }

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);
            // The audio listener hookup is skipped for owners that are not EntityAnimated or have
            // no animator.
            var animated = _owner as EntityAnimated;
            if (animated != null)
            {
                Animator anim = animated.SpawnedAnimatorInstance;
                if (anim)
                {
                    AudioAnimationEventListener eventListener = AudioAnimationEventListener.GetOrAddListener(anim);
                    eventListener.AddMessageTarget(gameObject);
                }
            }
            

            feet = new FootInfo[footCount];
            ballsOfFeetTransforms = new Transform[footCount];
            heelTransforms = new Transform[footCount];
            hipTransforms = new Transform[footCount];

            // With no skeleton, or a foot count other than 2 or 4, all tracker entries stay null
            // and UpdateFeet returns early.
            if (bipedSkeletonRuntimeInstance && footCount <= 4)
            {
                if (footCount == 2) 
                {
                    // get feet
                    ballsOfFeetTransforms[0] =
                        AttachEntitySpaceTrackerTransform(
                            bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.LeftBallOfFoot).transform);
                    ballsOfFeetTransforms[1] =
                        AttachEntitySpaceTrackerTransform(
                            bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.RightBallOfFoot)
                                .transform);

                    heelTransforms[0] = AttachEntitySpaceTrackerTransform(
                        bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.LeftFoot).transform);
                    heelTransforms[1] = AttachEntitySpaceTrackerTransform(
                        bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.RightFoot).transform);

                    // get pelvis
                    for (int i = 0; i < footCount; i++)
                    {
                        // Both feet share the hips as ray origin.
                        hipTransforms[i] = bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.Hips).transform;
                    }
                }
                else if (footCount == 4)
                {
                    // get hands
                    ballsOfFeetTransforms[0] =
                        AttachEntitySpaceTrackerTransform(
                            bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.LeftHand).transform);
                    // For four feet, the hands act as front balls of feet, the forearms as front
                    // heels and the neck as front ray origin. The index order 0 front-left, 1
                    // front-right, 2 rear-left, 3 rear-right matches the parameter names set
                    // below.
                    ballsOfFeetTransforms[1] =
                        AttachEntitySpaceTrackerTransform(
                            bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.RightHand)
                                .transform);
                    
                    // get feet
                    ballsOfFeetTransforms[2] =
                        AttachEntitySpaceTrackerTransform(
                            bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.LeftBallOfFoot).transform);
                    ballsOfFeetTransforms[3] =
                        AttachEntitySpaceTrackerTransform(
                            bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.RightBallOfFoot)
                                .transform);

                    heelTransforms[0] = AttachEntitySpaceTrackerTransform(
                        bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.LeftForeArm).transform);
                    heelTransforms[1] = AttachEntitySpaceTrackerTransform(
                        bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.RightForeArm).transform);
                    heelTransforms[2] = AttachEntitySpaceTrackerTransform(
                        bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.LeftFoot).transform);
                    heelTransforms[3] = AttachEntitySpaceTrackerTransform(
                        bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.RightFoot).transform);

                    // get pelvis
                    hipTransforms[0] =
                        bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.Neck).transform;
                    hipTransforms[1] =
                        bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.Neck).transform;
                    hipTransforms[2] =
                        bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.Hips).transform;
                    hipTransforms[3] =
                        bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.Hips).transform;
                }
            }

            // Hashed once so animator reads use integer ids.
            footPlantingAnimationParamIds = new int[footCount];

            // setup defaults
            for (int i = 0; i < footCount; i++)
            {
                // Feet without a tracker fall back to this transform so defaults can still be
                // filled; e.g. with footCount 3 every entry uses it.
                Transform ballOfFoot = ballsOfFeetTransforms[i] ? ballsOfFeetTransforms[i] : transform;
                feet[i] = new FootInfo()
                {
                    previousPosition = ballOfFoot.position,
                    previousPositionEntityLocal = transform.InverseTransformPoint(ballOfFoot.position),
                    surfaceNormal = ballOfFoot.up,
                };

                // Even indices read the left parameter and odd ones the right; e.g. footCount 6
                // gives left, right, left, right, left, right.
                if (i % 2 == 0)
                {
                    footPlantingAnimationParamIds[i] = Animator.StringToHash("left_foot_grounded");
                }
                else
                {
                    footPlantingAnimationParamIds[i] = Animator.StringToHash("right_foot_grounded");
                }
            }

            // Four feet replace the alternating names with front and rear ones.
            if (footCount == 4)
            {
                footPlantingAnimationParamIds[0] = Animator.StringToHash("front_left_foot_grounded");
                footPlantingAnimationParamIds[1] = Animator.StringToHash("front_right_foot_grounded");
                footPlantingAnimationParamIds[2] = Animator.StringToHash("rear_left_foot_grounded");
                footPlantingAnimationParamIds[3] = Animator.StringToHash("rear_right_foot_grounded");
            }
        }

        /// <summary>
        /// Forces a landing for one foot outside the per-frame detection. It fills FootInfo from a
        /// single raycast and raises footstepDetectedEvent at once, without the impact speed
        /// threshold. Feet without a tracker are ignored.
        /// </summary>
        private void Footstep(int footIndex)
        {
            if (footIndex >= 0 && footIndex < feet.Length && ballsOfFeetTransforms[footIndex])
            {
                FootInfo footInfo = feet[footIndex];
                // Setting wasOnGround false makes justHitGround true for subscribers of this call.
                footInfo.isOnGround = true;
                footInfo.wasOnGround = false;

                Transform ballOfFoot = ballsOfFeetTransforms[footIndex];
                Transform hip = hipTransforms[footIndex];

                Vector3 toePosition = ballOfFoot.position;

                // Velocity uses the position stored by the last update without replacing it, so
                // the next update still measures from the same point.
                Vector3 positionDiffEntityLocal = transform.InverseTransformPoint(toePosition) - 
                                                  footInfo.previousPositionEntityLocal;
                Vector3 velocity = Vector3.ClampMagnitude(
                    Time.deltaTime > 0f ? positionDiffEntityLocal / Time.deltaTime : Vector3.zero, 1f);

                Vector3 worldSpaceDirection = ballOfFoot.position - hip.position;
                float originWorldSpaceDistance = worldSpaceDirection.magnitude;

                // Cast from the hip through the ball of the foot, with the same length as in
                // raycast mode. If nothing is hit, the fields keep their previous values.
                if (Physics.Raycast(new Ray(hip.position, worldSpaceDirection.normalized),
                        out RaycastHit hitInfo, originWorldSpaceDistance + raycastDistance * raycastStayInContactMultiplier, layersToCheck.value))
                {
                    footInfo.impactPosition = hitInfo.point;
                    footInfo.surfaceNormal = hitInfo.normal;
                    footInfo.groundCollider = hitInfo.collider;

                    Vector3 hitNormalEntityLocal = transform.InverseTransformDirection(hitInfo.normal);
                    // Only motion into the surface counts; e.g. normal (0,1,0) and velocity
                    // (0,-0.4,0.3) give impactSpeed 0.4, while a foot moving away gives 0.
                    Vector3 velocityNormalCmpt = Mathf.Max(-Vector3.Dot(hitNormalEntityLocal, velocity), 0f) *
                                                 hitNormalEntityLocal;

                    footInfo.impactSpeed = velocityNormalCmpt.magnitude;
                    // Angle from vertical, positive when the normal leans back against the
                    // entity's forward; e.g. normal (0,0.707,-0.707) with forward (0,0,1) gives
                    // +0.785, a 45 degree uphill.
                    footInfo.slopeAngleRadians = Mathf.Acos(Vector3.Dot(hitInfo.normal, Vector3.up)) * -Mathf.Sign(
                        Vector3.Dot(transform.forward, hitInfo.normal));
                    // Acos returns NaN when rounding pushes the dot product past plus or minus 1.
                    if (float.IsNaN(footInfo.slopeAngleRadians))
                    {
                        footInfo.slopeAngleRadians = 0f;
                    }

                    footInfo.surfaceMaterial = null;
                    if (SurfaceMaterialManager.QuerySurfaceMaterial(hitInfo.collider, out SurfaceMaterialAsset asset))
                    {
                        footInfo.surfaceMaterial = asset;
                    }
                }

                // A normal with y at or below 0.5, tilted 60 degrees or more from up, is replaced
                // by the foot's up axis.
                if (footInfo.surfaceNormal.y <= 0.5f)
                {
                    footInfo.surfaceNormal = ballOfFoot.up;
                }

                footstepDetectedEvent?.Invoke(footIndex, footInfo);
            }
        }

        /// <summary>
        /// Where you can hook onto footsteps to subscribe sound design, etc.
        /// The FootInfo parameter will contain extra details about the surface the player is walking on etc.
        /// </summary>
        public event System.Action<int, FootInfo> footstepDetectedEvent;

        /// <summary>
        /// Raises the event only for feet whose ground state turned true this frame and whose
        /// impactSpeed reaches footImpactSpeedThreshold.
        /// </summary>
        private void FireFootstepEvents()
        {
            // it's possible that subscribers may have been added/removed in the Update method
            if (footstepDetectedEvent != null)
            {
                for (int i = 0; i < footCount; i++)
                {
                    FootInfo footInfo = feet[i];

                    if (footInfo.justHitGround && footInfo.impactSpeed >= footImpactSpeedThreshold)
                    {
                        footstepDetectedEvent(i, footInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Per-frame raycast detection. Velocity comes from entity-space foot motion, and a ray
        /// runs from the hip through the ball of the foot. A landing requires the foot to be
        /// upright on the surface and moving into it at least as fast as across it.
        /// </summary>
        private void UpdateFeetRaycasts(float elapsed)
        {
            for (int i = 0; i < footCount; i++)
            {
                Transform ballOfFoot = ballsOfFeetTransforms[i];
                Transform hip = hipTransforms[i];

                FootInfo footInfo = feet[i];

                Vector3 toePosition = ballsOfFeetTransforms[i].position;

                Vector3 toePositionEntityLocal = transform.InverseTransformPoint(toePosition);
                Vector3 positionDiffEntityLocal = toePositionEntityLocal - footInfo.previousPositionEntityLocal;
                Vector3 velocity =
                    Vector3.ClampMagnitude(elapsed > 0f ? positionDiffEntityLocal / elapsed : Vector3.zero, 1f);
                // Backward motion along the entity's Z axis is dropped before any test.
                velocity.z = Mathf.Max(0f, velocity.z);
                
                footInfo.previousPosition = toePosition;
                footInfo.previousPositionEntityLocal = toePositionEntityLocal;
                // State shifts here, so justHitGround later this frame compares against the
                // previous frame.
                footInfo.wasOnGround = footInfo.isOnGround;
                footInfo.isOnGround = false;
                footInfo.groundCollider = null;

                Vector3 worldSpaceDirection = ballOfFoot.position - hip.position;
                float originWorldSpaceDistance = worldSpaceDirection.magnitude;
                Ray raycastData = new Ray(hip.position, worldSpaceDirection.normalized);

                if (Physics.Raycast(raycastData,
                        out RaycastHit hitInfo, originWorldSpaceDistance + raycastDistance * raycastStayInContactMultiplier, layersToCheck.value))
                {
                    // Distance past the raycastDistance band beyond the foot; e.g. hip-to-foot
                    // 0.8, raycastDistance 0.2 and a hit at 1.05 give 0.05, which passes the check
                    // below.
                    float distanceToGround = Mathf.Max(hitInfo.distance - raycastDistance - originWorldSpaceDistance, 0f);

                    // A foot already grounded stays grounded for any hit within the ray, with no
                    // upright or speed test and without refreshing impact data.
                    if (footInfo.wasOnGround)
                    {
                        footInfo.isOnGround = true;
                        footInfo.groundCollider = hitInfo.collider;
                    }
                    else if (distanceToGround < raycastDistance)
                    {
                        // Slope is recorded before the upright test, so a rejected landing still
                        // updates it.
                        footInfo.slopeAngleRadians = Mathf.Acos(Vector3.Dot(hitInfo.normal, Vector3.up)) *
                                                     -Mathf.Sign(Vector3.Dot(transform.forward, hitInfo.normal));
                        if (float.IsNaN(footInfo.slopeAngleRadians))
                        {
                            footInfo.slopeAngleRadians = 0f;
                        }

                        Vector3 footUpEntityLocal = transform.InverseTransformDirection(ballOfFoot.up);
                        Vector3 hitNormalEntityLocal = transform.InverseTransformDirection(hitInfo.normal);

                        if (Vector3.Dot(hitNormalEntityLocal, footUpEntityLocal) > footUprightnessForFootstep ||
                            footInfo.wasOnGround)
                        {
                            // Velocity is split into a part along the normal, a part along the
                            // foot's right axis and the rest. For example, normal (0,1,0), right
                            // (1,0,0) and velocity (0.1,-0.3,0.2) give an into-surface speed of
                            // 0.3 against a remaining 0.2, so the foot lands with impactSpeed 0.3.
                            float velocityHipUpCmpt = Vector3.Dot(hitNormalEntityLocal, velocity);

                            Vector3 footRightEntityLocal = transform.InverseTransformDirection(ballOfFoot.right);
                            float velocityFootRightCmpt = Vector3.Dot(footRightEntityLocal, velocity);
                            Vector3 velocityHipPlaneCmpt = velocity - hitNormalEntityLocal * velocityHipUpCmpt -
                                                           footRightEntityLocal * velocityFootRightCmpt;
                            Vector3 velocityHipUpStrongCmpt =
                                Mathf.Max(-velocityHipUpCmpt, 0f) * hitNormalEntityLocal;

                            float tHipUpCmpt = velocityHipUpStrongCmpt.magnitude;
                            float groundStopHipPlaneVelocityBuffer = 0f;
                            float tHipPlaneCmpt = Mathf.Max(velocityHipPlaneCmpt.magnitude - groundStopHipPlaneVelocityBuffer, 0f);

                            // With the buffer at zero the first test always holds. A foot at rest
                            // that passes the upright test still lands with impactSpeed 0 and is
                            // then filtered by the event threshold.
                            if (tHipUpCmpt >= groundStopHipPlaneVelocityBuffer && tHipUpCmpt >= tHipPlaneCmpt)
                            {
                                footInfo.isOnGround = true;
                                footInfo.impactPosition = hitInfo.point;
                                footInfo.surfaceNormal = hitInfo.normal;
                                footInfo.groundCollider = hitInfo.collider;
                                footInfo.impactSpeed = tHipUpCmpt;
                            }

                            if (footInfo.justHitGround && HelperEditorSettings.DebugShowFootstepDetector)
                            {
                                float normWidgetSize = 0.1f;
                                DebugManager.DrawLine(hitInfo.point,
                                    hitInfo.point + hitInfo.normal * normWidgetSize, ColourLibrary.Grey.Dolphin,
                                    1f, true, false);
                                Debug.Log($"Foot {i} just hit ground, velocity: {velocityHipUpStrongCmpt} ({velocityHipUpStrongCmpt.magnitude})");
                            }

                            // The material is queried whenever the upright test passes, even if
                            // the speed test failed.
                            footInfo.surfaceMaterial = null;
                            if (SurfaceMaterialManager.QuerySurfaceMaterial(hitInfo.collider,
                                    out SurfaceMaterialAsset asset))
                            {
                                footInfo.surfaceMaterial = asset;
                            }
                        }
                    }
                }

                // Debug rays show the cast, green when grounded, and the foot's local axes.
                if (HelperEditorSettings.DebugShowFootstepDetector)
                {
                    Debug.DrawRay(raycastData.origin,
                        raycastData.direction * (worldSpaceDirection.magnitude + raycastDistance),
                        footInfo.isOnGround ? Color.green : Color.red);
                    Debug.DrawRay(toePosition, ballOfFoot.right * 0.1f, Color.red);
                    Debug.DrawRay(toePosition, ballOfFoot.up * 0.1f, Color.green);
                    Debug.DrawRay(toePosition, ballOfFoot.forward * 0.1f, Color.blue);
                }
            }
        }

        /// <summary>
        /// The overlap fills at most this many colliders per foot; further ones are not seen.
        /// </summary>
        private const int maxCapsuleCastResults = 4;

        private Collider[] capsulecastResults = new Collider[maxCapsuleCastResults];

        /// <summary>
        /// Capsule detection marks a foot grounded whenever an overlapping collider is hit by a ray
        /// along the heel-to-toe line, choosing the hit whose normal points most upward. There is
        /// no upright or speed test.
        /// </summary>
        private void UpdateFeetCapsuleCasts(float elapsed)
        {
            for (int i = 0; i < footCount; i++)
            {
                FootInfo footInfo = feet[i];

                Transform heel = heelTransforms[i];
                Transform ballOfFoot = ballsOfFeetTransforms[i];
                Vector3 heelPosition = heel.position;
                Vector3 toePosition = ballOfFoot.position;
                Vector3 delta = toePosition - heelPosition;
                Vector3 direction = delta.normalized;

                // Entity-space position here comes from OwnerPositionTracker rather than this
                // transform, unlike the other modes.
                Vector3 toePositionEntityLocal = OwnerPositionTracker.InverseTransformPoint(toePosition);

                // compute the local velocity
                Vector3 positionDiffEntityLocal = toePositionEntityLocal - footInfo.previousPositionEntityLocal;
                Vector3 velocity =
                    Vector3.ClampMagnitude(elapsed > 0f ? positionDiffEntityLocal / elapsed : Vector3.zero, 1f);
                velocity.z = Mathf.Max(0f, velocity.z);

                footInfo.previousPosition = toePosition;
                footInfo.previousPositionEntityLocal = toePositionEntityLocal;

                footInfo.wasOnGround = footInfo.isOnGround;
                footInfo.isOnGround = false;
                footInfo.groundCollider = null;

                int numResults = Physics.OverlapCapsuleNonAlloc(
                    heelPosition, toePosition,
                    capsulecastRadius, capsulecastResults,
                    (int)layersToCheck);

                // Starts one radius behind the heel and reaches one radius past the toe; e.g. a
                // 0.15 heel-to-toe foot with radius 0.025 gets a 0.2 ray.
                Ray worldSpaceQueryRay =
                    new Ray(heelPosition - direction * capsulecastRadius, direction);
                // Starting at Vector3.down means any hit with a normal y above -1 can win.
                Vector3 groundNormalWorldSpace = Vector3.down;
                Vector3 groundPositionWorldSpace = Vector3.zero;
                Collider groundCollider = null;

                for (int j = 0; j < numResults; j++)
                {
                    Collider result = capsulecastResults[j];

                    if (result.Raycast(worldSpaceQueryRay, out RaycastHit resultInfo,
                            delta.magnitude + capsulecastRadius * 2f) && resultInfo.normal.y > groundNormalWorldSpace.y)
                    {
                        groundNormalWorldSpace = resultInfo.normal;
                        groundPositionWorldSpace = resultInfo.point;
                        groundCollider = result;
                    }
                }

                // Impact speed is the velocity component into the chosen normal, but the landing
                // is kept even when that speed is zero.
                if (groundCollider)
                {
                    Vector3 groundNormalEntityLocal = transform.InverseTransformDirection(groundNormalWorldSpace);

                    Vector3 velocityNormalCmpt = Mathf.Max(-Vector3.Dot(groundNormalEntityLocal, velocity), 0f) *
                                                 groundNormalEntityLocal;
                    float velocityNormalCmptSize = velocityNormalCmpt.magnitude;

                    footInfo.impactSpeed = velocityNormalCmptSize;
                    footInfo.isOnGround = true;
                    footInfo.groundCollider = groundCollider;
                    footInfo.impactPosition = groundPositionWorldSpace;
                    footInfo.surfaceNormal = groundNormalWorldSpace;
                    footInfo.slopeAngleRadians = Mathf.Acos(Vector3.Dot(groundNormalWorldSpace, Vector3.up)) *
                                                 -Mathf.Sign(
                                                     Vector3.Dot(transform.forward, groundNormalWorldSpace));
                    if (float.IsNaN(footInfo.slopeAngleRadians))
                    {
                        footInfo.slopeAngleRadians = 0f;
                    }

                    footInfo.surfaceMaterial = null;
                    if (SurfaceMaterialManager.QuerySurfaceMaterial(groundCollider, out SurfaceMaterialAsset asset))
                    {
                        footInfo.surfaceMaterial = asset;
                    }
                }

                if (HelperEditorSettings.DebugShowFootstepDetector)
                {
                    // Green when anything overlapped and red otherwise, at half alpha.
                    Color debugLineColor = Utils.MakeColor(numResults > 0 ? Color.green : Color.red, 0.5f);
                    DebugManager.DrawCapsule(heelPosition, toePosition, capsulecastRadius, debugLineColor);
                }
            }
        }

        private int[] footPlantingAnimationParamIds;

        /// <summary>
        /// Animator-driven detection, for EntityAnimated owners only. The planted parameter toggles
        /// isOnGround, and on the landing frame a raycast from the hip through the foot fills the
        /// impact data.
        /// </summary>
        private void UpdateAnimationParameterDetection(float elapsed)
        {
            var animated = owner as EntityAnimated;
            if (animated != null)
            {
                for (int i = 0; i < footCount; i++)
                {
                    Transform ballOfFoot = ballsOfFeetTransforms[i];
                    Transform hip = hipTransforms[i];
                    FootInfo footInfo = feet[i];

                    Vector3 toePosition = ballOfFoot.position;

                    Vector3 toePositionEntityLocal = transform.InverseTransformPoint(toePosition);
                    // Unlike the other modes, velocity keeps backward Z motion here.
                    Vector3 positionDiffEntityLocal = toePositionEntityLocal - footInfo.previousPositionEntityLocal;
                    Vector3 velocity =
                        Vector3.ClampMagnitude(elapsed > 0f ? positionDiffEntityLocal / elapsed : Vector3.zero, 1f);

                    int footParamId = footPlantingAnimationParamIds[i];
                    float footPlanted = animated.SpawnedAnimatorInstance.GetFloat(footParamId);

                    footInfo.wasOnGround = footInfo.isOnGround;
                    footInfo.previousPosition = toePosition;
                    footInfo.previousPositionEntityLocal = toePositionEntityLocal;
                    // Reset to the foot's up axis each frame; the landing branch below overrides
                    // it.
                    footInfo.surfaceNormal = ballOfFoot.up;

                    // For example, with threshold 0.75 a value rising from 0.6 to 0.8 lands the
                    // foot, and the frame it falls back to 0.75 lifts it.
                    if (!footInfo.isOnGround && footPlanted > footPlantedThreshold)
                    {
                        footInfo.isOnGround = true;
                    }
                    else if (footInfo.isOnGround && footPlanted <= footPlantedThreshold)
                    {
                        footInfo.isOnGround = false;
                    }

                    // Without a raycast hit, the landing keeps a normal pointing from the foot
                    // back to the hip and the foot position, and it keeps impactSpeed and the
                    // collider from earlier frames.
                    if (footInfo.justHitGround)
                    {
                        Vector3 worldSpaceDirection = ballOfFoot.position - hip.position;
                        float originWorldSpaceDistance = worldSpaceDirection.magnitude;
                        Vector3 worldSpaceDirectionNormalized = worldSpaceDirection.normalized;
                        Ray raycastData = new Ray(hip.position, worldSpaceDirectionNormalized);

                        footInfo.surfaceNormal = -worldSpaceDirectionNormalized;
                        footInfo.impactPosition = ballOfFoot.position;

                        if (HelperEditorSettings.DebugShowFootstepDetector)
                        {
                            DebugManager.DrawLine(raycastData.origin,
                                raycastData.GetPoint(originWorldSpaceDistance +
                                                     raycastDistance * raycastStayInContactMultiplier),
                                ColourLibrary.Magenta.Creamy, 3f, true, false);
                            DebugManager.DrawLine(ballOfFoot.position, ballOfFoot.position + Vector3.up * 0.2f,
                                ColourLibrary.Red.Cadmium, 3f, true, false);
                        }

                        // Ray length matches raycast mode: hip-to-foot distance plus
                        // raycastDistance times the stay-in-contact multiplier.
                        if (Physics.Raycast(raycastData, out RaycastHit hitInfo,
                                originWorldSpaceDistance + raycastDistance * raycastStayInContactMultiplier, layersToCheck.value))
                        {
                            footInfo.impactPosition = hitInfo.point;
                            footInfo.groundCollider = hitInfo.collider;
                            footInfo.surfaceNormal = hitInfo.normal;

                            Vector3 hitNormalEntityLocal = transform.InverseTransformDirection(hitInfo.normal);
                            Vector3 velocityNormalCmpt =
                                Mathf.Max(-Vector3.Dot(hitNormalEntityLocal, velocity), 0f) * hitNormalEntityLocal;

                            footInfo.impactSpeed = velocityNormalCmpt.magnitude;
                            footInfo.slopeAngleRadians = Mathf.Acos(Vector3.Dot(hitInfo.normal, Vector3.up)) * -Mathf.Sign(Vector3.Dot(transform.forward, hitInfo.normal));
                            if (float.IsNaN(footInfo.slopeAngleRadians))
                            {
                                footInfo.slopeAngleRadians = 0f;
                            }

                            footInfo.surfaceMaterial = null;
                            if (SurfaceMaterialManager.QuerySurfaceMaterial(hitInfo.collider, out SurfaceMaterialAsset asset))
                            {
                                footInfo.surfaceMaterial = asset;
                            }
                        }
                    }
                }
            }
        }

        private void UpdateFeet(float elapsed)
        {
            // Without foot trackers (no skeleton, or a foot count other than two or four) no foot
            // is tested.
            if (ballsOfFeetTransforms.Length > 0 && !ballsOfFeetTransforms[0])
            {
                return;
            }

            // Only the first tracker is checked above. Any method not listed falls back to
            // raycasts.
            switch (detectionMethod)
            {
                case DetectionMethod.Capsulecast:
                    UpdateFeetCapsuleCasts(elapsed);
                    break;
                case DetectionMethod.AnimationVariable:
                    UpdateAnimationParameterDetection(elapsed);
                    break;
                default:
                    UpdateFeetRaycasts(elapsed);
                    break;
            }
        }

        /// <summary>
        /// Keeps foot state updating while the owner's entity updates are disabled, but fires no
        /// events because FireFootstepEvents is not called here.
        /// </summary>
        public override void OnDebugUpdate(float elapsed)
        {
            base.OnDebugUpdate(elapsed);
            
            if(GetOwner().disableEntityUpdate)
                UpdateFeet(elapsed);
        }

        public override void OnLateUpdate(float elapsed)
        {
            base.OnLateUpdate(elapsed);
            
            // FireFootstepEvents reads the justHitGround state this call has just computed, so it
            // must run after it.
            UpdateFeet(elapsed);

            FireFootstepEvents();
        }
    }
}
