/*
 * Creates the look of forward motion on a bike ride by spinning terrain pivots about one axis
 * while a bike model is posed against a kid character's skeleton, and turns the lamppost charge
 * light's colour into one-shot events. Update finds the kid lazily and caches three bones,
 * advances the terrain, tracks whether the lamppost is inside a zone, then judges blue holds and
 * red blasts by distance and side. LateUpdate then poses the bike, handlebars, pedals and wheels.
 * A red blast close to the kid sets bikeHasBeenStopped, which ends all of that for good. A
 * terrain-loop event clears the per-loop event latches.
 */
using System.Collections.Generic;
using UnityEngine;
using AK.Wwise;


namespace brivatia
{
    public class RealityLayersBikeLogic : MonoBehaviour
    {
        [Header("Terrain")]
        public float terrainSpeed = 30;
        /// <summary>
        /// World-space axis shared by every terrain pivot; each pivot turns about it by
        /// terrainSpeed degrees per second.
        /// </summary>
        public Vector3 worldspaceRotationAxis = -Vector3.right;
        [Space (5)]
        [InspectorNote("The terrain rotates to create the impression of movement. After a while, the terrain's rotation resets, and it repeats from the start. (This reset isn't noticeable, because the terrain looks identical at the start and end.) To make it less repetitive, background elements repeat less frequently.")]
        public List<TerrainPivot> terrainPivots = new List<TerrainPivot>();

        [Header("Charge Light")]
        public CharacterItemInteraction01 chargeInteraction;
        public ChargeLight lamppostChargeLight;
        public List<ChargeLight> optionalExtraChargeLights = new List<ChargeLight>();
        public ZoneBase chargeAllowedWhileLamppostIsInThisZone;
        public List<GameObject> objectsToEnableWhileLamppostIsOnScreen = new List<GameObject>();

        [Header("Kid")]
        public Object _kidEntity;
        /// <summary>
        /// Resolved from _kidEntity in Update; it stays null, and the lookup is retried every
        /// frame, until resolution succeeds.
        /// </summary>
        private EntityBase kidEntity;
        private BipedSkeletonRuntimeInstance kidSkeleton;
        [SerializeField]
        private BipedSkeletonDefinition.eBone bikeAttachesToBone = BipedSkeletonDefinition.eBone.Hips;
        [SerializeField]
        private BipedSkeletonDefinition.eBone handlebarsAimAtBone = BipedSkeletonDefinition.eBone.LeftHand;
        [SerializeField]
        private BipedSkeletonDefinition.eBone pedalsAimAtBone = BipedSkeletonDefinition.eBone.RightFoot;

        [Header("Bike")]
        public Transform bikeTransform;
        public Vector3 bikePositionOffset;
        public Transform bikeRotationCopiesTransform;
        /// <summary>
        /// Bone transforms cached once the kid is found; UpdateBikePosition does nothing until
        /// bikePositionTarget is set, and skips handlebar or pedal aiming while the matching bone
        /// is missing.
        /// </summary>
        private Transform kidHand;
        private Transform kidFoot;
        private Transform bikePositionTarget;

        [Header("Bike handlebars")]
        public Transform handlebarPivot;
        public Transform handlebarNeutralPose;
        public float handlebarRotationOffset;

        [Header("Bike pedals")]
        public Transform pedalsPivot;
        public Transform pedalsNeutralPose;
        public Vector3 pedalsAimPointOffset;

        [Header("Bike wheels")]
        public Transform frontWheelPivot;
        public Transform backWheelPivot;
        public Vector3 wheelPivotAxis;
        public float wheelSpeed;

        [Header("Red flash range")]
        public float redFlashDistance = 5f;
        /// <summary>
        /// Result of the last zone check; red-blast events fire only while this is true, and the
        /// on-screen objects are toggled only when it changes.
        /// </summary>
        private bool lamppostIsOnScreen;
        public Transform redFlashCenterPoint;
        public Transform kidFallsIfRedBurstIsNearThis;

        [Header("Events to send")]
        public EventData chargeHoldHappenedBehindKidEvent;
        public EventData chargeHoldHappenedNearKidEvent;
        /// <summary>
        /// Distance threshold, measured from redFlashCenterPoint to kidFallsIfRedBurstIsNearThis,
        /// for the ahead-of-kid events; used only when the bike's z is below the flash center's z.
        /// </summary>
        public float kidCanSeeLampAheadAtThisDistance = 10;
        public EventData chargeHoldHappenedAheadOfKidEvent;
        public EventData redBlastEvent;
        public EventData redBlastAheadOfKidEvent;
        public float kidCanSeeLampBehindAtThisDistance = 10;
        public EventData redBlastBehindKidEvent;
        public EventData bikeFrozenEvent;
        [Header("Events to receive")]
        public EventData listenForTerrainLoopEvent;

        bool bikeHasBeenParentedToKid;
        /// <summary>
        /// Set once by a red blast near the kid and never cleared, so terrain rotation, bike posing
        /// and charge reactions stop permanently.
        /// </summary>
        bool bikeHasBeenStopped = false;
        /// <summary>
        /// Whether the lamppost was red on the previous frame; lets a red blast count only on its
        /// first red frame.
        /// </summary>
        bool redBlastWasInProgressOnLastFrame = false;

        void Start()
        {
            // Pivots must be initialized before the first Update, because Init computes the reset
            // angle and start rotation that TerrainPivot.Update relies on.
            foreach (var pivot in terrainPivots)
            {
                pivot.Init(worldspaceRotationAxis);
            }
            if (listenForTerrainLoopEvent)
            {
                EventManager.AddEventListener(listenForTerrainLoopEvent, OnTerrainLooped);
            }
        }

        private void Update()
        {
            if(!kidEntity)
            {
                // Errors are suppressed, so the kid may appear later than this component; until
                // then only terrain and charge logic run and the bike is not posed.
                kidEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(_kidEntity, ignoreError: true);
                if(kidEntity)
                {
                    kidSkeleton = kidEntity.GetEntityComponent<EntityComponentIKManagerBiped>()?.bipedSkeletonInstance;
                    kidHand = kidSkeleton.GetBone(handlebarsAimAtBone).transform;
                    kidFoot = kidSkeleton.GetBone(pedalsAimAtBone).transform;
                    bikePositionTarget = kidSkeleton.GetBone(bikeAttachesToBone).transform;
                }
            }
            // The zone check runs before BikeReactsToCharge so the red-blast event uses this
            // frame's on-screen state.
            UpdateTerrainRotation();
            CheckIfLamppostIsOnScreen();
            BikeReactsToCharge();
        }

        /// <summary>
        /// Bike posing runs in LateUpdate, after every Update call this frame, so it reads bone
        /// positions already moved during the Update phase.
        /// </summary>
        private void LateUpdate()
        {
            if (!bikeHasBeenStopped)
            {
                UpdateBikePosition();
            }
        }

        private void UpdateTerrainRotation()
        {
            if(bikeHasBeenStopped)
            {
                return;
            }
            // Degrees for this frame; e.g. terrainSpeed 30 at a 0.02 s frame gives 0.6 degrees.
            var angleIncrement = terrainSpeed * Time.deltaTime;
            foreach (var pivot in terrainPivots)
            {
                pivot.Update(angleIncrement);
            }
        }

        private void CheckIfLamppostIsOnScreen()
        {
            // lamppostIsOnScreen starts false, so if the lamppost begins outside the zone the
            // listed objects are not touched until it first enters.
            var nowLamppostIsOnScreen = chargeAllowedWhileLamppostIsInThisZone.IsInside(lamppostChargeLight.transform.position);
            if(nowLamppostIsOnScreen != lamppostIsOnScreen && objectsToEnableWhileLamppostIsOnScreen != null)
            {
                foreach (var toggle in objectsToEnableWhileLamppostIsOnScreen)
                {
                    if(toggle != null)
                    {
                        toggle.SetActive(nowLamppostIsOnScreen);
                    }
                }
            }
            lamppostIsOnScreen = nowLamppostIsOnScreen;
        }

        private void UpdateBikePosition()
        {
            if(!bikeTransform || !bikePositionTarget || !bikeRotationCopiesTransform)
            {
                return;
            }
            // bikePositionOffset is added in world space, not in the target bone's local space, so
            // it does not turn with that bone.
            bikeTransform.position = bikePositionTarget.position + bikePositionOffset;
            bikeTransform.rotation = bikeRotationCopiesTransform.rotation;

            if(handlebarPivot && handlebarNeutralPose && kidHand)
            {
                // Turns the handlebars about the neutral pose's up axis toward the kid's hand: the
                // hand direction is flattened, its signed angle from the neutral forward measured,
                // handlebarRotationOffset added, and the result applied on top of the neutral
                // rotation. E.g. a hand 20 degrees to one side with an offset of -5 gives a 15
                // degree turn.
                var boneToPivot = kidHand.position - handlebarPivot.position;
                boneToPivot = Vector3.ProjectOnPlane(boneToPivot, handlebarPivot.up);
                var angle = Vector3.SignedAngle(handlebarNeutralPose.forward, boneToPivot, handlebarNeutralPose.up) + handlebarRotationOffset;
                handlebarPivot.rotation = Quaternion.AngleAxis(angle, handlebarNeutralPose.up) * handlebarNeutralPose.rotation;
            }

            if(pedalsPivot && pedalsNeutralPose && kidFoot)
            {
                // The offset is converted from the foot's local space into world space before
                // being added, so the aim point shifts with the foot's scale and rotation.
                var boneToPivot = kidFoot.position + kidFoot.TransformVector(pedalsAimPointOffset) - pedalsPivot.position;
                boneToPivot = Vector3.ProjectOnPlane(boneToPivot, pedalsNeutralPose.up);
                // LookRotation points the pedal pivot's forward at the flattened aim point while
                // keeping the neutral pose's up, so the pedals only spin within that plane.
                pedalsPivot.rotation = Quaternion.LookRotation(boneToPivot, pedalsNeutralPose.up);
                Debug.DrawRay(pedalsPivot.position, boneToPivot, Color.green);
            }

            if(frontWheelPivot && backWheelPivot)
            {
                // Wheel spin scales with terrainSpeed so faster terrain turns the wheels faster;
                // e.g. wheelSpeed 4, terrainSpeed 30 and a 0.02 s frame give 2.4 degrees on both
                // wheels.
                var increment = wheelSpeed * terrainSpeed * Time.deltaTime;
                frontWheelPivot.Rotate(wheelPivotAxis, increment);
                backWheelPivot.Rotate(wheelPivotAxis, increment);
            }
        }

        private void BikeReactsToCharge()
        {
            if(bikeHasBeenStopped)
            {
                return;
            }

            // Blue on the lamppost counts as a hold and red as a blast; any other charge resets
            // the red edge tracker and skips all checks.
            var chargingHoldingAllowed = lamppostChargeLight.currentCharge == EntityComponentChargePower.Power.Blue;
            var chargingBlastAllowed = lamppostChargeLight.currentCharge == EntityComponentChargePower.Power.Red;

            if(!chargingBlastAllowed && !chargingHoldingAllowed)
            {
                redBlastWasInProgressOnLastFrame = false;
                return;
            }

            var newRedBlastHappened = false;
            // Rising edge of red: only the first red frame after a non-red frame, or after a
            // terrain loop, counts as a new blast.
            if (chargingBlastAllowed && !redBlastWasInProgressOnLastFrame)
            {
                newRedBlastHappened = true;
                Debug.Log("\tRed blast...");
                // The general red-blast event needs the lamppost inside the zone, but the freeze
                // and side events below do not check it.
                if (lamppostIsOnScreen)
                {
                    EventManager.FireEvent(gameObject, redBlastEvent);
                } else
                {
                    Debug.Log($"\tDidn't do red blast event because lampostIsOnScreen == {lamppostIsOnScreen}");
                }
            }

            // The ahead and behind branches reuse this distance but pick the side by comparing the
            // bike's z with the flash center's z; an exact z tie matches neither.
            var distanceToRedFlashCenter = Vector3.Distance(redFlashCenterPoint.position, kidFallsIfRedBurstIsNearThis.position);
            if (distanceToRedFlashCenter < redFlashDistance)
            {
                if (newRedBlastHappened)
                {
                    // The bike is unparented keeping its world pose, and this flag then blocks
                    // terrain rotation, bike posing and these checks on later frames.
                    bikeHasBeenStopped = true;
                    bikeTransform.SetParent(null, worldPositionStays: true);
                    if (bikeFrozenEvent != null)
                    {
                        EventManager.FireEvent(gameObject, bikeFrozenEvent);
                    }
                } else if (chargingHoldingAllowed && !chargeHoldHappenedNearKid)
                {
                    chargeHoldHappenedNearKid = true;
                    if (chargeHoldHappenedNearKidEvent!= null)
                    {
                        EventManager.FireEvent(gameObject, chargeHoldHappenedNearKidEvent);
                    }

                }
                
            }

            else if (bikeTransform.position.z < redFlashCenterPoint.position.z && distanceToRedFlashCenter < kidCanSeeLampAheadAtThisDistance)
            {
                // Each side event is latched and fires once per terrain loop; a red blast already
                // reported for this side falls through to the hold check, which passes only while
                // blue.
                if (newRedBlastHappened && !redHappenedAheadOfKid)
                {
                    redHappenedAheadOfKid = true;
                    if(redBlastAheadOfKidEvent != null)
                    {
                        EventManager.FireEvent(gameObject, redBlastAheadOfKidEvent);
                    }
                    
                } else if (chargingHoldingAllowed && !chargeHoldHappenedAheadOfKid)
                {
                    chargeHoldHappenedAheadOfKid = true;
                    if (chargeHoldHappenedAheadOfKidEvent != null)
                    {
                        EventManager.FireEvent(gameObject, chargeHoldHappenedAheadOfKidEvent);
                    }
                }
                
            }
            else if (bikeTransform.position.z > redFlashCenterPoint.position.z && distanceToRedFlashCenter < kidCanSeeLampBehindAtThisDistance)
            {
                if (newRedBlastHappened && !redHappenedBehindKid)
                {
                    redHappenedBehindKid = true;
                    if (redBlastBehindKidEvent != null)
                    {
                        EventManager.FireEvent(gameObject, redBlastBehindKidEvent);
                    }
                    
                } else if (chargingHoldingAllowed && !chargeHoldHappenedBehindKid)
                {
                    chargeHoldHappenedBehindKid = true;
                    if (chargeHoldHappenedBehindKidEvent != null)
                    {
                        EventManager.FireEvent(gameObject, chargeHoldHappenedBehindKidEvent);
                    }
                }
                
            }
            // Stores the red state for the next frame's edge detection; once the bike is frozen
            // this no longer runs.
            redBlastWasInProgressOnLastFrame = chargingBlastAllowed;
        }

        /// <summary>
        /// Latches for the side events and the near-kid hold; OnTerrainLooped clears the four side
        /// latches.
        /// </summary>
        bool redHappenedAheadOfKid, redHappenedBehindKid, chargeHoldHappenedAheadOfKid, chargeHoldHappenedNearKid, chargeHoldHappenedBehindKid;

        private void OnTerrainLooped()
        {
            redHappenedBehindKid = false;
            redHappenedAheadOfKid = false;
            chargeHoldHappenedBehindKid = false;
            chargeHoldHappenedAheadOfKid = false;
            // Clearing this lets a red charge that lasts across the loop count as a new blast on
            // the next frame.
            redBlastWasInProgressOnLastFrame = false;
        }

        /// <summary>
        /// One rotating piece of terrain: Init measures how far it must turn before it looks the
        /// same again, and Update winds it forward and wraps by that amount.
        /// </summary>
        [System.Serializable]
        public class TerrainPivot
        {
            public Transform pivot;
            public Transform uprightWhenStarting;
            public Transform resetWhenThisIsUpright;
            public float currentAngle { get; private set; }
            public EventData eventUponReset;
            private Vector3 axis;
            /// <summary>
            /// Unsigned angle in degrees, 0 to 180, between the two upright markers after
            /// projection onto the rotation plane.
            /// </summary>
            private float angleWhichTriggersReset;
            private Quaternion startRotation;

            public void Init(Vector3 worldspaceAxis)
            {
                axis = worldspaceAxis;
                var projectedUpWhenStarting = Vector3.ProjectOnPlane(uprightWhenStarting.up, axis);
                var projectedUpWhenReset = Vector3.ProjectOnPlane(resetWhenThisIsUpright.up, axis);
                angleWhichTriggersReset = Vector3.Angle(projectedUpWhenStarting, projectedUpWhenReset);
                // Turns the pivot so the start marker's projected up matches world up and keeps
                // that as the base; Update always rebuilds the rotation from this base rather than
                // adding to the current rotation.
                startRotation = Quaternion.FromToRotation(projectedUpWhenStarting, Vector3.up) * pivot.rotation;
                pivot.rotation = startRotation;
            }
            public void Update(float angleIncrement)
            {
                currentAngle += angleIncrement;
                // Wraps by one period, e.g. 89.5 + 0.6 = 90.1 with a 90 degree reset angle becomes
                // 0.1, so the look repeats without a jump; only one period is subtracted per call.
                if(currentAngle > angleWhichTriggersReset)
                {
                    currentAngle -= angleWhichTriggersReset;
                    if(eventUponReset != null)
                    {
                        EventManager.FireEvent(pivot.gameObject, eventUponReset);
                    }
                }
                pivot.rotation = Quaternion.AngleAxis(currentAngle, axis) * startRotation;
            }
        }
    }
}
