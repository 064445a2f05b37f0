/*
 * Runs feature detection from the owner's pose every frame, then drives a small mode state machine
 * that starts mantel, vault, climb-down and hang animations and snaps or lerps the root onto the
 * detected feature. While no mode is active, it also applies soft braking against walls, checks
 * auto-play triggers, places pre-mantel marker objects, pushes the owner at sheer drops and
 * dispatches touchable IK. After that it blends a ledge animator layer weight and the hand IK
 * weights. featureDetectionResults is reset and refilled at the start of each OnUpdate, and every
 * later step and public query reads that frame's data. OnOwnerInitialised must run first, because
 * OnUpdate returns at once while no master player controller is cached.
 */
using SplineMesh;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
	//Sits on the Player - depends on being kept updated by Player Movement Controller?
	public class EntityComponentFeatureDetector : EntityComponent
	{
		/// <summary>
		/// Its DoDetection fills featureDetectionResults each frame. Its _detectMantle and
		/// _detectVaults hold the configured flags, which SetMantelVaultsDetection narrows by zone
		/// into detectMantle and detectVaults.
		/// </summary>
		[Header("WIP adding separation of feature detection and results")]
		public FeatureDetectionParameters featureDetectionParameters;
		/// <summary>
		/// Cached in OnOwnerInitialised. OnUpdate does nothing while this is missing.
		/// </summary>
		private EntityComponentMasterPlayerController playerController;
		private EntityComponentIKManagerBiped ikManager;
		/// <summary>
		/// When present, this owns anchoring: SetAnchorDeprecating forwards to it and
		/// UpdateAnchored is skipped.
		/// </summary>
		private EntityComponentTethered tetheredComponent;

		/// <summary>
		/// Mantelling, ClimbDown, ClimbUpFromHang and DropFromHang fall back to None when their
		/// period runs out. ClimbDownToHang moves on to Hang, which waits for one of
		/// optionsWhenHanging. Any value other than None suspends braking, triggers and ledge
		/// handling.
		/// </summary>
		public enum eMode
		{
			None,
			Mantelling,
			ClimbDown,
			ClimbDownToHang,
			Hang,
			ClimbUpFromHang,
			DropFromHang
		}

		/// <summary>
		/// Tuning and live per-hand weights for the wall-touching hand IK that
		/// ResolveSideObstacleIK drives.
		/// </summary>
		[System.Serializable]
		public class SideObstacleData
		{
			/// <summary>
			/// Per-hand IK weights, ramped toward 1 while that side reports an obstacle and reset
			/// to 0 as soon as it reports none.
			/// </summary>
			[HideInInspector] public float currentIKLeft;
			[HideInInspector] public float currentIKRight;
			/// <summary>
			/// Rewritten each ResolveSideObstacleIK call: true when an engaged hand's override
			/// layer weight passed 0.95 this frame.
			/// </summary>
			public bool eitherHandFullyEngaged;

			public bool enabled = true;

			/// <summary>
			/// Rates per second; each is multiplied by the frame's elapsed time before it is passed
			/// to the approach calls.
			/// </summary>
			public float blendInRate = 4f;
			public float blendOutRate = 4f;
			[Header("Elbow goals for IK")]
			public Vector3 leftFrontElbowGoal = new Vector3(-0.5f, 1f, 0f);
			public Vector3 rightFrontElbowGoal = new Vector3(0.5f, 1f, 0f);
			/// <summary>
			/// Composed after the rotation built from the hit normal, so these twist the hand about
			/// the surface frame.
			/// </summary>
			public Quaternion leftHandRotationNeutral = Quaternion.AngleAxis(-25f, Vector3.up);
			public Quaternion rightHandRotationNeutral = Quaternion.AngleAxis(-165f, Vector3.up);
		}

		/// <summary>
		/// One triggerable animation. TestAutoPlayData checks distance, input and height against it
		/// and, when all pass, starts newMode with a root lerp.
		/// </summary>
		[System.Serializable]
		public class AutoPlayData
		{
			[Header("or is period based on height of feature?")]
			public AnimationCurve animPeriodForHeight;
			[Header("Time required to blend into this anim - must be no root motion in anim till after this period")]
			public float rootLerpPeriod;

			[Header("Set this mode")]
			public eMode newMode;

			/// <summary>
			/// The feature distance must be at or below this value to trigger.
			/// </summary>
			[Header("How close do we need to be to trigger")]
			public float triggerDistanceThreshold = 0.5f;

			[Header("Is an input required?")]
			public InputControllerSomerville.eDigitalInput inputRequired = InputControllerSomerville.eDigitalInput.MovementUp;
			/// <summary>
			/// Copied to currentTrigger when this data starts a mode.
			/// </summary>
			public string animTrigger = "trigger_xxx";
			/// <summary>
			/// Inclusive min (x) and max (y) of feature height that may trigger.
			/// </summary>
			public Vector2 validHeightRange = new Vector2(0.5f, 2f);

			[Header("Does this always take the same time?")]
			public float fixedPeriod = -1f;

			[Header("Where should characters root position be relative to the feature at start of anim")]
			public float idealRootOffset = -0.25f;
		}

		/// <summary>
		/// One way out of Hang mode. When its input tests true, the mode, period and trigger are
		/// replaced by these values.
		/// </summary>
		[System.Serializable]
		public class InputOption
		{
			[Header("Set this mode")]
			public eMode newMode;

			[Header("When we detect this input?")]
			public InputControllerSomerville.eDigitalInput inputRequired = InputControllerSomerville.eDigitalInput.MovementUp;

			[Header("How long the next mode lasts")]
			public float nextModePeriod = 0.5f;

			[Header("Send this trigger")]
			public string animTrigger = "trigger_xxx";
		}

		public AutoPlayData mantellingData;
		public AutoPlayData vaultMantellingData;
		public AutoPlayData mantelFromSwimmingData;
		/// <summary>
		/// Gates both climb-down tests in UpdateLedgeTriggers.
		/// </summary>
		public bool climbDownEnabled;
		public AutoPlayData climbDownData;
		public AutoPlayData climbDownToHangData;
		/// <summary>
		/// Tested in order every Hang frame. The loop does not stop at a match, so if several
		/// inputs pass in one frame, the last matching entry wins.
		/// </summary>
		public List<InputOption> optionsWhenHanging;

		/// <summary>
		/// Set by ResolveSideObstacleIK while either side obstacle entry is not -1.
		/// </summary>
		public bool interactingWithObstacle;
		/// <summary>
		/// Layers hit by the soft-brake sphere casts.
		/// </summary>
		public LayerMask ledgeLayerMask;
		/// <summary>
		/// With no movement input, a sheer drop at or below this distance pushes the owner forward
		/// off the edge.
		/// </summary>
		public float sheerDropPushOffDistance ;

		/// <summary>
		/// Gates the mantel and vault tests in ResolveSoftBrakingAndMantellingTriggers.
		/// </summary>
		public bool mantellingEnabled = true;

		[Space]
		[Header("How fast we lerp edge distance value off")]
		public float ledgeDistanceToZeroLerpRate = 16f;

		[Header("Do we want to push the player back from the edge to keep their feet on solid ground")]
		public bool sheerDropPushBackEnabled = true;
		public float sheerDropPushBackDistance = 0.25f;
		public float sheerDropPushBackRate = 0.5f;

		[Header("Do we want to push the player off the edge if they are past a certain point")]
		public bool sheerDropPushOffEnabled = true;
		public float sheerDropPushOffRate = 1f;

		/// <summary>
		/// Drives the animator float named below. The RangeToRange call maps
		/// maxAlertBlockerDistance to 1 and minAlertBlockerDistance to 0.
		/// </summary>
		[Header("Blocker Detection")] public bool reportBlockerDistance = true;
		public float maxAlertBlockerDistance = 0.4f;
		public float minAlertBlockerDistance = 1.4f;
		public string animatorVariableBlockerDistance = "distance_to_blocker";
		public float minHeightToReportToBlockerDistanceAnimVar = 0.5f;

		[Header("Blockers that we might be able to mantel up")]
		public float reportBlockerHeightUpTo = 4f;
		public float raycastUpDownOffsetFromEdge = 0.05f;

		[Header("Add blocker raycast origins here")]
		public float blockerRaycastDistance = 4f;
		public float blockerSphereRadius = 0.2f;
		public Vector3 blockerRaycast = new Vector3(0f, 1f, 0f);

		[Header("Do we also send a ray cast to check there is room for the character to mantel into?")]
		public bool checkSpaceToMantelInto = true;
		public float spaceToMantelIntoOffsetY = 0.6f;
		public float spaceToMantelIntoSphereRadius = 0.4f;
		public LayerMask blockerLayerMask; // expose ray cast into inspector
		public List<Vector3> blockerDetectors;

		[Header("We use CrouchHeight as threshold to ignore high rays when crouched/crawling")]
		public float crouchHeightThreshold = 1f;

		[Space]
		
		[Header(
			"This apply brakes when a wall or sheer drop etc is detected - and can stop player sliding on walls when softbraking")]
		public bool stopWhenNonWalkableGroundDetected = true;

		[Header(
			"Auto Soft collision prevention - slow player if they walk into collision/to cliff edge")]
		public bool softCollisionBrakeEnabled = true;

		[Header("Soft Collision ray cast details")]
		public Vector3 _softBrakeForwardCastOffset = new Vector3(0f, 0.42f, -0.1f);

		public float __softBrakingSphereCastRadius = 0.1f;
		public float __softBrakeRayCastDistance = 3f;
		[Header("We should not be able to get any closer to a wall than this from the centre")]
		public float softBrakesStopDistance = 0.15f;
		[Header("This is the distance from a wall that we start to slow up")]
		public float softBrakesSlowAtDistance = 1.5f;
		[Header("Do we want to slide the player away from collisions if they get too close, set the lerp rate here")]
		public float softBrakeLerpRate = 0f;
		[Header("Soft brake when angle between intended direction and wall normal (inverted) is less than this (degrees)")]
		[Range(0, 180f)] public float softBrakeBlockerAngle = 20f;
		
		/// <summary>
		/// Reset at the start of each UpdateSoftBraking and shown in GetDebug text.
		/// </summary>
		public bool SoftBrakingIsApplied { get; set; }

		[Space]
		[Header("Restrict player to walk when near features")]
		public float limitToWalkWhenSheerDropCloserThan = 1f;
		public float limitToWalkWhenBlockerCloserThan = 1f;
		
		[Header("When features are not detected these are the default values")]
		public float noSheerDropDistanceValue = 1000f;
		public float noBlockerDistanceValue = 1000f;

		/// <summary>
		/// Returned by the smoothed sheer drop getters while sheerDropSmoothTimer is 0, and the
		/// start of their blend.
		/// </summary>
		public float largestSheerDropToReport = 10f;
		public float sheerDropLerpRate = 4f;

		/// <summary>
		/// A value between 0 and 1 that approaches 1 while a sheer drop is reported and 0
		/// otherwise.
		/// </summary>
		public float sheerDropSmoothTimer { get; set; }
		/// <summary>
		/// Seconds, held between 0 and the blend period. It climbs while ledge conditions hold and
		/// counts down otherwise, driving LedgeLayerWeight.
		/// </summary>
		public float sheerDropBlendTimer { get; set; }
		
		[Header("Anim Ledge/Sheer Drop Awareness Layer")]
		public string layerName = "";
		/// <summary>
		/// Only x is read. It is the lower clamp of the distance fraction, and the detector
		/// look-ahead is the upper clamp.
		/// </summary>
		public Vector2 ledgeDistanceMinMaxRangeForLayer = new Vector2(0.3f, 1f);
		public float layerBlendPeriod = 0.8f;
		/// <summary>
		/// A shorter period is used on frames when the character is running, so the layer fades
		/// faster.
		/// </summary>
		public float layerBlendPeriodWhenRunning = 0.4f;
		public AnimationCurve animCurveForLayerBlendOnWeight;
		public AnimationCurve animCurveForLayerBlendOffWeight;
		/// <summary>
		/// Multiplies the on or off curve output, with the clamped drop-distance fraction from 0 to
		/// 1 as its input.
		/// </summary>
		public AnimationCurve animCurveForLayerDistanceMultiplier;

		[Header("Setting for IK hand placement pre-mantle OR wall blocking")]
		public bool enablePreMantelIK = true;
		public bool enablePreVaultIK = true;

		public bool enablePreMantelPoi = true;

		[Header("Set the distances at which IK hands up get triggered")]
		public float ikMantelTriggerDistanceWhenMoving = 3f;
		/// <summary>
		/// At or below this blocker distance, the IK weight jumps straight to its target with no
		/// lerp.
		/// </summary>
		public float ikMantelTriggerDistanceWhenStationary = 0.5f;

		[Header("When facing a wall we place both hands - as we turn away we only use the closest hand")]
		public float ikMantelUseBothHandsWhenAngleLessThan = 30f;

		[Header("This is the curve of Ik weighting based on distance from wall")]
		public AnimationCurve ikMantelWeightCurve;

		[Header("How fast Ik weight lerp on/off")]
		public float ikMantelOnRate = 2f;

		[Header("Delay the lerp on rate - to smooth out jerky controller waggling")]
		public Vector2 ikMantelLerpDelayPeriod = new Vector2(0.1f, 0.25f);
		[Header("Lerp off is just a simple rate")]
		public float ikMantelOffRate = 2f;

		/// <summary>
		/// Seconds that ikCylinderWanted has stayed true; zeroed the first frame it is false.
		/// </summary>
		private float ikMantelOnTimer;
		/// <summary>
		/// Plus 0.1, used as the IK cylinder's override active range.
		/// </summary>
		private float currentIkMantelTriggerDistance;
		private float currentIkMantelWeight;

		/// <summary>
		/// ikStyleIndex 0 selects the first pair and any other value selects the pair ending in 2.
		/// setRotationsToo needs both first-pair transforms assigned.
		/// </summary>
		public Transform ikMantelLeftHandTargetRotation;
		public Transform ikMantelRightHandTargetRotation;
		public Transform ikMantelLeftHandTargetRotation2;
		public Transform ikMantelRightHandTargetRotation2;

		public SideObstacleData sideObstacleData;
		/// <summary>
		/// 1 except after a swimming mantel, where it is the feature height divided by 1.7 and
		/// scales vertical root motion during the lerp.
		/// </summary>
		private float verticalRootMotionScaleFactor = 1f;

		public eMode currentMode;
		/// <summary>
		/// currentModeTimer counts up by elapsed time and ends the mode once it reaches
		/// currentModePeriod.
		/// </summary>
		private float currentModeTimer = 0f;
		private float currentModePeriod = 0.5f;
		private float currentFeatureYaw;
		/// <summary>
		/// Yaw that faces into the feature (from the reversed normal), applied to the owner as a
		/// mode starts in 3D.
		/// </summary>
		private Quaternion currentFeatureRotation;

		/// <summary>
		/// Set on the first frame in Mantelling. The first later frame outside Mantelling sets
		/// PlayerHasPerformedVaultOrMantelFlag, after which neither flag is revisited.
		/// </summary>
		private bool PlayerHasStartedVaultOrMantelFlag = false;
		private eMode debugLastMode = eMode.None;

		/// <summary>
		/// Root lerp state. Start and end are captured by TestAutoPlayData, and the lerp runs in
		/// OnUpdate while lerpToOrigin is true.
		/// </summary>
		private Vector3 currentLerpEndTarget;
		private Vector3 currentLerpStart;
		private float currentRootLerpPeriod;
		private bool lerpToOrigin = false;
		private float lerpTimer;
		/// <summary>
		/// Set by TestAutoPlayData and consumed at the next OnUpdate, which calls SnapPlayer before
		/// the mode state machine advances.
		/// </summary>
		private bool preparePlayerPosition = false;

		/// <summary>
		/// Only Mantelling restricts rotation; hang and climb modes do not.
		/// </summary>
		public bool IsRotationRestricted()
		{
			if (currentMode == eMode.Mantelling)
				return true;
			return false;
		}

		/// <summary>
		/// True when zone filtering left both mantel and vault detection off. It blocks auto-play
		/// triggers and the pre-mantel IK pose.
		/// </summary>
		private bool In3dNoMantellingMode()
		{
			return (!featureDetectionParameters.detectMantle && !featureDetectionParameters.detectVaults);
		}

		/// <summary>
		/// Each frame the configured flags are copied and then narrowed. A configured true flag
		/// stays true only inside an allow_ shape or a 3d_ zone shape for that action, and a
		/// configured false flag stays false. forcedMantelDirection is -1 unless an override shape
		/// supplies its zone's yaw in degrees.
		/// </summary>
		private void SetMantelVaultsDetection()
		{
			featureDetectionParameters.detectMantle = featureDetectionParameters._detectMantle;
			featureDetectionParameters.detectVaults = featureDetectionParameters._detectVaults;

			featureDetectionParameters.forcedMantelDirection = -1f;
			if (ShapeManager.IsInside("override_mantel_direction", OwnerPositionTracker.position,
				    out ShapePrimitive shapePrimitive))
			{
				featureDetectionParameters.forcedMantelDirection = shapePrimitive.ownedByZone.transform.eulerAngles.y;
			}

			if (featureDetectionParameters._detectMantle)
			{
				if (ShapeManager.IsInside("allow_mantel", OwnerPositionTracker.position) ||
				    ShapeManager.IsInside("3d_mantelling_zone", OwnerPositionTracker.position))
				{
					featureDetectionParameters.detectMantle = true;
				}
				else
				{
					featureDetectionParameters.detectMantle = false;
				}
			}

			if (featureDetectionParameters._detectVaults)
			{
				if (ShapeManager.IsInside("allow_vault", OwnerPositionTracker.position) ||
				    ShapeManager.IsInside("3d_vaulting_zone", OwnerPositionTracker.position))
				{
					featureDetectionParameters.detectVaults = true;
				}
				else
				{
					featureDetectionParameters.detectVaults = false;
				}
			}
		}

		/// <summary>
		/// Clears the accumulated root motion X so the animation's horizontal root motion starts
		/// from zero, and stops the rigid body so physics does not carry the owner. It then
		/// teleports the root or starts the timed lerp from the position captured at trigger time.
		/// </summary>
		private void SnapPlayer()
		{
			if (playerController)
			{
				playerController.stateDrivenCharacter.totalRootMotionX = 0f;
				playerController.stateDrivenCharacter.maxRootX = 0f;
			}

			TryKillRigidBodyVelocity();
			if (currentRootLerpPeriod <= 0f)
			{
				lerpToOrigin = false;
				OwnerPositionTracker.position = currentLerpEndTarget;
			}
			else
			{
				lerpToOrigin = true;
				lerpTimer = 0f;
			}
		}


		/// <summary>
		/// Any of the three may come back missing. OnUpdate checks only playerController, and the
		/// IK paths use ikManager directly.
		/// </summary>
		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);
			playerController = _owner.GetEntityComponent<EntityComponentMasterPlayerController>();
			ikManager = _owner.GetEntityComponent<EntityComponentIKManagerBiped>();
			tetheredComponent = _owner.GetEntityComponent<EntityComponentTethered>();
		}

		/// <summary>
		/// Clears only the local anchor; a tethered component's anchor is left as it is.
		/// </summary>
		public override void OnReset()
		{
			base.OnReset();
			anchorEnabled = false;
		}

		private bool AllowedToTriggerNewMode()
		{
			return playerController.stateDrivenCharacter.AllowedToTriggerNewMode();
		}

		public override void OnUpdate(float elapsed)
		{
			if (!playerController)
				return;

			// Reset first, so every later step and query this frame sees only this frame's
			// detection.
			featureDetectionResults.Reset();

			if (featureDetectionParameters)
			{
				//Process player status etc here if required and use to set parameter values

				SetMantelVaultsDetection();

				bool crouchingOrCrawling = playerController.stateDrivenCharacter.IsCrouchingOrCrawling;
				float ownerSpeed =
					playerController.stateDrivenCharacter
						.currentForwardSpeed;
				// True when current forward speed is above the walk target speed.
				bool ownerWalkingRatherThanRunning =
					playerController.stateDrivenCharacter.walkTargetSpeed < ownerSpeed;
				bool ownerPendingRootMotion = playerController.stateDrivenCharacter.IsPendingRootMotionYaw;
				bool isSwimming = playerController.stateDrivenCharacter.CurrentHighLevelAction ==
				                  StateDrivenCharacterBase.eHighLevelAction.Swimming;

				featureDetectionParameters.DoDetection(OwnerPositionTracker.position, OwnerPositionTracker.rotation,
					crouchingOrCrawling, ownerWalkingRatherThanRunning, ownerSpeed, ownerPendingRootMotion,
					isSwimming
					, ref featureDetectionResults);
			}

			// During a mode's root lerp, the lerp owns horizontal placement. Vertical root motion
			// is re-enabled each frame and may be disabled again below.
			DisableHorizontalRootMotion = lerpToOrigin && currentMode != eMode.None;
			DisableVerticalRootMotion = false;

			// Index 0 is this frame's input.
			PlayerCharacterInputState inputStateThisFrame = playerController.stateDrivenCharacter.GetHistoricInput(0);

			IntendedDirectionValid = inputStateThisFrame.HasMovementInput();
			if (IntendedDirectionValid)
			{
				// IntendedDirectionFlat is the normalised camera-floor-aligned input, and
				// IntendedForward is that vector turned by the camera yaw. With no input, both
				// keep their previous values.
				IntendedDirectionFlat = new Vector3(inputStateThisFrame.cameraFloorAligned3dMovementX, 0f,
					inputStateThisFrame.cameraFloorAligned3dMovementZ);
				IntendedDirectionFlat = IntendedDirectionFlat.normalized;
				Quaternion cameraYaw =
					Quaternion.AngleAxis(AppManagerSomerville.singleton.inGameCamera.transform.eulerAngles.y,
						Vector3.up);
				IntendedForward = cameraYaw * IntendedDirectionFlat;
			}

			// Cleared every frame before UpdateIKComponents reads them.
			ikCylinderWanted = false;
			ikStyleIndex = 0;

			if (preparePlayerPosition)
			{
				preparePlayerPosition = false;
				SnapPlayer();
			}

			// The mode state machine. The timed modes end or chain once the timer reaches the
			// period, and Hang waits for input.
			switch (currentMode)
			{
				case eMode.Mantelling: //no break intended here
				case eMode.ClimbDown:
				case eMode.ClimbUpFromHang:
				case eMode.DropFromHang:
					currentModeTimer += elapsed;
					if (currentModeTimer >= currentModePeriod)
						currentMode = eMode.None;
					break;
				case eMode.ClimbDownToHang:
					currentModeTimer += elapsed;
					if (currentModeTimer >= currentModePeriod)
						currentMode = eMode.Hang;
					break;
				// TestDigitalInput is called with true for each option in turn. A match resets the
				// timer and sets the new period and animator trigger.
				case eMode.Hang:
					//Check for input here:
					for (int i = 0; i < optionsWhenHanging.Count; i++)
					{
						if (AppManagerSomerville.singleton.inputControllerManager.currentInputController
							.TestDigitalInput(optionsWhenHanging[i].inputRequired, true))
						{
							currentMode = optionsWhenHanging[i].newMode;
							currentModeTimer = 0f;
							currentModePeriod = optionsWhenHanging[i].nextModePeriod;
							currentTrigger = optionsWhenHanging[i].animTrigger;
						}
					}

					break;
			}

			// Example: frames in Mantelling, Mantelling, None set the started flag on the first
			// frame and the performed flag on the third.
			if (!PlayerHasPerformedVaultOrMantelFlag)
			{
				if (currentMode == eMode.Mantelling)
				{
					PlayerHasStartedVaultOrMantelFlag = true;
				}
				else if (PlayerHasStartedVaultOrMantelFlag)
				{
					PlayerHasPerformedVaultOrMantelFlag = true;
				}
			}

			// While any mode runs, rigid body velocity is zeroed every frame so only root motion
			// and the lerp move the owner.
			if (currentMode != eMode.None)
			{
				TryKillRigidBodyVelocity();
				if (lerpToOrigin)
				{
					lerpTimer += elapsed;
					// Example: a period of 0.2 with 0.05 s frames gives progress 0.25, 0.5 and
					// 0.75, then 1 on the fourth frame, where the lerp ends.
					float lerpProgress = lerpTimer / currentRootLerpPeriod;
					if (lerpProgress >= 1f)
					{
						lerpProgress = 1f;
						lerpToOrigin = false;
					}
					else if (verticalRootMotionScaleFactor != 1f)
					{
						DisableVerticalRootMotion = true;
					}

					if (verticalRootMotionScaleFactor != 1f)
					{
						Vector3 pos = Vector3.Lerp(currentLerpStart, currentLerpEndTarget, lerpProgress);
						// Horizontal comes from the lerp, while y adds the animator's vertical
						// delta times the factor. For a feature height of 0.85, the factor is 0.5,
						// which halves the climb.
						pos.y = OwnerPositionTracker.position.y + playerController.stateDrivenCharacter.animator.deltaPosition.y * verticalRootMotionScaleFactor;
						OwnerPositionTracker.position = pos;
					}
					else
					{
						OwnerPositionTracker.position =
							Vector3.Lerp(currentLerpStart, currentLerpEndTarget, lerpProgress);
					}
				}
			}

			// Free movement only: braking, triggers, markers, sheer drop push and touch IK run
			// when no mode is active.
			if (currentMode == eMode.None)
			{
				// The local anchor is used only when no tethered component handles anchoring.
				if (tetheredComponent == null)
				{
					UpdateAnchored(elapsed);
				}

				if (AllowedToTriggerNewMode())
				{
					ResolveSoftBrakingAndMantellingTriggers(elapsed);
				}

				UpdatePreMantel(elapsed);

				if (AllowedToTriggerNewMode())
					UpdateLedgeTriggers(elapsed);

				// A positive target is taken immediately. A zero target is approached with a step
				// argument of elapsed times the rate, about 0.27 at 60 fps with the default 16.
				PathAheadSheerDropDepth = PathAheadSheerDropDepthTarget > 0f
					? PathAheadSheerDropDepthTarget
					: Utils.ApproachPerFrame(PathAheadSheerDropDepth, PathAheadSheerDropDepthTarget,
						elapsed * ledgeDistanceToZeroLerpRate);

				//Update timer
				bool sheerDropFlag = (PathAheadSheerDropDistance != noSheerDropDistanceValue);
				sheerDropSmoothTimer = Utils.ApproachPerFrame(sheerDropSmoothTimer, sheerDropFlag ? 1f : 0f,
					elapsed * sheerDropLerpRate);
				// The last real distance is kept, so the layer distance fraction and the smoothed
				// getters still have a value after the drop leaves view.
				if (sheerDropFlag)
					LastValidPathAheadSheerDropDistance = PathAheadSheerDropDistance;

				//check for touch interactions
				UpdateTouchInteractions(elapsed);
			}
			else
			{
				// During a mode, the blocker distance reads as none, and UpdateSmoothedVariables
				// then eases its smoothed copy toward 4.
				PathAheadBlockerDistance = noBlockerDistanceValue;
			}

			//Update animator layer
			float t = 0f;
			float lookAhead = featureDetectionParameters.CurrentLedgeDetectorLookAhead;
			// Example: with range x 0.3 and a look-ahead of 1.3, a distance of 0.8 gives (0.8 -
			// 0.3) / 1.0 = 0.5. Distances past the look-ahead give 1 and those under 0.3 give 0.
			// The look-ahead needs to be larger than x for this division.
			float distanceFraction = (Mathf.Clamp(LastValidPathAheadSheerDropDistance, ledgeDistanceMinMaxRangeForLayer[0], lookAhead) - ledgeDistanceMinMaxRangeForLayer[0]) / (lookAhead - ledgeDistanceMinMaxRangeForLayer[0]);
			float blendPeriod = ((playerController.stateDrivenCharacter.characterIsRunningThisFrame)
					? layerBlendPeriodWhenRunning
					: layerBlendPeriod);
			// The blend counts up only while a new mode may start and a sheer drop with a nonzero
			// depth target was reported this frame.
			if (AllowedToTriggerNewMode() && PathAheadSheerDropDepthTarget != 0f &&
			    PathAheadSheerDropDistance != noSheerDropDistanceValue)
			{
				sheerDropBlendTimer += elapsed;
				if (sheerDropBlendTimer >= blendPeriod)
					sheerDropBlendTimer = blendPeriod;
				t = sheerDropBlendTimer / blendPeriod;
				// Example: 0.4 s into a 0.8 s period gives t = 0.5, so the on curve at 0.5 is
				// multiplied by the distance curve.
				t = animCurveForLayerBlendOnWeight.Evaluate(t) *
				    animCurveForLayerDistanceMultiplier.Evaluate(distanceFraction);
			}
			else
			{
				// Counting down, the off curve is sampled at 1 minus the remaining fraction, so
				// its input runs from 0 to 1 as the layer fades.
				if (sheerDropBlendTimer > 0f)
				{
					sheerDropBlendTimer -= elapsed;
					t = sheerDropBlendTimer / blendPeriod; t = animCurveForLayerBlendOffWeight.Evaluate(1f - t) * animCurveForLayerDistanceMultiplier.Evaluate(distanceFraction);
				}

				if (sheerDropBlendTimer < 0f)
					sheerDropBlendTimer = 0f;
			}

			// Moves at most 0.05 per call whatever the frame time, so going from 0 to 1 takes at
			// least 20 calls.
			LedgeLayerWeight = Mathf.MoveTowards(LedgeLayerWeight, Mathf.Clamp(t, 0f, 1f), 0.05f);

			UpdateIKComponents(elapsed);
			if (sideObstacleData != null && sideObstacleData.enabled)
				ResolveSideObstacleIK(elapsed);

			UpdateSmoothedVariables(elapsed);
		}

		/// <summary>
		/// Without a blocker, the smoothed distance heads to 4 instead of the 1000 sentinel, so
		/// consumers see a bounded value. The step argument is elapsed times 4.
		/// </summary>
		private void UpdateSmoothedVariables(float elapsed)
		{
			float rate = 4f;
			float t = (PathAheadBlockerDistance == noBlockerDistanceValue)
				? 4f
				: PathAheadBlockerDistance;
			PathAheadBlockerDistanceSmoothed =
				Utils.ApproachPerFrame(PathAheadBlockerDistanceSmoothed, t, elapsed * rate);
		}

		/// <summary>
		/// True until a full second has passed since the last interaction ended.
		/// </summary>
		private bool IsInteracting()
		{
			if (playerController.stateDrivenCharacter
				    .interactionController.CurrentNotInteractingTime < 1.0f)
				return true;
			return false;
		}

		/// <summary>
		/// True while falling, while any mode runs, or while a 90 or 180 degree turn is intended.
		/// </summary>
		private bool PlayerIsBusy()
		{
			return (playerController.stateDrivenCharacter.IsFalling ||
			        currentMode != eMode.None ||
			        playerController.stateDrivenCharacter.IsIntendingTurn90Or180());
		}

		/// <summary>
		/// Returns largestSheerDropToReport at timer 0. As the timer rises toward 1, RangeToRange
		/// moves the result toward the last valid drop distance.
		/// </summary>
		public float GetSmoothedSheerDropDistanceValue()
		{
			if (sheerDropSmoothTimer == 0f)
				return largestSheerDropToReport;
			return Utils.RangeToRange(sheerDropSmoothTimer, 0f, 1f, largestSheerDropToReport,
				LastValidPathAheadSheerDropDistance);
		}

		/// <summary>
		/// Computes the same value as GetSmoothedSheerDropDistanceValue from the same timer and
		/// endpoints.
		/// </summary>
		public float GetSmoothedSheerDropWeightValue()
		{
			if (sheerDropSmoothTimer == 0f)
				return largestSheerDropToReport;
			return Utils.RangeToRange(sheerDropSmoothTimer, 0f, 1f, largestSheerDropToReport,
				LastValidPathAheadSheerDropDistance);
		}

		/// <summary>
		/// Both sheer drop values are reset to their no-drop state on every call, and they stay
		/// that way unless valid results report a SheerDrop.
		/// </summary>
		private void UpdateLedgeTriggers(float elapsed)
		{
			PathAheadSheerDropDistance = noSheerDropDistanceValue;
			PathAheadSheerDropDepthTarget = 0f;
			if (!featureDetectionResults.IsValid)
				return;

			if (featureDetectionResults.PathAheadBlockerType != FeatureDetectionResults.eFeatureType.SheerDrop)
				return;

			PathAheadSheerDropDistance = featureDetectionResults.PathAheadBlockerDistance;
			PathAheadSheerDropDepthTarget = featureDetectionResults.PathAheadBlockerHeight;

			//Auto climb down settings
			if (climbDownEnabled)
			{
				Vector3 root = featureDetectionResults.PathAheadBlockerRoot;
				Vector3 normal = featureDetectionResults.PathAheadBlockerNormal;
				TestAutoPlayData(climbDownData, PathAheadSheerDropDistance, PathAheadBlockerHeight, root, normal);
				TestAutoPlayData(climbDownToHangData, PathAheadSheerDropDistance, PathAheadBlockerHeight, root,
					normal);
			}

			if (!sheerDropPushBackEnabled && !sheerDropPushOffEnabled)
				return;

			//Check for movement input?
			if (playerController.stateDrivenCharacter.GetHistoricInput(0).HasMovementInput())
				return;

			// Example with push-off at 0.1 and push-back at 0.25: a distance of 0.05 moves forward
			// at sheerDropPushOffRate, 0.2 moves backward at sheerDropPushBackRate, and 0.3 does
			// nothing.
			if (sheerDropPushOffEnabled && PathAheadSheerDropDistance != noSheerDropDistanceValue &&
			    (PathAheadSheerDropDistance <= sheerDropPushOffDistance))
			{
				OwnerPositionTracker.position +=
					OwnerPositionTracker.forward * (elapsed * sheerDropPushOffRate);
				return;
			}

			if (sheerDropPushBackEnabled && PathAheadSheerDropDistance != noSheerDropDistanceValue &&
			    PathAheadSheerDropDistance < sheerDropPushBackDistance)
			{
				OwnerPositionTracker.position +=
					OwnerPositionTracker.forward * (elapsed * -sheerDropPushBackRate);
			}
		}

		/// <summary>
		/// The rotation maps the axis onto +z and keeps lengths, so the z component is the signed
		/// length of end minus start along the normalised axis.
		/// </summary>
		private float GetDistanceAlongAxis(Vector3 start, Vector3 end, Vector3 axis)
		{
			Vector3 v = end - start;
			v = Quaternion.FromToRotation(axis, Vector3.forward) * v;
			return v.z;
		}

		/// <summary>
		/// Forwards to the tethered component when there is one. Otherwise the local anchor fields
		/// read by UpdateAnchored are stored.
		/// </summary>
		public void SetAnchorDeprecating(bool active, GameObject _anchor, float radius = 0f)
		{
			if (tetheredComponent != null)
			{
				tetheredComponent.SetAnchor(active, _anchor, radius);
				return;
			}
			anchorEnabled = active;
			anchor = _anchor;
			anchorRadius = radius;
		}

		/// <summary>
		/// Starts from the owner's transform, replaces it with the pending root-motion yaw target,
		/// then replaces the forward with IntendedDirectionFlat when input is valid. That flat
		/// direction is not turned by the camera yaw.
		/// </summary>
		private void GetUserDetails(out Vector3 intended_forward, out Quaternion intended_rotation,
			out bool is_crouchingOrCrawling)
		{
			intended_forward = OwnerPositionTracker.forward;
			intended_rotation = OwnerPositionTracker.rotation;

			if (playerController.stateDrivenCharacter.IsPendingRootMotionYaw)
			{
				intended_rotation = playerController.stateDrivenCharacter.userTargetRotation;
				intended_forward = intended_rotation * Vector3.forward;
			}

			if (IntendedDirectionValid)
			{
				intended_forward = IntendedDirectionFlat;
				intended_rotation = playerController.stateDrivenCharacter.userTargetRotation;
			}

			is_crouchingOrCrawling = playerController.stateDrivenCharacter.IsCrouchingOrCrawling;
		}

		protected bool anchorEnabled { get; set; } = false;
		protected float anchorRadius { get; set; } = 0f;
		protected GameObject anchor;

		/// <summary>
		/// At or beyond anchorRadius from the anchor, and facing more than 45 degrees away from it,
		/// the speed limit is set to 0. Squared lengths are compared to avoid a square root.
		/// </summary>
		private void UpdateAnchored(float elapsed)
		{
			if (anchorEnabled && anchor)
			{
				Vector3 v = anchor.transform.position - OwnerPositionTracker.transform.position;
				if (v.sqrMagnitude >= anchorRadius * anchorRadius)
				{
					if (Mathf.Abs(Vector3.SignedAngle(OwnerPositionTracker.transform.forward, v, Vector3.up)) > 45f)
					{
						playerController.stateDrivenCharacter.SetSpeedLimit(true, 0f);
					}
				}
			}
		}

		protected Vector3 IntendedDirectionFlat { get; set; } = Vector3.zero;
		protected Vector3 IntendedForward { get; set; } = Vector3.forward;
		public bool DisableHorizontalRootMotion {get; set;}
		public bool DisableVerticalRootMotion {get; set;}

		/// <summary>
		/// A normalised input's z must exceed 0.7, about 46 degrees from straight ahead or back.
		/// The extra check that |z| exceeds |x| also rules out the narrow band just past 0.7 where
		/// x is slightly larger.
		/// </summary>
		const float inputUpDownThreshold = 0.7f;
		
		/// <summary>
		/// Only on foot, neither crouching nor crawling, and with braking enabled. It finds the
		/// nearest steep hit and, if the owner is heading into it, sets a speed limit from the
		/// distance.
		/// </summary>
		private void UpdateSoftBraking(float elapsed)
		{
			SoftBrakingIsApplied = false;
			GetUserDetails(out Vector3 intended_forward, out Quaternion intended_rotation,
				out bool is_crouchingOrCrawling);

			bool brakingApplied = false;
			if (softCollisionBrakeEnabled && !is_crouchingOrCrawling &&
			    playerController.stateDrivenCharacter.CurrentHighLevelAction ==
			    StateDrivenCharacterBase.eHighLevelAction.OnFoot)
			{
				float distance = float.MaxValue;
				Vector3 minHitNormal = Vector3.forward;
				var minHitPos = Vector3.zero;
				var minClipPosition = Vector3.zero;

				if (CheckForBlockersForSoftBraking(owner.IsIn2dMode(), ref distance, ref minHitPos, ref minHitNormal,
					    ref minClipPosition))
				{
					// -1 means no limit chosen.
					float speedLimit = -1f;
					float walkTargetSpeed = playerController.stateDrivenCharacter
						.walkTargetSpeed;
					// Any computed limit below this is clamped to a full stop.
					float minSpeed = Mathf.Min(
						playerController.stateDrivenCharacter.walkTargetSpeed,
						playerController.stateDrivenCharacter.inputRequiredForIdle);
					float runTargetSpeed = playerController.stateDrivenCharacter
						.runTargetSpeed;

					// Inside the stop distance, the owner may slide at softBrakeLerpRate toward
					// the clip point at its own height. The distance is then clamped so the stop
					// branch below is taken.
					if (distance < softBrakesStopDistance)
					{
						if (softBrakeLerpRate > 0f)
						{
							minClipPosition.y = OwnerPositionTracker.position.y;
							OwnerPositionTracker.position = Vector3.MoveTowards(
								OwnerPositionTracker.position, minClipPosition, elapsed * softBrakeLerpRate);
						}

						distance = softBrakesStopDistance;
					}

					if (Vector3.Dot(minHitNormal, -intended_forward.normalized) >=
					    Mathf.Cos(softBrakeBlockerAngle * Mathf.Deg2Rad))
					{
						// At the stop distance, the limit is walk speed times |dot(right,
						// normal)|. A wall straight ahead gives 0, while a grazing wall with a dot
						// of 0.3 allows 0.3 times walk speed before the minSpeed clamp.
						if (distance < softBrakesStopDistance + 0.01f)
						{
							speedLimit = walkTargetSpeed * Mathf.Abs(Vector3.Dot(OwnerPositionTracker.right,
								minHitNormal));
						}
						else if (distance < softBrakesSlowAtDistance)
						{
							// Example: stop 0.15, slow 1.5, walk 2, run 6 and distance 0.9 give 2
							// + 4 × (0.75 / 1.5) = 4. The divisor is the slow distance, not the
							// span between stop and slow distances.
							speedLimit = walkTargetSpeed + (runTargetSpeed - walkTargetSpeed) * ((distance -
								softBrakesStopDistance) /
								softBrakesSlowAtDistance);
						}

						if (speedLimit != -1f)
						{
							//Clamp to walking speed or 0
							if (speedLimit < minSpeed)
							{
								speedLimit = 0f;
							}

							playerController.stateDrivenCharacter.SetSpeedLimit(true, speedLimit);
							brakingApplied = true;
						}
					}
				}

				SoftBrakingIsApplied = brakingApplied;
			}
		}

		/// <summary>
		/// Invalid results skip braking, the animator float and mantel tests. The animator float
		/// keeps its previous value.
		/// </summary>
		private void ResolveSoftBrakingAndMantellingTriggers(float elapsed)
		{
			if (featureDetectionResults.IsValid == false)
				return;

			UpdateSoftBraking(elapsed);
			if (reportBlockerDistance)
			{
				float blockerDistanceValue = 0f;
				// Nonzero only for blockers at least minHeightToReportToBlockerDistanceAnimVar
				// tall and nearer than minAlertBlockerDistance.
				if (PathAheadBlockerHeight >= minHeightToReportToBlockerDistanceAnimVar &&
				    featureDetectionResults.PathAheadBlockerDistance < minAlertBlockerDistance)
				{
					blockerDistanceValue = Utils.RangeToRange(featureDetectionResults.PathAheadBlockerDistance,
						maxAlertBlockerDistance, minAlertBlockerDistance, 1f, 0f);
				}

				if (HelperEditorSettings.DebugDisableAnimationBlockerDistance == true)
				{
					blockerDistanceValue = 0f;
				}

				playerController.stateDrivenCharacter.ikManager.owningAnimator.SetFloat(
					animatorVariableBlockerDistance,
					(PathAheadBlockerHeight >= minHeightToReportToBlockerDistanceAnimVar) ? blockerDistanceValue : 0f);
			}

			// Swimming mantels use their own data with vertical scaling. Both vault types share
			// vaultMantellingData.
			if (mantellingEnabled)
			{
				bool isSwimming =
					(playerController.stateDrivenCharacter.CurrentHighLevelAction ==
					 StateDrivenCharacterBase.eHighLevelAction.Swimming);
				float distance = featureDetectionResults.PathAheadBlockerDistance;
				float height = featureDetectionResults.PathAheadBlockerHeight;
				Vector3 root = featureDetectionResults.PathAheadBlockerRoot;
				Vector3 normal = featureDetectionResults.PathAheadBlockerNormal;
				switch (featureDetectionResults.PathAheadBlockerType)
				{
					default:
						break;

					case FeatureDetectionResults.eFeatureType.Mantel:
						if (isSwimming)
						{
							TestAutoPlayData(mantelFromSwimmingData, distance, height, root, normal, true);
						}
						else
						{
							TestAutoPlayData(mantellingData, distance, height, root, normal);
						}

						break;

					case FeatureDetectionResults.eFeatureType.Vault:
						TestAutoPlayData(vaultMantellingData, distance, height, root, normal);
						break;

					case FeatureDetectionResults.eFeatureType.VaultWithSheerDrop:
						TestAutoPlayData(vaultMantellingData, distance, height, root, normal);
						break;
				}
			}
		}

		/// <summary>
		/// Places two marker objects for a predicted mantel or vault: a point of interest and an IK
		/// pose. Each is instantiated under the entity parent the first time it is needed, then
		/// shown or hidden by EnsureActive.
		/// </summary>
		private void UpdatePreMantel(float elapsed)
		{
			bool vaultOrMantelAhead = featureDetectionResults.IsVaultOrMantelAhead();
			float blockerDistance = featureDetectionResults.PathAheadBlockerDistance;
			float blockerHeight = featureDetectionResults.PathAheadBlockerHeight;
			GetUserDetails(out Vector3 intended_forward, out Quaternion intended_rotation,
				out bool is_crouchingOrCrawling);

			GlobalPlayerSettings settings = AppManagerSomerville.singleton.globalPlayerSettings;
			if (settings)
			{
				//Point of interest on the predicted mantel spot
				bool showPoi = !PathAheadIsVault && enablePreMantelPoi && vaultOrMantelAhead &&
				               settings.usePreMantelPOI && !is_crouchingOrCrawling &&
				               blockerDistance >= settings.preMantelPOIValidDistanceRange.x &&
				               blockerDistance <= settings.preMantelPOIValidDistanceRange.y &&
				               blockerHeight >= settings.preMantelPOIValidHeightRange.x &&
				               blockerHeight <= settings.preMantelPOIValidHeightRange.y &&
				               currentMode != eMode.Mantelling;
				if (showPoi && premantelPOI == null)
				{
					premantelPOI = Instantiate(settings.preMantelPOIPrefab,
						AppManagerSomerville.singleton.gameStatus.entityManager.EntityParent);
				}

				if (showPoi)
				{
					// Example: owner at the origin facing +z, blocker 2 m ahead and 1.2 m tall
					// give (0, 1.2, 2), before the rotated offset is added.
					Vector3 poiPosition = intended_forward * blockerDistance + OwnerPositionTracker.position;
					poiPosition.y += blockerHeight;
					poiPosition += intended_rotation * settings.preMantelPOIOffset;
					premantelPOI.transform.position = poiPosition;
					premantelPOI.transform.rotation = intended_rotation;
				}

				Utils.EnsureActive(premantelPOI, showPoi);

				//IK pose on the predicted mantel spot
				bool ikPoseBlocked = is_crouchingOrCrawling ||
				                     playerController.stateDrivenCharacter.IsPendingRootMotionYaw ||
				                     In3dNoMantellingMode();
				bool showIKPose = vaultOrMantelAhead && enablePreMantelIK && settings.usePreMantelIKPose &&
				                  !ikPoseBlocked &&
				                  blockerDistance >= settings.preMantelIKPoseValidDistanceRange.x &&
				                  blockerDistance <= settings.preMantelIKPoseValidDistanceRange.y &&
				                  blockerHeight >= settings.preMantelIKPoseValidHeightRange.x &&
				                  blockerHeight <= settings.preMantelIKPoseValidHeightRange.y;
				if (showIKPose && premantelIKPose == null)
				{
					premantelIKPose = Instantiate(settings.preMantelIKPosePrefab,
						AppManagerSomerville.singleton.gameStatus.entityManager.EntityParent);
				}

				if (showIKPose)
				{
					Vector3 posePosition = intended_forward * blockerDistance + OwnerPositionTracker.position;
					posePosition.y += blockerHeight;
					posePosition += intended_rotation * settings.preMantelIKPoseOffset;
					premantelIKPose.transform.position = posePosition;
					premantelIKPose.transform.rotation = intended_rotation;
				}

				Utils.EnsureActive(premantelIKPose, showIKPose);
			}
		}

		/// <summary>
		/// Set when a mode starts, to the animator trigger of the data or option that started it.
		/// </summary>
		public string currentTrigger { get; set; }

		/// <summary>
		/// Created on first use as a child of this object. Its name gets a counter suffix each time
		/// it turns on, starting at 1001.
		/// </summary>
		private IKTouchableCylinder iKTouchableCylinderInstance;
		private bool ikCylinderWanted = false;
		private int ikStyleIndex;
		/// <summary>
		/// The cylinder's start and end offsets, copied to it while hands are engaged.
		/// </summary>
		private Vector3[] ikCylinderEnds = new Vector3[2];
		private int IKNameIndex = 1000;

		private Quaternion ikLeftHandTargetRotation;
		private Quaternion ikRightHandTargetRotation;

		private GameObject premantelPOI;
		private GameObject premantelIKPose;
		/// <summary>
		/// PathAheadBlockerDistance is the value the IK weight is sampled from, and it is set to
		/// the none sentinel while a mode runs.
		/// </summary>
		public float PathAheadBlockerDistance { get; protected set;  }
		public float PathAheadBlockerHeight { get; protected set;  } = 0f;
		public float PathAheadBlockerDistanceSmoothed { get; protected set;  }
		/// <summary>
		/// Rests at 1.5 and eases to 0.25 while a side obstacle is touched with forward intent.
		/// </summary>
		public float ObstacleDistanceSmoothed { get; protected set;  } = 1.5f;
		/// <summary>
		/// Eased in ResolveSideObstacleIK only while that arm's override layer weight is above 0.
		/// </summary>
		public float ObstacleLeftSide { get; protected set;  } = 0f;
		public float ObstacleRightSide { get; protected set;  } = 0f;
		public float ObstacleLeftLow { get; protected set;  } = 0f;
		public float ObstacleRightLow { get; protected set;  } = 0f;

		public float PathAheadBlockerAOI { get; protected set;  } = 0f; // angle in degrees difference between player forward and blocker normal
		/// <summary>
		/// While mantelling, this returns the height captured when the mantel started, so it stays
		/// fixed even as detection changes.
		/// </summary>
		public float CurrentObstacleHeight
		{
			get
			{
				if (currentMode == eMode.Mantelling)
					return lastMantelHeightUsed;
				return PathAheadBlockerHeight;
			}
		}

		public bool PathAheadIsVault { get; protected set;  } = false;
		public float PathAheadSheerDropDistance { get; protected set;  } = 0f;
		public float PathAheadSheerDropDepth { get; protected set;  } = 0f;
		public float PathAheadSheerDropDepthTarget { get; protected set; } = 0f;
		/// <summary>
		/// Updated only on frames that report a sheer drop.
		/// </summary>
		public float LastValidPathAheadSheerDropDistance { get; protected set;  } = 0f;
		public float CurrentSideObstacleLeft { get; protected set;  } = 0f;
		public float CurrentSideObstacleRight { get; protected set;  } = 0f;

		public float LedgeLayerWeight { get; protected set;  } = 0f;
		public string LedgeLayerName { get; protected set; }
		/// <summary>
		/// Becomes true after the first Mantelling mode ends (see
		/// PlayerHasStartedVaultOrMantelFlag).
		/// </summary>
		public bool PlayerHasPerformedVaultOrMantelFlag { get; set; }

		/// <summary>
		/// Style 0 uses the first pair of transforms and any other style the second. The local
		/// rotation is later composed with the owner rotation.
		/// </summary>
		private Quaternion LocalHandRotation(bool rightHand)
		{
			if (rightHand == true)
				return (ikStyleIndex == 0)
					? ikMantelRightHandTargetRotation.localRotation
					: ikMantelRightHandTargetRotation2.localRotation;
			return (ikStyleIndex == 0)
				? ikMantelLeftHandTargetRotation.localRotation
				: ikMantelLeftHandTargetRotation2.localRotation;
		}

		/// <summary>
		/// Drives the hand IK cylinder weight from blocker distance, with a delayed ramp on and a
		/// plain rate off. It also picks which hands are enabled and their rotations.
		/// </summary>
		private void UpdateIKComponents(float elapsed)
		{
			// This exits for a vault when enablePreVaultIK is off, or for any other feature when
			// enablePreMantelIK is off. The debug switch also forces an exit.
			if (
				((enablePreMantelIK == false || PathAheadIsVault == true) &&
				 (enablePreVaultIK == false || PathAheadIsVault == false)) ||
				HelperEditorSettings.DebugDisableBlockerIK)
			{
				if (iKTouchableCylinderInstance)
				{
					iKTouchableCylinderInstance.weight = 0f;
				}
				return;
			}

			bool ikHandsEngaged = ikCylinderWanted;
			// Starts disabled with world-space offsets. Hand rotations are set only when both
			// first-pair rotation transforms exist.
			if (iKTouchableCylinderInstance == null)
			{
				GameObject newIKObject = new GameObject();
				newIKObject.transform.SetParent(gameObject.transform);
				iKTouchableCylinderInstance = newIKObject.AddComponent<IKTouchableCylinder>();
				iKTouchableCylinderInstance.enabled = false;
				iKTouchableCylinderInstance.usingLocalOffsets = false;
				iKTouchableCylinderInstance.setRotationsToo =
					(ikMantelLeftHandTargetRotation && ikMantelRightHandTargetRotation);
			}

			// Example: a blocker 1.5 m away with a 3 m trigger distance samples the curve at 0.5.
			// Disengaged hands target 0.
			float targetWeight = (ikHandsEngaged
				? ikMantelWeightCurve.Evaluate(PathAheadBlockerDistance / ikMantelTriggerDistanceWhenMoving)
				: 0f);

			if (ikHandsEngaged)
				ikMantelOnTimer += elapsed;
			else
				ikMantelOnTimer = 0f;
			//Lerp the rate at which we lerp on
			float lcOnRate = ikMantelOnRate;
			// Far from the blocker, the on rate starts at 0 and ramps over the delay period, which
			// damps flicker from brief stick movements. ApproachPerFrame receives separate rising
			// and falling steps.
			if (PathAheadBlockerDistance > ikMantelTriggerDistanceWhenStationary)
			{
				lcOnRate = Utils.RangeToRange(ikMantelOnTimer, ikMantelLerpDelayPeriod.x,
					ikMantelLerpDelayPeriod.y, 0f, ikMantelOnRate);
				currentIkMantelWeight = Utils.ApproachPerFrame(currentIkMantelWeight, targetWeight,
					elapsed * lcOnRate, elapsed * ikMantelOffRate);
			}
			else
			{
				currentIkMantelWeight = targetWeight;
			}

			if (iKTouchableCylinderInstance)
			{
				// The component is enabled only while its weight is above 0, and renamed each time
				// it turns on.
				bool lcNewState = (currentIkMantelWeight > 0f);
				if (iKTouchableCylinderInstance.enabled != lcNewState)
				{
					iKTouchableCylinderInstance.enabled = lcNewState;
					if (lcNewState)
					{
						iKTouchableCylinderInstance.name = string.Format("IKouchableCylinder_{0}", ++IKNameIndex);
					}
				}

				iKTouchableCylinderInstance.weight = currentIkMantelWeight;
			}

			if (ikHandsEngaged && iKTouchableCylinderInstance)
			{
				// Example: an angle of -45 against the 30 default enables only the left hand. An
				// angle of 10 enables both.
				bool bothHands = (Mathf.Abs(PathAheadBlockerAOI) <
				                  ikMantelUseBothHandsWhenAngleLessThan);
				iKTouchableCylinderInstance.leftEnabled = (bothHands || (PathAheadBlockerAOI < 0f));
				iKTouchableCylinderInstance.rightEnabled = (bothHands || (PathAheadBlockerAOI > 0f));
				iKTouchableCylinderInstance.overrideActiveRange = currentIkMantelTriggerDistance + 0.1f;
				iKTouchableCylinderInstance.startOffset = ikCylinderEnds[0];
				iKTouchableCylinderInstance.endOffset = ikCylinderEnds[1];

				if (iKTouchableCylinderInstance.setRotationsToo)
				{
					iKTouchableCylinderInstance.leftHandRotation =
						OwnerPositionTracker.rotation * LocalHandRotation(false);
					iKTouchableCylinderInstance.rightHandRotation =
						OwnerPositionTracker.rotation * LocalHandRotation(true);
				}
			}
		}


		/// <summary>
		/// Side obstacle hand IK runs only with no mode active, on foot, at or below walk target
		/// speed, not interacting, with no pending turn, and with a crouch value of 0.2 or less.
		/// Otherwise both sides are cleared to -1, and the fade-out blocks below lower the layers.
		/// </summary>
		private void ResolveSideObstacleIK(float elapsed)
		{
			if (ikManager.bipedIKManager == null ||
			    ikManager.bipedIKManager.animationIKLimbs == null)
				return;

			float crrntForwardSpeed = playerController.stateDrivenCharacter.currentForwardSpeed;
			float ikBlendInRate = sideObstacleData.blendInRate;
			float ikBlendOutRate = sideObstacleData.blendOutRate;
			bool ownerWalkingRatherThanRunning =
				playerController.stateDrivenCharacter.walkTargetSpeed < crrntForwardSpeed;
			bool crouchingOrCrawling = (playerController.stateDrivenCharacter.currentCrouch > 0.2f);
			bool anyHandEngaged = false;
			// Keeps the hand target 2 cm off the surface along the normal.
			const float handCentreOffsetBlockerDistanceStep = 0.02f;
			if (currentMode == eMode.None &&
			    (!ownerWalkingRatherThanRunning) &&
			    playerController.stateDrivenCharacter.CurrentHighLevelAction ==
			    StateDrivenCharacterBase.eHighLevelAction.OnFoot
			    && !IsInteracting() && !playerController.stateDrivenCharacter.IsPendingRootMotionYaw &&
			    !crouchingOrCrawling
			)
			{
				for (int i = 0; i < 2; ++i)
				{
					// -1 marks no obstacle on that side (index 0 left, 1 right). The values 1 and
					// 2 are told apart below.
					bool lcNowEngaged = (featureDetectionResults.CurrentSideObstacle[i] != -1f);
					bool is_left_arm = i == 0;
					if (lcNowEngaged)
					{
						//Resolve new limb blend weights:
						float desiredWeight = 1f;

						float curObstacle = featureDetectionResults.CurrentSideObstacle[i];

						Vector3 targetNormal = featureDetectionResults.SideObstacleHitNormal[i];
						Vector3 targetPos = featureDetectionResults.SideObstacleHitPoint[i] +
						                    handCentreOffsetBlockerDistanceStep * targetNormal.normalized;
						Quaternion targetRotation =
							CalcRotationToNormal(targetNormal) *
							(is_left_arm
								? sideObstacleData.leftHandRotationNeutral
								: sideObstacleData.rightHandRotationNeutral);
						//Approach weight
						float investigateIK = Utils.ApproachPerFrame(
							is_left_arm ? sideObstacleData.currentIKLeft : sideObstacleData.currentIKRight,
							desiredWeight, elapsed * ikBlendInRate);

						if (is_left_arm)
							sideObstacleData.currentIKLeft = investigateIK;
						else
							sideObstacleData.currentIKRight = investigateIK;

						var limbToUse = is_left_arm ? LimbChain.LeftArm : LimbChain.RightArm;

						if (ikManager.bipedIKManager.animationIKLimbs != null)
						{
							ikManager.bipedIKManager.animationIKLimbs.SetLimbTarget(limbToUse, targetPos,
								investigateIK, targetRotation, investigateIK, Vector3.zero);
						}

						// The override layer is driven only when its index is above 0, so layer 0
						// is never touched here.
						int curLayerIndex = is_left_arm ? ikManager.leftArmOverrideLayerIndex : ikManager.rightArmOverrideLayerIndex;
						if (curLayerIndex > 0)
						{
							float curLayerWeight = ikManager.GetLayerWeight(curLayerIndex);
							investigateIK =
								Utils.ApproachPerFrame(curLayerWeight, desiredWeight,
									elapsed * ikBlendInRate);
							ikManager.SetLayerWeight(curLayerIndex, investigateIK, false);

							// ObstacleLeftLow and ObstacleRightLow approach highObstacle (a value
							// of 2), and the Side values approach lowObstacle (a value of 1). They
							// move only once the layer weight is already above 0.
							var lowObstacle = curObstacle == 1f ? 1f : 0f;
							var highObstacle = curObstacle == 2f ? 1f : 0f;
							if (is_left_arm)
							{
								ObstacleLeftLow = (curLayerWeight > 0f)
									? Utils.ApproachPerFrame(ObstacleLeftLow, highObstacle,
										elapsed * ikBlendInRate)
									: ObstacleLeftLow;
								ObstacleLeftSide = (curLayerWeight > 0f)
									? Utils.ApproachPerFrame(ObstacleLeftSide, lowObstacle,
										elapsed * ikBlendInRate)
									: ObstacleLeftSide;
								//impossible to tell when hands are engaged now as hands and arms are are now auto weighted to not do IK when idle
							}
							else
							{
								ObstacleRightLow = (curLayerWeight > 0f)
									? Utils.ApproachPerFrame(ObstacleRightLow, highObstacle,
										elapsed * ikBlendInRate)
									: ObstacleRightLow;
								ObstacleRightSide = (curLayerWeight > 0f)
									? Utils.ApproachPerFrame(ObstacleRightSide, lowObstacle,
										elapsed * ikBlendInRate)
									: ObstacleRightSide;
								//impossible to tell when hands are engaged now as hands and arms are are now auto weighted to not do IK when idle
							}

							// A hand counts as fully engaged once its layer weight passes 0.95.
							if ((!anyHandEngaged) &&
							    investigateIK > 0.95f)
								anyHandEngaged = true;
						}
					}
				}
			}
			else
			{
				featureDetectionResults.CurrentSideObstacle[0] = -1f;
				featureDetectionResults.CurrentSideObstacle[1] = -1f;
			}

			sideObstacleData.eitherHandFullyEngaged = anyHandEngaged;

			interactingWithObstacle =
				(featureDetectionResults.CurrentSideObstacle[0] != -1f ||
				 featureDetectionResults.CurrentSideObstacle[1] != -1f);

			// Fade-out: the per-hand weight drops to 0 at once, while the layer weight and the
			// limb weight ease down together at blendOutRate.
			if (featureDetectionResults.CurrentSideObstacle[0] == -1f)
			{
				sideObstacleData.currentIKLeft = 0f;
				int curLayerIndex = ikManager.leftArmOverrideLayerIndex;
				if (curLayerIndex > 0)
				{
					float curLayerWeight = ikManager.owningAnimator.GetLayerWeight(curLayerIndex);
					if (curLayerWeight > 0f)
					{
						float investigateIK =
							Utils.ApproachPerFrame(curLayerWeight, 0f, elapsed * ikBlendOutRate);
						ikManager.SetLayerWeight(curLayerIndex, investigateIK, false);
						if (ikManager.bipedIKManager.animationIKLimbs != null)
						{
							ikManager.bipedIKManager.animationIKLimbs.SetLimbWeight(LimbChain.LeftArm, investigateIK, true); 
						}
					}
				}
			}

			if (featureDetectionResults.CurrentSideObstacle[1] == -1f)
			{
				sideObstacleData.currentIKRight = 0f;
				int curLayerIndex = ikManager.rightArmOverrideLayerIndex;
				if (curLayerIndex > 0)
				{
					float curLayerWeight = ikManager.owningAnimator.GetLayerWeight(curLayerIndex);
					if (curLayerWeight > 0f)
					{
						float investigateIK =
							Utils.ApproachPerFrame(curLayerWeight, 0f, elapsed * ikBlendOutRate);
						ikManager.SetLayerWeight(curLayerIndex, investigateIK, false);
						ikManager.bipedIKManager.animationIKLimbs.SetLimbWeight(LimbChain.RightArm, investigateIK, true); 
					}
				}
			}

			// Eased at a step argument of elapsed times 6, toward 0.25 while touching with forward
			// intent and toward 1.5 otherwise.
			if (interactingWithObstacle &&
			    playerController.stateDrivenCharacter.currentForwardIntentUnrestricted > 0.01f)
			{
				//So we should probably limit this as soon as we detect obstacle not at first shiment of controller
				ObstacleDistanceSmoothed =
					Utils.ApproachPerFrame(ObstacleDistanceSmoothed, 0.25f, elapsed * 6f);
			}
			else
			{
				//Extend this if we want
				ObstacleDistanceSmoothed = Utils.ApproachPerFrame(ObstacleDistanceSmoothed, 1.5f, elapsed * 6f);
			}
		}

		/// <summary>
		/// The result's up is the surface normal, and its forward lies along the surface across the
		/// player's up axis. When the normal is within about 5.7 degrees of that axis (squared
		/// cross under 0.01), player forward is used instead. A zero normal returns identity.
		/// </summary>
		private Quaternion CalcRotationToNormal(Vector3 normal)
		{
			if (normal.magnitude == 0f)
			{
				return Quaternion.identity;
			}

			Vector3 lookDirection =
				Vector3.Cross(normal, playerController.transform.TransformDirection(Vector3.up));
			if (lookDirection.sqrMagnitude < 0.010000001f)
			{
				lookDirection = Vector3.Cross(normal,
					playerController.transform.TransformDirection(Vector3.forward));
			}

			return Quaternion.LookRotation(lookDirection, normal);
		}

		/// <summary>
		/// True when either the mantel data window or the vault data window fits the detected
		/// feature, whichever kind was found.
		/// </summary>
		public bool IsVaultOrMantelAhead()
		{
			bool inRange = false;
			if (featureDetectionResults.IsVaultOrMantelAhead())
			{
				if (featureDetectionResults.PathAheadBlockerDistance <= mantellingData.triggerDistanceThreshold &&
				    featureDetectionResults.PathAheadBlockerHeight >= mantellingData.validHeightRange.x &&
				    featureDetectionResults.PathAheadBlockerHeight <= mantellingData.validHeightRange.y)
				{
					inRange = true;
				}

				if (featureDetectionResults.PathAheadBlockerDistance <=
				    vaultMantellingData.triggerDistanceThreshold &&
				    featureDetectionResults.PathAheadBlockerHeight >= vaultMantellingData.validHeightRange.x &&
				    featureDetectionResults.PathAheadBlockerHeight <= vaultMantellingData.validHeightRange.y)
				{
					inRange = true;
				}
			}

			return inRange;
		}

		/// <summary>
		/// With valid input in 3D, it casts along IntendedDirectionFlat. Otherwise it casts along
		/// owner forward pitched by the floor angle and keeps only hits with normal.y under 0.5
		/// (surfaces steeper than 60 degrees). The clip point steps back from the hit by the stop
		/// distance.
		/// </summary>
		private bool CheckForBlockersForSoftBraking(bool in2dMode, ref float distance, ref Vector3 hitPos,
			ref Vector3 hitNormal, ref Vector3 clipPosition)
		{
			distance = float.MaxValue;
			hitPos = Vector3.zero;
			hitNormal = Vector3.zero;
			float testDist = float.MaxValue;
			Vector3 testHitPos = Vector3.zero;
			Vector3 testHitNormal = Vector3.zero;
			// Example: a 10 degree floor pitch gives a local direction of about (0, 0.17, 0.98).
			float pitch = Mathf.Deg2Rad * playerController.stateDrivenCharacter.FloorPitchAngle;
			Vector3 direction =
				OwnerPositionTracker.transform.TransformDirection(new Vector3(0f, Mathf.Sin(pitch), Mathf.Cos(pitch)));
			if (IntendedDirectionValid && !in2dMode)
			{
				if (SoftBrakingRayCasts(IntendedDirectionFlat, ref testDist, ref testHitPos, ref testHitNormal))
				{
					if ((testDist < distance) || ((testDist != float.MaxValue) && (distance == float.MaxValue)))
					{
						distance = testDist;
						hitPos = testHitPos;
						hitNormal = testHitNormal;
						clipPosition = IntendedDirectionFlat * (-softBrakesStopDistance) + testHitPos;
					}
				}
			}
			else
			{
				if (SoftBrakingRayCasts(direction, ref testDist, ref testHitPos, ref testHitNormal))
				{
					if ((testDist < distance) || ((testDist != float.MaxValue) && (distance == float.MaxValue)))
					{
						if (testHitNormal.y < 0.5f)
						{
							distance = testDist;
							hitPos = testHitPos;
							hitNormal = testHitNormal;
							clipPosition = OwnerPositionTracker.transform.forward * (-softBrakesStopDistance) + testHitPos;
						}
					}
				}
			}

			return !(distance == float.MaxValue);
		}

		/// <summary>
		/// The sphere starts radius plus offset y above the owner and offset z along forward, 0.52
		/// up and 0.1 back by default. Adding z to the hit distance measures it from the owner
		/// instead. Pushable doors return false even though the outputs were already written.
		/// </summary>
		private bool SoftBrakingRayCasts(Vector3 direction, ref float distance, ref Vector3 hitPos,
			ref Vector3 hitNormal)
		{
			bool result = false;
			float radius = __softBrakingSphereCastRadius;
			float height = _softBrakeForwardCastOffset.y;
			float forwardz = _softBrakeForwardCastOffset.z;
			if (Physics.SphereCast(
				    OwnerPositionTracker.position + new Vector3(0f, radius + height, 0f) +
				    OwnerPositionTracker.forward * forwardz,
				    radius, direction, out var hitInfo, __softBrakeRayCastDistance, ledgeLayerMask.value))
			{
				distance = hitInfo.distance + forwardz;
				hitPos = hitInfo.point;
				hitNormal = hitInfo.normal;
				result = true;
				if (hitInfo.collider.GetComponent<PushableDoor>())
				{
					return false;
				}
			}

			return result;
		}

		/// <summary>
		/// True for walls, mantels, both vault kinds and unwalkable ground, but not for sheer
		/// drops.
		/// </summary>
		private bool IsBlockerAhead()
		{
			if (featureDetectionResults.IsValid)
			{
				if (featureDetectionResults.PathAheadBlockerType ==
				    FeatureDetectionResults.eFeatureType.BlockingWall ||
				    featureDetectionResults.PathAheadBlockerType == FeatureDetectionResults.eFeatureType.Mantel ||
				    featureDetectionResults.PathAheadBlockerType == FeatureDetectionResults.eFeatureType.Vault ||
				    featureDetectionResults.PathAheadBlockerType ==
				    FeatureDetectionResults.eFeatureType.VaultWithSheerDrop ||
				    featureDetectionResults.PathAheadBlockerType ==
				    FeatureDetectionResults.eFeatureType.UnwalkableGround)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Invalid results allow running. The sheer drop rule has no off switch, while the blocker
		/// rule turns off at a limit of 0 or less.
		/// </summary>
		public bool IsRunningAllowed()
		{
			if (featureDetectionResults.IsValid)
			{
				if (featureDetectionResults.SheerDropAhead &&
				    featureDetectionResults.PathAheadBlockerDistance <= limitToWalkWhenSheerDropCloserThan)
				{
					return false;
				}

				if ((limitToWalkWhenBlockerCloserThan > 0f) && (IsBlockerAhead() == true) &&
				    (featureDetectionResults.PathAheadBlockerDistance <= limitToWalkWhenBlockerCloserThan))
				{
					return false;
				}

				return true;
			}

			return true;
		}

		public bool IsUnwalkableGroundAhead()
		{
			if (stopWhenNonWalkableGroundDetected == false)
				return false;
			if (featureDetectionResults.IsValid)
			{
				if (featureDetectionResults.PathAheadBlockerType ==
				    FeatureDetectionResults.eFeatureType.UnwalkableGround)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Needs the touchable registry and a skeleton, on foot and with no pending turn. Each
		/// registered touchable that accepts the owner pose gets the biped IK manager.
		/// </summary>
		private void UpdateTouchInteractions(float elapsed)
		{
			//don't do ik if registry not in scene
			if (!RegisteredObjectManagerSingleton<IKTouchableBase>.Instance ||
			    ikManager.bipedSkeletonInstance == null)
				return;

			if (playerController.stateDrivenCharacter.IsPendingRootMotionYaw)
			{
				return;
			}

			if (playerController.stateDrivenCharacter
				    .CurrentHighLevelAction !=
			    StateDrivenCharacterBase.eHighLevelAction
				    .OnFoot) //don't do ik when swimming or climbing etc
				return;

			for (int i = 0; i < RegisteredObjectManagerSingleton<IKTouchableBase>.Instance.ActiveItems.Count; i++)
			{
				IKTouchableBase currentIKTouchable =
					RegisteredObjectManagerSingleton<IKTouchableBase>.Instance.ActiveItems[i];

				if (currentIKTouchable &&
				    currentIKTouchable.GetIKTouchDetails(OwnerPositionTracker.position,
					    OwnerPositionTracker.rotation, ikManager.bipedSkeletonInstance) == true)
				{
					currentIKTouchable.SetIKTouch(ikManager.bipedIKManager);
				}
			}
		}


		/// <summary>
		/// Clears linear and angular velocity and puts the body to sleep, so physics adds no drift
		/// during a mode.
		/// </summary>
		private void TryKillRigidBodyVelocity()
		{
			if (owner.rigidBody)
			{
				owner.rigidBody.velocity = Vector3.zero;
				owner.rigidBody.angularVelocity = Vector3.zero;
				owner.rigidBody.Sleep();
			}
		}

		private float lastMantelHeightUsed = 0f;

		protected bool IntendedDirectionValid = false;

		/// <summary>
		/// Order: zone and permission checks, then distance and mode checks, then input, then the
		/// height window. On success it sets the period, the lerp ends and the facing, starts the
		/// mode and latches the input.
		/// </summary>
		private bool TestAutoPlayData(AutoPlayData autoPlayData, float featureDistance, float featureHeight,
			Vector3 featureRoot, Vector3 featureNormal, bool isSwimming = false)
		{
			if (ShapeManager.IsInside("no_mantelling_zone", OwnerPositionTracker.position))
				return false;

			if (AppManagerSomerville.singleton.gameStatus)
			{
				if (AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(
					    PlayerStatus.ePlayerAction.MoveAround) == false)
					return false;
			}

			if (In3dNoMantellingMode() == false && currentMode == eMode.None &&
			    featureDistance <= autoPlayData.triggerDistanceThreshold)
			{
				var shouldTrigger = false;
				// The two camera-related inputs are judged from the flat intended direction rather
				// than a button.
				if (autoPlayData.inputRequired == InputControllerSomerville.eDigitalInput.PrimaryCameraRelatedPositiveY)
				{
					if ((IntendedDirectionValid)
					    && (IntendedDirectionFlat.z > inputUpDownThreshold)
					    && (Mathf.Abs(IntendedDirectionFlat.z) > Mathf.Abs(IntendedDirectionFlat.x)))
					{
						shouldTrigger = true;
					}
				}
				else if (autoPlayData.inputRequired == InputControllerSomerville.eDigitalInput.PrimaryCameraRelatedNegativeY)
				{
					if ((IntendedDirectionValid)
					    && (IntendedDirectionFlat.z < -inputUpDownThreshold)
					    && (Mathf.Abs(IntendedDirectionFlat.z) > Mathf.Abs(IntendedDirectionFlat.x)))
					{
						shouldTrigger = true;
					}
				}
				else if (AppManagerSomerville.singleton.inputControllerManager.currentInputController
				         .TestDigitalInput(autoPlayData.inputRequired, true))
				{
					shouldTrigger = true;
					//determine if trigger uses a latching button and we have already performed this function:
					if (autoPlayData.inputRequired != InputControllerSomerville.eDigitalInput.None && playerController &&
					    playerController.stateDrivenCharacter.IsInputLatched(autoPlayData.inputRequired))
					{
						shouldTrigger = false;
					}
				}

				// When the player character is under NPC control, triggering needs no input at
				// all.
				if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase != null &&
				    AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.controlMode ==
				    StateDrivenCharacterBase.eControlMode.NPCControl)
					shouldTrigger = true;

				if (shouldTrigger && featureHeight >= autoPlayData.validHeightRange.x &&
				    featureHeight <= autoPlayData.validHeightRange.y)
				{
					currentModeTimer = 0f;
					currentModePeriod = (autoPlayData.fixedPeriod == -1f)
						? autoPlayData.animPeriodForHeight.Evaluate(featureHeight)
						: autoPlayData.fixedPeriod;
					float featureRootOffsetFromPlayer = autoPlayData.idealRootOffset;
					preparePlayerPosition = true;
					// Example: feature root (0, 1, 2), owner facing +z and offset -0.25 give a
					// lerp end of (0, 1, 1.75).
					currentLerpStart = OwnerPositionTracker.position;
					currentLerpEndTarget = featureRoot;
					currentLerpEndTarget +=
						featureRootOffsetFromPlayer * OwnerPositionTracker.forward.normalized;
					
					if (isSwimming)
					{
						// Example: a 0.85 m ledge from water gives 0.5. Any factor other than 1
						// switches OnUpdate to the scaled vertical lerp.
						verticalRootMotionScaleFactor = featureHeight / 1.7f; //average height
					}
					else
					{
						verticalRootMotionScaleFactor = 1f;
					}
					
					currentRootLerpPeriod = autoPlayData.rootLerpPeriod;
					// The owner is turned to face into the feature (reversed normal) at once in
					// 3D; in 2D, rotation is left alone.
					currentFeatureRotation = Utils.CalcYawRotation(-featureNormal, out _);
					if (!owner.IsIn2dMode())
						owner.MoveToNewRotation(currentFeatureRotation); //force straight away
					currentTrigger = autoPlayData.animTrigger;
					lastMantelHeightUsed = featureHeight;
					currentMode = autoPlayData.newMode;
					if (playerController && autoPlayData.inputRequired !=
					    InputControllerSomerville.eDigitalInput.None)
						playerController.stateDrivenCharacter.LatchInput(autoPlayData.inputRequired);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Always returns true. The text stays empty unless this frame's results are valid, and it
		/// then reports the detection flags and the found feature.
		/// </summary>
		public override bool GetDebug(out string text)
		{
			text = "";
			if (featureDetectionResults.IsValid)
			{
				Color detectColour = Color.white;
				string detectText = "n/a";
				if (featureDetectionParameters.detectMantle == true &&
				    featureDetectionParameters.detectVaults == true)
				{
					detectText = "Mantel and Vault";
					detectColour = Color.red;
				}
				else if (featureDetectionParameters.detectMantle == true)
				{
					detectText = "Mantel only";
					detectColour = Color.yellow;
				}
				else if (featureDetectionParameters.detectVaults == true)
				{
					detectText = "Vault only";
					detectColour = Color.cyan;
				}

				text += string.Format("Detecting: {0}", detectText.AddRichTextColourTag(detectColour));
				if (SoftBrakingIsApplied)
				{
					text += " [SoftBraking]".AddRichTextColourTag(Color.cyan);
				}

				text += "\n";

				text += string.Format("FeaturesFound: {0} @{1:0.0}m hgt={2:0.0}m",
					featureDetectionResults.PathAheadBlockerType.ToString().AddRichTextColourTag(
						GetFeatureColour(featureDetectionResults.PathAheadBlockerType)),
					featureDetectionResults.PathAheadBlockerDistance,
					featureDetectionResults.PathAheadBlockerHeight);
			}

			return true;
		}

		/// <summary>
		/// Mantel yellow, vault cyan, wall red, and any other feature white.
		/// </summary>
		private Color GetFeatureColour(FeatureDetectionResults.eFeatureType feature)
		{
			Color colour = Color.white;
			if (feature == FeatureDetectionResults.eFeatureType.Mantel)
			{
				colour = Color.yellow;
			}
			else if (feature == FeatureDetectionResults.eFeatureType.Vault)
			{
				colour = Color.cyan;
			}
			else if (feature == FeatureDetectionResults.eFeatureType.BlockingWall)
			{
				colour = Color.red;
			}

			return colour;
		}

		/// <summary>
		/// One instance, reused and reset at the start of every OnUpdate.
		/// </summary>
		private FeatureDetectionResults featureDetectionResults = new FeatureDetectionResults();

		private string vaultMantelDebug = "";
	}
}
