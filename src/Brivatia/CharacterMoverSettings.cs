/*
 * Holds per-character movement tuning as public fields on a MonoBehaviour, so each GameObject can
 * set them in the inspector. A mover receives it through Initialise. CharacterMoverRootMotion
 * reads the yaw-remaining fields and the hand-holding animation flags from it. Values saved on
 * existing components override the defaults written here, so changing a default only affects newly
 * added components.
 */
using Brivatia;
using UnityEngine;

namespace brivatia
{
    public class CharacterMoverSettings : MonoBehaviour
    {
        // Controls should we be turning to face target before moving
        // {e.negative is turn left to face target before moving}

        [Header("Should we turn to face a new direction when it is close by?")]
        public bool checkForTurnOnSpotWhenStartingOff;

        /// <summary>
        /// Defaults to true, unlike the other flags in this block.
        /// </summary>
        public bool enableAdditionalTargetOption = true;

        /// <summary>
        /// Defaults to -1, below any non-negative speed.
        /// </summary>
        public float noTurningBelowThisSpeed = -1.0f;
        /// <summary>
        /// Default checking distance for a turn on spot when starting off; it pairs with the
        /// minimum turn of 45 below.
        /// </summary>
        public float checkForTurnOnSpotWhenStartingDistance = 1.0f;
        public float checkForTurnOnSpotWhenStartingMinimumTurn = 45.0f;

        [Header("Sarah has animation driven 180 and 90's that can be used to turn on spot to any angle")]
        public bool _useAnimTriggerDrivenTurnOnSpots;

        public bool _useAnimTriggerDrivenTurnOnSpotsWhenCarrying;

        [Header("Slide to target when we have target yaw?")]
        public bool _lerpToTargetDuringStationaryTurnToFaceFinalYaw = false;


        /// <summary>
        /// Only meaningful alongside _lerpToTargetDuringStationaryTurnToFaceFinalYaw, which
        /// defaults to false.
        /// </summary>
        public float _lerpToTargetDuringStationaryTurnToFaceFinalYawSpeed = 0.25f;

        [Header("POI")]
        public bool usePOIDuringTurnOnSpot;

        [Space]
        [Header("ShortDistanceMove")]
        public bool SDM_AnimateToAStop;

        // Specifiy a target offset used to direct the eyes for a POI during ShortDistanceMove phases where velocity or time is low
        public Vector3 lookAtEndOffset = new Vector3(0, 1, 2);

        /// <summary>
        /// Stored as a Vector2 pair: by default 2 to 2.5 for distance and 2 to 10 for speed.
        /// </summary>
        public Vector2 SDM_AnimateToAStopTriggerDistanceRange = new Vector2(2, 2.5f);
        public Vector2 SDM_AnimateToAStopTriggerSpeedRange = new Vector2(2, 10);

        [Header("AnimateToAStop Trigger Data")]
        public Vector4 SDM_ATS_TriggerSpeedMinMaxDistanceMinMax_0 = new Vector4(1.4f, 88, 0.5f, 0.8f);
        /// <summary>
        /// Defaults to -1 in all four components, unlike the first set.
        /// </summary>
        public Vector4 SDM_ATS_TriggerSpeedMinMaxDistanceMinMax_1 = new Vector4(-1, -1, -1, -1);

        public float SDMslowToWalkRange = 2;
        public float SDMslowToWalkRangeOnSharpCorner = 2;

        /// <summary>
        /// Two completion distances, 0.1 and 0.25 by default.
        /// </summary>
        public float SDMcompletedDistanceA = 0.1f;
        public float SDMcompletedDistanceB = 0.25f;

        /// <summary>
        /// Defaults to 90 here, while the general turnRate below defaults to 360.
        /// </summary>
        public float _turnOnSpotMaxYawRate = 90;
        public EaseTypes _turnOnSpotCurve = EaseTypes.EaseInOutSine;
        public float _turnOnSpotEaseScale = 1;
        public bool letRootMotionControlTurn;

        public bool disableLookIKWhenTurningOnSpot;

        [Space]
        [Header("Animate To A Stop")]
        public float ATS_Period = 1f;

        public bool ATS_UseLerp = true;
        public float ATS_LerpToFinalTargetAtTime = 0.5f;


        [Header("To prevent orbiting a target point in ShortDistanceMove we clamp the speed to this when we detect it")]
        public float _turnOnSpotSpeed = 0.8f;

        public bool useFasterRunSpeed;

        /// <summary>
        /// Returns its input unchanged, so the animator turn speed equals the desired turn speed.
        /// </summary>
        public float CalcAnimTurnSpeed(float desiredTurnSpeed)
        {
            return desiredTurnSpeed;
        }


        public float turnRate = 360;
        /// <summary>
        /// Default walk and run speeds are 2 and 4. _fasterRunSpeed is a separate value of 5,
        /// alongside the useFasterRunSpeed flag above.
        /// </summary>
        public float _standardWalkSpeed = 2.0f;
        public float _standardRunSpeed = 4.0f;
        public float _fasterRunSpeed = 5.0f;


        public bool turnToFaceDirectionOfTravel = true;


        [Space]
        [Header("Only when MovingToTarget - We don't move if facing more than this much away from target")]
        public float dontMoveWhenFacingAwayAngle = 45.0f;

        [Header("When matching speeds of moving target we apply this to adjust slightly")]
        public float speedMatchMultiplier = 1;

        [Header("Allow this character to speed up slightly when trying to catchup to a moving target")]
        public bool allowMovingTargetCatchUpBoost = false; //< if not set - we meet and match

        [ConditionalHide("allowMovingTargetCatchUpBoost")]
        public float boostedRunSpeed = 5.73f;

        [ConditionalHide("allowMovingTargetCatchUpBoost")]
        public float boostPeriod = 0.2f;


        [Space]
        [Header("Additive turn data etc")]
        public bool setYawRemaining;

        [Space]
        [Header("Define width & length of ray casts used to detect floor")]
        public Vector2 floorDetectionSize = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// CharacterMoverRootMotion multiplies its smoothed yaw remaining by this before sending it
        /// to the animator.
        /// </summary>
        public float yawRemainingScale = 45;
        /// <summary>
        /// Smoothing time for Mathf.SmoothDamp on the remaining yaw. Smaller values follow the raw
        /// yaw more closely.
        /// </summary>
        public float _yawRemaingSmoothPeriod = 0.1f;
        /// <summary>
        /// When set, CharacterMoverRootMotion resets its look-ban timer on each frame the raw
        /// remaining yaw exceeds 5 degrees.
        /// </summary>
        public bool disablePOIWhenYawRemaining = true;


        [Space]
        [Header("Collision Prevention - detect running into things")]
        public bool _CP_ShowDebug;

        /// <summary>
        /// Two detectors set by offset and radius: a brake detector at 1 unit ahead with radius
        /// 0.1, and a slow detector at 2 units ahead with radius 0.35.
        /// </summary>
        public Vector3 _CP_BrakeCollisionDetectorOffset = new Vector3(0, 0, 1);
        public float _CP_BrakeCollisionDetectorRadius = 0.1f;

        public Vector3 _CP_SlowCollisionDetectorOffset = new Vector3(0, 0, 2);
        public float _CP_SlowCollisionDetectorRadius = 0.35f;


        [Space]
        [Header("How we follow paths")]
        public float _pausePathWhenOutOfRangeWalk = 4f;

        public float _pausePathWhenOutOfRangeRun = 4f;

        [Space]
        public bool normaliseCharacterSpeed;

        [Space]
        [Header("Hand Holding")]
        public bool lockToPartnerWhenHandHolding;

        [Header("We need to be within this yaw range to grab hands and become locked to each other?")]
        public float _HH_LockInWhenPartnerWithinSideMaxRange = 45;

        [Space]
        public bool _HH_AllowToSeparate = true;

        /// <summary>
        /// A range of 1.9 to 2.0 by default, used together with a 0.5 separation period.
        /// </summary>
        public Vector2 _HH_SeparationDistanceRange = new Vector2(1.9f, 2.0f);
        public float _HH_SeparationPeriod = 0.5f;

        public float _HH_PartnerLerpPositionPeriod = 0.15f;
        public float _HH_YawLerpPeriod = 0.1f;
        /// <summary>
        /// In hand-holding locked mode, CharacterMoverRootMotion sets run intent only when the
        /// player runs and this is on. The deceleration flag below must be on for a stop to be
        /// requested when the player goes idle while still moving.
        /// </summary>
        public bool __HH_UseAccelerationAnim = true;
        public bool __HH_UseDecelerationAnim;

        /// <summary>
        /// Left values are negative and right values positive, mirrored: a threshold of 5 with an
        /// amount of 45 on each side.
        /// </summary>
        public float _HH_LeanThresholdL = -5;
        public float _HH_LeanAmountL = -45;
        public float _HH_LeanThresholdR = 5;
        public float _HH_LeanAmountR = 45;

        [Header("HH - When turning AC we get closer to player so we have less of a turn arc")]
        public float tightTurnThreshold = -45;

        /// <summary>
        /// The tight-turn offset of 0.3 sits closer in x than the normal 0.5.
        /// </summary>
        public Vector3 idealPositionOffset = new Vector3(0.5f, 0, 0);
        public Vector3 idealPositionOffsetTightTurn = new Vector3(0.3f, 0, 0);

        [Header("HH - Once detected a tight turn - it will last for this long minimum")]
        public float tightTurnPeriod = 0.25f;
    }
}
