/*
 * Drives a character each frame: it gathers input, runs a state controller, and turns the results
 * into speed, turning, falling, crouching and collider changes, which it writes into animator
 * variables. OnInitialise must run first. It instantiates the state controller from a prefab,
 * looks up optional sibling components, caches animator layer indices and attaches an animator
 * hook. OnUpdate then records input and picks the high-level action. Next it lets the current
 * state update, then updates speed, floor detection and falling. Finally it writes animator
 * variables, applies root motion when set to OnUpdate, rotates toward the user target rotation and
 * resizes colliders. Pending root-motion yaw, speed limits, speed multipliers and fall state are
 * shared across these steps, and several one-frame inputs are cleared during each OnUpdate, so
 * callers must set them again every frame: the speed limit, stumble target, external crouch
 * target, external energy and the playable-graph flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace brivatia
{

    /// <summary>
    /// Implementation using state-driven pattern 
    /// moves character controller in a potentially more legible manner.
    /// </summary>
    [AddComponentMenu("Game/Entity/StateDrivenCharacterBase")]
    public class StateDrivenCharacterBase : MonoBehaviour
    {
        /// <summary>
        /// None makes OnUpdate return at once and OnAnimatorHookMove skip root motion.
        /// DirectControl reads the player's controller only when the owning entity is the
        /// player-controlled asset. NPCControl builds input from the navigation behaviours instead.
        /// </summary>
        public eControlMode controlMode = eControlMode.None;
        /// <summary>
        /// Selects where ApplyRootMotion runs. OnUpdate runs it inside OnUpdate after the animator
        /// variables are written. OnAnimatorMove runs it from OnAnimatorHookMove. None means root
        /// motion is never applied by this component.
        /// </summary>
        public eRootMotionUpdateMode rootMotionUpdateMode = eRootMotionUpdateMode.None;
        public bool modifyRootMotionByPitch = false;
        /// <summary>
        /// When true and a step slope collider is assigned, UpdateColliders switches between the
        /// step slope collider and the walkable ground collider depending on turning, slope and
        /// braking. Otherwise only the walkable ground collider is used.
        /// </summary>
        public bool useSlopeStepCollision = false;
        public EntityBase owningEntity;
        public Transform owningTransform;
        public Rigidbody owningRigidbody;
        /// <summary>
        /// Instantiated as a child of this object in OnInitialise. The instance owns the current
        /// state whose animatorVars are written every frame.
        /// </summary>
        public StateControllerCharacter stateControllerPrefab;
        /// <summary>
        /// The animator property returns this manager's owningAnimator, so it must be assigned
        /// before OnInitialise, which queries animator layers immediately.
        /// </summary>
        public EntityComponentIKManagerBiped ikManager;
        public EntityComponentItemController itemController;
        public EntityComponentInteractionController interactionController;
        public EntityComponentPathFollower pathFollower;
        public EntityComponentFluidSwimmer fluidSwimmer;
        public EntityComponentLadderClimber ladderClimber;
        public EntityComponentSedimentMovementInhibitor sedimentMovementInhibitor;
        public EntityComponentSedimentClimber sedimentClimber;
        public EntityComponentSidling sidler;
        public EntityComponentFeatureDetector featureDetector;
        public EntityComponentSlipSlide slipSlide;
        public EntityComponentPOIManager poiManager;
        public EntityComponentSedimentCoat sedimentCoat;
        public EntityComponentChargePower chargePower;
        public EntityComponentTimelineUser timelineUser;
        public EntityComponentAnimationPivots animationPivots;
        public EntityComponentStalkerAttackTargetPlayer attackTargetPlayer;
        /// <summary>
        /// If left empty, OnInitialise fetches it from the owning entity. In NPCControl mode
        /// OnUpdateInput asks it for joystick and heading every frame, so that mode needs it
        /// present. DoUpdateNavPostMove also pushes the character position into its nav mesh agent.
        /// </summary>
        [Header("To use a nav mesh when in NPC mode we need one of these")]
        public EntityComponentAINavigationInteractionBehaviours navigationInteractionBehaviours;

        /// <summary>
        /// Upper bounds, in degrees per second, on GetTurnRate while locked into hand holding. The
        /// CW value applies when the signed angle to the target is positive, the CCW value when it
        /// is zero or negative.
        /// </summary>
        [Header("Handholding Mode")]
        public float maxTurnWhenHoldingHandsCW;
        public float maxTurnWhenHoldingHandsCCW;
        
        [Header("Floor Ray Cast Data")]
        public LayerMask groundCheckLayerMask;
        /// <summary>
        /// Ray origins in the owner's local space. FindFloor raises each origin by 0.5 before
        /// casting down, so a ray starting slightly inside the floor still hits it.
        /// </summary>
        public List<Vector3> groundRayCastOffsets;
        /// <summary>
        /// Used by DistanceAboveGround only when the entity has no character controller and no
        /// rigidbody-attached capsule to take a radius from.
        /// </summary>
        [Header("Ground detection sphere cast settings when not using capsule collider")]
        public float defaultSphereCastRadius;

        [Header("Crawling on Slopes Data")]
        public List<Vector3> groundRayCastOffsetsWhenCrawling;
        public float maxCrawlSlopeAngle;


        /// <summary>
        /// Layers used for headroom checks. This covers the upward sphere casts in
        /// GetHeightOfBlocker, the wall overlap sphere in DistanceAboveGround, and the capsule
        /// headroom cast in UpdateColliders.
        /// </summary>
        [Header("Is it safe to stand up Ray Cast Data")]
        public LayerMask collisionCheckLayerMask;
        public float standUpRayCastLength;
        public List<Vector3> standUpRayCastOffsets;


        /// <summary>
        /// Each parent object is switched on or off by UpdateColliders through Utils.EnsureActive
        /// according to the current high-level action, speed and slope.
        /// </summary>
        [Header("Collider parents to enable/disable as mode changes")]
        public GameObject walkingCollider;
        public GameObject runningCollider;
        public GameObject crouchingCollider;
        public GameObject crawlingCollider;
        public GameObject walkableGroundCollider;
        public GameObject stepSlopeCollider;
        [Header("Set this to take the CharacterController SkinWidth into account")]
        public bool adjustCapsuleHeightBySkinWidth;
        /// <summary>
        /// Capsule sizes per posture, chosen in UpdateColliders by the high-level action. The
        /// standing, crouch and crawling heights also serve as thresholds in
        /// GetWantedCrouchCrawlState when comparing them with the headroom from GetHeightOfBlocker.
        /// </summary>
        public float standingCapsuleRadius;
        public float standingCapsuleHeight;
        public float standingCapsuleForwardOffset;
        public float crouchCapsuleRadius;
        public float crouchCapsuleHeight;
        public float crouchCapsuleForwardOffset;
        public float crawlingCapsuleRadius;
        public float crawlingCapsuleHeight;
        public float crawlingCapsuleForwardOffset;
        public float sidlingCapsuleRadius;
        public float sidlingCapsuleHeight;
        public float sidlingCapsuleForwardOffset;
        /// <summary>
        /// Capsule used by UpdateColliders while the high-level action is Swimming.
        /// </summary>
        public float _swimmingCapsuleRadius;
        public float _swimmingCapsuleHeight;
        public float _swimmingCapsuleForwardOffset;
        [Header("The running collider can lean forward to try and match the character leaning as they run")]
        public Transform runningTiltingParent;
        public Transform runningTiltTargetRotation;
        public float _runningTiltPeriodOn;
        public float _runningTiltPeriodOff;
        /// <summary>
        /// Tilt fraction, stepped toward 1 while running and toward 0 otherwise, at a rate of
        /// elapsed divided by the on or off period.
        /// </summary>
        float currentRunningTilt;
        [Header("When player runs we enable the running collider")]
        public float _enableRunningColliderMinSpeed;
        [Header("To prevent bobbing up and down when turning round on a slope we disable the sloped collider when on slopes larger than this")]
        public float disableStepSlopeFloorColliderAtFloorSlopeAbove;

        [Header("Set the bool for which high level state the player is in?")]
        public bool sendCurrentHighLevelActionToAnimator = false;

        [Header("Walk & Run - Deadzones and Speeds")]
        public float inputRequiredForIdle;
        public float inputRequiredForWalk;
        public float inputRequiredForRun;
        public float inputRequiredForIdleWhenCrouched;
        public float inputRequiredForWalkWhenCrouched;
        public float inputRequiredForRunWhenCrouched;

        [Header("Locomotion - Animator Forward Speeds")]
        public float walk;
        public float fastWalk;
        public float jog;
        public float run;
        public float sprint;

        /// <summary>
        /// Multiplies both walkTargetSpeed and runTargetSpeed. As an auto property it starts at 0,
        /// so those two targets read 0 until something sets it.
        /// </summary>
        public float sedimentCoatLocomotionSpeedMultiplier { get; set; }

        //Our UI defines multipliers which need to remembered but not serialised
        [HideInInspector] public float userdefWalkSpeedMultiplier = 1f;
        /// <summary>
        /// Targets that UpdatePlayerControlSpeedMultipliers smooths the current walk and run
        /// multipliers toward, over userdefTransitionTime. Speed override zones and zone movement
        /// restrictions overwrite them every frame they apply.
        /// </summary>
        [HideInInspector] public float userdefRunSpeedMultiplier = 1f;
        [HideInInspector] public float userdefSpeedLimitWithHeavyItemMultiplier = 1f;
        [HideInInspector] public float userdefTransitionTime = 0.15f;
        /// <summary>
        /// Smoothed multipliers that feed walkTargetSpeed, runTargetSpeed and
        /// limitInputWhenWalkingEnforced.
        /// </summary>
        float currentWalkSpeedMultiplier = 1f;
        float currentRunSpeedMultiplier = 1f;
        float currentUserDefWalkSpeedVelocity;
        float currentUserDefRunSpeedVelocity;
        /// <summary>
        /// With _walkTargetSpeed 1.5 and every multiplier at 1 this reads 1.5. If the smoothed walk
        /// multiplier has reached 0.5, it reads 0.75.
        /// </summary>
        public float walkTargetSpeed => _walkTargetSpeed * currentWalkSpeedMultiplier * currentSpeedCostMultiplier * sedimentCoatLocomotionSpeedMultiplier;
        public float runTargetSpeed => _runTargetSpeed * currentRunSpeedMultiplier * currentSpeedCostMultiplier * sedimentCoatLocomotionSpeedMultiplier;
        /// <summary>
        /// Never below walkTargetSpeed. For example, an enforced limit of 1.2 with multipliers at 1
        /// and a walk target of 1.5 gives 1.5, and an enforced limit of 2 gives 2.
        /// </summary>
        public float limitInputWhenWalkingEnforced => Mathf.Max(_limitInputWhenWalkingEnforced * currentWalkSpeedMultiplier * currentSpeedCostMultiplier, walkTargetSpeed);
        [Header("Locomotion - Forward Speed")]
        public float _walkTargetSpeed;
        /// <summary>
        /// OnUpdate classifies an intent as eRun only when it reaches both runTargetSpeed and this
        /// value.
        /// </summary>
        public float minSpeedForRun;
        public float _runTargetSpeed;
        public float _limitInputWhenWalkingEnforced;
        public float speedLimitWithHeavyItem;
        [Header("Charge Power Anim Cost")]
        [Range(0, 100)]
        public int chargeSpeedCostPercentage;
        public float animBlendOnTime;
        public float animBlendOffTime;
        /// <summary>
        /// Clamped to 0..1 and eased toward its target each frame in
        /// UpdatePlayerControlSpeedMultipliers while the charge power component is active.
        /// </summary>
        float currentSpeedCostMultiplier = 1.0f;


        [Header("As the players path angles away from parallel to the view, we reduce the amount of the threshold required to make player walk and run - this compensates for the player not realising the path isnt parallel")]
        public float maxAmountOfYawFromCameraView;
        public float reductionInInputThresholdRequirements;


        [Header("180 & 90 Degree Turns")]
        public float turn180ThresholdAngle;
        public float turn90ThresholdAngle;
        public string turn180Trigger;
        public float turn180PendingRootMotionY;
        public string turn90LeftTrigger;
        public float turn90LeftPendingRootMotionY;
        public string turn90RightTrigger;
        public float turn90RightPendingRootMotionY;

        /// <summary>
        /// IsIntendingPivot starts a pivot at the start angle and, once speedMode is ePivot, holds
        /// it until the angle drops below the end angle, giving hysteresis between the two.
        /// </summary>
        public float startPivotIntentThesholdAngle;
        public float endPivotIntentThesholdAngle;
        public float yawIntentSmoothTime;

        /// <summary>
        /// The rotation OnUpdate turns toward this frame: the compensated user target, limited by
        /// currentTurnSpeed times elapsed.
        /// </summary>
        private Quaternion desired_root_motion_rotation;


        /// <summary>
        /// Last swimming flag seen by OnUpdate. When it differs from the swimmer's current flag,
        /// the start or end swimming trigger fires once.
        /// </summary>
        bool lastSwimmingState = false;
        /// <summary>
        /// Last feature detector mode seen by OnUpdate. A change fires the detector's pending
        /// trigger and toggles physics and falling.
        /// </summary>
        EntityComponentFeatureDetector.eMode lastFeatureDetectorMode = EntityComponentFeatureDetector.eMode.None;

        /// <summary>
        /// Private and initialised true, so UpdateFailedInputReaction always writes the
        /// button_pressed animator variable.
        /// </summary>
        [Header("Trigger anim reaction on button press fail")]
        bool triggerButtonPressFailAnim = true;

        [Header("Swimming")]
        public string startSwimmingAnimTrigger;
        public string endSwimmingAnimTrigger;
        //How deep into the water before the player cant stand up anymore
        public float fluidDepthForSubmergedCrouch;

        //Swim and wade
        [Header("Wading")]
        public string wadeLayerName;
        /// <summary>
        /// Stays 0 unless OnInitialise finds the wade layer. UpdateWadingLayerWeight runs only for
        /// an index above 0, so a wade layer at index 0 is never driven.
        /// </summary>
        int wadeLayerIndex;
        /// <summary>
        /// For example, with in 0.2 to 0.4 and out 0.8 to 1.0, a depth of 0.3 gives weight 0.5 and
        /// a depth of 0.6 gives 1. A depth of 0.9 gives 0.5, and 1.1 or 0.1 gives 0.
        /// </summary>
        public float blendInFromFluidDepth;
        public float blendInToFluidDepth;
        public float blendOutFromFluidDepth;
        public float blendOutToFluidDepth;
        /// <summary>
        /// A wade depth above this sets InNoRunningZone true in OnUpdate. Nothing in this class
        /// sets it back to false.
        /// </summary>
        public float forceWalkAtFluidDepth;

        //Vegetation blanket layer to prevent IK meshes poking through foliage
        [Header("Vegetation zone")]
        public bool enableVegetationLayer;
        [ConditionalHide("enableVegetationLayer")]
        public string vegetationLayerName;
        [ConditionalHide("enableVegetationLayer")]
        public float vegetationLerpOnPeriod;
        [ConditionalHide("enableVegetationLayer")]
        public float vegetationLerpOffPeriod;
        /// <summary>
        /// Layer index for the vegetation layer, cached in OnInitialise.
        /// UpdateVegetationLayerWeight acts only when it is above 0.
        /// </summary>
        int vegLayerIndex;
        /// <summary>
        /// Blend weight of the vegetation layer, stepped toward 1 inside a vegetation_zone shape
        /// and toward 0 outside.
        /// </summary>
        float currentVegetationLayerWeight;

        [Header("Narrow Walkway")]
        public string balanceLayerName;
        /// <summary>
        /// Balance layer index, written with the narrow walkway weight only when above 0.
        /// </summary>
        int balanceLayerIndex;
        /// <summary>
        /// Turns UpdateNarrowWalkway on. The triggers flag further adds start and end animator
        /// triggers when the weight leaves or returns to zero.
        /// </summary>
        public bool enableNarrowWalkwayDetection;
        public bool enableNarrowWalkwayDetectionTriggers;
        public string startNarrowWalkwayTrigger;
        public string endNarrowWalkwayTrigger;
        public float narrowWalkWayLerpOnOffPeriod;


        /// <summary>
        /// A one-frame request. UpdateColliders disables the character controller while it is set
        /// and clears it at the end of every call, so callers must set it each frame.
        /// </summary>
        [HideInInspector]
        public bool characterControllerDisabled;




        [Header("Locomotion acceleration/deceleration - beware this is not in m/s")]
        public float locoAcceleration, locoDeceleration, locoDecelerationWhenTurning;
        [Header("Walk/Run restrictions - RUN IS CURRENTLY DISABLED")]
        public float runThreshold;
        public float sprintThreshold;
        /// <summary>
        /// currentRunningTimer is capped at the sum of these two periods. For example, 2 and 0.5
        /// cap it at 2.5 seconds.
        /// </summary>
        public float runPeriodBeforeSprintEngaged;
        public float runSprintTransitionPeriod;
        [Header("How fast currentForwardIntentUnrestricted changes value")]
        public float currentForwardIntentUnrestrictedRate;
        [Header("Stand/Crouch/Crawl - in/out rate")]
        public Vector2 crouchLerp;
        /// <summary>
        /// x is the SmoothDamp time used while crouch is rising toward its target, y while it is
        /// falling.
        /// </summary>
        public Vector2 crouchSmoothDampTimeInOut;
        float crouchSmoothDampVelocity;


        /// <summary>
        /// Crouch value that separates crouch from crawl. GetWantedCrouchCrawlState returns it for
        /// a full crouch and 1 for crawling. OnUpdate switches the crawl sub-state on or off when
        /// currentCrouch crosses it.
        /// </summary>
        public float crouchAnimVariableMax;
        public float crawlAnimVariableMax;
        /// <summary>
        /// Let a 180 happen while crouching or crawling. When off, input behind the character plays
        /// the movement in reverse and sets IsMovingBackwards instead.
        /// </summary>
        public bool allow180InCrouch;
        public bool allow180InCrawl;
        /// <summary>
        /// Animator triggers for entering and leaving crouch and crawl. The crawl triggers are
        /// reset before being set, so a stale trigger cannot fire twice.
        /// </summary>
        public string crouchStartTrigger;
        public string crouchExitTrigger;
        public string crawlStartTrigger;
        public string crawlExitTrigger;




        [Header("Stumble - in/out rate")]
        public Vector2 stumbleLerp;
        [Header("This is how long the run/sprint transition takes - once initiated")]
        [Header("Locomotion turn speed - degrees/s")]
        public Vector2 turnRateRange0To180;
        public Vector2 walkTurnRateRange0To180;
        public Vector2 sprintTurnRateRange0To180;
        [Header("Locomotion damp times - seconds")]
        public float walkTurnRateDampTime;
        public float fastWalkTurnRateDampTime;
        public float jogTurnRateDampTime;
        public float runTurnRateDampTime;
        public float sprintTurnRateDampTime;
        /// <summary>
        /// SmoothDamp time for the animator ground pitch value. UpdateFloorPitch uses 0.01 instead
        /// while a 180 is pending.
        /// </summary>
        public float groundPitchAnimVariableDampTime;
        /// <summary>
        /// Turn speed in degrees per second used by RotateTowards. It is damped toward GetTurnRate
        /// after the rotation has been applied, so each frame turns at the previous frame's damped
        /// value.
        /// </summary>
        float currentTurnSpeed, _currentTurnSpeedVelocity;
        [Header("Vertical Speed (falling)")]
        public float currentVerticalSpeedDampTime;
        /// <summary>
        /// Range of the floor rays and the downward sphere cast. It is also the distance reported
        /// when nothing is hit.
        /// </summary>
        public float maxFloorSearchDistance;
        public string triggerStartFalling;
        /// <summary>
        /// When a fall starts, the falling trigger fires only if the gap to the floor exceeds this.
        /// The value also normalises the landing bounce strength.
        /// </summary>
        public float triggerFallingStateAtDistanceToFloor;
        [Header("Trigger big landing recovery when falling from this height")]
        public float heightCausingBigLanding;
        public string triggerStartLandedAfterFall;
        public float recoveryFromBigLandingPeriod;
        [Header("Trigger medium landing recovery when falling from this height AND idle")]
        public float heightCausingMediumLanding;
        public string triggerStartLandedAfterFallIdle;
        public float recoveryFromMediumLandingPeriod;


        /// <summary>
        /// Length of the current landing recovery. The animator receives fallingStateTimer divided
        /// by this as landing_recovery_amount.
        /// </summary>
        float recoveryFromLandingPeriod;

        /// <summary>
        /// Damped vertical speed of the owner, taken from the frame's position change and sent to
        /// the animator.
        /// </summary>
        float currentVerticalSpeed;
        float _currentVerticalSpeedVelocity;

        /// <summary>
        /// Velocity along the owner's facing, from the frame's planar movement turned into the
        /// owner's local space. Negative when moving backwards.
        /// </summary>
        float currentForwardVelocity;

        /// <summary>
        /// Fall speed captured when a landing is processed, sent as landing_vertical_speed.
        /// </summary>
        float onLandingVerticalSpeed;

        /// <summary>
        /// SmoothDamp time for dampedCurrentVerticalAcceleration. That value follows the velocity
        /// output of the vertical speed SmoothDamp, which is the rate of change of the damped
        /// vertical speed.
        /// </summary>
        public float dampedCurrentVerticalAccelerationDampTime;
        float dampedCurrentVerticalAcceleration, _dampedCurrentVerticalAccelerationVelocity;


        [Header("Air Movement")]
        public bool allowAirMovement;
        public float airMovementMinimumDistanceFromGround;
        public float airMovementForce;

        [Header("Horizontal Speed (rigidbody)")]
        public float currentHorizontalSpeedDampTime;
        float currentHorizontalSpeed, _currentHorizontalSpeedVelocity;
        /// <summary>
        /// Owner position at the end of the last OnUpdate with positive elapsed. It is the base for
        /// velocity and for the zone boundary crossing tests, and OnOwnerTeleported refreshes it.
        /// </summary>
        public Vector3 previousPosition;

        [Header("When in 2D mode how much does the stick need to move to make player crouch")]
        public Vector2 crouchInputRange = new Vector2(0.5f, 0.6f);
        [Header("Once crouching we use a different dead zone to get up from crouch")]
        public float crouchInputExitValue;
        public float noCrouchAboveThisSpeed;
        [Header("Locked x or z axis, lerp rate - m/s")]
        public float axisLerpSpeed;
        [Header("Locked x or z axis, rotate rate - degrees/s")]
        public float axisLockRotateSpeed;

        /// <summary>
        /// Created in OnInitialise. Most update paths use it without a null check, so OnInitialise
        /// must run before them.
        /// </summary>
        private StateControllerCharacter stateControllerInstance;

        [Header("Aim collision prevention")]
        public bool aimCollisionEnabled;
        public LayerMask aimCollisionDetectionMask;
        public Vector3 aimCollisionRayOffset;
        public float aimCollisionDistance;
        [Header("Aiming and running")]
        public float disableAimAboveSpeed;

        [Header("Throwing dead zones")]
        public float throwingDeadZoneSize;
        public float throwingDownDeadZoneSize;
        public float throwingUpDeadZoneSize;
        public float movingWhileAimingDeadZoneSize;

        [Space]
        public LerpableValue currentForwardSpeedLerper;

        /// <summary>
        /// Raw target speed and input yaw set by SetTargetSpeed. The targetForwardSpeed property
        /// caps the speed by any speed limit in place.
        /// </summary>
        float _targetForwardSpeed;
        float _targetForwardSpeedYaw;
        float debugLastSpeedLimitUsed;

        [Header("Acceleration Animation")]
        public bool useAccelerationParameter = false;
        public float accelerationSmoothDampTimeWhenIncreasing;
        public float accelerationSmoothDampTimeWhenDecreasing;
        List<float> targetForwardSpeedHistory = new List<float>(10);
        float currentForwardAcceleration;
        [Header("Acceleration/Speed Killing")]
        public float accelerationKillPeriod;
        float bringAccelerationDownToZeroTimer;
        float accelerationKillinitialSpeed;
        float accelerationKillinitialAcceleration;

        [Header("Acceleration Noise")]
        public bool useAccelerationNoise;
        [Tooltip("Noise is only active when speed is within this range")]
        public Vector2 accelerationNoiseActiveTwixtSpeeds;
        [Tooltip("Noise is only active when player is not accelerating above this amount")]
        public float accelerationNoiseActiveWhenAcccelerationBelow;
        [Tooltip("How much noise to apply")]
        public float maximumAccelerationNoise;
        public float accelerationNoiseFrequencyScale;
        float _accelerationNoiseTimer = 0f;
        float currentAccelerationNoise = 0f;
        public float accelerationNoiseSmoothDampTime;
        float _accelerationNoiseVelocity;

        [Header("Emotion Layers")]
        public bool useScaredEmotionLayer;
        public string scaredEmotionLayerName;
        int scaredEmotionLayerIndex;
        public string exhaustionLayerName;
        int exhaustionLayerIndex;
        /// <summary>
        /// currentForwardSpeed at or above this sets currentEnergyExpended to 1 for the frame.
        /// </summary>
        public float becomeExhaustedWhenAboveSpeed;

        bool isIKAiming = false;
        bool aimingBlocked = false;
        float currentStumble;
        float _distanceFromFloorDampVelocity;

        /// <summary>
        /// smoothedFloorPitchAnim is the floor pitch mapped to about -1..1 for the animator.
        /// smoothedFloorPitch is in degrees with the opposite sign and tilts the IK grounding
        /// object and the crawl collider.
        /// </summary>
        float smoothedFloorPitchAnim;
        private float smoothedFloorPitch;
        float floorPitchDampingVelocity;
        float currentYawDampingVelocity;


        [Header("Fall -> Crouch/Bounce Options")]
        public bool useFallCrouchBounce = false;
        public AnimationCurve fallBounceCurve;
        public AnimationCurve fallTimeToBounceImpactCurve;
        public float fallImpactScale;
        public float fallBouncePeriod;
        public float distanceFromFloorDampTimeFall;
        public float distanceFromFloorDampTimeLand;
        [Tooltip("This is the rate at which the \"fall_crouch_amount\" parameter can change")]
        public float fallCrouchAmountDampTime;
        float fallCrouchAmount;
        /// <summary>
        /// Ready waits for the ground to drop away, FallingToFloor runs until landing, and
        /// LandingRecoveryAfterFall holds for the recovery period before returning to Ready.
        /// </summary>
        enum eFallingState {
            None,
            Ready,
            FallingToFloor,
            LandingRecoveryAfterFall
        }
        /// <summary>
        /// Starts at None, which UpdateFall's switch does not handle and which blocks
        /// CanTrigger180. It becomes Ready through ResetFallState, OnOwnerTeleported or the
        /// disabled-falling path in UpdateFall.
        /// </summary>
        eFallingState fallingState = eFallingState.None;
        float fallingStateTimer;
        float timeSpentFalling;
        float fallImpact;
        /// <summary>
        /// Captured at fall start. During FallingToFloor, ApplyRootMotion replaces horizontal root
        /// motion with this speed along this yaw, and the speed decays toward 0.
        /// </summary>
        float fallingHorizontalMomentumYaw;
        float fallingHorizontalInitialSpeed;
        float _fallingHorizontalInitialSpeedDampVelocity;
        /// <summary>
        /// False until SetFallingEnabled is called. OnUpdate sets it true whenever the feature
        /// detector returns to mode None. While false, FindFloor reports zero distance and falls
        /// cannot start.
        /// </summary>
        bool fallingEnabled;
        float fallingInitialHeight;

        bool _onSpawn = false;

        /// <summary>
        /// Animation sub-state kept by OnUpdate's crouch logic. UpdateHighLevelAction maps
        /// Crouching and Crawling onto the matching high-level actions.
        /// </summary>
        eAnimSubState currentAnimSubState;
        /// <summary>
        /// Narrow walkway weight from 0 to 1. Any value above 0 counts as being on a narrow walkway
        /// and blocks 90° turns.
        /// </summary>
        float currentNarrowWalkway;
        /// <summary>
        /// Filled in Start. DistanceAboveGround takes its radius from the first capsule with an
        /// attached rigidbody when there is no character controller.
        /// </summary>
        CapsuleCollider[] capsuleColliders;
        EntityBase potentialLockedInHandHoldWith;
        EntityComponentSimpleMover potentialHandHoldPartnerSimpleMover;

        [Tooltip("How quickly horizontal momentum drops to zero when we run off a ledge")]
        public float fallingHorizontalInitialSpeedDampPeriod;

        /// <summary>
        /// Turn intent in -1..1, the signed yaw difference divided by 180, sent to the animator as
        /// yaw_intent.
        /// </summary>
        float pivotAngle;
        float pivotAngleSmoothed;
        float pivotAngleSmoothedVelocity;
        /// <summary>
        /// Input direction at the last pivot decision. A later input is compared against it to
        /// re-target a pivot, and it is used when no input is present.
        /// </summary>
        Vector3 lastPlayerInputDir;

        /// <summary>
        /// Last frame's root motion position. The X part also accumulates into the inspector debug
        /// totals.
        /// </summary>
        float rootMotionX;
        float rootMotionY;
        float rootMotionZ;
        float rootMotionEulerX;
        float rootMotionEulerY;
        float rootMotionEulerZ;
        [Header("Debug visualition of how much root motion we rec")]
        public float totalRootMotionX;
        public float maxRootX;

        public Restrictions currentRestrictions;
        /// <summary>
        /// Ids of callers that currently forbid a 180. Set180Restricted adds or removes ids, and
        /// any entry makes CanTrigger180 false.
        /// </summary>
        List<string> disable180Requests = new List<string>();

        [Header("Testing how we implement jumping with physics")]
        public bool usePhysicsJump = false;
        public float bigJumpScale = 0.1f;
        public float teeterJumpScale = 0.1f;
        public float hopJumpScale = 0.04f;
        public Vector3 jumpImpulse = new Vector3(0, 2, 0);
        public float newJumpPeriod;

        public bool physicsJumpAllowed => fluidSwimmer == null || !fluidSwimmer.IsSwimming;
        /// <summary>
        /// True without a rigidbody or with a kinematic one. During a fall the character controller
        /// helper then applies gravity instead of physics.
        /// </summary>
        bool ManuallyImplementGravity =>
            owningRigidbody == null || owningRigidbody.isKinematic;

        /// <summary>
        /// Indexed by eHighLevelAction. OnInitialise fills entries from OnFoot upward, so the None
        /// entry stays null and is never read.
        /// </summary>
        string[] highLevelActionVariableNames;
        /// <summary>
        /// Zones registered through AddZoneMovementRestriction. ApplyZoneMovementRestrictions
        /// processes them each frame after the state update.
        /// </summary>
        List<RestrictMovementToZone> ActiveZoneMovementRestrictions = new List<RestrictMovementToZone>();
        /// <summary>
        /// First speed override zone found when the owner entered the zone shape. It is cleared
        /// once the owner leaves.
        /// </summary>
        SpeedOverrideZone activeSpeedOverrideZone = null;

        /// <summary>
        /// One-shot movement set by OverrideCharacterControllerMovement and consumed by the next
        /// ApplyRootMotion.
        /// </summary>
        bool _hasCharacterControllerMovementOverride = false;
        Vector3 _characterControllerMovementOverride = Vector3.zero;
        /// <summary>
        /// Speed cap applied by targetForwardSpeed. OnUpdate clears it near the end of each frame.
        /// </summary>
        bool speedLimitInPlace = false;
        float speedLimit = 0f;

        string more_debug;


        /// <summary>
        /// SmoothDamp state for the turn_rate animator value that SetAnimRotationDirection
        /// computes.
        /// </summary>
        float velocity_turn, turn_rate_anim;
        public CharacterController OwningCharacterController => owningEntity.unityCharacterController;
        public Animator animator => ikManager.owningAnimator;
        /// <summary>
        /// Null until the state controller exists.
        /// </summary>
        public StateCharacterBase currentState
        {
            get
            {
                if (!stateControllerInstance)
                    return null;
                return stateControllerInstance.CurrentState;
            }
        }
        public float currentForwardSpeed { get; set; }
        public float currentForwardIntent { get; set; }
        public float currentForwardIntentUnrestricted { get; set; }
        public float currentRunningTimer { get; set; }
        public float dampedSmoothedCurrentForward { get; set; }
        /// <summary>
        /// Set by RequestKillSpeedAcceleration. UpdateSpeed clears it once the kill period has
        /// elapsed.
        /// </summary>
        public bool bringAccelerationDownToZero { get; set; }
        /// <summary>
        /// Either 0 or 1 from the speed test in OnUpdate, raised to externalEnergyExpended, which
        /// is then cleared for the next frame.
        /// </summary>
        public float currentEnergyExpended { get; set; }
        public float externalEnergyExpended { get; set; }

        public bool hasValidMovementInputThisFrame { get; set; }
        public Vector3 pathTangentInputThisFrame { get; set; }

        /// <summary>
        /// Set by SetUserRotation and SetAnimRotationDirection. OnUpdate consumes it to rotate
        /// toward userTargetRotation once, then clears it.
        /// </summary>
        bool userRotationUpdatedThisFrame;

        public bool crouchingAllowed { get; set; }
        public bool crouchingOnlyAllowed { get; set; }
        public bool crawlingAllowed { get; set; }
        public bool crawlingOnlyAllowed { get; set; }
        public bool slideAllowed { get; set; }
        /// <summary>
        /// Either flag makes IsRunningAllowed false, capping speed at
        /// limitInputWhenWalkingEnforced.
        /// </summary>
        public bool InNoRunningZone { get; set; }
        public bool HiveMindNoRunning { get; set; }

        /// <summary>
        /// Set by SetBlockerPath. RestrictPlayerToBlockerPath uses these while the character faces
        /// into the blocker.
        /// </summary>
        bool blockerPathRestriction;
        Vector3 blockerPathDir;
        Vector3 blockerPathPerp;
        PathBase.eBlockerPathType blockerPathType;
        /// <summary>
        /// When set, OnUpdate clears primary movement input whenever the zone reports that the
        /// desired direction is restricted at the current position.
        /// </summary>
        public BackTrackingPreventionZone ActiveBackTrackingPreventionZone { get; set; }
        /// <summary>
        /// currentCrouch runs from 0 for standing to 1 for crawling and is SmoothDamped toward
        /// targetCrouch each frame.
        /// </summary>
        public float currentCrouch { get; set; }
        public float targetCrouch { get; set; }
        /// <summary>
        /// One-frame request. OnUpdate takes the larger of it and the zone-wanted crouch, then
        /// clears it.
        /// </summary>
        public float externalTargetCrouch { get; set; }
        /// <summary>
        /// One-frame stumble target. OnUpdate steps currentStumble toward it, then resets it to 0.
        /// </summary>
        public float targetStumble { get; set; }
        /// <summary>
        /// Damped yaw speed in degrees per second, measured from the facing change over the frame
        /// and forced to 0 as input while pivoting.
        /// </summary>
        public float currentYawSpeed { get; protected set; }
        /// <summary>
        /// Reset by SetPendingRootMotionYaw and advanced every OnUpdate. GetAnimationFacingYaw uses
        /// it to blend over 0.1 seconds after a change.
        /// </summary>
        public float TimeSinceRootMotionYawChange { get; protected set; }
        public bool IsMovingBackwards { get; set; }
        public float currentJumpScale { get; set; }
        /// <summary>
        /// One-frame flag. While set, movement is disallowed, root motion follows the timeline
        /// branch, falling is disabled and the character controller is turned off. OnUpdate clears
        /// it at the end.
        /// </summary>
        public bool playableGraphActive { get; set; }

        /// <summary>
        /// True only for a non-null partner that matches the stored one.
        /// </summary>
        public bool HasHandholdingPartner(EntityBase partner)
        {
            return partner != null && potentialLockedInHandHoldWith == partner;
        }

        /// <summary>
        /// Changes nothing if the partner is already stored. Otherwise it also caches the partner's
        /// simple mover, or null when the partner is null, for IsLockedIntoHandHolding and
        /// UpdateSpeed.
        /// </summary>
        public void SetPotentialHandholdingPartner(EntityBase partner)
        {
            if (potentialLockedInHandHoldWith != partner)
            {
                potentialLockedInHandHoldWith = partner;
                potentialHandHoldPartnerSimpleMover = partner ? partner.GetEntityComponent<EntityComponentSimpleMover>() : null;
            }
        }

        /// <summary>
        /// Clearing the partner makes UpdateOverrideHandHoldControlInput return without steering
        /// input.
        /// </summary>
        public void ReleaseHandHoldingPartnerLock()
        {
            if (potentialLockedInHandHoldWith != null)
            {
                potentialLockedInHandHoldWith = null;
            }
        }

        /// <summary>
        /// True only when the cached partner mover exists and reports that it is locked to the hand
        /// hold.
        /// </summary>
        public bool IsLockedIntoHandHolding
        {
            get
            {
                if (!potentialHandHoldPartnerSimpleMover)
                    return false;
                return potentialHandHoldPartnerSimpleMover.CurrentlyLockedToPartnerHandHold;
            }
        }

        /// <summary>
        /// Collects every capsule collider under the owning entity for DistanceAboveGround.
        /// </summary>
        public void Start()
        {
            capsuleColliders = owningEntity.GetComponentsInChildren<CapsuleCollider>();
        }

        public bool IsFalling => fallingState == eFallingState.FallingToFloor;

        /// <summary>
        /// Reads 0 unless the current fall speed is positive, so a character in the falling state
        /// that is not yet descending reports no fall time.
        /// </summary>
        public float timeFalling
        {
            get
            {
                if (!(CurrentFallSpeed > 0f))
                    return 0f;
                return fallingStateTimer;
            }
        }

        /// <summary>
        /// Exposes internal values to the debug display as floats, with booleans as 1 or 0. Input
        /// values read 0 when no input has been recorded. Any variable not listed returns false
        /// with 0.
        /// </summary>
        public bool TryGetFloat(GlobalDebug.eVariable variable, out float value)
        {
            bool hasInput = inputRecords.Count > 0;
            switch (variable)
            {
                case GlobalDebug.eVariable.VerticalSpeed_FLOAT:
                    value = currentVerticalSpeed;
                    return true;
                case GlobalDebug.eVariable.HorizontalSpeed_FLOAT:
                    value = currentHorizontalSpeed;
                    return true;
                case GlobalDebug.eVariable.ForwardAcceleration_FLOAT:
                    value = currentForwardAcceleration;
                    return true;
                case GlobalDebug.eVariable.DampedVerticalAcceleration_FLOAT:
                    value = dampedCurrentVerticalAcceleration;
                    return true;
                case GlobalDebug.eVariable.YawSpeed_FLOAT:
                    value = currentYawSpeed;
                    return true;
                case GlobalDebug.eVariable.FallCrouchAmount_FLOAT:
                    value = fallCrouchAmount;
                    return true;
                case GlobalDebug.eVariable.FloorPitch_FLOAT:
                    value = smoothedFloorPitchAnim;
                    return true;
                case GlobalDebug.eVariable.FluidWadeDepth_FLOAT:
                    value = fluidSwimmer.fluidWadeDepth;
                    return true;
                case GlobalDebug.eVariable.SwimTurnRate_FLOAT:
                    value = fluidSwimmer.SmoothedSwimTurnRate;
                    return true;
                case GlobalDebug.eVariable.SwimTwistRate_FLOAT:
                    value = fluidSwimmer.swimTwistRate;
                    return true;
                // Reports whether a root-motion turn is still pending, not whether a 180 animation
                // is playing.
                case GlobalDebug.eVariable.IsDoing180_BOOL:
                    value = IsPendingRootMotionYaw ? 1f : 0f;
                    return true;

                case GlobalDebug.eVariable.PrimaryInputRawHorizontal_FLOAT:
                    value = hasInput ? inputRecords[0].primaryX : 0f;
                    return true;
                case GlobalDebug.eVariable.PrimaryInputRawVertical_FLOAT:
                    value = hasInput ? inputRecords[0].primaryY : 0f;
                    return true;
                case GlobalDebug.eVariable.SecondaryInputRawHorizontal_FLOAT:
                    value = hasInput ? inputRecords[0].secondaryX : 0f;
                    return true;
                case GlobalDebug.eVariable.SecondaryInputRawVertical_FLOAT:
                    value = hasInput ? inputRecords[0].secondaryY : 0f;
                    return true;
                case GlobalDebug.eVariable.PrimaryActionHeld_BOOL:
                    value = hasInput && inputRecords[0].actionAHeld ? 1f : 0f;
                    return true;
                case GlobalDebug.eVariable.SecondaryActionHeld_BOOL:
                    value = hasInput && inputRecords[0].actionBHeld ? 1f : 0f;
                    return true;
                case GlobalDebug.eVariable.IsOnFoot_BOOL:
                    value = CurrentHighLevelAction == eHighLevelAction.OnFoot ? 1f : 0f;
                    return true;
                case GlobalDebug.eVariable.IsSwimming_BOOL:
                    value = CurrentHighLevelAction == eHighLevelAction.Swimming ? 1f : 0f;
                    return true;
                case GlobalDebug.eVariable.IsClimbingLadder_BOOL:
                    value = CurrentHighLevelAction == eHighLevelAction.ClimbingLadder ? 1f : 0f;
                    return true;
                case GlobalDebug.eVariable.IsSidling_BOOL:
                    value = CurrentHighLevelAction == eHighLevelAction.Sidling ? 1f : 0f;
                    return true;
                case GlobalDebug.eVariable.IsFalling_BOOL:
                    value = fallingState == eFallingState.FallingToFloor ? 1f : 0f;
                    return true;
                case GlobalDebug.eVariable.PrimaryInputScreenAlignedWorldX_FLOAT:
                    value = hasInput ? inputRecords[0].cameraScreenAligned3dMovement.x : 0f;
                    return true;
                case GlobalDebug.eVariable.PrimaryInputScreenAlignedWorldY_FLOAT:
                    value = hasInput ? inputRecords[0].cameraScreenAligned3dMovement.y : 0f;
                    return true;
                case GlobalDebug.eVariable.PrimaryInputScreenAlignedWorldZ_FLOAT:
                    value = hasInput ? inputRecords[0].cameraScreenAligned3dMovement.z : 0f;
                    return true;
                case GlobalDebug.eVariable.SecondaryInputScreenAlignedWorldX_FLOAT:
                    value = hasInput ? inputRecords[0].secondaryCameraScreenAligned3dMovement.x : 0f;
                    return true;
                case GlobalDebug.eVariable.SecondaryInputScreenAlignedWorldY_FLOAT:
                    value = hasInput ? inputRecords[0].secondaryCameraScreenAligned3dMovement.y : 0f;
                    return true;
                case GlobalDebug.eVariable.SecondaryInputScreenAlignedWorldZ_FLOAT:
                    value = hasInput ? inputRecords[0].secondaryCameraScreenAligned3dMovement.z : 0f;
                    return true;
                // The raw horizontal stick is negated when the camera looks across the player's
                // right side, so the value follows the player's facing rather than the screen.
                case GlobalDebug.eVariable.PrimaryInputPlayerFacingZ_FLOAT:
                    value = hasInput ? inputRecords[0].primaryX : 0f;
                    if (IsPlayerFacingCameraLeft()) value = -value;
                    return true;
                case GlobalDebug.eVariable.SecondaryInputPlayerFacingZ_FLOAT:
                    value = hasInput ? inputRecords[0].secondaryX : 0f;
                    if (IsPlayerFacingCameraLeft()) value = -value;
                    return true;
                case GlobalDebug.eVariable.ForwardVelocity_FLOAT:
                    value = currentForwardVelocity;
                    return true;
                case GlobalDebug.eVariable.InLandingRecoveryAfterFall_BOOL:
                    value = fallingState == eFallingState.LandingRecoveryAfterFall ? 1f : 0f;
                    return true;
                case GlobalDebug.eVariable.DistanceFromSheerDrop_FLOAT:
                    value = featureDetector.PathAheadSheerDropDistance;
                    return true;
                case GlobalDebug.eVariable.SheerDropDepth_FLOAT:
                    value = featureDetector.PathAheadSheerDropDepth;
                    return true;
                case GlobalDebug.eVariable.DistanceFromBlocker_FLOAT:
                    value = featureDetector.PathAheadBlockerDistance;
                    return true;
                case GlobalDebug.eVariable.BlockerHeight_FLOAT:
                    value = featureDetector.PathAheadBlockerHeight;
                    return true;
                case GlobalDebug.eVariable.POIFacingYaw_FLOAT:
                    value = poiManager.currentPOIYaw;
                    return true;
                case GlobalDebug.eVariable.POIFacingPitch_FLOAT:
                    value = poiManager.currentPOIPitch;
                    return true;
                case GlobalDebug.eVariable.SideObstacle_FLOAT:
                    value = featureDetector.CurrentSideObstacleLeft;
                    return true;
                case GlobalDebug.eVariable.IsDraggingOrPushingHeavyItem_BOOL:
                    value = CurrentHighLevelAction == eHighLevelAction.DragPushHeavy ? 1f : 0f;
                    return true;
                default:
                    value = 0f;
                    return false;
            }
        }


        /// <summary>
        /// Vector3.Angle against the player's left exceeds 90° when the camera forward has a
        /// positive component along the player's right. False when there is no player or camera.
        /// </summary>
        bool IsPlayerFacingCameraLeft()
        {
            EntityPlayer playerEntity = AppManagerSomerville.Helper_PlayerEntity;
            if (playerEntity && AppManager.MainCamera &&
                Vector3.Angle(AppManager.MainCamera.transform.forward, -playerEntity.PositionTracker.right) >
                90.0f)
            {
                return true;
            }
            return false;
        }

        //Setting limit caps this value
        public float targetForwardSpeed => speedLimitInPlace ? Mathf.Min(speedLimit, _targetForwardSpeed) : _targetForwardSpeed;
        /// <summary>
        /// Stores the raw speed uncapped. With a limit of 2 in place, storing 3 keeps 3, but
        /// targetForwardSpeed reads 2 until the limit is cleared.
        /// </summary>
        public void SetTargetSpeed(float value, bool hasInputYaw = false, float inputYaw = 0.0f)
        {
            _targetForwardSpeed = value;
            if (hasInputYaw) _targetForwardSpeedYaw = inputYaw;
        }
        /// <summary>
        /// ApplyRootMotion moves by exactly this vector once, even when the floor helper reports no
        /// move, and then discards it.
        /// </summary>
        public void OverrideCharacterControllerMovement(Vector3 characterMovementOverride)
        {
            _hasCharacterControllerMovementOverride = true;
            _characterControllerMovementOverride = characterMovementOverride;
        }

        /// <summary>
        /// Built as an absolute rotation by SetUserRotation and SetAnimRotationDirection. OnUpdate
        /// combines it with the owner rotation and the pending root-motion yaw before turning
        /// toward it.
        /// </summary>
        public Quaternion userTargetRotation { get; protected set; } = Quaternion.identity;

        /// <summary>
        /// While set, SetUserRotation ignores every request.
        /// </summary>
        public bool externalLocationLockActive { get; set; }
        public bool allowInputWithCameraDirection { get; set; }
        public enum eSpeedIntend
        {
            eNone,
            eIdle,
            eWalk,
            eRun,
            ePivot
        }

        /// <summary>
        /// Seconds spent in 2D mode with movement input but less than 0.01 of planar movement per
        /// frame, outside a pending turn. Any other frame resets it to 0.
        /// </summary>
        public float characterIsBlockedByCollision2D { get; protected set; }
        public eSpeedIntend speedMode { get; set; }

        /// <summary>
        /// Total is used as the count when building animator variable names and must stay last. Its
        /// names are also inserted into animator trigger and bool names, so renaming a value
        /// changes which animator parameters are used.
        /// </summary>
        public enum eHighLevelAction
        {
            None,
            OnFoot,
            Swimming,
            ClimbingLadder,
            Sidling,
            SlipSlide,
            Mantelling,
            ClimbHang,
            Hanging,
            DebugManipulationActive,
            Crouching,
            Crawling,
            DragPushHeavy,
            StuckInPlace,
            Total
        }
        public enum eRootMotionUpdateMode
        {
            None,
            OnUpdate,
            OnAnimatorMove
        }
        public enum eControlMode
        {
            None,
            DirectControl,
            NPCControl
        }
        public enum eAnimSubState
        {
            None,
            Crouching,
            Crawling
        }
        public eHighLevelAction CurrentHighLevelAction => _currentHighLevelAction;
        eHighLevelAction _currentHighLevelAction;
        public float timeInCurrentHighLevelAction;

        /// <summary>
        /// For example, Swimming with the start flag gives "trigger_Swimming_start", and OnFoot
        /// without it gives "trigger_OnFoot_end".
        /// </summary>
        string GetHighLevelActionTriggerName(eHighLevelAction action, bool isStartTrigger)
        {
            return string.Format("trigger_{0}_{1}", action.ToString(), isStartTrigger ? "start" : "end");
        }


        /// <summary>
        /// Writes the interacting animator flag. It then sets button_pressed while a context action
        /// is held on foot, input is allowed, no obstacle interaction runs, and either there is no
        /// interaction controller or more than 2 seconds have passed without an item interaction.
        /// </summary>
        public void UpdateFailedInputReaction(StateCharacterBase characterState, float elapsed)
        {
            //Check for actions to set the animator data
            bool isInteracting = interactionController && interactionController.IsItemInteractionInProgress;
            characterState.animatorVars.interacting = isInteracting;


            //Setup failed i.e. there was no valid interaction
            //Player has paused for 2s and there is no interaction
            if (triggerButtonPressFailAnim)
            {

                bool pressed = false;
                if (!interactionController || (interactionController.IsItemInteractionInProgress == false && interactionController.CurrentNotInteractingTime > 2.0f))
                {
                    //Check user input is allowed
                    if (IsUserInputAllowed())
                    {
                        //Detect we are not already interacting
                        if (CurrentHighLevelAction == eHighLevelAction.OnFoot)
                        {
                            if (!featureDetector || featureDetector.interactingWithObstacle == false)
                            {
                                pressed = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionA, InputControllerSomerville.eTrigger.OnHeld) ||
                                    AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionB, InputControllerSomerville.eTrigger.OnHeld);
                            }
                        }
                    }
                }
                characterState.animatorVars.button_pressed = pressed;
            }
        }

        /// <summary>
        /// Chooses one high-level action per frame and fires end and start animator triggers when
        /// it changes. Without an interaction controller it returns at once, leaving the action and
        /// its timer untouched.
        /// </summary>
        public void UpdateHighLevelAction(float elapsed)
        {
            if (!interactionController) return;
            bool setActionFromInteractions = false;
            eHighLevelAction interactionAction = eHighLevelAction.OnFoot;//OnFoot is default

            if (interactionController.IsItemInteractionInProgress)
            {
                // An item interaction can impose its own action. The value None means it leaves
                // the choice to the checks below.
                var interaction_action = interactionController.DoesAnyActiveInteractionRequireHighLevelAction();

                if (interaction_action != eHighLevelAction.None)
                {
                    interactionAction = interaction_action;
                    setActionFromInteractions = true;
                }
            }

            // The first matching check wins. The order is debug manipulation, mantling, climb or
            // hang transitions, hanging, swimming, ladder, stuck in sediment, sediment climbing,
            // sidling, slip slide, crouch, crawl, and OnFoot when nothing matches.
            if (!setActionFromInteractions)
            {
                if (owningEntity.disableEntityUpdate)
                    interactionAction = eHighLevelAction.DebugManipulationActive;
                else
                    if (featureDetector && featureDetector.currentMode == EntityComponentFeatureDetector.eMode.Mantelling)
                    interactionAction = eHighLevelAction.Mantelling;
                else
                        if (featureDetector && (featureDetector.currentMode == EntityComponentFeatureDetector.eMode.ClimbDown || featureDetector.currentMode == EntityComponentFeatureDetector.eMode.ClimbDownToHang || featureDetector.currentMode == EntityComponentFeatureDetector.eMode.ClimbUpFromHang))
                    interactionAction = eHighLevelAction.ClimbHang;
                else
                            if (featureDetector && featureDetector.currentMode == EntityComponentFeatureDetector.eMode.Hang)
                    interactionAction = eHighLevelAction.Hanging;
                else
                                if (fluidSwimmer && fluidSwimmer.IsSwimming)
                    interactionAction = eHighLevelAction.Swimming;
                else
                                    if (ladderClimber && ladderClimber.IsClimbing)
                    interactionAction = eHighLevelAction.ClimbingLadder;
                else
                                        if (sedimentMovementInhibitor && sedimentMovementInhibitor.shouldMovementBeInhibited)
                    interactionAction = eHighLevelAction.StuckInPlace;
                else
                                            if (sedimentClimber && sedimentClimber.IsClimbing)
                    interactionAction = eHighLevelAction.ClimbingLadder;
                else
                                                if (sidler && sidler.IsActive)
                    interactionAction = eHighLevelAction.Sidling;
                else
                                                    if (slipSlide && slipSlide.IsActive)
                    interactionAction = eHighLevelAction.SlipSlide;
                else
                                                        if (currentAnimSubState == eAnimSubState.Crouching)
                    interactionAction = eHighLevelAction.Crouching;
                else
                                                            if (currentAnimSubState == eAnimSubState.Crawling)
                    interactionAction = eHighLevelAction.Crawling;
            }

            //Check for a change of action
            if (_currentHighLevelAction != interactionAction)
            {

                // The old action's end trigger fires first. The new action's own end trigger is
                // reset before its start trigger is set, so a stale end trigger from an earlier
                // exit cannot cancel the entry. Each trigger is used only if the animator has it.
                string endTrigger = GetHighLevelActionTriggerName(_currentHighLevelAction, false);
                string startTrigger = GetHighLevelActionTriggerName(interactionAction, true);

                //Fire the trigger to say our action is ending
                if (SomervilleUtils.AnimatorHasParameter(animator, endTrigger))
                    SomervilleUtils.AnimatorSetTrigger(animator, endTrigger);

                //Fire a trigger to say our new action is starting
                if (SomervilleUtils.AnimatorHasParameter(animator, startTrigger))
                {
                    //Ensure both triggers are reset
                    string offTrigger = GetHighLevelActionTriggerName(interactionAction, false);
                    SomervilleUtils.AnimatorResetTrigger(animator, offTrigger);
                    SomervilleUtils.AnimatorSetTrigger(animator, startTrigger);
                }

                //Update current action
                _currentHighLevelAction = interactionAction;
                // Counts seconds in the current action, restarting at 0 on the frame the action
                // changes.
                timeInCurrentHighLevelAction = 0.0f;
            }
            else
            {
                //Update timer
                timeInCurrentHighLevelAction += elapsed;
            }


        }

        /// <summary>
        /// Crawling and crouching allow a 180 only through their flags. Otherwise only OnFoot and
        /// Swimming do.
        /// </summary>
        public bool CurrentHighLevelActionAllows180
        {
            get
            {
                if (CurrentHighLevelAction == eHighLevelAction.Crawling && allow180InCrawl)
                    return true;
                if (CurrentHighLevelAction == eHighLevelAction.Crouching && allow180InCrouch)
                    return true;
                return CurrentHighLevelAction == eHighLevelAction.OnFoot ||
                       CurrentHighLevelAction == eHighLevelAction.Swimming;
            }
        }

        public bool IsOnFootDraggingCrouchingOrCrawling
        {
            get
            {
                return
                    CurrentHighLevelAction == eHighLevelAction.OnFoot ||
                    CurrentHighLevelAction == eHighLevelAction.DragPushHeavy ||
                    CurrentHighLevelAction == eHighLevelAction.Crouching ||
                    CurrentHighLevelAction == eHighLevelAction.Crawling;
            }
        }

        public bool IsCrouchingOrCrawling
        {
            get
            {
                return
                    CurrentHighLevelAction == eHighLevelAction.Crouching ||
                    CurrentHighLevelAction == eHighLevelAction.Crawling;
            }
        }
        public bool IsCrouching
        {
            get
            {
                return
                    CurrentHighLevelAction == eHighLevelAction.Crouching;
            }
        }
        public bool IsCrawling
        {
            get
            {
                return
                    CurrentHighLevelAction == eHighLevelAction.Crawling;
            }
        }
        /// <summary>
        /// Only an active narrow walkway, a weight above 0, blocks a 90° turn.
        /// </summary>
        public bool CanTrigger90()
        {
            if (OnNarrowWalkway) return false;

            return true;
        }
        /// <summary>
        /// Each check below vetoes the 180 in turn. The interaction controller is queried first
        /// without a null check, so it must be assigned. A pending root-motion yaw, a fall state
        /// other than Ready, hand-hold locking or disallowed input also block it.
        /// </summary>
        public bool CanTrigger180()
        {
            if (interactionController.DoesAnyActiveInteractionPrevent180())
                return false;

            if (disable180Requests.Count > 0)
                return false;

            if (userEnabledAnimationTriggerDisable)
                return false;

            //Character has a 180 root motion pending
            if (pendingRootMotionYaw != 0f)
                return false;

            if (IsCrouching && !allow180InCrouch) return false;
            if (IsCrawling && !allow180InCrawl) return false;


            if (!CurrentHighLevelActionAllows180)
                return false;
            if (fallingState != eFallingState.Ready)
                return false;

            if (!IsMovingAroundAllowed() || !IsUserInputAllowed())
                return false;

            if (IsLockedIntoHandHolding)
                return false;

            return true;
        }
        /// <summary>
        /// Only OnFoot and Swimming let a new mode start.
        /// </summary>
        public bool AllowedToTriggerNewMode()
        {
            return CurrentHighLevelAction == eHighLevelAction.OnFoot ||
                   CurrentHighLevelAction == eHighLevelAction.Swimming;
        }

        /// <summary>
        /// Age 0 is the newest record. With 100 stored records, age 0 reads index 99 and age 99
        /// reads index 0, while age 100 or a negative age returns the blank input.
        /// </summary>
        public PlayerCharacterInputState GetHistoricInput(int frameAge)
        {
            if (0 <= frameAge && frameAge < inputRecords.Count)
            {
                return inputRecords[inputRecords.Count - frameAge - 1];
            }
            return blankInput;
        }



        /*
        * Align facing direction with the received input vector.
        * We then negotiate what animation to play to get us there
        */
        public void SetAnimRotationDirection()
        {
            // Does nothing unless 3D animation pivots are enabled. It then turns the current input
            // into a user target rotation and the yaw_intent, yaw_intent_smoothed and turn_rate
            // animator values.
            if (animationPivots && animationPivots.enableAnimation3DPivots)
            {
                PlayerCharacterInputState input = GetHistoricInput(0);
                float world_x = input.cameraFloorAligned3dMovementX;
                float world_z = input.cameraFloorAligned3dMovementZ;

                float world_yaw = 0f;
                // The yaw is computed only when input is allowed. A zero stick leaves has_input
                // false and the delta at 0.
                bool has_input = IsUserInputAllowed() && CalcYaw(world_x, world_z, out world_yaw);

                //Base the turn rate on the input stick
                float delta_yaw_degs = 0f;
                Vector3 inputjoy = default;

                if (has_input && IsMovingAroundAllowed() && IsRotationAllowed())
                {

                    delta_yaw_degs = Mathf.DeltaAngle(CurrentFacingYaw, world_yaw);
                    // In 2D mode the delta becomes 180 at or above the 180 threshold and 0 below
                    // it. For example, 150 with a threshold of 120 gives 180, and 90 gives 0.
                    if (IsIn2DMode)
                    {
                        delta_yaw_degs = Mathf.Abs(delta_yaw_degs) >= turn180ThresholdAngle ? 180f : 0f;
                    }
                    // A new target rotation is set only from the start pivot angle upward, outside
                    // drag or push, and when no pivot is already playing. That keeps an active
                    // pivot's target stable.
                    if (Mathf.Abs(delta_yaw_degs) >= startPivotIntentThesholdAngle &&
                        CurrentHighLevelAction != eHighLevelAction.DragPushHeavy &&
                        IsPivoting() == false)
                    {
                        userTargetRotation = Quaternion.AngleAxis(delta_yaw_degs, Vector3.up) * owningTransform.rotation;
                        userRotationUpdatedThisFrame = true;
                    }
                    inputjoy = new Vector3(world_x, 0f, world_z);
                }

                if (stateControllerInstance && stateControllerInstance.CurrentState)
                {
                    if (!IsPivoting())
                    {
                        if (IsMovingAroundAllowed())
                        {
                            // While exiting a pivot without input, the previous yaw intent is kept
                            // instead of dropping to 0.
                            if (!(IsExitingPivot()) || has_input)
                                pivotAngle = delta_yaw_degs / 180f;
                            if (has_input)
                                lastPlayerInputDir = inputjoy;
                        }
                        stateControllerInstance.CurrentState.animatorVars.ground_pitch_start_value = smoothedFloorPitchAnim;
                    }
                    else
                    {
                        if (IsMovingAroundAllowed())
                        {
                            if (has_input)
                            {
                                // During a pivot, the new input is compared with the input that
                                // started it. A change beyond the turn threshold re-targets the
                                // pivot and chooses run or idle from the current intent.
                                Quaternion rot = Quaternion.FromToRotation(lastPlayerInputDir,
                                    inputjoy);
                                float delta = Mathf.DeltaAngle(0f, rot.eulerAngles.y);

                                if (Mathf.Abs(delta) >= (IsIn2DMode ? turn180ThresholdAngle : turn90ThresholdAngle))
                                {
                                    speedMode = (currentForwardIntent >= runTargetSpeed) ? eSpeedIntend.eRun : eSpeedIntend.eIdle;
                                    pivotAngle = delta_yaw_degs / 180f;
                                    lastPlayerInputDir = inputjoy;
                                }
                            }
                        }
                        // During a pivot the rotation flag is set every frame so that OnUpdate
                        // keeps turning toward the target.
                        userRotationUpdatedThisFrame = true;
                    }

                    pivotAngleSmoothed =
                        Mathf.SmoothDamp(pivotAngleSmoothed, delta_yaw_degs / 180f, ref pivotAngleSmoothedVelocity,
                            yawIntentSmoothTime);

                    // turn_rate settles in 0.2 seconds when there is no yaw difference and 0.5
                    // seconds otherwise. OnUpdate later overwrites the same animator variable with
                    // the measured yaw speed when elapsed is positive.
                    float smooth_time = 0.5f;
                    if (delta_yaw_degs == 0f) smooth_time = 0.2f;
                    turn_rate_anim =
                        Mathf.SmoothDamp(turn_rate_anim, delta_yaw_degs / 180f, ref velocity_turn, smooth_time);
                    stateControllerInstance.CurrentState.animatorVars.turn_rate = turn_rate_anim;
                    stateControllerInstance.CurrentState.animatorVars.yaw_intent = pivotAngle;
                    stateControllerInstance.CurrentState.animatorVars.yaw_intent_smoothed = pivotAngleSmoothed;
                }

            }
        }
        /// <summary>
        /// Uses the 180 threshold in 2D mode and the 90 threshold otherwise, with the absolute
        /// difference between facing and input yaw. Returns false with no stick input.
        /// </summary>
        public bool IsIntendingTurn90Or180()
        {

            PlayerCharacterInputState input = GetHistoricInput(0);
            float world_x = input.cameraFloorAligned3dMovementX;
            float world_z = input.cameraFloorAligned3dMovementZ;
            float world_yaw;
            if (CalcYaw(world_x, world_z, out world_yaw))
            {
                float delta_yaw_degs = Mathf.Abs(Mathf.DeltaAngle(CurrentFacingYaw, world_yaw));
                float angle_needed_to_trigger = IsIn2DMode ? turn180ThresholdAngle : turn90ThresholdAngle;
                if (delta_yaw_degs >= angle_needed_to_trigger)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Requires the state controller instance. False when there is no current state.
        /// </summary>
        public bool IsRestrictedFromStartingBespokeAction()
        {
            return stateControllerInstance.CurrentState && stateControllerInstance.CurrentState.IsRestrictingPlayerBespokeActions();
        }

        /// <summary>
        /// A tighter limit replaces the current one, but a looser one is ignored while a limit is
        /// in place. For example, with a limit of 2, asking for 3 keeps 2 and asking for 1 sets 1.
        /// Passing false clears the limit.
        /// </summary>
        public void SetSpeedLimit(bool set = true, float limit = 0f)
        {
            if (set && speedLimitInPlace && limit >= speedLimit) return;
            speedLimit = limit;
            speedLimitInPlace = set;
        }

        /// <summary>
        /// True while the path follower is following a path or zone centre. Turning, thresholds and
        /// pivots then work against the path.
        /// </summary>
        public bool IsIn2DMode => pathFollower && pathFollower.IsFollowingPathOrZoneCentre;



        /// <summary>
        /// Ignored while location-locked, falling or blocked by an interaction. In 2D mode the
        /// target snaps to the path yaw, to a path-aligned version of the request when forced, or
        /// holds still while a root-motion turn is pending.
        /// </summary>
        public void SetUserRotation(Quaternion targetRotation, bool forceUpdate = false)
        {
            if (externalLocationLockActive)
                return;

            if (IsFalling)
                return;

            if (interactionController && interactionController.DoesAnyActiveInteractionPreventTurnAround())
                return;

            if (IsIn2DMode)
            {
                if (IsPendingRootMotionYaw)
                {
                    userRotationUpdatedThisFrame = true;
                    return;
                }
                if (forceUpdate)
                {
                    float user_target_yaw = Utils.AlignTo2dPath(targetRotation.eulerAngles.y, pathFollower.currentPathFacingYaw);
                    userTargetRotation = Quaternion.AngleAxis(user_target_yaw, Vector3.up);
                    userRotationUpdatedThisFrame = true;
                    return;
                }

                float path_yaw = pathFollower.currentPathFacingYaw;
                userTargetRotation = Quaternion.AngleAxis(path_yaw, Vector3.up);
                userRotationUpdatedThisFrame = true;
                return;
            }
            userTargetRotation = targetRotation;
            userRotationUpdatedThisFrame = true;


        }
        /*
        *	Let the state controller know how much pending root motion there is
        */
        bool _pendingRootMotionActive;
        /// <summary>
        /// The yaw total the current turn was started with, compared against the received yaw to
        /// decide when the turn is done.
        /// </summary>
        float _rootMotionExpected;
        public bool IsPendingRootMotionYaw => _pendingRootMotionActive;

        /// <summary>
        /// A total of 0 cancels the pending turn. A positive total also snapshots the current
        /// ground pitch into the animator as ground_pitch_start_value. Every call resets the
        /// received yaw, the idle timer and the time since the last change.
        /// </summary>
        public void SetPendingRootMotionYaw(float total)
        {
            _rootMotionExpected = total;
            _pendingRootMotionActive = (total != 0f);
            _pendingRootMotionYaw = total;
            _rootMotionYawReceived = 0f;
            _timeWithNoRootMotionYaw = 0f;
            TimeSinceRootMotionYawChange = 0f;
            if (total > 0f && stateControllerInstance && stateControllerInstance.CurrentState)
            {
                stateControllerInstance.CurrentState.animatorVars.ground_pitch_start_value = smoothedFloorPitchAnim;
            }
        }

        float _pendingRootMotionYaw;
        float _rootMotionYawReceived;
        float _timeWithNoRootMotionYaw;
        /// <summary>
        /// Subtracts each frame's received root yaw from what is still pending. ApplyRootMotion
        /// also ends the pending turn through its own completion and timeout checks.
        /// </summary>
        public void OnReceiveRootMotionYaw(float value)
        {
            _pendingRootMotionYaw -= value;
            _rootMotionYawReceived += value;
            _timeWithNoRootMotionYaw = 0f;
            if (_pendingRootMotionYaw == 0f) { _pendingRootMotionActive = false; }

        }
        public float pendingRootMotionYaw { get { return _pendingRootMotionYaw; } }





        public Transform OwnerPositionTracker => owningTransform;
        /// <summary>
        /// Euler yaw of the owner in the 0..360 range. Mathf.DeltaAngle is used wherever it is
        /// compared, to handle wrap-around.
        /// </summary>
        public float CurrentFacingYaw => owningTransform.rotation.eulerAngles.y;

        /// <summary>
        /// Yaw in degrees measured from +z toward +x. For example, (1, 0) gives 90 and (0, -1)
        /// gives 180. A zero vector returns false with yaw 0.
        /// </summary>
        public bool CalcYaw(float dx, float dz, out float yaw)
        {
            if (dx != 0f || dz != 0f)
            {
                yaw = Mathf.Atan2(dx, dz) * Mathf.Rad2Deg;
                return true;
            }
            yaw = 0f;
            return false;
        }

        /// <summary>
        /// Returns false with a zero vector when both inputs are 0. Otherwise it returns the unit
        /// XZ direction.
        /// </summary>
        public bool CalcNormalisedVector(float dx, float dz, out Vector3 direction)
        {
            if (dx != 0f || dz != 0f)
            {
                direction = new Vector3(dx, 0f, dz).normalized;
                return true;
            }
            direction = Vector3.zero;
            return false;
        }

        /*
        Setup cached references to components
        */
        public virtual void OnInitialise()
        {
            // Call once before any update. The state controller must exist before
            // SetPendingRootMotionYaw and the update methods are used, and the animator must be
            // reachable through ikManager for the layer lookups below.
            speedMode = eSpeedIntend.eIdle;
            if(navigationInteractionBehaviours == null) navigationInteractionBehaviours = owningEntity.GetEntityComponent<EntityComponentAINavigationInteractionBehaviours>();        

            // The state controller gets a back reference to this component before its own
            // OnInitialise runs, so its states can reach it during setup.
            stateControllerInstance = Instantiate(stateControllerPrefab, transform);
            stateControllerInstance.stateDrivenCharacter = this;
            stateControllerInstance.OnInitialise();

            SetPendingRootMotionYaw(0f);
            previousPosition = OwnerPositionTracker.position;


            //Safe to discover the optional components
            if (ladderClimber == null)
            {
                // Each optional component left empty in the inspector is looked up among the
                // owning entity's children. Any still missing stays null, and each update path
                // tests for that before use.
                ladderClimber = owningEntity.GetComponentInChildren<EntityComponentLadderClimber>();
            }
            if (sedimentMovementInhibitor == null)
            {
                sedimentMovementInhibitor = owningEntity.GetComponentInChildren<EntityComponentSedimentMovementInhibitor>();
            }
            if (sedimentClimber == null)
            {
                sedimentClimber = owningEntity.GetComponentInChildren<EntityComponentSedimentClimber>();
            }
            if(sidler == null)
            {
                sidler = owningEntity.GetComponentInChildren<EntityComponentSidling>();
            }
            if(featureDetector == null)
            {
                featureDetector = owningEntity.GetComponentInChildren<EntityComponentFeatureDetector>();
            }
            if (slipSlide == null)
            {
                slipSlide = owningEntity.GetComponentInChildren<EntityComponentSlipSlide>();
            }
            if(poiManager == null)
            {
                poiManager = owningEntity.GetComponentInChildren<EntityComponentPOIManager>();
            }
            if (sedimentCoat == null)
            {
                sedimentCoat = owningEntity.GetComponentInChildren<EntityComponentSedimentCoat>();
            }
            if (chargePower == null)
            {
                chargePower = owningEntity.GetComponentInChildren<EntityComponentChargePower>();
            }
            if (timelineUser == null)
            {
                timelineUser = owningEntity.GetComponentInChildren<EntityComponentTimelineUser>();
            }
            if (animationPivots == null)
            {
                animationPivots = owningEntity.GetComponentInChildren<EntityComponentAnimationPivots>();
            }
            if (attackTargetPlayer == null)
            {
                attackTargetPlayer = owningEntity.GetComponentInChildren<EntityComponentStalkerAttackTargetPlayer>();
            }

            //Listen for the animator hook
            scaredEmotionLayerIndex = animator.GetLayerIndex(scaredEmotionLayerName);
            // GetLayerIndex returns -1 for names not found. The scared and exhaustion updates
            // check for -1, while the balance, wade and vegetation indices keep their default of 0
            // when their name is empty.
            exhaustionLayerIndex = animator.GetLayerIndex(exhaustionLayerName);
            // Attaches the animator hook to the animator's own object and points it back at this
            // component.
            animator.gameObject.AddComponent<StateDrivenCharacterAnimatorHook>().stateDrivenCharacterBase = this;

            int numStates = (int)eHighLevelAction.Total;
            highLevelActionVariableNames = new string[numStates];
            // Builds names such as "mode_OnFoot" and "mode_Swimming" once, so OnUpdate can set the
            // animator bools without formatting strings every frame.
            for (int i = (int)eHighLevelAction.OnFoot; i < numStates; i++)
            {
                eHighLevelAction check_action = (eHighLevelAction)i;
                string variableName = string.Format("mode_{0}", check_action.ToString());
                highLevelActionVariableNames[i] = variableName;
            }

            if (balanceLayerName != "")
            {
                balanceLayerIndex = animator.GetLayerIndex(balanceLayerName);
            }
            if (wadeLayerName != "")
            {
                wadeLayerIndex = animator.GetLayerIndex(wadeLayerName);
            }

            if (enableVegetationLayer && vegetationLayerName != "")
            {
                vegLayerIndex = animator.GetLayerIndex(vegetationLayerName);
            }


        }

        /// <summary>
        /// Any of a debug menu, a global input block, a timeline that disables the controller, or
        /// an attack in progress denies input. Otherwise the player status decides.
        /// </summary>
        public bool IsUserInputAllowed()
        {
            if (DebugManager.IsDebugRuntimeMenuActive)
                return false;

            if (!AppManagerSomerville.IsPlayerInputAllowed)
                return false;

            if (timelineUser && timelineUser.CharacterControllerDisabledByTimeline)
                return false;

            if (attackTargetPlayer && attackTargetPlayer.IsAttackInProgress)
                return false;

            return AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput);
        }
        /// <summary>
        /// Movement is also denied by a speed limit of exactly 0, by both run multipliers being 0
        /// (which zone restrictions can cause), by an active playable graph, and while waiting for
        /// input after an interaction.
        /// </summary>
        public bool IsMovingAroundAllowed()
        {
            if (DebugManager.IsDebugRuntimeMenuActive)
                return false;

            if ((timelineUser && timelineUser.CharacterControllerDisabledByTimeline) || playableGraphActive)
                return false;

            if (interactionController && interactionController.HasBeenNoInputSinceLastInteraction)
                return false;

            if (sedimentCoat && sedimentCoat.IsSolidified)
                return false;

            if (fluidSwimmer && !fluidSwimmer.ControlAllowed)
                return false;

            if (attackTargetPlayer && attackTargetPlayer.IsAttackInProgress)
                return false;

            if (speedLimitInPlace && speedLimit == 0f)
                return false;

            if (userdefRunSpeedMultiplier == 0f && currentRunSpeedMultiplier == 0f)
                return false;

            if (DefibSystem.IsActive)
                return false;
            if (AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.MoveAround))
                return true;

            return false;
        }

        /// <summary>
        /// Unlike the input checks, this looks only at climbing, sediment, feature detector and
        /// slide restrictions, and at falling.
        /// </summary>
        bool IsRotationAllowed()
        {
            if (CurrentHighLevelAction == eHighLevelAction.ClimbingLadder && ladderClimber && !ladderClimber.AllowExternalRotation())
                return false;
            if (sedimentClimber && sedimentClimber.IsClimbing)
                return false;
            if (sedimentMovementInhibitor && sedimentMovementInhibitor.shouldMovementBeInhibited)
                return false;
            if (featureDetector && featureDetector.IsRotationRestricted())
                return false;
            if (slipSlide && slipSlide.IsRotationRestricted())
                return false;
            if (fallingState == eFallingState.FallingToFloor)
                return false;       // prevents the model setting its rotation based on user input while falling
            return true;
        }

        /// <summary>
        /// Running needs no running block, a feature detector that allows it while on foot, and a
        /// player status that permits running everywhere or outdoors while outside.
        /// </summary>
        bool IsRunningAllowed()
        {
            if (InNoRunningZone || HiveMindNoRunning)
                return false;

            if (featureDetector && CurrentHighLevelAction == eHighLevelAction.OnFoot && !featureDetector.IsRunningAllowed())
                return false;

            PlayerStatus playerStatus = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;

            if (playerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.RunWhenInsideAndOutside) || (
                        playerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.RunWhenOutside) && playerStatus.playerEnvironment == PlayerStatus.ePlayerEnvironment.Outside))
                return true;

            return false;

        }

        /// <summary>
        /// Applies root motion from the animator hook only in OnAnimatorMove mode, with a control
        /// mode set and entity updates enabled. It uses Time.deltaTime as elapsed.
        /// </summary>
        public virtual void OnAnimatorHookMove()
        {
            if (rootMotionUpdateMode == eRootMotionUpdateMode.OnAnimatorMove && controlMode != eControlMode.None)
            {
                if (owningEntity.disableEntityUpdate == false)
                    ApplyRootMotion(Time.deltaTime);
            }

        }

        /// <summary>
        /// Takes the animator's delta position and rotation and moves the owner. It has one branch
        /// for timeline or playable-graph control and another for gameplay. The gameplay branch
        /// handles the physics jump, fall momentum, 180 completion, swimming yaw, feature detector
        /// limits, blocker paths and the floor-following move.
        /// </summary>
        private void ApplyRootMotion(float elapsed)
        {
            // get the intended movement from the animator
            Vector3 deltaPosition = animator.deltaPosition;
            Quaternion deltaRotation = animator.deltaRotation;

            // on the first frame of a local time-slice, we avoid accummulating movement as we cannot trust it.
            if (elapsed == 0)
            {
                if (deltaPosition != Vector3.zero)
                {
                    deltaPosition = Vector3.zero;
                }

                deltaRotation = Quaternion.identity;
            }

            StateCharacterBase currentState = stateControllerInstance.CurrentState;
            // Under timeline control the swimmer is switched off. Movement is rebuilt from a snap
            // or clip offset plus this frame's delta, and the method returns before any gameplay
            // handling.
            if ((timelineUser && timelineUser.CharacterControllerFallDisabledByTimeline) || playableGraphActive)
            {
                if (currentState) currentState.animatorVars.in_timeline = true;
                if (fluidSwimmer) fluidSwimmer.enabled = false;


                //Check for root motion offsets to this looped stage - apply once?
                Vector3 clipOffsetPos = OwnerPositionTracker.position;
                Quaternion clipOffsetRot = OwnerPositionTracker.rotation;

                // With a lerp-in duration, the stored snap pose becomes the base instead of the
                // current pose, so motion builds on where the timeline expects the character to
                // be.
                if (timelineUser.IsInActiveTimeline && (timelineUser.lerpInDuration > 0.0f))
                {
                    clipOffsetPos = timelineUser.snapToPosition;
                    clipOffsetRot = timelineUser.snapToRotation;
                }
                if (timelineUser.IsInActiveTimeline && timelineUser.CharacterControllerDisabledByTimeline)
                {
                    if (timelineUser.clipOffsets != null)
                    {
                        // Only the first clip offset whose time window contains the current
                        // playable time is applied, and it is removed so that it applies once. The
                        // loop breaks right after the removal because changing a List while
                        // enumerating it with foreach makes the next step throw.
                        foreach (EntityComponentTimelineUser.ClipOffsetData clipOffset in timelineUser.clipOffsets)
                        {
                            if (timelineUser.CurrentPlayableTime >= clipOffset.clipStart && timelineUser.CurrentPlayableTime < clipOffset.clipEnd)
                            {
                                clipOffsetPos = clipOffset.position;
                                clipOffsetRot = clipOffset.rotation;

                                if (clipOffset.removeStartOffset)
                                {
                                    deltaPosition = Vector3.zero;
                                    deltaRotation = Quaternion.identity;
                                }

                                timelineUser.clipOffsets.Remove(clipOffset);
                                break;
                            }
                        }
                    }
                }

                Vector3 movePosition = clipOffsetPos + deltaPosition;
                Quaternion moveRotation = clipOffsetRot * deltaRotation;

                if (timelineUser.IsInActiveTimeline)
                {
                    // Stores the new pose as the next frame's base, so the snap pose accumulates
                    // root motion across frames.
                    timelineUser.snapToPosition = movePosition;
                    timelineUser.snapToRotation = moveRotation;

                    // During the lerp-in window plus 0.1 seconds, the character moves toward the
                    // target pose at the timeline user's per-second rates instead of jumping to
                    // it.
                    if ((timelineUser.lerpInDuration > 0.0f) && ((float)timelineUser.CurrentPlayableTime <= (timelineUser.lerpInDuration + 0.1f)))
                    {
                        timelineUser.CalculateLerpRates();

                        movePosition = Vector3.MoveTowards(OwnerPositionTracker.position, movePosition, timelineUser.maxPositionLerp * elapsed);
                        moveRotation = Quaternion.RotateTowards(OwnerPositionTracker.rotation, moveRotation, timelineUser.maxRotationLerp * elapsed);
                    }
                }

                owningEntity.MoveToNewPosition(movePosition, timelineUser.CharacterControllerDisabledByTimeline);
                owningEntity.MoveToNewRotation(moveRotation);

                DoUpdateNavPostMove();
                return;
            }

            if (fluidSwimmer && !fluidSwimmer.enabled)
                fluidSwimmer.enabled = true;
            if (currentState) currentState.animatorVars.in_timeline = false;

            rootMotionEulerX = deltaRotation.eulerAngles.x;
            rootMotionEulerY = deltaRotation.eulerAngles.y;
            rootMotionEulerZ = deltaRotation.eulerAngles.z;


            // The root rotation's yaw is mapped into the signed range, so a small leftward turn
            // reads as a small negative value rather than a value near 360.
            float rotationY = Utils.NormaliseDegrees180(rootMotionEulerY);

            //we want to translate manually in some cases because CC is affected by ground properties such as friction and slope: Dont move when standing because CC would slide down a slope, but do move when
            //using a rigidbody that can still be slightly controlled at low speeds.
            if ((owningRigidbody && !owningRigidbody.isKinematic && CurrentHighLevelAction == eHighLevelAction.OnFoot) && (owningRigidbody.velocity.x != 0 || owningRigidbody.velocity.z != 0))
            {
                // On foot with a dynamic rigidbody, any planar rigidbody velocity is zeroed,
                // keeping only vertical velocity, so root motion alone drives horizontal movement.
                Vector3 velocity = new Vector3(0, owningRigidbody.velocity.y, 0);
                owningRigidbody.velocity = velocity;
            }

            if (physicsJumpAllowed && usePhysicsJump && owningRigidbody)
            {
                //Physics jump - triggered from ApplyRootMotion movement
                if (deltaPosition.y > 0.0f && elapsed > 0.0f)
                {
                    // Turns upward root motion into a vertical velocity. For example, 0.05 up over
                    // 0.02 seconds with a scale of 0.1 sets 0.25 per second. Vertical root motion
                    // is then dropped, leaving the rise to physics.
                    owningRigidbody.velocity = new Vector3(owningRigidbody.velocity.x, currentJumpScale * deltaPosition.y / elapsed, owningRigidbody.velocity.z);
                }

                deltaPosition.y = 0;
            }

            if (fallingState == eFallingState.FallingToFloor)
            {
                // While falling, horizontal movement is the captured take-off speed along the
                // take-off yaw for this frame, not animation. The speed then decays toward 0 over
                // the damp period.
                Vector3 falling_horizontal_momentum = Quaternion.AngleAxis(fallingHorizontalMomentumYaw, Vector3.up) * Vector3.forward * fallingHorizontalInitialSpeed * elapsed;
                deltaPosition.x = falling_horizontal_momentum.x;
                deltaPosition.z = falling_horizontal_momentum.z;

                fallingHorizontalInitialSpeed = Mathf.SmoothDamp(fallingHorizontalInitialSpeed, 0, ref _fallingHorizontalInitialSpeedDampVelocity, fallingHorizontalInitialSpeedDampPeriod);
            }

            if (elapsed > 0f && _pendingRootMotionActive)
            {
                // Completion is judged only on frames with almost no root yaw. For a 180 turn,
                // more than 177 received ends it at once. Otherwise more than 90 received ends it
                // after 0.1 seconds without yaw, and less than that ends it after more than 1
                // second.
                if (rotationY != 0f)
                    OnReceiveRootMotionYaw(rotationY);

                if (Mathf.Abs(rotationY) < 0.1f)
                {
                    // have we completed the 180?
                    if (Mathf.Abs(_rootMotionYawReceived) > (Mathf.Abs(_rootMotionExpected) * 177.0f / 180.0f))
                    {
                        // if we have processed enough yaw, we "round up" to the expected 180, and cancel the 180 state.
                        SetPendingRootMotionYaw(0f);
                    }
                    else
                    {
                        _timeWithNoRootMotionYaw += elapsed;

                        bool more_than_half = (Mathf.Abs(_rootMotionYawReceived) > (Mathf.Abs(_rootMotionExpected) / 2f));

                        // if no yaw for a while...
                        if ((more_than_half && (_timeWithNoRootMotionYaw >= 0.1f)) ||
                            (!more_than_half && (_timeWithNoRootMotionYaw > 1f)))
                        {
                            SetPendingRootMotionYaw(0f);
                        }
                    }
                }
            }

            //Sort floor based pitch/roll
            if (ikManager.bipedIKManager.animationIKLimbs != null)
            {
                // Pitches the IK grounding object by the smoothed floor pitch in degrees so the
                // feet follow the slope.
                var localIKTransform = Quaternion.Euler(smoothedFloorPitch, 0f, 0f);

                ikManager.bipedIKManager.animationIKLimbs.groundingGameObject.localRotation = localIKTransform;
            }
            if (fluidSwimmer && rotationY != 0f && fluidSwimmer.IsSwimming)
            {
                // While swimming, the root yaw goes to the swimmer and is not applied to the owner
                // here.
                fluidSwimmer.SetRootMotionYaw(rotationY);
                rotationY = 0.0f;
            }

            // Runs after the pending turn has been updated and before the owner is rotated, so
            // pivot decisions use this frame's pending state.
            SetAnimRotationDirection();

            if (rotationY != 0f)
            {
                OwnerPositionTracker.rotation = Quaternion.AngleAxis(rotationY, Vector3.up) * OwnerPositionTracker.rotation;
            }


            // The feature detector can suppress horizontal and vertical root motion separately,
            // for example while a detected feature drives the movement itself.
            if (featureDetector && featureDetector.DisableHorizontalRootMotion)
            {
                deltaPosition.x = 0f;
                deltaPosition.z = 0f;
            }
            if (featureDetector && featureDetector.DisableVerticalRootMotion)
            {
                deltaPosition.y = 0f;
            }

            RestrictPlayerToBlockerPath(ref deltaPosition);

            // The helper projects the motion along the floor using the floor pitch, rooting and
            // backwards flag. The move happens when the helper reports a result or when an
            // override is pending, and the override replaces whatever the helper produced.
            if (owningEntity.characterControllerHelper.ApplyRootMotionAlongFloor(deltaPosition, FloorPitchAngle, IsCurrentHighLevelActionRootedToFloor(), IsMovingBackwards, out Vector3 movement)
                || _hasCharacterControllerMovementOverride)
            {

                if (CurrentHighLevelAction == eHighLevelAction.Crawling || CurrentHighLevelAction == eHighLevelAction.Crouching)
                {
                    // Crouching and crawling add gravity for the frame to the floor-following
                    // move.
                    movement += elapsed * Physics.gravity;
                }

                if (_hasCharacterControllerMovementOverride)
                {
                    movement = _characterControllerMovementOverride;
                    _hasCharacterControllerMovementOverride = false;
                }

                owningEntity.MoveToNewPosition(movement, false);
            }
            // Root motion values are kept for the inspector debug fields and do not affect
            // movement.
            rootMotionX = deltaPosition.x;
            rootMotionY = deltaPosition.y;
            rootMotionZ = deltaPosition.z;
            totalRootMotionX += rootMotionX;
            if (rootMotionX > maxRootX)
                maxRootX = rootMotionX;


            // Root motion, not the agent, moves the character, so the agent's next position is
            // synchronised after every move.
            DoUpdateNavPostMove();

        }

        public bool IsPivoting()
        {
            return animationPivots && 
                animationPivots.enableAnimation3DPivots && animationPivots.IsPivoting;
        }

        public bool IsExitingPivot()
        {
            return animationPivots &&
                animationPivots.enableAnimation3DPivots && animationPivots.IsExitingPivot;
        }

        /// <summary>
        /// Only runs when navigation behaviours and their nav mesh agent exist.
        /// </summary>
        void DoUpdateNavPostMove()
        {
            if (navigationInteractionBehaviours && navigationInteractionBehaviours.navMeshAgent){
               navigationInteractionBehaviours.navMeshAgent.nextPosition = OwnerPositionTracker.position;
            }
         }

        /// <summary>
        /// While hand-hold partnered and not in an input-driven interaction, a stick direction more
        /// than 45° from facing is replaced by facing ±45° toward it. For example, facing 0 with
        /// input at 120 becomes 45. Secondary stick and buttons are passed through unchanged.
        /// </summary>
        void UpdateOverrideHandHoldControlInput(float elapsed)
        {
            if (!potentialLockedInHandHoldWith)
                return;
            if (interactionController && interactionController.IsItemInteractionUsingInputInProgress)
                return;

            bool overridden = false;
            Vector2 overridden_joy = Vector2.zero;
            // If player is trying to go more than 45 degrees away from intended direction towards the handholding partner then we want to stop this
            // We need a result that will give the player correct input and therefore ensure player turns to face intended direction

            if (playerCharacterInput.InputState.GetYawPrimaryMovementDirection(out float movement_intent))
            {
                float movement_direction = OwnerPositionTracker.eulerAngles.y;
                float movement_direction_to_intent = Mathf.DeltaAngle(movement_direction, movement_intent);
                // If movement is greater than 45 degrees we need to act
                if (Mathf.Abs(movement_direction_to_intent) > 45.0f)
                {
                    // we are deviating more than 45 degrees from intended move so we set movement to 45 degrees towards the intended move
                    movement_direction += movement_direction_to_intent < 0 ? -45.0f : 45.0f;
                    overridden = true;
                    Vector3 overridden_direction = Quaternion.AngleAxis(movement_direction, Vector3.up) * Vector3.forward;
                    overridden_joy = new Vector2(overridden_direction.x, overridden_direction.z);
                }
            }

            // Override players input direction
            if (overridden)
            {
                overridden_joy = PlayerCharacterInput.ConvertToInputSpace(overridden_joy);
                playerCharacterInput.FillOutInput(overridden_joy, new
                    Vector2(playerCharacterInput.InputState.secondaryX, playerCharacterInput.InputState.secondaryY),
                    playerCharacterInput.InputState.actionAPressed, playerCharacterInput.InputState.actionAHeld, playerCharacterInput.InputState.actionBPressed,
                    playerCharacterInput.InputState.actionBHeld);
            }


        }

        /// <summary>
        /// Skipped entirely while gameplay is paused, so no input record is added that frame.
        /// Otherwise exactly one record per call is appended, keeping at most 100.
        /// </summary>
        void OnUpdateInput(float elapsed)
        {

            //Check game paused first 
            if (AppManagerSomerville.singleton.IsGamePlayPaused)
                return;

            // store this in the state machine, and allow states to query it
            // store historic shared properties values eg speed etc

            switch (controlMode)
            {
                case eControlMode.DirectControl:
                    // Only the entity marked as the player-controlled asset reads real input or
                    // soak-test input. Any other direct-control entity has its input reset.
                    if (AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsThePlayerControlledAsset(owningEntity.assetTagID))
                    {
                        //is soak test active
                        if (AppManager.SoakTestManagerInstance != null && AppManager.SoakTestManagerInstance.IsSoakTestEnabled)
                        {
                            AppManager.SoakTestManagerInstance.SetFakeInput(OwnerPositionTracker, playerCharacterInput);
                        }
                        else
                        {
                            playerCharacterInput.OnReadInputs(allowInputWithCameraDirection, false, 0f, 0f);
                            UpdateOverrideHandHoldControlInput(elapsed);
                        }

                    }
                    else
                    {
                        playerCharacterInput.Reset();
                    }
                    break;
                case eControlMode.NPCControl:
                    {
                        // NPC input starts blank each frame. During a mantle the direction is
                        // zeroed, otherwise it comes from the navigation behaviours when they
                        // provide one.
                        playerCharacterInput.Reset();

                        if (CurrentHighLevelAction == eHighLevelAction.Mantelling)
                        {
                            //Lock directional input during mantle
                            playerCharacterInput.NPCSetDirection(Vector2.zero, 0);
                        }
                        else
                        {                        
                            if(navigationInteractionBehaviours.GetControllerInputFromNav(out Vector2 joy, out float heading))
                            {
                                playerCharacterInput.NPCSetDirection(joy, heading);
                            }

                        }
                        break;
                    }
            }

            inputRecords.Add(playerCharacterInput.InputState);

            // Removing the oldest entry keeps the list at maxInputsToStore, so GetHistoricInput
            // can reach back at most that many frames.
            if (inputRecords.Count > maxInputsToStore)
            {
                inputRecords.RemoveAt(0);
            }

            // Latches are refreshed after the new input is stored, so a latch set this frame stays
            // only while its digital input still tests as held.
            UpdateLatchedInputs();
        }

        public bool IsInputLatched(InputControllerSomerville.eDigitalInput input)
        {
            return LatchedInputs != null && LatchedInputs[(int)input];
        }

        /// <summary>
        /// Created lazily by the first UpdateLatchedInputs. Until then LatchInput does nothing and
        /// IsInputLatched returns false.
        /// </summary>
        bool[] LatchedInputs = null;
        public void LatchInput(InputControllerSomerville.eDigitalInput input)
        {
            if (LatchedInputs == null)
                return;
            if (input != InputControllerSomerville.eDigitalInput.None)
                LatchedInputs[(int)input] = true;
        }

        void UpdateLatchedInputs()
        {
            if (LatchedInputs == null)
            {
                LatchedInputs = new bool[12];
                for (int i = 0; i < LatchedInputs.Length; i++)
                    LatchedInputs[i] = false;
            }
            // The loop starts at index 1, so entry 0 is never cleared by it. Any other latched
            // entry clears as soon as its digital input no longer tests true.
            for (int i = 1; i < LatchedInputs.Length; i++)
            {
                if (LatchedInputs[i] == true)
                {
                    if (!AppManagerSomerville.singleton.inputControllerManager.currentInputController.TestDigitalInput((InputControllerSomerville.eDigitalInput)i, true))
                    {
                        LatchedInputs[i] = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns before anything runs without a state, its animator variables, or a control mode.
        /// The order matters: zone multipliers, the high-level action, input, the state update,
        /// speed, floor and fall come before the animator write, root motion, rotation, velocity
        /// measurement and colliders.
        /// </summary>
        public virtual void OnUpdate(float elapsed)
        {
            StateCharacterBase currentState = stateControllerInstance.CurrentState;
            if (!currentState || !currentState.animatorVars || controlMode == eControlMode.None)
            {
                return;
            }

            GetZoneSpeedRestrictions();
            UpdatePlayerControlSpeedMultipliers();
            UpdateVegetationLayerWeight(elapsed);
            UpdateHighLevelAction(elapsed);
            UpdateNarrowWalkway(elapsed, currentState);

            // Deep wading forces walking by setting the no-running flag.
            if (fluidSwimmer && fluidSwimmer.fluidWadeDepth > forceWalkAtFluidDepth)
            {
                InNoRunningZone = true;
            }

            //Global debug code
            if (HelperEditorSettings.DebugShowAnimationDebug)
            {
                // Debug drawing only: a circle above the character, an arc for the pending yaw,
                // and a red cross while a 180 is blocked.
                float size = 0.5f;
                Vector3 ikSphereBasePosition = OwnerPositionTracker.position + new Vector3(0, 2.75f, 0);
                DebugManager.DrawCircle(Vector3.zero, ikSphereBasePosition, size, 16, Color.blue, 0f);
                float pending_root_motion = pendingRootMotionYaw;
                if (pending_root_motion != 0f)
                {
                    DebugManager.DrawArc(Vector3.zero, ikSphereBasePosition, size * 0.9f, 16, Color.yellow, owningTransform.eulerAngles.y, pending_root_motion);

                }
                if (userEnabledAnimationTriggerDisable || CanTrigger180() == false)
                {
                    DebugManager.DrawCross(ikSphereBasePosition, size * 0.5f, Color.red);
                }
            }

            //restricted
            GetZoneRestrictions();




            // update input data before the state runs, so it can inspect all input parameters in its update
            OnUpdateInput(elapsed);
            // Input is recorded even when it is not allowed, but the states then see a blank
            // input, so movement stops without losing history.
            PlayerCharacterInputState input = IsUserInputAllowed() ? playerCharacterInput.InputState : blankInput;

            // zero out movement and stop the current GO
            if (ActiveBackTrackingPreventionZone && input.GetYawPrimaryMovementDirection(out float desiredDirection) && ActiveBackTrackingPreventionZone.IsMovementRestricted(OwnerPositionTracker.position, desiredDirection))
            {
                // The state sees the movement as already cleared, so the restriction is not undone
                // by anything the state does with input.
                Debug.Log("ActiveBackTrackingPreventionZone cancelling input");
                input.ClearPrimaryMovement();
            }

            // let the animation states get access to all input
            currentState.animatorVars.input_primary_horizontal = input.primaryX;
            currentState.animatorVars.input_primary_vertical = input.primaryY;

            // Normalised Time
            currentState.animatorVars.normalised_state_time = Mathf.Clamp((animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f), 0f, 1f);

            //Check the player has interacted since last putting controller back onto thumb sticks
            if (interactionController && interactionController.HasBeenNoInputSinceLastInteraction)
            {
                // The first real movement input after an interaction clears the flag that
                // IsMovingAroundAllowed uses to block movement.
                if (input.HasMovementInput())
                    interactionController.HasBeenNoInputSinceLastInteraction = false;
            }

            // now ask all the states to update.
            stateControllerInstance.SetCharacterInputState(input);
            // States run here with this frame's input. Any SetTargetSpeed or SetSpeedLimit calls
            // they make are picked up by UpdateSpeed below in the same frame.
            stateControllerInstance.OnUpdate(elapsed);

            // modify current velocity by any zone movement restrictions
            ApplyZoneMovementRestrictions();
            //--------------------------------------------
            // Update current speed and floor information
            //--------------------------------------------

            float _targetSpeed;
            float _targetSpeedIntent;
            bool facingAwayFromSpeedDirection;

            // Produces the restricted target speed, the intent used to pick walk or run, and
            // whether the character faces away from the speed direction.
            UpdateSpeed(elapsed, out _targetSpeed, out _targetSpeedIntent, out facingAwayFromSpeedDirection);

            // Floor detection must come first because UpdateFall compares the owner height with
            // the floor height found here.
            FindFloor(elapsed, out float floorY);
            UpdateFall(elapsed, currentState, floorY);



            // pull current properties in to the state description
            float speed_to_animation = currentForwardSpeedLerper ? currentForwardSpeedLerper.currentValue : currentForwardSpeed;
            // With a lerper assigned, the animator sees its smoothed value rather than the raw
            // speed.
            currentState.animatorVars.forward_speed = speed_to_animation;
            currentState.animatorVars.forward_intent = currentForwardIntent;
            currentState.animatorVars.forward_intent_unrestricted = currentForwardIntentUnrestricted;
            currentState.animatorVars.forward_velocity = currentForwardVelocity;


            // Cleared every frame and set again below only for reversed movement.
            IsMovingBackwards = false;

            // Starts as ePivot or eIdle. Forward movement then upgrades it; for example, with a
            // run target of 4, a minimum run speed of 3.5 and a walk target of 1.5, an intent of
            // 4.2 gives eRun, 2 gives eWalk, and 1 keeps the starting value.
            speedMode = ((IsIntendingPivot(elapsed) && CurrentHighLevelAction != eHighLevelAction.DragPushHeavy) ? eSpeedIntend.ePivot : eSpeedIntend.eIdle);

            if (_targetSpeedIntent > 0f)
            {
                // moving

                if (!facingAwayFromSpeedDirection)
                {
                    // moving forward
                    if (_targetSpeedIntent >= runTargetSpeed && _targetSpeedIntent >= minSpeedForRun)
                        speedMode = eSpeedIntend.eRun;
                    else if (_targetSpeedIntent >= walkTargetSpeed)
                        speedMode = eSpeedIntend.eWalk;

                }
                else
                {
                    // moving backwards - if we are using one, play in reverse
                    if ((IsCrawling && !allow180InCrawl) || (IsCrouching && !allow180InCrouch) || (interactionController && interactionController.DoesAnyActiveInteractionPreventTurnAround()))
                    {
                        // When a 180 is not allowed, facing away still picks walk or run from the
                        // intent, and any such pick marks the movement as backwards.
                        if (_targetSpeedIntent >= runTargetSpeed && _targetSpeedIntent >= minSpeedForRun)
                            speedMode = eSpeedIntend.eRun;
                        else if (_targetSpeedIntent >= walkTargetSpeed)
                            speedMode = eSpeedIntend.eWalk;
                        if (speedMode != eSpeedIntend.eIdle)
                            IsMovingBackwards = true;
                    }
                }
            }

            // Exactly one of the four intend flags is true each frame.
            currentState.animatorVars.intend_idle = (speedMode == eSpeedIntend.eIdle);
            currentState.animatorVars.intend_walk = (speedMode == eSpeedIntend.eWalk);
            currentState.animatorVars.intend_run = (speedMode == eSpeedIntend.eRun);
            currentState.animatorVars.intend_pivot = (speedMode == eSpeedIntend.ePivot);
            currentState.animatorVars.intend_backwards = IsMovingBackwards;

            // Zones and headroom decide the wanted crouch, and an external request can only raise
            // it.
            targetCrouch = Mathf.Max(GetWantedCrouchCrawlState(), externalTargetCrouch);
            externalTargetCrouch = 0f;
            // Crouching in and standing up use separate smooth times from
            // crouchSmoothDampTimeInOut.
            var smoothTime = (currentCrouch < targetCrouch) ? crouchSmoothDampTimeInOut.x : crouchSmoothDampTimeInOut.y;
            currentCrouch = Mathf.SmoothDamp(currentCrouch, targetCrouch, ref crouchSmoothDampVelocity, smoothTime);
            currentStumble = Utils.ApproachPerFrame(currentStumble, targetStumble, stumbleLerp[0] * elapsed, stumbleLerp[1] * elapsed);
            targetStumble = 0f;

            currentState.animatorVars.crouch_amount = currentCrouch;
            currentState.animatorVars.stumble_amount = currentStumble;

            // Without a crouch target, a crawl is left only once the crouch has eased back to the
            // crouch maximum and layer 0 is not mid-transition. Deep water instead fires the
            // crouch exit trigger straight away.
            if (targetCrouch == 0f)
            {
                //No crouching wanted

                if (currentAnimSubState != eAnimSubState.None)
                {
                    if (fluidSwimmer && fluidSwimmer.fluidWadeDepth > fluidDepthForSubmergedCrouch)
                    {
                        animator.SetTrigger(crouchExitTrigger);
                        currentAnimSubState = eAnimSubState.None;
                    }
                    else if (currentAnimSubState == eAnimSubState.Crawling)
                    {
                        //Ensure blend has finished
                        if (currentCrouch <= crouchAnimVariableMax && !animator.IsInTransition(0))
                        {
                            //Already in crouching state leave through top
                            SomervilleUtils.AnimatorResetTrigger(animator, crawlExitTrigger);
                            SomervilleUtils.AnimatorSetTrigger(animator, crawlExitTrigger);
                            currentAnimSubState = eAnimSubState.None;
                        }
                    }
                    else
                    {
                        currentAnimSubState = eAnimSubState.None;
                    }
                }
            }
            else
            {
                //Crouching wanted


                //Is crouch anim not running?
                if (currentAnimSubState == eAnimSubState.None)
                {
                    // Only deep water starts crouching through a trigger here. Otherwise the
                    // sub-state follows the crouch value below.
                    if (fluidSwimmer && fluidSwimmer.fluidWadeDepth > fluidDepthForSubmergedCrouch)
                    {
                        animator.SetTrigger(crouchStartTrigger);
                        currentAnimSubState = eAnimSubState.Crouching;

                    }
                }

                //Previously crouching/crawling

                if (currentAnimSubState == eAnimSubState.Crawling)
                {
                    //Ensure blend has finished
                    if (currentCrouch <= crouchAnimVariableMax && !animator.IsInTransition(0))
                    {
                        //Already in crouching state leave through top
                        SomervilleUtils.AnimatorResetTrigger(animator, crawlExitTrigger);
                        SomervilleUtils.AnimatorSetTrigger(animator, crawlExitTrigger);
                        currentAnimSubState = eAnimSubState.None;
                    }
                }
                else
                {
                    //Ensure blend has finished
                    if (currentCrouch > crouchAnimVariableMax && !animator.IsInTransition(0))
                    { //Cant do 180 in a crawl, but can in a crouch
                        // Crossing above the crouch maximum with layer 0 settled enters crawling.
                        // Dropping below it without crawling returns to no sub-state.
                        currentAnimSubState = eAnimSubState.Crawling;
                        SomervilleUtils.AnimatorResetTrigger(animator, crawlStartTrigger);
                        SomervilleUtils.AnimatorSetTrigger(animator, crawlStartTrigger);
                    }
                    else if (currentCrouch < crouchAnimVariableMax)
                    {
                        //Not crouching anymore - back to standing
                        currentAnimSubState = eAnimSubState.None;

                    }
                }
            }





            // Only an exact match with the crouch maximum sets the crouching sub-state. SmoothDamp
            // can land on that value only when the target is it, so this marks a fully settled
            // crouch.
            if (currentCrouch == crouchAnimVariableMax)
            {
                currentAnimSubState = eAnimSubState.Crouching;
            }


            // Acceleration is clamped to -1..1 before any noise is added, so the noise can push
            // the animator value slightly past that range.
            float animatorAccelerationClamped = Mathf.Clamp(currentForwardAcceleration, -1, 1);
            float animatorNoiseAddition = useAccelerationNoise ? animatorAccelerationClamped + currentAccelerationNoise : animatorAccelerationClamped;
            currentState.animatorVars.forward_acceleration = useAccelerationParameter ? animatorNoiseAddition : 0;

            currentState.animatorVars.ground_pitch = smoothedFloorPitchAnim;

            //turn off upfoot versus downfoot height trace ik when we are crouching, but be aware that we fly up a vertical wall if you force it onto crouch.

            if (ikManager && ikManager.bipedIKManager)
            {
                // Foot IK stays on for walking and dragging. While crouching it stays on only on
                // floors under 20° of pitch.
                bool force_on_for_crouching = false;
                if (CurrentHighLevelAction == eHighLevelAction.Crouching && Mathf.Abs(smoothedFloorPitch) < 20f)
                    force_on_for_crouching = true;
                ikManager.bipedIKManager.SetFootIK(((CurrentHighLevelAction == eHighLevelAction.OnFoot || CurrentHighLevelAction == eHighLevelAction.DragPushHeavy) || force_on_for_crouching), dampedDistanceFromFloor);
            }

            if (fallingState == eFallingState.LandingRecoveryAfterFall)
            {
                // Written only during landing recovery, rising from 0 to 1 over the recovery
                // period.
                currentState.animatorVars.landing_recovery_amount = (fallingStateTimer / recoveryFromLandingPeriod);
            }
            currentState.animatorVars.landing_vertical_speed = onLandingVerticalSpeed;


            // Facing before root motion and rotation, used to measure this frame's yaw speed.
            float prevCharacterFacingYaw = CurrentFacingYaw;




            if (rootMotionUpdateMode == eRootMotionUpdateMode.OnUpdate)
            {
                ApplyRootMotion(elapsed);
            }


            //Clamp rotation on X and Z
            Vector3 tempOwnerRotation = OwnerPositionTracker.rotation.eulerAngles;
            // Pitch and roll are stripped from the owner so it only ever yaws.
            if (tempOwnerRotation.x != 0 || tempOwnerRotation.z != 0)
            {
                OwnerPositionTracker.rotation =
                    Quaternion.Euler(new Vector3(0, tempOwnerRotation.y, 0));
            }


            float turn_rate = 0f;
            float dampTime = GetDampTime();

            // Runs only on frames where a rotation was requested, and not when the entity disables
            // rotation setting. It rotates the owner toward the user target at the current turn
            // speed.
            if (userRotationUpdatedThisFrame && !owningEntity.DisabledRotationSetting)
            {
                userRotationUpdatedThisFrame = false;
                // now the animation has processed the intention, we want to adjust our orientation to make user rotation match this intention
                Quaternion desired_end_rotation;
                
                // pre-compensate against the root motion that is still pending, so that the user target rotation can be 
                // moved forward to compensate for that rotation. If we do not do this, then we get jitter, as the motion from animation 
                // can rotate us into the wrong position.
                Quaternion pendingRootMotionRotation = Quaternion.AngleAxis(pendingRootMotionYaw, Vector3.up);
                // When every rotation is about the vertical axis, this reduces to the user target
                // minus the pending yaw. For example, a target of 90 with 30 still pending gives
                // 60, so the remaining animation turn lands on the target instead of overshooting.
                Quaternion offset = Quaternion.Inverse(pendingRootMotionRotation * OwnerPositionTracker.rotation);
                desired_end_rotation = offset * userTargetRotation * OwnerPositionTracker.rotation;

                // disallow user from wandering off into the horizon.
                if (m_RestrictYaw)
                {
                    Vector3 yaw_restricted_fwd = desired_end_rotation * Vector3.forward;
                    // While a yaw restriction is set, the facing is clamped to whichever of the
                    // two allowed directions is nearer.
                    yaw_restricted_fwd = RestrictYawBetweenDirectionVectors(yaw_restricted_fwd);
                    yaw_restricted_fwd.Normalize();
                    desired_end_rotation = Quaternion.LookRotation(yaw_restricted_fwd);
                }

                turn_rate = GetTurnRate(desired_end_rotation, currentState.turnRateScale);
                // Uses the turn speed damped on earlier frames. The new turn_rate only takes
                // effect after the damping below.
                desired_root_motion_rotation = Quaternion.RotateTowards(OwnerPositionTracker.rotation, desired_end_rotation, currentTurnSpeed * elapsed);


                if (HelperEditorSettings.DebugShowAnimationDebug)
                {
                    DebugManager.singleton.gizmoBipedBase2.OnDraw(OwnerPositionTracker.position, userTargetRotation, 1f, 1f);
                }

                // During a pivot or its exit, horizontal speed damping is zeroed. The rotation is
                // applied only after the pivot animation passes its blend-from time, and only at
                // the pivot's maximum angle per second.
                if (IsPivoting() || IsExitingPivot())
                {
                    _currentHorizontalSpeedVelocity = 0;
                    if (animationPivots.NormalisedStateTime > animationPivots.BlendFromTime)
                    {
                        OwnerPositionTracker.rotation =
                            Quaternion.RotateTowards(OwnerPositionTracker.rotation, desired_root_motion_rotation,
                        animationPivots.MaxDeltaAngle * elapsed);
                    }
                }
                else
                {
                    OwnerPositionTracker.rotation = desired_root_motion_rotation;
                }

            }

            currentTurnSpeed = Mathf.SmoothDamp(currentTurnSpeed, turn_rate, ref _currentTurnSpeedVelocity, dampTime);

            if (elapsed > 0f)
            {
                // Yaw speed is the signed facing change over the frame divided by elapsed, with 0
                // fed in while pivoting. It overwrites the animator turn_rate written earlier,
                // divided by 360.
                float instant_yaw_speed = IsPivoting() ? 0f : Mathf.DeltaAngle(prevCharacterFacingYaw, CurrentFacingYaw) / elapsed;
                currentYawSpeed = Mathf.SmoothDamp(currentYawSpeed, instant_yaw_speed, ref currentYawDampingVelocity, dampTime);
                currentState.animatorVars.turn_rate = currentYawSpeed / 360f;
            }
            if (elapsed > 0f)
            {
                // A vertical jump of more than 1 in a single frame is left out of the velocity, so
                // it does not register as a huge vertical speed.
                Vector3 delta_position = owningTransform.position - previousPosition;
                if (Mathf.Abs(delta_position.y) > 1.0f)
                    delta_position.y = 0;

                Vector3 velocity = delta_position / elapsed;
                Vector2 planar = new Vector2(delta_position.x, delta_position.z);

                // Accumulates seconds only in 2D mode with movement input, less than 0.01 of
                // planar movement this frame and no pending turn.
                if (planar.magnitude < 0.01f && input.HasMovementInput() && IsIn2DMode && !IsPendingRootMotionYaw)
                {
                    characterIsBlockedByCollision2D += elapsed;
                }
                else
                {
                    characterIsBlockedByCollision2D = 0f;
                }

                // Air steering pushes the rigidbody along the input direction while well above the
                // floor on foot, with force scaled by elapsed.
                if (allowAirMovement && owningRigidbody && dampedDistanceFromFloor >= airMovementMinimumDistanceFromGround && CurrentHighLevelAction == eHighLevelAction.OnFoot)
                {
                    Vector3 inputYawDir;
                    input.CalcYawVector(out inputYawDir, true);
                    owningRigidbody.AddForce(inputYawDir * airMovementForce * elapsed);
                }


                currentVerticalSpeed =
                    Mathf.SmoothDamp(currentVerticalSpeed, velocity.y, ref _currentVerticalSpeedVelocity,
                        currentVerticalSpeedDampTime);
                currentHorizontalSpeed =
                    Mathf.SmoothDamp(currentHorizontalSpeed, new Vector2(velocity.x, velocity.z).magnitude,
                        ref _currentHorizontalSpeedVelocity, currentHorizontalSpeedDampTime);


                // Planar velocity turned into the owner's local space. Its z is the forward
                // velocity sent to the animator.
                Vector3 currentVelocityInSpace = Quaternion.Inverse(OwnerPositionTracker.rotation) * new Vector3(velocity.x, 0f, velocity.z);
                currentForwardVelocity = currentVelocityInSpace.z;
                // Stored after the zone restrictions have used the old value, so crossing tests
                // compare this frame's position with the last frame's.
                previousPosition = OwnerPositionTracker.position;

            }

            currentState.animatorVars.vertical_speed = currentVerticalSpeed;

            // Smooths the vertical speed's SmoothDamp velocity, which acts as vertical
            // acceleration.
            dampedCurrentVerticalAcceleration =
                Mathf.SmoothDamp(dampedCurrentVerticalAcceleration, _currentVerticalSpeedVelocity,
                                    ref _dampedCurrentVerticalAccelerationVelocity,
                                    dampedCurrentVerticalAccelerationDampTime);
            if (currentForwardSpeed >= becomeExhaustedWhenAboveSpeed)
            {
                currentEnergyExpended = 1f;
            }
            else
            {
                currentEnergyExpended = 0f;
            }

            currentEnergyExpended = Mathf.Max(currentEnergyExpended, externalEnergyExpended);
            externalEnergyExpended = 0f;

            //Calc time sprinting
            if (characterIsRunningThisFrame &&
                currentForwardSpeed >= 0.2f &&
                currentYawSpeed < 4f)
            {
                // Counts running time only while running this frame at 0.2 or more with yaw speed
                // under 4. For example, with periods of 2 and 0.5 it stops at 2.5 seconds, and any
                // other frame resets it.
                currentRunningTimer = Mathf.Min(currentRunningTimer + elapsed, runPeriodBeforeSprintEngaged + (runSprintTransitionPeriod));
            }
            else
            {
                currentRunningTimer = 0.0f;
            }

            // clear the speed limit so it does not leak into other states
            speedLimitInPlace = false;


            // Runs after the frame's speed limit has been cleared, so limits from SetSpeedLimit
            // last exactly one frame and callers must reapply them.
            UpdateAimCollision(elapsed);

            // IK aiming needs an item controller aiming, no blocking ray hit, and a speed below
            // the aim cut-off.
            isIKAiming = itemController ? itemController.IsIKAimInProgress: false;
            if (isIKAiming)
            {
                isIKAiming = !aimingBlocked && currentForwardSpeed < disableAimAboveSpeed;
            }
            if (ikManager)
            {
                ikManager.SetDesiredAim(isIKAiming ? 1.0f : 0f);
                // The crawl grounder is driven at full strength with the floor pitch while
                // crawling, and at 0 otherwise so it eases off.
                if (ikManager.bipedIKManager && ikManager.bipedIKManager.crawlGrounder)
                {
                    if (CurrentHighLevelAction == eHighLevelAction.Crawling)
                    {
                        //Crawling ground alignment
                        ikManager.bipedIKManager.crawlGrounder.UpdateCrawlGrounder(elapsed, 1f, smoothedFloorPitch);
                    }
                    else
                    {
                        //turn off
                        ikManager.bipedIKManager.crawlGrounder.UpdateCrawlGrounder(elapsed, 0f, 0f);
                    }
                }
            }



            if (fluidSwimmer)
            {
                // Swimmer values are copied straight into the animator variables every frame while
                // a swimmer exists.
                currentState.animatorVars.swimming = fluidSwimmer.IsSwimming;
                currentState.animatorVars.swim_turn_rate = fluidSwimmer.SmoothedSwimTurnRate;
                currentState.animatorVars.swim_local_look_pitch = fluidSwimmer.SmoothedLocalLookPitch;
                currentState.animatorVars.swim_twist_rate = fluidSwimmer.swimTwistRate;
                currentState.animatorVars.swim_distance_from_fluid_surface = fluidSwimmer.swimDistanceFromFluidSurface;
                currentState.animatorVars.swim_fluid_depth = fluidSwimmer.swimFluidDepth;
                currentState.animatorVars.fluid_wade_depth = fluidSwimmer.fluidWadeDepth;
                currentState.animatorVars.immersion_vertical_speed = fluidSwimmer.liquidImpactSpeedY;
                currentState.animatorVars.time_swimming = fluidSwimmer.TimeSwimming;
                currentState.animatorVars.drown_amount = fluidSwimmer.drownAmount;
                currentState.animatorVars.swim_unconcious = fluidSwimmer.IsUnconcious;


                if (lastSwimmingState != fluidSwimmer.IsSwimming)  /*started or stopped swimming this frame*/
                {
                    // Leaving the water during a mantle does not fire the end swimming trigger.
                    // The stored flag still updates, so the edge is consumed either way.
                    if (fluidSwimmer.IsSwimming || (!fluidSwimmer.IsSwimming && CurrentHighLevelAction != eHighLevelAction.Mantelling ))
                    {

                        SomervilleUtils.AnimatorSetTrigger(ikManager.owningAnimator, fluidSwimmer.IsSwimming ? startSwimmingAnimTrigger : endSwimmingAnimTrigger);

                    }
                    lastSwimmingState = fluidSwimmer.IsSwimming;
                }

                if (wadeLayerIndex > 0)
                {
                    UpdateWadingLayerWeight();
                }

            }

            if (featureDetector)
            {
                // A debug setting can force the obstacle distance to 1.5, overriding the
                // detector's smoothed distance.
                float obstacle_distance = HelperEditorSettings.DebugDisableAnimationObstacleDistance ? 1.5f : featureDetector.ObstacleDistanceSmoothed;

                currentState.animatorVars.obstacle_distance = obstacle_distance;
                currentState.animatorVars.obstacle_height = featureDetector.CurrentObstacleHeight;
                currentState.animatorVars.obstacle_side_left = featureDetector.ObstacleLeftSide;
                currentState.animatorVars.obstacle_side_right = featureDetector.ObstacleRightSide;
                currentState.animatorVars.obstacle_low_left = featureDetector.ObstacleLeftLow;
                currentState.animatorVars.obstacle_low_right = featureDetector.ObstacleRightLow;
                currentState.animatorVars.ledge_distance = featureDetector.GetSmoothedSheerDropDistanceValue();
                currentState.animatorVars.ledge_height = featureDetector.PathAheadSheerDropDepth;

                SomervilleUtils.AnimatorSetLayerWeight(animator, featureDetector.layerName, featureDetector.LedgeLayerWeight);

                // On a mode change, the detector's pending trigger fires once and is cleared.
                // Physics and falling are enabled only when the detector returns to None.
                if (lastFeatureDetectorMode != featureDetector.currentMode)
                {
                    string trigger = featureDetector.currentTrigger;
                    if (!string.IsNullOrEmpty(trigger))
                    {
                        featureDetector.currentTrigger = null;
                        SomervilleUtils.AnimatorSetTrigger(ikManager.owningAnimator, trigger);
                    }
                    owningEntity.SetPhysicsWanted(featureDetector.currentMode == EntityComponentFeatureDetector.eMode.None);

                    SetFallingEnabled(featureDetector.currentMode == EntityComponentFeatureDetector.eMode.None);

                    lastFeatureDetectorMode = featureDetector.currentMode;
                }
            }
            if (slipSlide)
            {
                currentState.animatorVars.time_sliding = slipSlide.activeSlideTime;
            }
            if (poiManager)
            {
                currentState.animatorVars.poi_facing_yaw = ikManager.currentLookYaw;
                currentState.animatorVars.poi_facing_pitch = ikManager.currentLookPitch;
            }

            // Runs after the action and crouch are settled for the frame, so the collider choice
            // matches the animator state being written.
            UpdateColliders(elapsed);

            // The interaction controller writes its own animator variables last, so they take
            // precedence over the values set above before the variables reach the animator.
            if (interactionController)
            {
                interactionController.UpdateAnimVars(currentState.animatorVars);
            }

            // now apply these values to the animator
            currentState.animatorVars.ApplyToAnimator(animator);


            // SEND HIGH LEVEL ACTION TO ANIMATOR
            if (sendCurrentHighLevelActionToAnimator)
            {
                // Sets one true bool per action from OnFoot up to Total, leaving None without a
                // bool.
                int actionIndex = (int)CurrentHighLevelAction;
                for (int i = (int)eHighLevelAction.OnFoot; i < (int)eHighLevelAction.Total; i++)
                {
                    bool set = (i == actionIndex);
                    animator.SetBool(highLevelActionVariableNames[i], set);
                }
            }



            if (useScaredEmotionLayer && scaredEmotionLayerIndex != -1)
            {
                //UPDATE SCARED REACTION
                PlayerStatus status = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;
                // Emotion layers take their weights straight from the player status, scared fear
                // and exhaustion level.
                ikManager.SetLayerWeight(scaredEmotionLayerIndex, status.emotionScared, false);
            }

            if (exhaustionLayerIndex != -1)
            {
                PlayerStatus status = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;
                ikManager.SetLayerWeight(exhaustionLayerIndex, status.exhaustionLevel, false);
            }

            // Runs after the animator write, so its interacting and button_pressed values reach
            // the animator on the next frame's write.
            UpdateFailedInputReaction(currentState, elapsed);

            // used for 180 turns
            TimeSinceRootMotionYawChange += elapsed;

            // These flags cover a single update and are cleared here.
            _onSpawn = false; //First update has completed - spawn complete
            playableGraphActive = false;


        }
        /// <summary>
        /// Returns the scale applied to the walk and run thresholds in 2D. It swaps in the crouched
        /// thresholds first while crouching or crawling, and leaves the idle threshold unscaled.
        /// </summary>
        public float Get2dInputThresholdScale(PlayerCharacterInputState inputState, // dependency on joy!
        float pathYaw, ref float idle_threshold, ref float walk_threshold, ref float run_threshold)
        {
            //  As the camera angle changes from the ideal/no adjusment, increase the amount of threshold
            float angle = Utils.RangeToRange(Mathf.Abs(Mathf.DeltaAngle((inputState.cameraYawUsed + 90f), pathYaw)), 0f,
                maxAmountOfYawFromCameraView, 1, reductionInInputThresholdRequirements);

            if (IsCrouchingOrCrawling)
            {
                idle_threshold = inputRequiredForIdleWhenCrouched;
                walk_threshold = inputRequiredForWalkWhenCrouched;
                run_threshold = inputRequiredForRunWhenCrouched;
            }

            walk_threshold *= angle;
            run_threshold *= angle;

            return angle;
        }

        /// <summary>
        /// Turn speed is mapped from the absolute angle to the target, over 0..180, onto the chosen
        /// speed band, then multiplied by the state's scale. Hand holding caps it by the clockwise
        /// or counter-clockwise maximum.
        /// </summary>
        public float GetTurnRate(Quaternion desired_end_rotation, float scale)
        {
            float delta_angle = Mathf.DeltaAngle(OwnerPositionTracker.eulerAngles.y, desired_end_rotation.eulerAngles.y);

            float abs_delta_angle = Mathf.Abs(delta_angle);
            float peak_speed_at_zero_degs = turnRateRange0To180.x;
            float peak_speed_at_180_degs = turnRateRange0To180.y;

            if (currentForwardIntent >= sprint)
            {
                peak_speed_at_zero_degs = sprintTurnRateRange0To180.x;
                peak_speed_at_180_degs = sprintTurnRateRange0To180.y;
            }
            else if (currentForwardIntent <= fastWalk)
            {
                peak_speed_at_zero_degs = walkTurnRateRange0To180.x;
                peak_speed_at_180_degs = walkTurnRateRange0To180.y;
            }
            float turn_speed = Utils.RangeToRange(abs_delta_angle, 0, 180, peak_speed_at_zero_degs, peak_speed_at_180_degs) * scale;

            if (IsLockedIntoHandHolding)
            {
                turn_speed = Mathf.Min(delta_angle > 0 ? maxTurnWhenHoldingHandsCW : maxTurnWhenHoldingHandsCCW, turn_speed);
            }
            return turn_speed;
        }

        /// <summary>
        /// The later checks win. For example, with walk 1, fastWalk 2, run 4 and sprint 6, an
        /// intent of 0.5 uses the walk time, 1.5 fastWalk, 3 jog, 5 run and 7 sprint.
        /// </summary>
        public float GetDampTime()
        {
            //Determine turn rate by damping time
            float damp_time = jogTurnRateDampTime;
            if (currentForwardIntent <= walk)
            {
                damp_time = walkTurnRateDampTime;
            }
            else if (currentForwardIntent <= fastWalk)
            {
                damp_time = fastWalkTurnRateDampTime;
            }

            if (currentForwardIntent >= sprint)
            {
                damp_time = sprintTurnRateDampTime;
            }
            else if (currentForwardIntent >= run)
            {
                damp_time = runTurnRateDampTime;
            }

            return damp_time;
        }

        /// <summary>
        /// Returns headroom above the owner's base, capped at 5 when nothing is hit. It first
        /// sphere-casts up from the owner, then, while moving, from a point just ahead in the input
        /// direction if the passage ahead is more than 0.6 clear.
        /// </summary>
        public float GetHeightOfBlocker()
        {
            // go up a bit and see if we are clear above ourselves
            float radius = OwningCharacterController.radius;
            float value = 5f;
            Vector3 owner_bottom_position = OwnerPositionTracker.position;
            RaycastHit hitInfo;
            if (Physics.SphereCast(owner_bottom_position, radius, Vector3.up, out hitInfo, 2.0f, collisionCheckLayerMask,
                    QueryTriggerInteraction.Ignore))
            {
                // A hit on a dynamic rigidbody does not count as a ceiling.
                if (hitInfo.rigidbody == null || hitInfo.rigidbody.isKinematic)
                {
                    value = (hitInfo.point - owner_bottom_position).y;
                }
            }

            if (targetForwardSpeed > 0.1f)
            {
                // next make sure we could walk forward too
                Vector3 owner_path_position = new Vector3(0f, 0f, radius + 0.05f);
                // The ahead point sits one radius plus 0.05 in front, turned from facing toward
                // the target speed yaw.
                owner_path_position = Quaternion.AngleAxis(
                        Mathf.DeltaAngle(CurrentFacingYaw, _targetForwardSpeedYaw),
                        Vector3.up) *
                    owner_path_position;
                Vector3 path_ahead = OwnerPositionTracker.TransformVector(owner_path_position);
                RaycastHit hitInfo1;
                if (Physics.SphereCast(owner_bottom_position + path_ahead + Vector3.up * 0.1f,
                        radius, Vector3.up, out hitInfo1, 2.0f, collisionCheckLayerMask,
                        QueryTriggerInteraction.Ignore))
                {

                    float passage_ahead = 5f;
                    RaycastHit hitInfo2;
                    // Sweeps a crouch-sized sphere along the ahead direction for up to 5. The
                    // ahead headroom counts only when that sweep travels more than 0.6.
                    if (Physics.SphereCast(owner_bottom_position + OwnerPositionTracker.rotation *
                            new Vector3(0f, crouchCapsuleHeight / 2f,
                                crouchCapsuleRadius * -1f),
                            crouchCapsuleRadius - 0.1f, path_ahead, out hitInfo2, 5, collisionCheckLayerMask,
                            QueryTriggerInteraction.Ignore))
                    {
                        passage_ahead = Mathf.Abs(hitInfo2.distance);

                    }
                    if (passage_ahead > 0.6f)
                    {
                        value = Mathf.Min(value, hitInfo1.point.y - owner_bottom_position.y);
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Oldest record first. OnUpdateInput appends one record per call and trims the front past
        /// the stored maximum.
        /// </summary>
        List<PlayerCharacterInputState> inputRecords = new List<PlayerCharacterInputState>();
        int maxInputsToStore = 100;
        /// <summary>
        /// Reads the controller or NPC direction into its input state, which OnUpdate hands to the
        /// states.
        /// </summary>
        PlayerCharacterInput playerCharacterInput = new PlayerCharacterInput();
        PlayerCharacterInputState blankInput = new PlayerCharacterInputState();

        /// <summary>
        /// Draws the stick, its world direction and the idle, walk and run threshold rings, each
        /// changing colour when crossed. In 2D it adds the path lines and the path tangent arrows.
        /// Drawing only; nothing here changes movement.
        /// </summary>
        void RenderControllerInputDebug(PlayerCharacterInputState inputState, Quaternion view, bool is2d,
            float pathYaw, Vector3 centre, float radius, Vector3 view_normal, Vector3 input)
        {
            Vector3 start, end;
            Quaternion inverse_view = Quaternion.Inverse(view);
            Quaternion normalised_view_rotated = Quaternion.AngleAxis(-90f, Vector3.right);

            // output variables
            float input_joy_magnitude = 0f;
            Vector3 input_yaw_tangent = Vector3.zero;
            Vector3 input_pitch_tangent = Vector3.zero;

            // Thresholds
            float idle_threshold = inputRequiredForIdle;
            float walk_threshold = inputRequiredForWalk;
            float run_threshold = inputRequiredForRun;





            // outer circle
            Vector3 circle_centre = view * (Vector3.right * radius * 2.1f) + centre;
            // The raw stick is drawn in a separate circle offset to the side of the main one.
            DebugManager.DrawCircle(view_normal, circle_centre, radius, 16, Color.white);
            if (input != Vector3.zero)
            {
                // raw input
                Vector3 raw_vector_input = view * Vector3.up * inputState.primaryY * radius;
                raw_vector_input += view * Vector3.right * inputState.primaryX * radius;

                DebugManager.DrawArrow(circle_centre, raw_vector_input + circle_centre,
                        Color.green);
            }
            else
            {
                DebugManager.DrawCircle(view_normal, circle_centre, radius * 0.1f, 8, Color.black);
            }

            if (input != Vector3.zero)
            {
                // input in world space
                Vector3 world_space = inverse_view * input;

                // world space rotate to joy pitch
                Vector3 world_yawed_to_pathfollow =
                    view * normalised_view_rotated * world_space;
                DebugManager.DrawArrow(centre, world_yawed_to_pathfollow * radius + centre,
                        Color.red);

                // do not use joy.magnitude as deadzone is ovalised
                if (is2d)
                {
                    // In 2D the deadzone is not round, so the magnitude comes from the path
                    // tangent decomposition rather than the stick length.
                    inputState.GetPathInputTangent(pathYaw, out input_yaw_tangent, out input_pitch_tangent, out input_joy_magnitude, out var input_pitch_amount);
                    input_joy_magnitude = Mathf.Abs(input_joy_magnitude);
                }
                else
                {
                    input_joy_magnitude = Mathf.Abs(input.magnitude);
                }

            }

            if (is2d)
            {
                // Scales the rings the same way as the live 2D thresholds, so the drawing matches
                // what gameplay uses.
                Get2dInputThresholdScale(inputState, pathYaw, ref idle_threshold, ref walk_threshold, ref run_threshold);
            }

            DebugManager.DrawCircle(view_normal, centre, radius, 16,
                Color.grey);
            DebugManager.DrawCircle(view_normal, centre, radius * idle_threshold, 8,
                input_joy_magnitude > idle_threshold ? Color.red : Color.yellow);
            DebugManager.DrawCircle(view_normal, centre, radius * walk_threshold, 16,
                input_joy_magnitude >= walk_threshold ? Color.red : Color.green);
            DebugManager.DrawCircle(view_normal, centre, radius * run_threshold, 16,
                input_joy_magnitude >= run_threshold ? Color.red : Color.blue);

            if (is2d)
            {
                Quaternion path_yaw_quat = Quaternion.AngleAxis(pathYaw, Vector3.up);
                Quaternion inverse_path_yaw_quat = Quaternion.AngleAxis(-pathYaw, Vector3.up);

                Vector3 path_follow_vector = path_yaw_quat * Vector3.forward * radius * 1.2f;
                path_follow_vector = inverse_view * path_follow_vector;

                Vector3 path_offset_vector = inverse_view * path_yaw_quat * Vector3.right * radius * 0.1f;

                start = view * normalised_view_rotated * (path_follow_vector - path_offset_vector);
                end = view * normalised_view_rotated * (-path_follow_vector - path_offset_vector);
                DebugManager.DrawLine(centre + start, centre + end, Color.magenta, false);

                start = view * normalised_view_rotated * (path_follow_vector + path_offset_vector);
                end = view * normalised_view_rotated * (-path_follow_vector + path_offset_vector);
                DebugManager.DrawLine(centre + start, centre + end, Color.magenta, false);

                Vector3 user_vector = inverse_path_yaw_quat * input;
                Vector3 x_tangent = path_yaw_quat * new Vector3(user_vector.x, 0f, 0f);
                Vector3 y_tangent = path_yaw_quat * new Vector3(0f, 0f, user_vector.z);

                path_follow_vector = view * normalised_view_rotated * (inverse_view * x_tangent) * radius;
                path_follow_vector = view * normalised_view_rotated * (inverse_view * y_tangent) * radius;

                path_follow_vector = view * normalised_view_rotated * (inverse_view * input_yaw_tangent) * radius;
                DebugManager.DrawArrow(centre, centre + path_follow_vector, Color.yellow);
                path_follow_vector = view * normalised_view_rotated * (inverse_view * input_pitch_tangent) * radius;
                DebugManager.DrawArrow(centre, centre + path_follow_vector, Color.cyan);
            }
        }
        /// <summary>
        /// Rebuilt every OnUpdate by GetZoneRestrictions from the "restrict_player_path" shapes.
        /// </summary>
        public struct Restrictions
        {
            public bool isRestrictedToPathZone;
            public ShapePrimitive pathLockingShape;

            public void Reset()
            {
                isRestrictedToPathZone = false;
                pathLockingShape = null;
            }
        }

        /// <summary>
        /// Also turns input with the camera direction back on each frame before checking the path
        /// restriction zone.
        /// </summary>
        public void GetZoneRestrictions()
        {
            allowInputWithCameraDirection = true;

            currentRestrictions.Reset();

            ShapePrimitive containingShape = null;
            if (ShapeManager.IsInside("restrict_player_path", OwnerPositionTracker.position, out containingShape))
            {
                currentRestrictions.isRestrictedToPathZone = true;
                currentRestrictions.pathLockingShape = containingShape;
            }
        }

        /// <summary>
        /// Inside a speed override zone, both user multipliers follow the zone's value with an
        /// almost instant transition. On leaving, they go to 1 or to the zone's exit value over 0.1
        /// seconds, and the zone is then forgotten.
        /// </summary>
        public void GetZoneSpeedRestrictions()
        {
            ShapePrimitive containingShape;
            if (ShapeManager.IsInside("speed_override_zone", OwnerPositionTracker.position, out containingShape))
            {
                if (activeSpeedOverrideZone == null)
                {
                    // The zone is looked up once on entry and kept while inside, even if the
                    // containing shape changes.
                    activeSpeedOverrideZone = containingShape.ownedByZone.GetComponent<SpeedOverrideZone>();
                }
                if (activeSpeedOverrideZone && activeSpeedOverrideZone.enabled)
                {
                    float speedMultiplier;
                    activeSpeedOverrideZone.GetZoneSpeedOverride(OwnerPositionTracker, out speedMultiplier);

                    userdefRunSpeedMultiplier = speedMultiplier;
                    userdefWalkSpeedMultiplier = speedMultiplier;
                    userdefTransitionTime = 0.01f;
                }


            }
            else
            {
                // transition out if need be
                if (activeSpeedOverrideZone)
                {
                    float speedMultiplier;

                    if (activeSpeedOverrideZone.resetSpeedWhenLeavingZone)
                    {
                        speedMultiplier = 1.0f;
                    }
                    else
                    {
                        activeSpeedOverrideZone.GetExitZoneSpeedOverride(OwnerPositionTracker, out speedMultiplier);
                    }

                    userdefRunSpeedMultiplier = speedMultiplier;
                    userdefWalkSpeedMultiplier = speedMultiplier;
                    userdefTransitionTime = 0.1f;
                }
                activeSpeedOverrideZone = null;
            }
        }

        /// <summary>
        /// Each smoothed multiplier moves toward its user value with SmoothDamp and stops once
        /// equal, which also zeroes its velocity. The transition time counts down by
        /// Time.deltaTime, so later frames of a transition move faster.
        /// </summary>
        public void UpdatePlayerControlSpeedMultipliers()
        {
            if (userdefWalkSpeedMultiplier != currentWalkSpeedMultiplier)
            {
                currentWalkSpeedMultiplier = Mathf.SmoothDamp(currentWalkSpeedMultiplier, userdefWalkSpeedMultiplier, ref currentUserDefWalkSpeedVelocity, userdefTransitionTime);
            }
            else
            {
                currentUserDefWalkSpeedVelocity = 0.0f;
            }
            if (userdefRunSpeedMultiplier != currentRunSpeedMultiplier)
            {
                currentRunSpeedMultiplier = Mathf.SmoothDamp(currentRunSpeedMultiplier, userdefRunSpeedMultiplier, ref currentUserDefRunSpeedVelocity, userdefTransitionTime);
            }
            else
            {
                currentUserDefRunSpeedVelocity = 0.0f;
            }
            if (userdefTransitionTime > 0.0f)
            {
                userdefTransitionTime = Mathf.Max(0f, userdefTransitionTime - Time.deltaTime);
            }

            // While the charge component is active, the speed cost eases toward 1 without power or
            // toward 1 minus the cost with power, at rates taken from the blend times. A blend
            // time of 0 gives a rate of 100 per second.
            if (chargePower != null && chargePower.isActiveAndEnabled)
            {
                float chargeSpeedCostNormalised = (chargeSpeedCostPercentage * 0.01f);
                float targetSpeedMultiplier = chargePower.currentPower == EntityComponentChargePower.Power.None ? 1.0f : 1.0f - chargeSpeedCostNormalised;
                var onSpeed = animBlendOnTime > 0.0f ? chargeSpeedCostNormalised / animBlendOnTime : 100.0f;
                var offSpeed = animBlendOffTime > 0.0f ? chargeSpeedCostNormalised / animBlendOffTime : 100.0f;
                currentSpeedCostMultiplier = Mathf.MoveTowards(currentSpeedCostMultiplier, targetSpeedMultiplier,
                    (chargePower.currentPower != EntityComponentChargePower.Power.None ? onSpeed : offSpeed) * Time.deltaTime);
                currentSpeedCostMultiplier = Mathf.Clamp01(currentSpeedCostMultiplier);
            }
        }

        /// <summary>
        /// Checks the current state of the given animator layer for the tag.
        /// </summary>
        public bool CheckAnimTag(int layerIndex, string tag)
        {
            return animator.GetCurrentAnimatorStateInfo(layerIndex).IsTag(tag);
        }

        /// <summary>
        /// Captures the current speed and acceleration. UpdateSpeed then scales both linearly to 0
        /// over accelerationKillPeriod.
        /// </summary>
        public void RequestKillSpeedAcceleration()
        {
            bringAccelerationDownToZero = true;
            bringAccelerationDownToZeroTimer = 0f;
            accelerationKillinitialSpeed = currentForwardSpeed;
            accelerationKillinitialAcceleration = currentForwardAcceleration;
        }

        /// <summary>
        /// True when the target speed yaw is 90° or more from facing. For example, facing 0 with a
        /// target of 135 gives true. Never true while swimming.
        /// </summary>
        bool IsFacingAwayFromSpeedDirection()
        {
            // never - when swimming we want bidirectional animation control - its turned off when we get out of water
            if (fluidSwimmer && fluidSwimmer.IsSwimming)
                return false;

            return Mathf.Abs(Mathf.DeltaAngle(CurrentFacingYaw, _targetForwardSpeedYaw)) >= 90;
        }



        /// <summary>
        /// Needs movement and input allowed. With input, it compares the facing with the input yaw.
        /// Without input, during an active pivot it compares the facing with the last pivot input.
        /// The start threshold applies when idle, the end threshold while already pivoting.
        /// </summary>
        bool IsIntendingPivot(float elapsed)
        {
            // Calculate the desired world movement coming from the controller, rotated into camera view space

            if (!IsMovingAroundAllowed() || !IsUserInputAllowed())
                return false;

            PlayerCharacterInputState input = GetHistoricInput(0);
            float world_x = input.cameraFloorAligned3dMovementX;
            float world_z = input.cameraFloorAligned3dMovementZ;

            float world_yaw;
            bool has_input = CalcYaw(world_x, world_z, out world_yaw);
            float delta_yaw_degs = 0f;


            if (has_input)
            {
                // Calculate the angular difference from the view of the camera - absolute angle between 0 and 180.
                delta_yaw_degs = Mathf.Abs(Mathf.DeltaAngle(CurrentFacingYaw, world_yaw));
            }
            else
            {
                // With no stick input an active pivot keeps its angle, so releasing the stick does
                // not end the pivot at once.
                if (speedMode == eSpeedIntend.ePivot && IsPivoting())
                {
                    Quaternion rot = Quaternion.FromToRotation(owningTransform.forward,
                       lastPlayerInputDir);

                    delta_yaw_degs = Mathf.Abs(Mathf.DeltaAngle(0f, rot.eulerAngles.y));

                }
            }
            float startPivotThreshold = (IsIn2DMode ? turn180ThresholdAngle : startPivotIntentThesholdAngle);
            if (speedMode == eSpeedIntend.ePivot)
            {
                startPivotThreshold = endPivotIntentThesholdAngle;
            }

            if (delta_yaw_degs >= startPivotThreshold)
            {
                return true;
            }

            return false;
        }

        void UpdateSpeed(float elapsed, out float _targetSpeed, out float _targetSpeedIntent, out bool facingAwayFromSpeedDirection)
        {
            // Both outputs start from the capped target. Restrictions then lower them in order: no
            // movement gives 0, no running gives the walk cap, unwalkable ground gives 0, and a
            // hand-hold pull gives the walk cap.
            _targetSpeed = targetForwardSpeed;
            _targetSpeedIntent = targetForwardSpeed;
            facingAwayFromSpeedDirection = IsFacingAwayFromSpeedDirection();

            if (!IsMovingAroundAllowed() || !IsUserInputAllowed())
            { //Character Movement Restriction Flags
                _targetSpeed = 0.0f; //No movement allowed
                _targetSpeedIntent = _targetSpeed;
            }
            else
            {
                if (!IsRunningAllowed())
                {
                    _targetSpeed = Mathf.Min(_targetSpeed, limitInputWhenWalkingEnforced);
                    _targetSpeedIntent = _targetSpeed;
                }
            }

            // Unwalkable ground ahead stops both speed and intent.
            if (featureDetector && featureDetector.IsUnwalkableGroundAhead())
            {
                _targetSpeed = 0.0f;
                _targetSpeedIntent = 0f;
            }

            if (IsLockedIntoHandHolding && potentialHandHoldPartnerSimpleMover.PullingAtTangentHandHold > 0.0f)
            {
                _targetSpeed = Mathf.Min(_targetSpeed, limitInputWhenWalkingEnforced);
                _targetSpeedIntent = _targetSpeed;
            }


            //Do speed increment
            float speedApproachRate = currentForwardSpeed < _targetSpeed ? locoAcceleration : locoDeceleration;
            // Speed rises at the acceleration rate and falls at the deceleration rate.
            debugLastSpeedLimitUsed = speedLimitInPlace ? speedLimit : 0f;
            // When a 180 is not allowed, facing away negates the target, so speed runs negative
            // and the animation plays in reverse.
            if (facingAwayFromSpeedDirection)
            {
                //current animator cannot play backwards unless it uses a dedicated "backwards" state - reverse the movement
                if ((IsCrawling && !allow180InCrawl) || (IsCrouching && !allow180InCrouch))
                    _targetSpeed = -_targetSpeed;
            }

            currentForwardSpeed = Utils.ApproachPerFrame(currentForwardSpeed, _targetSpeed, speedApproachRate * elapsed);
            // During a pending turn or pivot, a falling intent uses the turning deceleration,
            // while speed itself keeps the normal rate.
            if (IsPendingRootMotionYaw || IsPivoting())
            {
                //We are turning around - we need to use a different deceleration rate so we use this
                //the currentForwardIntent is used to trigger the turning animation
                if (_targetSpeedIntent < currentForwardIntent)
                {
                    speedApproachRate = locoDecelerationWhenTurning;
                }
            }
            currentForwardIntent = Utils.ApproachPerFrame(currentForwardIntent, _targetSpeedIntent, speedApproachRate * elapsed);
            // Follows the raw target with no restrictions, so states can see what the player asked
            // for.
            currentForwardIntentUnrestricted = Utils.ApproachPerFrame(currentForwardIntentUnrestricted, _targetForwardSpeed, currentForwardIntentUnrestrictedRate * elapsed);


            float temp_speed = _targetSpeed;
            // With a period of 0.5, after 0.25 seconds t is 0.5 and speed is half the captured
            // speed. At the end both reach 0 and the kill stops.
            if (bringAccelerationDownToZero)
            {
                bringAccelerationDownToZeroTimer += elapsed;
                if (bringAccelerationDownToZeroTimer > accelerationKillPeriod)
                {
                    bringAccelerationDownToZeroTimer = accelerationKillPeriod;
                    bringAccelerationDownToZero = false;
                }
                float t = 1f - (bringAccelerationDownToZeroTimer / accelerationKillPeriod);
                currentForwardSpeed = accelerationKillinitialSpeed * t;
                currentForwardAcceleration = accelerationKillinitialAcceleration * t;
                dampedSmoothedCurrentForward = 0f;
            }
            else
            {
                // currentForwardAcceleration is the SmoothDamp velocity of the damped speed, so it
                // measures how fast the damped speed is changing, using separate damp times for
                // rising and falling.
                float acceleration_damp_time = dampedSmoothedCurrentForward < temp_speed ? accelerationSmoothDampTimeWhenIncreasing : accelerationSmoothDampTimeWhenDecreasing;
                dampedSmoothedCurrentForward = Mathf.SmoothDamp(dampedSmoothedCurrentForward, temp_speed, ref currentForwardAcceleration, acceleration_damp_time);
            }

            if (currentForwardSpeedLerper)
            {
                currentForwardSpeedLerper.TargetValue = currentForwardSpeed;
            }

            UpdateAccelerationNoise(elapsed);
        }

        /// <summary>
        /// Perlin noise is sampled along a timer that advances only while the speed and
        /// acceleration conditions hold, so the pattern pauses rather than restarts. The result
        /// eases toward 0 otherwise.
        /// </summary>
        void UpdateAccelerationNoise(float elapsed)
        {
            float noiseValue = 0f;
            if (currentForwardSpeed >= accelerationNoiseActiveTwixtSpeeds.x &&
            currentForwardSpeed <= accelerationNoiseActiveTwixtSpeeds.y &&
            Mathf.Abs(currentForwardAcceleration) < accelerationNoiseActiveWhenAcccelerationBelow)
            {
                _accelerationNoiseTimer += elapsed;
                noiseValue = Mathf.PerlinNoise(_accelerationNoiseTimer * accelerationNoiseFrequencyScale, 0) *
                    maximumAccelerationNoise;
            }
            currentAccelerationNoise = Mathf.SmoothDamp(currentAccelerationNoise, noiseValue, ref _accelerationNoiseVelocity,
                accelerationNoiseSmoothDampTime);
        }

        /// <summary>
        /// Resets the block each frame, then sets it when a forward ray from the offset hits within
        /// the aim collision distance.
        /// </summary>
        void UpdateAimCollision(float elapsed)
        {
            aimingBlocked = false;
            if (!aimCollisionEnabled)
                return;

            Vector3 inputYawFacing = owningTransform.forward;
            RaycastHit hitInfo;
            if (Physics.Raycast(new Ray(owningTransform.position + aimCollisionRayOffset, inputYawFacing),
                out hitInfo, aimCollisionDistance, aimCollisionDetectionMask.value))
            {

                if (hitInfo.distance < aimCollisionDistance)
                    aimingBlocked = true;
            }
        }

        /// <summary>
        /// In 2D the path follower supplies the yaw used for pitch, so slope pitch is measured
        /// along the path rather than the facing.
        /// </summary>
        private float GetLegalYaw()
        {
            if (pathFollower && pathFollower.IsFollowingPathOrZoneCentre)
            {
                return pathFollower.GetLegalYaw(CurrentFacingYaw);
            }

            return CurrentFacingYaw;
        }

        /// <summary>
        /// Computes the pitch along the legal yaw from the floor normal and updates the smoothed
        /// animator and IK pitch values. It also records the slope direction and the steepest slope
        /// angle.
        /// </summary>
        private void UpdateFloorPitch(Vector3 normal)
        {
            float yaw = GetLegalYaw();
            FloorPitchAngle = Utils.CalcLocalFloorPitch(yaw, normal);
            float targetSmoothFloorPitchAnim = Utils.RangeToRange(FloorPitchAngle, -90f, 90f, -1f, 1f);
            var animDampTime = IsPendingRootMotionYaw ? 0.01f : groundPitchAnimVariableDampTime;
            smoothedFloorPitchAnim = Mathf.SmoothDamp(smoothedFloorPitchAnim, targetSmoothFloorPitchAnim, ref floorPitchDampingVelocity, animDampTime);

            smoothedFloorPitch = Mathf.SmoothStep(smoothedFloorPitch, FloorPitchAngle * -1, animDampTime);

            if (HelperEditorSettings.DebugShowFloorDetection)
            {
                DebugManager.DrawArrow(OwnerPositionTracker.position, Quaternion.AngleAxis(yaw, Vector3.up) * Quaternion.AngleAxis(FloorPitchAngle, -Vector3.right) * Vector3.forward + OwnerPositionTracker.position, Color.yellow, 0f);
                DebugManager.DrawArrow(OwnerPositionTracker.position, Quaternion.AngleAxis(yaw, Vector3.up) * Quaternion.AngleAxis(smoothedFloorPitchAnim * 90f, -Vector3.right) * Vector3.forward + OwnerPositionTracker.position, Color.green, 0f);
            }


            // The steepest slope is 0 for a flat normal. For example, a normal of (0, 0.707,
            // 0.707) gives 45°.
            FloorMaxAbsolutePitch = 0f;
            if (normal.x != 0f || normal.z != 0f)
            {
                FloorPitchYaw = Utils.CalcAngleXZ(normal);
                FloorMaxAbsolutePitch = Vector3.Angle(Vector3.up, normal);
            }
        }

        public Vector3 floorNormal { get; set; } = Vector3.up;
        public float FloorPitchAngle { get; private set; }
        private float FloorMaxAbsolutePitch { get; set; }
        public float FloorPitchYaw { get; private set; }
        public float dampedDistanceFromFloor { get; set; }

        /// <summary>
        /// The raycast loop supplies the floor normal. The distance and floor height are then
        /// replaced by DistanceAboveGround before the pitch and damped distance update.
        /// </summary>
        void FindFloor(float elapsed, out float floorY)
        {
            float hit_distance = maxFloorSearchDistance;
            floorY = OwnerPositionTracker.position.y - maxFloorSearchDistance;
            floorNormal = Vector3.up;
            // With falling disabled or on a ladder the floor is taken as the owner's own height,
            // and no rays are cast.
            if (!fallingEnabled || CurrentHighLevelAction == eHighLevelAction.ClimbingLadder)
            {
                hit_distance = 0f;//We are deliberately still anim wise, so zero the distance out
                floorY = OwnerPositionTracker.position.y;
            }
            else
            {
                float search_range = maxFloorSearchDistance;
                float search_offset = 0.5f;
                bool debugDrawFloorRays = HelperEditorSettings.DebugShowFloorDetection;
                int hit_count = 0;

                float dist;
                float lowest = search_range;
                Vector3 normal = Vector3.up;
                Vector3 highest = Vector3.up;
                RaycastHit rayHit;
                Vector3 collision_offset = new Vector3(0f, search_offset, 0f);
                List<Vector3> ray_collection = IsCrawling ? groundRayCastOffsetsWhenCrawling : groundRayCastOffsets;
                Vector3 totalNormal = default;

                for (int i = 0; i < ray_collection.Count; i++)
                {
                    bool hit = false;
                    Vector3 rayStart = OwnerPositionTracker.transform.TransformPoint(collision_offset + ray_collection[i]);
                    if (Physics.Raycast(rayStart, Vector3.down, out rayHit, search_range + search_offset, groundCheckLayerMask))
                    {
                        dist = (rayStart.y - rayHit.point.y) - search_offset;
                        // The nearest hit sets the floor height and lowest distance. The separate
                        // highest value keeps the most upward-facing normal, which becomes the
                        // floor normal unless crawling.
                        if (hit_count == 0 || dist < lowest)
                        {
                            lowest = dist;
                            normal = rayHit.normal;
                            floorY = rayHit.point.y;
                        }
                        if (hit_count == 0 || rayHit.normal.y > highest.y)
                        {
                            highest = rayHit.normal;
                        }
                        hit = true;
                        hit_count++;

                        totalNormal += rayHit.normal;

                        if (debugDrawFloorRays)
                        {
                            DebugManager.DrawArrow(rayStart, rayHit.point, Color.red);
                        }
                    }
                    if (debugDrawFloorRays)
                    {
                        Color debug_draw_color = hit ? Color.red : Color.green;
                        if (hit)
                        {
                            Debug.DrawLine(rayStart, rayHit.point, debug_draw_color);
                        }
                        else
                        {
                            Debug.DrawLine(rayStart, Vector3.down * search_range + rayStart, debug_draw_color);
                        }
                    }


                }

                if (hit_count != 0)
                {
                    hit_distance = lowest;
                    floorNormal = highest;
                    if (IsCrawling)
                    {
                        // While crawling the normals of all hits are averaged, smoothing the pitch
                        // across the body length.
                        floorNormal = totalNormal / hit_count;
                    }

                }
            }
            hit_distance = DistanceAboveGround();
            floorY = (OwnerPositionTracker.position.y - hit_distance);
            UpdateFloorPitch(floorNormal);
            // The damped distance rises with the fall damp time and drops with the land damp time.
            dampedDistanceFromFloor =
                Mathf.SmoothDamp(dampedDistanceFromFloor,
                    hit_distance,
                    ref _distanceFromFloorDampVelocity,
                    hit_distance > dampedDistanceFromFloor ?
                        distanceFromFloorDampTimeFall :
                        distanceFromFloorDampTimeLand);
        }

        /// <summary>
        /// Returns the height above ground from a downward sphere cast, or maxFloorSearchDistance
        /// when nothing is hit. Returns 0 when the sphere at the feet already overlaps collision
        /// geometry.
        /// </summary>
        public float DistanceAboveGround()
        {
            float hit_distance = maxFloorSearchDistance;

            float search_radius = defaultSphereCastRadius;
            float search_offset = 0.1f;

            Vector3 floorCheckSphereStart = OwnerPositionTracker.position + Vector3.up * (Physics.defaultContactOffset + search_radius);

            // The cast radius and start follow the character controller if one is used, otherwise
            // the first capsule with a rigidbody, otherwise the default radius.
            if (owningEntity.IsUsingCharacterControllerComponent)
            {
                search_radius = OwningCharacterController.radius;
                floorCheckSphereStart = OwnerPositionTracker.position + OwningCharacterController.center + Vector3.up * (-OwningCharacterController.center.y + search_radius + search_offset);
            }
            else if (owningRigidbody)
            {
                foreach (CapsuleCollider capsule in capsuleColliders)
                {
                    if (capsule.attachedRigidbody)
                    {
                        search_radius = capsule.radius;
                        floorCheckSphereStart = OwnerPositionTracker.position + Vector3.up * (search_radius + search_offset);
                        break;
                    }
                }
            }

            Vector3 wallCheckSpherePosition = OwnerPositionTracker.position + new Vector3(0f, search_radius, 0f);
            // An overlap at the feet is treated as standing on the ground, so the cast is skipped.
            if (Physics.CheckSphere(wallCheckSpherePosition, search_radius, collisionCheckLayerMask, QueryTriggerInteraction.Ignore))
            {
                hit_distance = 0f;
                if (HelperEditorSettings.DebugShowFloorDetection)
                {
                    DebugManager.DrawCircle(OwnerPositionTracker.right, wallCheckSpherePosition, search_radius, 12, Color.red, 0f);
                }
            }
            else
            {
                RaycastHit hitInfo;
                if (Physics.SphereCast(floorCheckSphereStart, search_radius, Vector3.down, out hitInfo, maxFloorSearchDistance, groundCheckLayerMask, QueryTriggerInteraction.Ignore))
                {
                    // Distance is measured from the owner's pivot down to the hit point, not from
                    // the sphere start.
                    hit_distance = (OwnerPositionTracker.position.y - hitInfo.point.y);
                    if (HelperEditorSettings.DebugShowFloorDetection)
                    {
                        DebugManager.DrawSphereCast(floorCheckSphereStart, Vector3.down, search_radius, maxFloorSearchDistance, Color.red, hitInfo.point, true);
                    }
                }
            }
            return hit_distance;
        }
        /// <summary>
        /// Crawl-only zones give 1 and crouch-only zones give the crouch maximum. Allow zones use
        /// the headroom: between crawl and crouch height inside a crawl zone gives 1, and between
        /// crouch and standing height gives a crouch blend. Anything else gives 0.
        /// </summary>
        public float GetWantedCrouchCrawlState()
        {
            float result = 0.0f;
            if (ShapeManager.IsInside("crawl_only_zone", OwnerPositionTracker.position))
            {
                result = 1f;
            }
            else
                if (ShapeManager.IsInside("crouch_only_zone", OwnerPositionTracker.position))
            {
                result = crouchAnimVariableMax;
            }
            else
                if (ShapeManager.IsInside("allow_player_crouch", OwnerPositionTracker.position) || ShapeManager.IsInside("allow_player_crawl", OwnerPositionTracker.position))
            {
                float maxHeight = GetHeightOfBlocker();

                bool restricted_to_crawl = ShapeManager.IsInside("allow_player_crawl", OwnerPositionTracker.position);
                bool stand_or_crouch = CurrentHighLevelAction == eHighLevelAction.OnFoot ||
                    CurrentHighLevelAction == eHighLevelAction.Crouching ||
                    CurrentHighLevelAction == eHighLevelAction.Crawling;
                if (restricted_to_crawl && maxHeight < crouchCapsuleHeight && maxHeight >= crawlingCapsuleHeight)
                {
                    result = 1f;
                }
                else if (stand_or_crouch && maxHeight >= crouchCapsuleHeight && maxHeight < standingCapsuleHeight)
                {
                    if (maxHeight < crouchCapsuleHeight)
                        maxHeight = crouchCapsuleHeight;
                    // The crouch amount is mapped from headroom between crouch and standing height
                    // onto the crouch maximum down to 0, so lower ceilings give deeper crouches.
                    result = Utils.RangeToRange(maxHeight, crouchCapsuleHeight, standingCapsuleHeight, crouchAnimVariableMax, 0);
                }
            }


            return result;

        }

        /// <summary>
        /// For each registered zone it finds the nearest boundary at the owner's height. It stops,
        /// slows or frees the user multipliers depending on side and distance. Crossing a
        /// restricted boundary snaps the owner back and zeroes both multipliers.
        /// </summary>
        void ApplyZoneMovementRestrictions()
        {
            if (ActiveZoneMovementRestrictions.Count == 0)
                return;

            for (int i = 0; i < ActiveZoneMovementRestrictions.Count; i++)
            {
                RestrictMovementToZone zone = ActiveZoneMovementRestrictions[i];

                // The closest point keeps the owner's height so that the snap-back never changes
                // elevation.
                Vector3 closestPoint = zone.Shape.GetClosestPoint(OwnerPositionTracker.position);
                closestPoint.y = OwnerPositionTracker.position.y;

                Vector3 boundaryDirection = Vector3.zero;
                Vector3 boundaryPosition = Vector3.zero;
                float boundaryDistance = 0f;
                ShapeCuboid.CUBOID_BOUNDRY boundary = zone.Shape.GetClosestBoundry(closestPoint, ref boundaryPosition, ref boundaryDirection, ref boundaryDistance, false);
                bool isRestrictedBoundary = (boundary & zone.Boundries) != 0;

                // crossing a restricted boundary snaps us back onto it and stops us
                bool crossedBoundary = zone.Shape.IsInside(OwnerPositionTracker.position, false, true) != zone.Shape.IsInside(previousPosition, false, true);
                // A crossing is detected from the inside test at the current and previous
                // positions.
                if (crossedBoundary && isRestrictedBoundary)
                {
                    OwnerPositionTracker.position = closestPoint;
                    userdefRunSpeedMultiplier = 0f;
                    userdefWalkSpeedMultiplier = 0f;
                }

                // Only boundaries whose direction points along the owner's right are acted on. The
                // other side resets both multipliers to 1.
                if (Vector3.Dot(boundaryDirection, OwnerPositionTracker.right) >= 0f)
                {
                    if (isRestrictedBoundary)
                    {
                        // Within the stop distance both multipliers become 0. Within the slow
                        // distance the run multiplier blends toward the walk speed and the walk
                        // multiplier is left unchanged.
                        if (boundaryDistance < zone.m_StopPlayerDistance)
                        {
                            userdefRunSpeedMultiplier = 0f;
                            userdefWalkSpeedMultiplier = 0f;
                        }
                        else if (boundaryDistance < zone.m_SlowPlayerDistance)
                        {
                            // The blended speed is divided by the base run speed to give a run
                            // multiplier. For example walk 1.5, run 4 and half the slow distance
                            // give 2.75 / 4, about 0.69.
                            userdefRunSpeedMultiplier = (_walkTargetSpeed + (_runTargetSpeed - _walkTargetSpeed) * (boundaryDistance / zone.m_SlowPlayerDistance)) / _runTargetSpeed;
                        }
                        else
                        {
                            userdefRunSpeedMultiplier = 1f;
                            userdefWalkSpeedMultiplier = 1f;
                        }
                    }
                }
                else
                {
                    userdefRunSpeedMultiplier = 1f;
                    userdefWalkSpeedMultiplier = 1f;
                }

                // Entering the zone adds one to the path follower's disable counter and leaving
                // removes one, so overlapping zones nest.
                if (zone.m_BreakPlayerOffPath)
                {
                    bool insideNow = zone.Shape.IsInside(OwnerPositionTracker.position, false, true);
                    bool insidePreviously = zone.Shape.IsInside(previousPosition, false, true);
                    if (insideNow && !insidePreviously)
                    {
                        pathFollower.disablePathFollowing += 1;
                    }
                    else if (!insideNow && insidePreviously)
                    {
                        pathFollower.disablePathFollowing--;
                    }
                    else if (_onSpawn && insideNow)
                    {
                        pathFollower.disablePathFollowing += 1;
                    }
                }
            }
        }

        /// <summary>
        /// Duplicates are ignored, so a zone registered twice is processed once.
        /// </summary>
        public void AddZoneMovementRestriction(RestrictMovementToZone zone)
        {
            if (!ActiveZoneMovementRestrictions.Contains(zone))
                ActiveZoneMovementRestrictions.Add(zone);
        }

        public void RemoveZoneMovementRestriction(RestrictMovementToZone zone)
        {
            if (ActiveZoneMovementRestrictions.Contains(zone))
                ActiveZoneMovementRestrictions.Remove(zone);
        }

        /// <summary>
        /// Runs only while entity updates are disabled for debug manipulation. It resets the
        /// animator variables to debug movement and treats the owner as teleported.
        /// </summary>
        public void OnDebugUpdate(float elapsed)
        {
            if (!owningEntity.disableEntityUpdate)
                return;

            StateCharacterBase debugState = stateControllerInstance.CurrentState;
            if (!debugState || !debugState.animatorVars)
                return;

            debugState.animatorVars.ResetForDebugMovement();
            debugState.animatorVars.ApplyToAnimator(animator);
            OnOwnerTeleported(true);
        }

        public void ClearRunningTimer() { currentRunningTimer = 0.0f; }
        /// <summary>
        /// Only changes the flag. FindFloor and UpdateFall read it on the next update.
        /// </summary>
        public void SetFallingEnabled(bool enabled)
        {
            if (fallingEnabled != enabled)
            {
                fallingEnabled = enabled;
            }
        }
        /// <summary>
        /// Clears velocities, speeds, targets and any pending turn, resets the fall state to Ready,
        /// and syncs the nav agent, so the next frames do not treat the jump as movement.
        /// </summary>
        public void OnOwnerTeleported(bool setPreviousPos = true)
        {
            if (setPreviousPos)
                previousPosition = OwnerPositionTracker.position;
            currentHorizontalSpeed = 0f;
            _currentHorizontalSpeedVelocity = 0f;
            currentVerticalSpeed = 0f;
            _currentVerticalSpeedVelocity = 0f;
            currentRunningTimer = 0f;
            currentForwardSpeed = 0;
            currentForwardIntent = 0;
            _targetForwardSpeed = 0;
            _targetForwardSpeedYaw = 0f;
            SetPendingRootMotionYaw(0f);
            ResetFallState();
            DoUpdateNavPostMove();
        }


        /// <summary>
        /// Starts the bounce as a coroutine, which keeps running on later frames until the bounce
        /// period has passed.
        /// </summary>
        void TriggerCrouchBounce(float bounceScale)
        {
            StartCoroutine(BlendFloat(bounceScale));
        }

        /// <summary>
        /// Each frame writes the bounce curve, clamped to 0..1 and scaled, into fall_crouch_amount
        /// on the state current at that frame, until the accumulated time exceeds the bounce
        /// period.
        /// </summary>
        IEnumerator BlendFloat(float bounceScale)
        {
            float journey = 0f;

            while (journey <= fallBouncePeriod)
            {
                journey += Time.deltaTime;
                float normalized_value = Mathf.Clamp01(journey / fallBouncePeriod);
                float newBlendValue = fallBounceCurve.Evaluate(normalized_value);

                currentState.animatorVars.fall_crouch_amount = Mathf.Clamp(newBlendValue, 0f, 1f) * bounceScale;
                yield return null;
            }
        }
        #region FAIL TO LAND



        /// <summary>
        /// These actions keep the character on the floor. UpdateFall snaps them down small gaps,
        /// and the root motion helper follows the floor for them.
        /// </summary>
        bool IsCurrentHighLevelActionRootedToFloor()
        {
            if (
                CurrentHighLevelAction == eHighLevelAction.OnFoot ||
                CurrentHighLevelAction == eHighLevelAction.Crouching ||
                CurrentHighLevelAction == eHighLevelAction.Sidling ||
                CurrentHighLevelAction == eHighLevelAction.Crawling ||
                CurrentHighLevelAction == eHighLevelAction.SlipSlide)
                return true;

            return false;
        }

        /// <summary>
        /// Zeroes the helper's fall timer and speed, records the controller velocity before a fall,
        /// and drops any vertical rigidbody velocity.
        /// </summary>
        void ResetCurrentFallSpeed()
        {
            if (owningEntity.characterControllerHelper != null)
            {
                owningEntity.characterControllerHelper.fallTimer = 0f;
                owningEntity.characterControllerHelper.CurrentFallSpeed = 0f;
                owningEntity.characterControllerHelper.controllerVelocityPreFall = owningEntity.unityCharacterController.velocity;
            }

            if (owningRigidbody)
            {
                owningRigidbody.velocity = new Vector3(owningRigidbody.velocity.x, 0f, owningRigidbody.velocity.z);
            }
        }

        /// <summary>
        /// The character controller helper's value takes precedence. A rigidbody's vertical
        /// velocity is used otherwise, and 0 with neither.
        /// </summary>
        float CurrentFallSpeed
        {
            get
            {
                if (owningEntity.characterControllerHelper != null)
                {
                    return owningEntity.characterControllerHelper.CurrentFallSpeed;
                }
                else if (owningRigidbody)
                {
                    return owningRigidbody.velocity.y;
                }
                return 0f;
            }
        }

        /// <summary>
        /// Used on teleport to return the fall machine to Ready with no fall speed.
        /// </summary>
        void ResetFallState()
        {
            fallingStateTimer = 0f;
            fallingState = eFallingState.Ready;
            ResetCurrentFallSpeed();
        }

        bool PlayerDeathHasBeenTriggered
        {
            get
            {
                if (!AppManagerSomerville.singleton)
                    return false;

                return AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.PlayerDeathHasBeenTriggered;
            }
        }

        /// <summary>
        /// Runs the fall machine when the crouch bounce option is on and always writes
        /// distance_from_ground. Timelines, playable graphs, player death and soak tests hold it in
        /// Ready with fall_timer at 0.
        /// </summary>
        void UpdateFall(float elapsed, StateCharacterBase character_state, float floor_y)
        {
            bool disableFalling = (timelineUser && timelineUser.CharacterControllerFallDisabledByTimeline) || playableGraphActive || PlayerDeathHasBeenTriggered;

            if (AppManager.SoakTestManagerInstance && AppManager.SoakTestManagerInstance.IsSoakTestEnabled)
                disableFalling = true;

            if (disableFalling)
            {
                fallingStateTimer = 0f;
                fallingState = eFallingState.Ready;
                character_state.animatorVars.fall_timer = 0f;
                return;
            }

            float distance_to_floor = OwnerPositionTracker.position.y - floor_y;
            if (useFallCrouchBounce)
            {
                fallingStateTimer += elapsed;
                switch (fallingState)
                {
                    case eFallingState.Ready:
                        {
                            // Fall speed is held at 0 while ready, so gravity starts fresh when a
                            // fall begins.
                            ResetCurrentFallSpeed();



                            // A fall timer left over after the animator has left a falling-tagged
                            // state is cleared.
                            if (character_state.animatorVars.fall_timer > 0f)
                            {
                                if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("falling"))
                                {
                                    character_state.animatorVars.fall_timer = 0f;
                                }
                            }

                            bool rooted_to_floor = IsCurrentHighLevelActionRootedToFloor();
                            // A fall cannot start while the screen is completely faded out.
                            bool fade_to_black = true;
                            if (AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut())
                                fade_to_black = false;

                            // A fall starts on foot with falling enabled when the floor is at
                            // least 0.1 below. The take-off yaw, speed and height are captured for
                            // momentum and landing.
                            if (fade_to_black && fallingEnabled && CurrentHighLevelAction == eHighLevelAction.OnFoot && distance_to_floor >= 0.1f)
                            {
                                fallingHorizontalMomentumYaw = CurrentFacingYaw;
                                fallingHorizontalInitialSpeed = currentHorizontalSpeed;
                                fallingInitialHeight = OwnerPositionTracker.position.y;

                                character_state.animatorVars.initial_distance_from_ground = distance_to_floor;

                                fallingState = eFallingState.FallingToFloor;
                                fallingStateTimer = 0f;

                                if (distance_to_floor > triggerFallingStateAtDistanceToFloor)
                                {
                                    character_state.animatorVars.fall_timer = 0f;
                                    SomervilleUtils.AnimatorResetTrigger(animator, triggerStartFalling);
                                    SomervilleUtils.AnimatorSetTrigger(animator, triggerStartFalling);
                                }

                                rooted_to_floor = false;
                            }

                            // Rooted actions snap down onto the floor across gaps greater than 0
                            // and up to 0.1. For example, a gap of 0.05 moves the owner down 0.05.
                            if (rooted_to_floor && distance_to_floor != 0f && !(Mathf.Abs(distance_to_floor) > 0.1f))
                            {
                                owningEntity.MoveToNewPosition(OwnerPositionTracker.position + new Vector3(0f, -distance_to_floor, 0f), false);
                            }
                            owningEntity.characterControllerHelper.lastHitNormal = Vector3.zero;
                            break;
                        }
                    case eFallingState.FallingToFloor:
                        {
                            // Disabling falling mid-fall returns to Ready at once, without a
                            // landing.
                            if (!fallingEnabled)
                            {
                                fallingState = eFallingState.Ready;
                                break;
                            }

                            character_state.animatorVars.fall_timer = fallingStateTimer;
                            if (ManuallyImplementGravity)
                            {
                                // With manual gravity the helper computes this frame's fall move.
                                Vector3 minimal_move = owningEntity.characterControllerHelper.UpdateGravity(elapsed, floor_y);

                                //we only want to slide down like this if CurrentHighLevelAction is FallingToFloor, otherwise we get unwanted velocity changes.
                                if (OwningCharacterController != null && CurrentHighLevelAction != eHighLevelAction.SlipSlide)
                                {
                                    Vector3 slideOffNormal = owningEntity.characterControllerHelper.lastHitNormal;
                                    slideOffNormal.y = 0f;

                                    // The last hit normal pushes the character sideways off ledges
                                    // it lands on, scaled by fall speed. The push decays at 18
                                    // units per second toward zero.
                                    if (slideOffNormal != Vector3.zero)
                                    {
                                        minimal_move += slideOffNormal.normalized * elapsed * owningEntity.characterControllerHelper.CurrentFallSpeed;
                                        owningEntity.characterControllerHelper.lastHitNormal = Vector3.MoveTowards(owningEntity.characterControllerHelper.lastHitNormal, Vector3.zero, elapsed * 18f);
                                    }
                                }
                                owningEntity.MoveToNewPosition(minimal_move, false);
                            }


                            // Landing happens within 0.1 of the floor. Landing in water or after a
                            // fall of 0.1 seconds or less returns to Ready without any landing
                            // effect.
                            if (distance_to_floor <= 0.1f)
                            {
                                //Fell into a swimming pool so dont play full land animation or whatever
                                if(CurrentHighLevelAction == eHighLevelAction.Swimming)
                                {
                                    fallingState = eFallingState.Ready;
                                    fallingStateTimer = 0f;
                                }
                                else
                                {
                                
                                    if (fallingStateTimer <= 0.1f)
                                    {
                                        //Very short falls do not trigger a landing crouch
                                        fallingState = eFallingState.Ready;
                                        fallingStateTimer = 0f;
                                    }
                                    else
                                    {
                                        timeSpentFalling = fallingStateTimer;
                                        fallImpact = fallTimeToBounceImpactCurve.Evaluate(fallingStateTimer) * fallImpactScale;
                                        fallingStateTimer = 0f;

                                        float falling_height = fallingInitialHeight - OwnerPositionTracker.position.y;
                                        onLandingVerticalSpeed = CurrentFallSpeed;
                                        // play a modulated crouch down/up animation depending on how long we spend navigating the fall

                                        float fall_distance_normalised = triggerFallingStateAtDistanceToFloor > 0f ?
                                            Mathf.Clamp((falling_height + 0.1f) / triggerFallingStateAtDistanceToFloor, 0.2f, 1f) : 1f;

                                        // Bounce strength is the fall height plus 0.1 over the
                                        // trigger distance, clamped to 0.2..1. For example, a
                                        // height of 0.5 with a distance of 2 gives 0.3, and a drop
                                        // of 0 gives 0.2. Landing on a slope hands over to slip
                                        // sliding instead.
                                        if (slipSlide && slipSlide.CheckFallenOntoSlope(falling_height))
                                        {
                                            fallingState = eFallingState.Ready;
                                        }
                                        else
                                        {

                                            // At or above the big landing height the landing
                                            // trigger fires and recovery runs. Smaller falls play
                                            // the crouch bounce and return straight to Ready.
                                            if (falling_height >= heightCausingBigLanding)
                                            {
                                                //we trigger a large recovery animation if we fell far
                                                SomervilleUtils.AnimatorResetTrigger(animator, triggerStartLandedAfterFall);
                                                SomervilleUtils.AnimatorSetTrigger(animator, triggerStartLandedAfterFall);
                                                recoveryFromLandingPeriod = recoveryFromBigLandingPeriod;
                                                fallingState = eFallingState.LandingRecoveryAfterFall;
                                            }
                                            else
                                            {
                                                TriggerCrouchBounce(fall_distance_normalised);
                                                owningEntity.characterControllerHelper.lastHitNormal = Vector3.zero;
                                                fallingState = eFallingState.Ready;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Still airborne: if layer 0 is settled and not in a
                                // falling-tagged state, the falling trigger fires again once the
                                // gap exceeds the trigger distance.
                                if (Mathf.Abs(distance_to_floor) > 0.1f && (!animator.IsInTransition(0)))
                                {
                                    if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("falling"))
                                    {
                                        if (distance_to_floor > triggerFallingStateAtDistanceToFloor)
                                        {
                                            SomervilleUtils.AnimatorResetTrigger(animator, triggerStartFalling);
                                            SomervilleUtils.AnimatorSetTrigger(animator, triggerStartFalling);
                                            character_state.animatorVars.fall_timer = 0f;
                                        }
                                    }
                                }

                                // The initial distance value tracks the largest gap seen during
                                // the fall.
                                if (distance_to_floor > character_state.animatorVars.initial_distance_from_ground)
                                {
                                    character_state.animatorVars.initial_distance_from_ground = distance_to_floor;
                                }
                            }
                            break;
                        }
                    case eFallingState.LandingRecoveryAfterFall:
                        {
                            // Recovery lasts the chosen period, then returns to Ready.
                            if (fallingStateTimer >= recoveryFromLandingPeriod)
                            {
                                fallingStateTimer = 0f;
                                fallingState = eFallingState.Ready;
                            }
                            owningEntity.characterControllerHelper.lastHitNormal = Vector3.zero;

                            break;
                        }
                }
            }
            // Reports the damped floor distance only when the gap exceeds 0.1, and 0 otherwise.
            character_state.animatorVars.distance_from_ground = (distance_to_floor > 0.1f) ? dampedDistanceFromFloor : 0f;
        }

        public bool InLandingRecoveryAfterFall => fallingState == eFallingState.LandingRecoveryAfterFall;
        #endregion //FAIL TO LAND

        #region Input/Debug functions
        public bool characterIsRunningThisFrame { get; set; }

        public bool userEnabledAnimationTriggerDisable { get; set; }
        /// <summary>
        /// Builds a one-line status of the action, speed and active restrictions. It returns false
        /// only before the game and main player are ready.
        /// </summary>
        public virtual bool GetDebug(out string text)
        {
            text = "";

            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return false;

            text += more_debug;
            text += string.Format(" [{0}  speed:{1:0.0}ms]", CurrentHighLevelAction.ToString(), currentHorizontalSpeed);

            PlayerStatus playerStatus = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;

            if (!IsUserInputAllowed())
            {
                text += string.Format(" [NoInputAllowed]");
            }

            if (!IsRunningAllowed())
            {
                text += string.Format(" [NoRun]");
            }

            if (IsRestrictedFromStartingBespokeAction())
            {
                text += string.Format(" [NoBespokeActionAllowed]");
            }

            if (externalLocationLockActive)
            {
                text += string.Format(" [ExternalLocationLockActive]");
            }

            if (stateControllerInstance.CurrentState && stateControllerInstance.CurrentState.IsWaitingToAnimSync)
            {
                text += string.Format(" [WAITING_TO_ANIM_SYNC]");

            }
            if (speedLimitInPlace)
            {
                text += string.Format(" [SpdLmt:{0:0.0}]", speedLimit);
            }

            if (currentRunningTimer > 0.0f)
            {
                text += string.Format(" [Run:x{0:0.0}s]", currentRunningTimer);
            }
            if (currentEnergyExpended > 0.0f)
            {
                text += string.Format(" [EnergyUse:{0:0.0}]", currentEnergyExpended);
            }

            if (!string.IsNullOrEmpty(text))
            {
                text = string.Format("SDCB:[{0}]", text);
                return true;
            }
            return true;
        }
        #endregion //Input/Debug Functions

        /// <summary>
        /// A global editor setting can suppress animator bool writes.
        /// </summary>
        public void SetBool(string varName, bool value)
        {
            if (HelperEditorSettings.DisableAnimationVariables)
                return;

            ikManager.owningAnimator.SetBool(varName, value);
        }

        /// <summary>
        /// Adding an id already present or removing one that is absent changes nothing, so each
        /// caller id counts once.
        /// </summary>
        public void Set180Restricted(string id, bool restricting)
        {
            if (restricting == false)
            {
                if (disable180Requests.Contains(id))
                {
                    disable180Requests.Remove(id);
                }
            }
            else
            {
                if (!disable180Requests.Contains(id)) disable180Requests.Add(id);
            }
        }
        /// <summary>
        /// Subtracts the skin width from each end. For example, a height of 1.8 with skin 0.08
        /// gives 1.64, and with the option off the height is unchanged.
        /// </summary>
        float AdjustedSkinCapsuleHeight(float height)
        {
            float skin_width = adjustCapsuleHeightBySkinWidth ? OwningCharacterController.skinWidth : 0f;
            return height - skin_width - skin_width;
        }

        /// <summary>
        /// Chooses which collider parents are active from the action, speed and slope. It then
        /// sizes the character controller capsule for the action and crouch level, checking
        /// headroom before growing it.
        /// </summary>
        void UpdateColliders(float elapsed)
        {
            // reset colliders
            bool enable_running = currentForwardSpeed >= _enableRunningColliderMinSpeed;
            bool enable_crouching = CurrentHighLevelAction == eHighLevelAction.Crouching;
            bool enable_crawling = CurrentHighLevelAction == eHighLevelAction.Crawling;
            bool enable_walking = !enable_crouching && !enable_crawling;
            bool enable_running_board = enable_walking && enable_running;
            // Swimming, ladders and mantling turn off both the walking and crouching colliders.
            if (CurrentHighLevelAction == eHighLevelAction.Swimming || CurrentHighLevelAction == eHighLevelAction.ClimbingLadder || CurrentHighLevelAction == eHighLevelAction.Mantelling)
            {
                enable_walking = false;
                enable_crouching = false;
            }






            if (runningTiltingParent)
            {
                // Tilt the capsule on x for the run animation
                float period = enable_running_board ? _runningTiltPeriodOn : _runningTiltPeriodOff;
                // The tilt moves toward 1 when running and 0 otherwise, taking one period to cross
                // the full range. When a tilt parent exists, the running collider follows the
                // walking collider's state.
                currentRunningTilt = Utils.ApproachPerFrame(currentRunningTilt, enable_running ? 1 : 0, elapsed / period);
                Vector3 locPos = runningTiltingParent.transform.localPosition;
                locPos.z = Mathf.Lerp(0f, runningTiltTargetRotation.localPosition.z, currentRunningTilt);
                runningTiltingParent.transform.localPosition = locPos;
                enable_running_board = enable_walking;
            }
            bool enable_step_slope_board = enable_walking || enable_crouching || enable_crawling;


            // Slip sliding turns off all posture colliders.
            if (CurrentHighLevelAction == eHighLevelAction.SlipSlide)
            {
                enable_crawling = enable_crouching = enable_walking = false;
            }

            Utils.EnsureActive(walkingCollider, enable_walking);
            Utils.EnsureActive(runningCollider, enable_running_board);
            Utils.EnsureActive(crouchingCollider, enable_crouching);
            Utils.EnsureActive(crawlingCollider, enable_crawling);
            if (useSlopeStepCollision && stepSlopeCollider)
            {

                // The step slope collider is swapped for the walkable ground collider during a
                // pending turn, sidling, climb-hang, slip slide, falling, very steep slopes or
                // soft braking.
                bool disable_sloped_floor_while_180 = IsPendingRootMotionYaw || CurrentHighLevelAction == eHighLevelAction.Sidling || CurrentHighLevelAction == eHighLevelAction.ClimbHang ||
                    CurrentHighLevelAction == eHighLevelAction.SlipSlide ||
                  fallingState == eFallingState.FallingToFloor;

                //Turn off the step slope collider if we are about to roll off a very large slope as this collider is super bouncy
                if (FloorMaxAbsolutePitch > disableStepSlopeFloorColliderAtFloorSlopeAbove)
                {
                    disable_sloped_floor_while_180 = true;
                }

                //While we are performing a 180 we shut off the sloped floor collider to avoid jitters from the lip on the collider wreaking havoc with climbing 180 slopes

                if (featureDetector && featureDetector.SoftBrakingIsApplied == true)
                {
                    disable_sloped_floor_while_180 = true;
                }
                Utils.EnsureActive(stepSlopeCollider, enable_step_slope_board && (!disable_sloped_floor_while_180));
                Utils.EnsureActive(walkableGroundCollider, enable_step_slope_board && disable_sloped_floor_while_180);
            }
            else
            {
                Utils.EnsureActive(stepSlopeCollider, false);
                Utils.EnsureActive(walkableGroundCollider, enable_step_slope_board);
            }


            if (enable_crawling)
            {
                // The crawl collider is pitched to the smoothed floor angle so it lies along the
                // slope.
                crawlingCollider.transform.localRotation = Quaternion.Euler(smoothedFloorPitch, 0f, 0f);
            }

            // account for current crouch / stand up level
            if (owningEntity.IsUsingCharacterControllerComponent)
            {
                // The controller is disabled for timeline control, the one-frame disable request,
                // or an active playable graph.
                if ((timelineUser && timelineUser.CharacterControllerDisabledByTimeline) || characterControllerDisabled || playableGraphActive)
                {
                    OwningCharacterController.enabled = false;
                }
                else
                {
                    // Climbing, mantling and climb-hang disable the controller, except sediment
                    // climbing, which keeps it on without overlap recovery.
                    if (CurrentHighLevelAction == eHighLevelAction.ClimbingLadder || CurrentHighLevelAction == eHighLevelAction.Mantelling || CurrentHighLevelAction == eHighLevelAction.ClimbHang)
                    {
                        OwningCharacterController.enabled = false;
                        if (sedimentClimber && sedimentClimber.IsClimbing)
                        {
                            OwningCharacterController.enabled = true;
                            OwningCharacterController.enableOverlapRecovery = false;
                        }
                    }
                    else
                    {

                        // Starts from the standing capsule, lets an interaction widen the radius,
                        // then the action switch below overrides the size for crouch, sidling,
                        // swimming and crawl.
                        float radius = standingCapsuleRadius;
                        float height = standingCapsuleHeight;
                        float capsuleForwardOffset = standingCapsuleForwardOffset;

                        {
                            //Some interactions require a capsule size of a given radius
                            if (interactionController.CurrentInteractionWantsLargerCollider(out float newcapsuleRadius))
                            {
                                radius = newcapsuleRadius;
                            }


                            switch (CurrentHighLevelAction)
                            {
                                case eHighLevelAction.Crouching:
                                    radius = crouchCapsuleRadius;
                                    height = crouchCapsuleHeight;
                                    capsuleForwardOffset = crouchCapsuleForwardOffset;
                                    break;
                                case eHighLevelAction.Sidling:
                                    radius = sidlingCapsuleRadius;
                                    height = sidlingCapsuleHeight;
                                    capsuleForwardOffset = sidlingCapsuleForwardOffset;
                                    break;
                                case eHighLevelAction.Swimming:
                                    radius = _swimmingCapsuleRadius;
                                    height = _swimmingCapsuleHeight;
                                    capsuleForwardOffset = _swimmingCapsuleForwardOffset;
                                    break;
                                case eHighLevelAction.ClimbingLadder:
                                case eHighLevelAction.SlipSlide:
                                    break;
                                case eHighLevelAction.Crawling:
                                    radius = crawlingCapsuleRadius;
                                    height = crawlingCapsuleHeight;
                                    capsuleForwardOffset = crawlingCapsuleForwardOffset;
                                    break;
                            }
                        }
                        // A partial crouch blends the height and forward offset between standing
                        // and crouch by the crouch amount, minus 0.05 from the height.
                        if (currentCrouch > 0f && currentCrouch <= crouchAnimVariableMax)
                        {
                            height = Utils.RangeToRange(currentCrouch, 0, crouchAnimVariableMax, standingCapsuleHeight, crouchCapsuleHeight) - 0.05f;
                            capsuleForwardOffset = Utils.RangeToRange(currentCrouch, 0, crouchAnimVariableMax, standingCapsuleForwardOffset, crouchCapsuleForwardOffset);
                            Vector3 center = new Vector3(0, height * 0.5f, capsuleForwardOffset);

                            height = AdjustedSkinCapsuleHeight(height);
                        }
                        // The capsule is rebuilt when the controller was disabled or any of
                        // height, radius or forward offset changed.
                        bool setcapsule = false;
                        if (!OwningCharacterController.enabled)
                        {
                            setcapsule = true;
                        }
                        else if (OwningCharacterController.height != height ||
                                 OwningCharacterController.radius != radius ||
                                 OwningCharacterController.center.z != capsuleForwardOffset)
                        {
                            setcapsule = true;
                        }
                        if (setcapsule)
                        {
                            Vector3 center = new Vector3(0, height * 0.5f, capsuleForwardOffset);

                            // An upward sphere cast from the feet shortens the capsule to fit
                            // below any ceiling, with 0.05 to spare.
                            Vector3 hitPoint_start = OwnerPositionTracker.position + new Vector3(0f, 0f, capsuleForwardOffset);
                            if (Physics.SphereCast(hitPoint_start, radius, Vector3.up, out RaycastHit hitInfo, height - radius, collisionCheckLayerMask, QueryTriggerInteraction.Ignore))
                            {
                                float value = (hitInfo.point - hitPoint_start).y - 0.05f;

                                center.y = value * 0.5f;
                                height = AdjustedSkinCapsuleHeight(value);
                            }

                            OwningCharacterController.enabled = true;
                            OwningCharacterController.enableOverlapRecovery = true;
                            if (Physics.CheckCapsule(hitPoint_start + radius * Vector3.up, hitPoint_start + (height - radius) * Vector3.up,
                                    (int)collisionCheckLayerMask, 1))
                            {
                                OwningCharacterController.center = center;
                                OwningCharacterController.height = height;
                                OwningCharacterController.radius = radius;
                            }
                        }
                    }
                }
            }

            // Clears the one-frame disable request after it has been applied.
            characterControllerDisabled = false;

        }
        /// <summary>
        /// True only while a turn is pending and the facing is still more than 10° from the target
        /// yaw.
        /// </summary>
        public bool IsCrankingIn180Direction()
        {
            if (IsPendingRootMotionYaw)
            {
                float target180Angle = userTargetRotation.eulerAngles.y;
                if (Mathf.Abs(Mathf.DeltaAngle(CurrentFacingYaw, target180Angle)) > 10)
                {
                    return true;
                }

                return false;
            }

            return false;
        }
        /// <summary>
        /// Returns a facing yaw that blends between the owner yaw and the hips bone yaw over 0.1
        /// seconds after a root-motion change. It moves toward the hips during a pending turn and
        /// back to the owner otherwise, along the shortest arc. It uses the owner yaw when the hips
        /// yaw is unavailable.
        /// </summary>
        public float GetAnimationFacingYaw()
        {

            float faceYaw = 0f;
            float ownerYaw = owningEntity.PositionTracker.eulerAngles.y;
            float animYaw = 0f;

            if (!ikManager.bipedSkeletonInstance.GetFlatYawRotationFromBone(BipedSkeletonDefinition.eBone.Hips, ref animYaw, postMissingWarning: false)) { return ownerYaw; }

            float blendTime = IsPendingRootMotionYaw == true ? 0.1f : 0.1f;
            float _blendFactor = 1f;
            if (TimeSinceRootMotionYawChange < blendTime)
            {
                _blendFactor = TimeSinceRootMotionYawChange / blendTime;
            }
            if (IsPendingRootMotionYaw)
            {

                if (_blendFactor >= 1)
                {
                    faceYaw = animYaw;
                }
                else
                {
                    //MoveTowardsAngle does not handle wrapping! For example MoveTowardsAngle (350, 10, 5) will move 350 towards 370, rather than 350 towards 10
                    //find the quickest path from owner to anim then multiply this by the blend amount between the two, then this gets added on to our owners current rot
                    float deltaAngle = Mathf.DeltaAngle(ownerYaw, animYaw);

                    faceYaw = ownerYaw + (_blendFactor * deltaAngle);
                }
            }
            else
            {



                if (_blendFactor >= 1)
                {
                    faceYaw = ownerYaw;
                }
                else
                {
                    float deltaAngle = Mathf.DeltaAngle(animYaw, ownerYaw);

                    faceYaw = animYaw + (_blendFactor * deltaAngle);
                }
            }


            return faceYaw;
        }

        /// <summary>
        /// Switches only between NPC and direct control, so it never sets None.
        /// </summary>
        public void SetNPCMode(bool npcMode)
        {
            controlMode = npcMode ? eControlMode.NPCControl : eControlMode.DirectControl;
        }

        /// <summary>
        /// Both target overloads also switch to NPC control before setting the follow target.
        /// </summary>
        public void SetNPCTarget(Vector3 target)
        {
            SetNPCMode(true);

            if (navigationInteractionBehaviours)
            {
                navigationInteractionBehaviours.SetFollowTarget(target);
            }
        }

        public void SetNPCTarget(GameObject target, bool endUpFacingTargetYaw)
        {
            SetNPCMode(true);

            if (navigationInteractionBehaviours)
            {
                navigationInteractionBehaviours.SetFollowTarget(target, endUpFacingTargetYaw);
            }
        }

        /// <summary>
        /// Clears the follow target but leaves the control mode as it is.
        /// </summary>
        public void ClearNPCTarget()
        {
            if (navigationInteractionBehaviours)
            {
                navigationInteractionBehaviours.SetFollowTarget(null, false);
            }
        }

        public bool OnNarrowWalkway { get { return currentNarrowWalkway > 0; } }
        /// <summary>
        /// Steps the walkway weight toward 1 inside a narrow walkway zone and 0 outside. Start and
        /// end triggers fire when the weight leaves or returns to zero, and the balance layer and
        /// animator variable follow it.
        /// </summary>
        public void UpdateNarrowWalkway(float elapsed, StateCharacterBase character_state)
        {
            if (!enableNarrowWalkwayDetection)
                return;

            bool newZone = ShapeManager.IsInside("narrow_walkway_zone", OwnerPositionTracker.position);
            bool InNarrowWalk = currentNarrowWalkway > 0f;
            float rate = elapsed / narrowWalkWayLerpOnOffPeriod;
            currentNarrowWalkway = Utils.ApproachPerFrame(currentNarrowWalkway, newZone ? 1f : 0f, rate);
            bool inNowNarrowWalk = currentNarrowWalkway > 0;
            if (enableNarrowWalkwayDetectionTriggers)
            {
                if (inNowNarrowWalk && !InNarrowWalk)
                {
                    SomervilleUtils.AnimatorResetTrigger(animator, endNarrowWalkwayTrigger);
                    SomervilleUtils.AnimatorSetTrigger(animator, startNarrowWalkwayTrigger);
                }
                else if (!inNowNarrowWalk && InNarrowWalk)
                {
                    SomervilleUtils.AnimatorResetTrigger(animator, startNarrowWalkwayTrigger);
                    SomervilleUtils.AnimatorSetTrigger(animator, endNarrowWalkwayTrigger);
                }
            }
            if (balanceLayerIndex > 0)
            {
                animator.SetLayerWeight(balanceLayerIndex, currentNarrowWalkway);
            }

            character_state.animatorVars.narrow_walkway = currentNarrowWalkway;
        }

        Vector3 m_RestrictYawDir_1;
        Vector3 m_RestrictYawDir_2;

        /// <summary>
        /// Cross-product signs test whether the direction lies between the two limits. Outside
        /// them, the limit with the smaller angle to the direction is returned.
        /// </summary>
        Vector3 RestrictYawBetweenDirectionVectors(Vector3 direction)
        {
            Vector3 finalVal = direction;

            Vector2 dir1 = new Vector2(m_RestrictYawDir_1.x, m_RestrictYawDir_1.z);
            Vector2 val = new Vector2(direction.x, direction.z);
            Vector2 dir2 = new Vector2(m_RestrictYawDir_2.x, m_RestrictYawDir_2.z);

            // If direction is inside the two given values - we return it untouched
            if (!((dir1.y * val.x - dir1.x * val.y) * (dir1.y * dir2.x - dir1.x * dir2.y) >= 0 &&
                (dir2.y * val.x - dir2.x * val.y) * (dir2.y * dir1.x - dir2.x * dir1.y) >= 0))
            {
                // If direction is not inside the given values - we return the values that it is closest to
                if (Vector3.Angle(m_RestrictYawDir_1, direction) < Vector3.Angle(m_RestrictYawDir_2, direction))
                {
                    finalVal = m_RestrictYawDir_1;
                }
                else
                {
                    finalVal = m_RestrictYawDir_2;
                }
            }

            return finalVal;
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        public virtual void OnLateUpdate(float elapsed)
        {
        }
        /// <summary>
        /// The off rate is elapsed over the off period, and either rate falls back to 0.001 when
        /// the on period is not positive.
        /// </summary>
        public void UpdateVegetationLayerWeight(float elapsed)
        {
            if (enableVegetationLayer && vegLayerIndex > 0)
            {
                bool newZone = ShapeManager.IsInside("vegetation_zone", OwnerPositionTracker.position);
                float rate = vegetationLerpOnPeriod > 0.0f ? elapsed / vegetationLerpOnPeriod : 0.001f;
                float offRate = vegetationLerpOnPeriod > 0.0f ? elapsed / vegetationLerpOffPeriod : 0.001f;

                currentVegetationLayerWeight = Utils.ApproachPerFrame(currentVegetationLayerWeight, newZone ? 1f : 0f, newZone ? rate : offRate);

                animator.SetLayerWeight(vegLayerIndex, currentVegetationLayerWeight);
            }
        }

        /// <summary>
        /// The weight ramps up across the blend-in depths, holds at 1, ramps down across the
        /// blend-out depths, and is 0 outside the full range.
        /// </summary>
        public void UpdateWadingLayerWeight()
        {
            float weight = 0.0f;
            float fluidSwimDepth = fluidSwimmer.fluidWadeDepth;
            //Take blend values and weight them 0->1
            if (blendInFromFluidDepth <= fluidSwimDepth && fluidSwimDepth <= blendOutToFluidDepth)
            {
                if (fluidSwimDepth < blendInToFluidDepth && blendInFromFluidDepth < blendInToFluidDepth)
                {
                    weight = (fluidSwimDepth - blendInFromFluidDepth) / (blendInToFluidDepth - blendInFromFluidDepth);
                }
                else if (fluidSwimDepth > blendOutFromFluidDepth && blendOutFromFluidDepth < blendOutToFluidDepth)
                {
                    weight = (blendOutToFluidDepth - fluidSwimDepth) / (blendOutToFluidDepth - blendOutFromFluidDepth);
                }
                else
                {
                    weight = 1.0f;
                }
            }
            animator.SetLayerWeight(wadeLayerIndex, weight);
        }

        /// <summary>
        /// Stores both limits and turns the yaw restriction on.
        /// </summary>
        public void SetRestrictedYawBetweenDirectionVectors(Vector3 dir1, Vector3 dir2, bool mirrorRestrictions = false)
        {
            m_RestrictYawDir_1 = dir1;
            m_RestrictYawDir_2 = dir2;
            SetRestrictYaw(true);
        }

        /// <summary>
        /// Turning the restriction off also zeroes both limit directions.
        /// </summary>
        public void SetRestrictYaw(bool restrictYaw)
        {
            m_RestrictYaw = restrictYaw;
            if (!m_RestrictYaw)
            {
                m_RestrictYawDir_1 = Vector3.zero;
                m_RestrictYawDir_2 = Vector3.zero;
            }
        }
        bool m_RestrictYaw;

        /// <summary>
        /// Debug drawing for the skeleton gizmo, controller input and path direction, done here so
        /// it runs after the animator and post update.
        /// </summary>
        public void OnCameraPreRender()
        {
            // we need to do all debug drawing after the animator updated and post update has captured bind pose
            if (HelperEditorSettings.DebugShowAnimationDebug)
            {
                DebugManager.singleton.gizmoBipedBase.OnDraw(OwnerPositionTracker, 1f, 1f);
            }

            if (HelperEditorSettings.DebugShowControllerInput)
            {

                GlobalPlayerSettings globalPlayerSettings = AppManagerSomerville.singleton.globalPlayerSettings;
                Utils.CalcWorldPositionAndSize(AppManagerSomerville.singleton.inGameCamera, globalPlayerSettings.debugControllerScreenPosition, globalPlayerSettings.debugControllerDisplaySize,
                globalPlayerSettings.debugControllerDisplayDepth, out Vector3 displayCentre, out float displaySize);

                Quaternion view = AppManagerSomerville.singleton.inGameCamera.transform.rotation;
                PlayerCharacterInputState input = IsUserInputAllowed() ? playerCharacterInput.InputState : blankInput;             
                RenderControllerInputDebug(input,view, pathFollower.IsFollowingPathOrZoneCentre,
                    pathFollower.currentPathYaw,
                    displayCentre,
                    displaySize * 0.5f, view * Vector3.forward, new Vector3(input.cameraFloorAligned3dMovementX, 0f, input.cameraFloorAligned3dMovementZ));


            }

            if (HelperEditorSettings.DebugShowPath)
            {
                Vector3 position, yawVector;
                if (pathFollower.DebugOnlyIsOn2DPath(out position, out yawVector))
                {
                    Quaternion pathRotation = Quaternion.FromToRotation(Vector3.forward, yawVector);
                    DebugManager.DrawArrow(position, pathRotation * Vector3.forward + position, Color.blue, 0f);
                }
            }
        }

        /// <summary>
        /// When enabling, both vectors must be supplied, since reading Value from an empty nullable
        /// throws. Disabling keeps the old vectors but stops using them.
        /// </summary>
        public void SetBlockerPath(bool enable, Vector3? pathDir = null, Vector3? pathPerp = null, PathBase.eBlockerPathType pathType = PathBase.eBlockerPathType.Stop)
        {
            if (enable)
            {
                blockerPathRestriction = true;
                blockerPathDir = pathDir.Value;
                blockerPathPerp = pathPerp.Value;
                blockerPathType = pathType;
            }
            else
            {
                blockerPathRestriction = false;
            }
        }

        /// <summary>
        /// Applies only while the character faces into the blocker, when its forward has a positive
        /// component along the negated perpendicular. Root motion is redirected along the path by
        /// the facing's share of the path direction.
        /// </summary>
        void RestrictPlayerToBlockerPath(ref Vector3 rootMotionDeltaPosition)
        {
            if (blockerPathRestriction && Vector3.Dot(OwnerPositionTracker.forward, -blockerPathPerp) > 0)
            {
                PlayerCharacterInputState input = GetHistoricInput(0);
                Vector3 joy = new Vector3(input.cameraFloorAligned3dMovementX, 0f, input.cameraFloorAligned3dMovementZ);
                joy = joy.normalized;

                rootMotionDeltaPosition = (blockerPathDir.normalized * Vector3.Dot(blockerPathDir.normalized, OwnerPositionTracker.forward)) * rootMotionDeltaPosition.magnitude;

                if (blockerPathType == PathBase.eBlockerPathType.Stop)
                {
                    // The minimum vector is the blocker direction turned 20°, and the maximum is
                    // its mirror on the other side, giving a cone of ±20° that stops movement. A
                    // wider ±45° cone built the same way limits speed to walking.
                    Vector3 allowedMinVector = Quaternion.AngleAxis(20f, Vector3.up) * -blockerPathPerp;
                    Vector3 allowedMaxVector = -allowedMinVector - 2f * Vector3.Dot(-allowedMinVector, -blockerPathPerp) * -blockerPathPerp;
                    Vector3 allowedWalkMinVector = Quaternion.AngleAxis(45f, Vector3.up) * -blockerPathPerp;
                    Vector3 allowedWalkMaxVector = -allowedWalkMinVector - 2f * Vector3.Dot(-allowedWalkMinVector, -blockerPathPerp) * -blockerPathPerp;
                    if (MathUtils.VectorInsideDirectionVectorsIgnoreY(allowedMinVector, allowedMaxVector, joy))
                    {
                        rootMotionDeltaPosition = Vector3.zero;
                        SetSpeedLimit(true, 0f);
                    }
                    else if (MathUtils.VectorInsideDirectionVectorsIgnoreY(allowedWalkMinVector, allowedWalkMaxVector, joy))
                    {
                        SetSpeedLimit(true, walkTargetSpeed);
                    }
                }
            }
        }

        /// <summary>
        /// Returns whichever animator reference speed is nearest. For example, walk 1, fastWalk 2
        /// and jog 3 with speed 2.4 gives 2. On a tie the earlier speed in the list wins, because
        /// OrderBy keeps list order for equal keys.
        /// </summary>
        public float GetClosestValidSpeed(float speed)
        {
            List<float> standardSpeeds = new List<float>();
            standardSpeeds.Add(walk);
            standardSpeeds.Add(fastWalk);
            standardSpeeds.Add(jog);
            standardSpeeds.Add(run);
            standardSpeeds.Add(sprint);

            return standardSpeeds.OrderBy(v => Math.Abs(v - speed)).First();
        }
    }
}
