/*
 * Drives a character's swimming: on each update it finds the fluid around the owner's buoyancy
 * point and tracks the surface height, the fluid depth and how deep that point sits under the
 * surface. From these it switches between not swimming, swimming at the surface and swimming
 * underwater. OnUpdate first corrects the owner's height using the surface data stored on the
 * previous update. It then refreshes that data by trying a shape zone, a voxel fluid and sticky
 * cubes in that order, stopping at the first that claims the update. UpdateSwim then runs the
 * enter and leave timers, bleeds off vertical speed, turns stick input into a pitch in the 2D swim
 * plane and starts 180s, either by animation request or by a timed code rotation, while
 * UpdateDrowning counts time spent deep underwater. Root-motion yaw fed in through
 * SetRootMotionYaw is held on the yaw transform and becomes a real half turn once the animation
 * has no pending yaw left.
 */
using UnityEngine;
using System;
using Brivatia.Audio;
using Obi;

namespace brivatia
{
	public class EntityComponentFluidSwimmer : EntityComponent
	{		
		/// <summary>
		/// Looked up from the owner on every reset; when it reports mantelling, OnUpdate treats the
		/// owner as out of fluid.
		/// </summary>
		EntityComponentFeatureDetector featureDetector = null;
		/// <summary>
		/// Text shown by GetDebug; DoReset sets it to Reset, each normal update clears it, and the
		/// fluid tests fill it with depth values when voxel debug drawing is on.
		/// </summary>
		private string debugExtra = "";
		
		[Header("Turn/Pitch Variables - how much turn is required?")]
		public Vector2 _desiredPitchAngleRange = new Vector2(0,90);
		[Header("Go faster when more turning is wanted?")]
		public Vector2 _desiredPitchAngleScale = new Vector2(1,2);
		
		[Header("Transform so we can manipulate swimming pitch for 2d direction")]
		public Transform swimmingPitchTransform = null;
		[Header("Transform so we can manipulate swimming yaw for 180's")]
		public Transform swimmingYawTransform = null;
		
		public Vector3 swimmingPitchRotationAxis = Vector3.right;
		public Vector3 swimmingYawRotationAxis = Vector3.up;
		
		[Header("Where the player model lives - after all rotation parents etc")]
		public Transform playerModelTransform = null;
		
		/// <summary>
		/// Units per second at which a swimming owner in fluid no deeper than
		/// cannotWalkUpRightInWaterThisDeep is pulled back up toward floating height.
		/// </summary>
		const float InShallowsAutoResurfaceRate = 1f;
		
		[Header("Stop 180's firing repeatedly")]
		public float minPeriodTwixt180s = 0.25f;
		/// <summary>
		/// Seconds since the last 180 was triggered, capped at minPeriodTwixt180s; CanPerform180
		/// needs it to reach that cap, and it is held at zero while not swimming, so a fresh entry
		/// also waits out the period.
		/// </summary>
		private float timeSincePerformed180 = 0f;
		
		[Header("How player floats up to fluid furface")]
		public float floatUpSpeed = 1f;
		public float floatUpDelay = 0.1f;
		/// <summary>
		/// Seconds of continuous fluid contact needed before swimming starts, and on the next line
		/// seconds out of fluid before it stops; a forced change in UpdateSwim skips both delays.
		/// </summary>
		float whenToStartSwimmingTimer = 0.05f;
		float whenToStopSwimmingTimer = 0.25f;
		
		/// <summary>
		/// Added on top of the buoyancy point when asking the sticky-cube manager whether the owner
		/// can float.
		/// </summary>
		public Vector3 inSeaTestOffset = new Vector3(0, 1, 0);
		/// <summary>
		/// Offset from the owner position to the point whose depth is measured; its y is also how
		/// far below the surface the owner position floats, and the band within which wading is
		/// applied.
		/// </summary>
		public Vector3 bouyancyOffset = new Vector3(0, 1, 0);
		
		[Header("How far under surface where we consider player unable to breath")]
		public float surfaceBreathDepth = 0.2f;
		[Header("How long underwater till we start showing symptoms of getting short of air")]
		public float predrownPeriod = 20f;
		[Header("How long underwater till we drown")]
		public float drownPeriod = 30f;

		public Rigidbody owningRigidBody = null;
		public StateDrivenCharacterBase stateDrivenCharacterBase = null;
	
		public float lerpUpDownRate = 0.5f;
		[Header("Speed at which the character can rotate in fluid")]
		public float swimDirectionAngleChangeSpeed = 120f;
		public float _swimDirectionAngleChangeSpeedAcceleration = 120f;
		public float diveDirectionAngleChangeSpeed = 70f;
		public float _diveDirectionAngleChangeSpeedAcceleration = 70f;
		
		/// <summary>
		/// Swim heading in a yaw-free local plane with x kept at zero, z forward and y up; its
		/// angle from forward drives swimmingPitchTransform, and it is rotated a little toward the
		/// wanted direction on each update.
		/// </summary>
		Vector3 currentLocalSwimDirection = Vector3.forward;
		
		[HeaderAttribute("How far we can swim beyond the vertical before we do a twist to face right way up")]
		public float verticalTwistThreshold = 30f;
		
		/// <summary>
		/// Vertical speed carried over from entering the fluid; while swimming it decays to zero
		/// and moves the owner by itself in the meantime.
		/// </summary>
		float currentSpeedY = 0f;
		float inLiquidTimer = 0f;
		float timeSwimming = 0f;

		float inLiquidIdleTimer = 0f;
		float outOfLiquidTimer = 0f;
		
		/// <summary>
		/// Seconds the buoyancy point has stayed deeper than surfaceBreathDepth in fluid;
		/// drownAmount is this divided by drownPeriod.
		/// </summary>
		float submergedTimer = 0f;
	
		float onSolidTimer = 0f;
		
		[Header("When swimming at surface the user needs to press down this much to dive")]
		public float diveFromSurfaceInputYThreshold = 0.75f;
		public float diveFromSurfaceInputXMaximum = 0.25f;
		
		
		[Header("These depths specify when player is set to underwater or at surface swimming")]
		public float swimmingAtSurfaceThreshold = 0.25f;
		public float underwaterSwimmingThreshold = 0.5f;
		/// <summary>
		/// Fluid deeper than this keeps a swimming owner above floating height snapped down onto
		/// it, while shallower fluid instead pulls a sunk owner back up.
		/// </summary>
		public float cannotWalkUpRightInWaterThisDeep = 1.35f;
		/// <summary>
		/// Minimum column depth for the owner to count as in fluid; shallower water makes
		/// UpdateSwim leave swimming after whenToStopSwimmingTimer.
		/// </summary>
		public float _exitSwimInWaterThisDeep = 1.3f;

		public float liquidImpactSpeedY { get; set; }
	
		[Header("These define how long swim_turn_rate anim var takes to blend on and blend off")]
		public float turnRateOnBlendPeriod = 0.5f;
		public float turnRateOffBlendPeriod = 0.25f;
		public float ___swimTurnRateAnimatorVarScale = -1 / 120.0f;
		public float __localLookPitchAnimatorVarScale = 1/120.0f;
		float _drownEffectInterval = 1f; //every 1s
		
		[Header("Vague water friction values")]
		public float fastFallVelocity = 8f;
		public float fastFallSlowDownRate = 40f;
		public float nonFastFallSlowDownRate = 10f;
		public float horizontalSlowDownRate = 8f;
		
		/// <summary>
		/// Last wanted local swim direction; reused when stick-to-surface applies underwater so the
		/// heading is kept, and reset to forward on entering the fluid.
		/// </summary>
		Vector3 previousSwimInput = Vector3.forward;
		
		public float swimDistanceFromFluidSurface { get; set; }
	
		bool isInLiquid = false;
		bool isOnSolid = false;
		bool currentFluidSurfaceValid = false;
		/// <summary>
		/// Results of the last fluid test that found a surface: surface height, column depth, and
		/// buoyancy-point depth below the surface (positive underwater); they are meaningful only
		/// while currentFluidSurfaceValid is true.
		/// </summary>
		float currentFluidSurfaceY = 0f;
		float currentFluidDepth = 0f;
		float currentPlayerDepth = 0f;
		
		public float fluidWadeDepthSmoothed { get; set; }
		
		public LayerMask waterDepthGroundMask;
		
		float currentTurnRateVelocity = 0f;
		float fluidWadeSmoothVelocity = 0f;
		
		
		[Header("This is the collider that gets enabled when we are swimming")]
		public GameObject swimmingCollider = null;
		
		
		/// <summary>
		/// Target and current 2D swim angles in degrees from world up; the target comes from stick
		/// input and the current one from the model's forward, and their difference drives look
		/// pitch and the 180 test.
		/// </summary>
		float targetSwimAngle2d = 0f;
		bool targetSwimAngle2dUpdatedThisFrame = false;
		float currentSwimAngle2d = 0f;
		
		/// <summary>
		/// True while UpdateCodeTurn is rotating the owner through a timed 180; while set, twist
		/// snapping, steering and new 180s are skipped.
		/// </summary>
		bool isPerforming180ViaCode = false;
		public bool use180AnimTriggerZoneCurve = false;
		public AnimationCurve do180AnimTriggerZoneCurve;
		
		float relativeLookPitch = 0f;
		
		public AnimationCurve swimTwistProgressCurve;
		public AnimationCurve swimTwistRateCurve;
		
		/// <summary>
		/// Elapsed time into, and final yaw of, the code-driven 180.
		/// </summary>
		float timerFor180 = 0f;
		float target180Yaw = 0f;
		float start180Yaw = 0f;
		private bool inCurrent = false;

		public float swimTwistRate { get; set; }
		
		/// <summary>
		/// None means not swimming; IsSwimming and the gravity handling key off it.
		/// </summary>
		enum eSwimMode
		{
			None,
			SwimmingAtSurface,
			SwimmingUnderSurface
		}
		
		eSwimMode swimMode = eSwimMode.None;
		
		[Header("Code controlled 180 twist variables")]
		public float code180Period = 1f;
		
		public float CurrentSwimTurnRate { get; protected set; }
		public float SmoothedSwimTurnRate { get; protected set; }
        public float SmoothedLocalLookPitch { get; protected set; }
		public bool IsRequesting180ViaAnimation { get; set; }
		
		public float do180AnimThreshold = 120f;
		/// <summary>
		/// Width in degrees of the window around the exact reverse of the current heading in which
		/// stick input requests an animated 180; the window spans half this value either side. With
		/// the curve enabled, the width instead depends on the current swim angle.
		/// </summary>
		public float Do180AnimThreshold
		{
			get
			{
				if(use180AnimTriggerZoneCurve)
				{
					float angle = Utils.NormaliseDegrees360(currentSwimAngle2d);	//We've already normalised yaw so this should be correct
					return do180AnimTriggerZoneCurve.Evaluate(angle);
				}
				
				return do180AnimThreshold; 
			}
		}

		float extraYawRootMotionData = 0f; //rootmotion yaw filter
		
		/// <summary>
		/// Nonzero pending yaw means a turn animation is still feeding root-motion yaw, which is
		/// treated as being mid 180.
		/// </summary>
		bool HasPendingRootMotion()
		{
			return stateDrivenCharacterBase.pendingRootMotionYaw != 0.0f;
		}
		
		/// <summary>
		/// Unity's implicit bool on the detector is false when it is missing, so having no detector
		/// never blocks swimming.
		/// </summary>
		bool IsFeatureDetectorPreventingSwimming()
		{
			return featureDetector && featureDetector.currentMode == EntityComponentFeatureDetector.eMode.Mantelling;
		}
		
		public float TimeSwimming
		{
			get { return timeSwimming; }
		}

		/// <summary>
		/// Zero whenever the last fluid test found no surface, so callers need not check validity
		/// first.
		/// </summary>
		public float swimFluidDepth
		{
			get{ return currentFluidSurfaceValid ? currentFluidDepth : 0f; }
		}

		/// <summary>
		/// Distance from the buoyancy point down to the fluid floor: a 3 unit column with the point
		/// 1 unit under the surface gives 2. It is not guarded by surface validity.
		/// </summary>
		public float distanceFromBottom
		{
			get { return currentFluidDepth - currentPlayerDepth; }
		}

		public float fluidWadeDepth
		{
			get
			{
				return fluidWadeDepthSmoothed;
			}
		}
		
		/// <summary>
		/// Set from the no_swimming_allowed tag of the simple zone last hit and left as it was when
		/// another fluid source is in use; it only blocks starting a swim.
		/// </summary>
		bool swimmingNotAllowed = false;
		
		Vector3 BouyancyPosition 
		{ 
			get
			{
				return OwnerPositionTracker.position + bouyancyOffset; 
			}
		}
		
		/// <summary>
		/// Clears the swim state and ends swimming through OnSwimmingModeChange(false), which also
		/// restores gravity and falling. Initialisation, reset and teleport all use it, so no
		/// surface data from before a position jump survives.
		/// </summary>
		private void DoReset()
		{
			debugExtra = "Reset";
			this.featureDetector = owner.GetEntityComponent<EntityComponentFeatureDetector>();

			inLiquidTimer = 0f;
			timeSwimming = 0f;

			inLiquidIdleTimer = 0f;
			outOfLiquidTimer = 0f;

			onSolidTimer = 0f;

			isInLiquid = false;
			isOnSolid = false;

			currentFluidSurfaceValid = false;
			currentFluidSurfaceY = 0f;
			currentFluidDepth = 0f;
			fluidWadeDepthSmoothed = 0f;

			swimDistanceFromFluidSurface = 0f;

			swimTwistRate = 0f;
			IsRequesting180ViaAnimation = false;
			
			currentTurnRateVelocity = 0f;
			CurrentSwimTurnRate = 0f;

			OnSwimmingModeChange(false);
		}
		
		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);
            DoReset();
		}
		
		public override void OnReset()
		{	
			DoReset();
		}
		
		public override void OnOwnerTeleported(bool isNavLinkTeleport = false)
		{
			DoReset();
		}
		
		/// <summary>
		/// True when a debug setting or the player status says the player cannot drown.
		/// </summary>
		bool PlayerCanBreatheUnderwater
		{
			get { return HelperEditorSettings.DebugPlayerBreatheUnderWater || AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerCannotDrown; }
		}
		
		/// <summary>
		/// False only once drowning has completed, with drownAmount at 1, for a player that can
		/// drown.
		/// </summary>
		public bool ControlAllowed
		{
			get
			{
				// NOT allowed to drown
				if (PlayerCanBreatheUnderwater)
					return true;
				
				// allowed to drown but not drowned yet
				return (drownAmount < 1.0f);
			}
		}
		
		/// <summary>
		/// Signed angle from world up to the model's forward about the back axis, giving the pitch
		/// within the 2D swim plane; it is sampled before and after the update to get the turn
		/// rate.
		/// </summary>
		private float CurrentPlayerSwimPitch()
		{
			return Vector3.SignedAngle(Vector3.up, playerModelTransform.forward, Vector3.back);
		}
		
		public override void OnUpdate(float elapsed)
		{
            PlayerCharacterInputState input = stateDrivenCharacterBase.GetHistoricInput(0);
			// After drowning completes the input is reset, so the swimming logic runs without
			// player steering.
			if(!ControlAllowed)
			{
				input.Reset();
			}
			
			//In some cases we can pretend we are not in the water...
			if(IsFeatureDetectorPreventingSwimming())
			{
				// While mantelling, the owner is treated as out of fluid: onSolid and forceChange
				// are passed as true, so any swim stops on this update without the exit delay, and
				// wading fades out over half a second.
				currentFluidSurfaceValid = false;
				UpdateSwim(elapsed, false, true, false, input, true);
				fluidWadeDepthSmoothed = Mathf.SmoothDamp(fluidWadeDepthSmoothed, 0, ref fluidWadeSmoothVelocity, 0.5f);
				return;
			}
			
			//Incase this vale does not get setup, we don't want old data to be used in the animator like when over a big chasm
			swimDistanceFromFluidSurface = 0f;
			
			// These per-update outputs start at zero and are only set if this update swims or
			// turns.
			CurrentSwimTurnRate = 0f;
			swimTwistRate = 0f;
			IsRequesting180ViaAnimation = false;
			
			// Pitch before any rotation this update; compared with the pitch at the end to get
			// CurrentSwimTurnRate.
			float oldSwimPitch = CurrentPlayerSwimPitch();
			
			// Inside a current zone the owner is floated up quickly, kept out of underwater mode,
			// skips all steering, and the player character's speed limit is set to zero.
			inCurrent = false;
			ShapePrimitive hitShape;
			if(ShapeManager.IsInside("fluid_current_zone", OwnerPositionTracker.position + bouyancyOffset, out hitShape))
			{
				inCurrent = true;
			}
			
			debugExtra = "";
			
			// This height correction uses the surface found on the previous update, because the
			// fluid tests run afterwards; on the first update after a reset nothing is corrected.
			if (currentFluidSurfaceValid)
			 {				
				Vector3 surfacePos = OwnerPositionTracker.position;
				// surfacePos.y is the owner height at which the buoyancy point sits exactly on the
				// surface: a surface at 10 with offset y 1 gives 9.
				surfacePos.y = currentFluidSurfaceY - bouyancyOffset.y;

				bool cannotWalkUpRight =  currentFluidDepth > cannotWalkUpRightInWaterThisDeep;

				if(OwnerPositionTracker.position.y > surfacePos.y)
				{
                    if (IsSwimming)
                    {
                        //Snap back down to the surface
                        if (cannotWalkUpRight)
                        {
                            OwnerPositionTracker.position = new Vector3(OwnerPositionTracker.position.x,
                                surfacePos.y, OwnerPositionTracker.position.z);
                        }
					}

				}
				else
				{
					if(IsSwimming)
                    {
                        // In shallow fluid, a swimming owner that has sunk is pulled back toward
                        // floating height at InShallowsAutoResurfaceRate.
                        if (currentFluidDepth <= cannotWalkUpRightInWaterThisDeep)
                        {
                            Vector3 target =  new Vector3(OwnerPositionTracker.position.x,
                                surfacePos.y, OwnerPositionTracker.position.z);
                            OwnerPositionTracker.position = Vector3.MoveTowards(OwnerPositionTracker.position, target, elapsed * InShallowsAutoResurfaceRate);
                        }
                    }
					
					
					//Move to new position...
					float distanceAboveSurface = surfacePos.y - OwnerPositionTracker.position.y;
					
					// distanceAboveSurface is how far the owner sits below floating height. The
					// mode switch has hysteresis: going under needs 0.5 below and coming back
					// needs 0.25 or less, so a depth of 0.3 keeps whichever mode is current. A
					// current never lets the owner go under.
					if(swimMode == eSwimMode.SwimmingAtSurface && distanceAboveSurface >= underwaterSwimmingThreshold && !inCurrent)
					{
						swimMode = eSwimMode.SwimmingUnderSurface;
					}
					else if(swimMode == eSwimMode.SwimmingUnderSurface && distanceAboveSurface <= swimmingAtSurfaceThreshold)
					{
						swimMode = eSwimMode.SwimmingAtSurface;
					}
					
					// A current floats the owner up at three times floatUpSpeed; otherwise only
					// surface swimming without downward stick floats it up, so pressing down stops
					// the bobbing.
					if(inCurrent)
					{
						OwnerPositionTracker.position = Vector3.MoveTowards(OwnerPositionTracker.position, new Vector3(OwnerPositionTracker.position.x, surfacePos.y, OwnerPositionTracker.position.z), elapsed * floatUpSpeed * 3f);
					}
					else if(swimMode == eSwimMode.SwimmingAtSurface && input.primaryY >= 0f)
					{
						OwnerPositionTracker.position = Vector3.MoveTowards(OwnerPositionTracker.position, new Vector3(OwnerPositionTracker.position.x, surfacePos.y, OwnerPositionTracker.position.z), elapsed * floatUpSpeed);
					}
				}
				
				if(HelperEditorSettings.DebugShowVoxelDebug)
				{
					Vector3 raysarrowpos = OwnerPositionTracker.position;
					raysarrowpos.y = currentFluidSurfaceY;
					DebugManager.DrawArrow(BouyancyPosition, raysarrowpos, Color.red);
				}
			}
			
			//Do water checks
			if(!TryUpdateSwimmingInSimpleZone(elapsed) && !TryUpdateSwimmingInVoxelFluid(elapsed) && !TryUpdateSwimmingInStickyCubes(elapsed))
			{
				// The three tests short-circuit, so the first that returns true wins. The voxel
				// test returns true whenever the point is inside a voxel fluid and the sticky-cube
				// test whenever its manager exists, so this reset runs only when all three
				// decline.
				currentFluidSurfaceValid = false;
			}
			
			// playerOnSolid stays false on this path; only the mantelling branch passes true.
			bool playerInFluid = false;
			bool playerOnSolid = false;
			if(currentFluidSurfaceValid)
			{
				// In fluid means the buoyancy point is at or below the surface and the column is
				// deeper than _exitSwimInWaterThisDeep; a depth of 1.2 against the default 1.3
				// counts as out, so swimming stops and the owner may wade instead.
				if(currentPlayerDepth >= 0f && currentFluidDepth > _exitSwimInWaterThisDeep)
				{
					playerInFluid = true;
				}
				
				Vector3 surfacePos = OwnerPositionTracker.position;
				surfacePos.y = currentFluidSurfaceY - bouyancyOffset.y;
			}
	
			//Update main normal control/physics - decelleration
			UpdateSwim(elapsed, playerInFluid, playerOnSolid, inCurrent, input);
			
			//Drowning?
			UpdateDrowning(elapsed, playerInFluid);
			
			//Update test variables
			swimDistanceFromFluidSurface = currentFluidSurfaceValid ? currentPlayerDepth : 0f;
	
			//Wade effect
			float fluidWadeTarget = 0f;
			// Wading only happens while not swimming and with the buoyancy point within
			// bouyancyOffset.y of the surface on either side; the target is then the whole column
			// depth.
			if(!IsSwimming && currentFluidSurfaceValid)
			{
				//If we are near enough surface we will wade
				if(Mathf.Abs(swimDistanceFromFluidSurface) < bouyancyOffset.y/*player float height*/ )
				{
					fluidWadeTarget = currentFluidDepth;
				}
			}
			
			// Wading rises toward depth over 0.2 s while a nonzero depth is stored, and fades over
			// 0.5 s when the stored depth is zero.
			float fluidWadeSmoothTime = currentFluidDepth > 0f ? 0.2f : 0.5f;
			fluidWadeDepthSmoothed = Mathf.SmoothDamp(fluidWadeDepthSmoothed, fluidWadeTarget, ref fluidWadeSmoothVelocity, fluidWadeSmoothTime);
			
			if(HelperEditorSettings.DebugShowVoxelDebug && currentFluidSurfaceValid)
			{
				Vector3 surfacePos = OwnerPositionTracker.position;
				surfacePos.y = currentFluidSurfaceY;
				DebugManager.DrawStar(Vector3.up, surfacePos, 0.12f, 0.06f, 10, Color.blue);
				DebugManager.DrawCross(surfacePos, TestSmoothPitchPeriod, Color.blue);
			}
			
			if(IsInCurrent() && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase)
			{
				AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.SetSpeedLimit(true, 0f);
			}
			
			// The turn rate is degrees of pitch per second for this update: 3 degrees in 0.02 s
			// gives 150, which exceeds 30 and selects the large-turn look pitch of 1.2 in size.
			// Zero elapsed is skipped to avoid dividing by zero.
			if(elapsed > 0f)
			{
				float currentSwimPitch = CurrentPlayerSwimPitch();
				float diff = Mathf.DeltaAngle(oldSwimPitch, currentSwimPitch);
				CurrentSwimTurnRate = diff / elapsed;
				
				
				float localLookPitch_target = 0f;
				
				bool facingleft = currentSwimAngle2d < 0f;
				
				// A gap over 10 degrees between the current and target angle gives a look pitch of
				// 0.6 in size; the sign is flipped when not facing left, where an angle of 0
				// counts as not left, so the look mirrors the facing.
				relativeLookPitch = Mathf.DeltaAngle(currentSwimAngle2d, targetSwimAngle2d);
				
				if(Mathf.Abs(relativeLookPitch) > 10f)
				{
					localLookPitch_target = relativeLookPitch > 0f ? 0.6f : -0.6f;
					
					if(!facingleft)
					{
						localLookPitch_target = -localLookPitch_target;
					}
				}
				
				//Large turn
				if(Mathf.Abs(CurrentSwimTurnRate) > 30f)
				{
					localLookPitch_target = CurrentSwimTurnRate < 0f ? -1.2f : 1.2f;
					
					if(!facingleft)
					{
						localLookPitch_target = -localLookPitch_target;
					}
				}
				
				// Smoothed over 0.2 s; currentTurnRateVelocity is the SmoothDamp state, which
				// DoReset also clears.
				SmoothedLocalLookPitch = Mathf.SmoothDamp(SmoothedLocalLookPitch, localLookPitch_target, ref currentTurnRateVelocity, 0.2f);
			}
		}
		
		/// <summary>
		/// Fraction of drownPeriod spent submerged, clamped to 0..1: 15 s out of 30 gives 0.5.
		/// </summary>
		public float drownAmount
		{
			get { return Mathf.Clamp(submergedTimer / drownPeriod, 0f, 1f); }
		}
		
	
		float drownEffectTriggerTimer;
		void UpdateDrowning(float elapsed, bool player_in_fluid)
		{
			// The submerged timer runs only while in fluid with the buoyancy point deeper than
			// surfaceBreathDepth; reaching breathing depth resets it to zero at once.
			if(player_in_fluid && currentPlayerDepth > surfaceBreathDepth)
			{
				submergedTimer  += elapsed;
			}
			else
			{
				submergedTimer = 0f;
			}
			
			// From predrownPeriod onward, bubbles fire once per _drownEffectInterval; with 20 s
			// and 1 s and the trigger timer at zero, the first bubbles come at 21 s submerged.
			if(submergedTimer >= predrownPeriod)
			{
				drownEffectTriggerTimer += elapsed;
				
				// add bubbles in front of face multiple times over as you start drowning
				// bubbles float up in front of your face
				if(drownEffectTriggerTimer >= _drownEffectInterval)
				{
					drownEffectTriggerTimer = 0;
					if(BubbleManager.Instance != null)
						BubbleManager.Instance.TriggerMouthBubblesOnMainPlayer();
				}
			}
			
			//This is used for godmode etc
			if(PlayerCanBreatheUnderwater)
			{
				return;
			}
			
			//Are we fully drowned?
			if(AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.HasMainPlayerDied() == false)
			{
				// The clamp makes drownAmount exactly 1 once submergedTimer reaches drownPeriod,
				// so this equality is met; the flag is set only while the player is not already
				// dead.
				if(drownAmount == 1.0f)
				{
					AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerHasDrowned = true;
				}
			}
		}
		
		/// <summary>
		/// Reads fluid from shape zones named simple_swimming_zone. A box zone's surface is its
		/// centre plus half its local height, while a spline path's floor is the closest point on
		/// the path and its surface is that floor plus the path height.
		/// </summary>
		bool TryUpdateSwimmingInSimpleZone(float elapsed)
		{
			ShapePrimitive hitShape;
			
			var shapeTestPos = OwnerPositionTracker.position + bouyancyOffset;
			
			bool shapeIsInside = ShapeManager.IsInside("simple_swimming_zone", shapeTestPos, out hitShape);
			
			// Computed from the first IsInside hit, then recomputed once the Y-ignoring test may
			// have replaced hitShape.
			bool isPath = hitShape is ShapePathBaseSpline;
			if(shapeIsInside || ShapeManager.IsInsideIgnoreY("simple_swimming_zone", shapeTestPos, out hitShape))// Falling into something should still count as an inside
			{
				swimmingNotAllowed = hitShape.tags.Contains("no_swimming_allowed");
				isPath = hitShape is ShapePathBaseSpline;

				float playerY = OwnerPositionTracker.position.y + bouyancyOffset.y;
				// The box bottom is the centre minus half the world height: centre y 10 with lossy
				// scale y 4 gives 8, and a buoyancy height below that fails the test.
				float hitShapeBottomY = hitShape.transform.position.y - hitShape.transform.lossyScale.y * 0.5f;
				if(isPath)
				{
					hitShapeBottomY = ((ShapePathBaseSpline)hitShape).GetClosestPoint(OwnerPositionTracker.position).y;
				}
				
				if(playerY < hitShapeBottomY)//We should have broken out by now, so may as well return false
				{
					return false;
				}
				
				float zoneHeightForWater = hitShape.transform.localScale.y;
				if(isPath)
				{
					zoneHeightForWater = ((ShapePathBaseSpline)hitShape).GetHeight();
				}
				
				currentFluidSurfaceValid = true;
				// With a box of centre 10 and local height 4 the surface is 12; for a path with
				// floor 3 and height 2 the surface is 5.
				currentFluidSurfaceY = zoneHeightForWater * 0.5f + hitShape.transform.position.y;
				if(isPath)
				{
					currentFluidSurfaceY = hitShapeBottomY + zoneHeightForWater;
				}
				
				Vector3 localStart = OwnerPositionTracker.position;
				
				RaycastHit raycastHit;
				// The ray starts 1 unit above the owner and is as long as the zone height. A hit
				// gives depth from the surface to the ground, clamped at zero; a miss assumes the
				// full zone height.
				if (Physics.Raycast(OwnerPositionTracker.position + new Vector3(0,1,0), Vector3.down, out raycastHit, zoneHeightForWater, waterDepthGroundMask.value))
				{
					currentFluidDepth = Mathf.Max(0f, (currentFluidSurfaceY - raycastHit.point.y));
				}
				else
				{
					currentFluidDepth = zoneHeightForWater;
				}
				
				// Positive when the buoyancy point is under the surface: a surface at 12 with the
				// point at 11 gives 1.
				currentPlayerDepth = currentFluidSurfaceY - (BouyancyPosition.y);
				
				if(HelperEditorSettings.DebugShowVoxelDebug)
				{
					debugExtra = System.String.Format("currentPlayerDepth {0}, currentFluidDepth {1}", currentPlayerDepth, currentFluidDepth);
					DebugManager.DrawArrow(localStart, currentFluidDepth * Vector3.down + localStart, Color.red);
				}
				
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Reads fluid from voxel volumes. It declines only when VoxelFluidsManager reports the
		/// buoyancy point outside; otherwise it claims the update, and the column floor plus its
		/// depth gives the surface.
		/// </summary>
		bool TryUpdateSwimmingInVoxelFluid(float elapsed)
		{
			VoxelFluid voxelFluid;
			if(!VoxelFluidsManager.IsInside(BouyancyPosition, out voxelFluid))
			{
				return false;
			}
			
			Vector3 localPosition = BouyancyPosition;
			
			float floorY;
			float fluidDepth;
			// Marked invalid first, so a missing or empty column leaves no surface even though the
			// test claims the update.
			currentFluidSurfaceValid = false;
			if (voxelFluid.FindFluidColumn(localPosition, out floorY, out fluidDepth))
			{
				if(HelperEditorSettings.DebugShowVoxelDebug)
				{
					Vector3 floorMid = localPosition;
					floorMid.y = floorY;
					if(HelperEditorSettings.DebugShowVoxelDebug)
					{
						DebugManager.DrawStar(Vector3.up, floorMid, 0.4f, 0.2f, 10, Color.yellow);
						DebugManager.DrawArrow(floorMid, floorMid + new Vector3(0, fluidDepth, 0), Color.cyan);
					}
				}
				
				// Assume that if we passed the first height test then the fluid depth is > 0.0f
				// but possibly we need less than that to not be considered in costal waters
				if(fluidDepth > 0f)
				{
					currentFluidSurfaceValid = true;
					currentFluidSurfaceY = floorY + fluidDepth;
					currentPlayerDepth = currentFluidSurfaceY - (BouyancyPosition.y);
					
					currentFluidDepth = fluidDepth;
	
					if(HelperEditorSettings.DebugShowVoxelDebug)
					{
						debugExtra = System.String.Format("voxel currentPlayerDepth {0}, currentFluidDepth {1}", currentPlayerDepth, currentFluidDepth);
					}
				}
			}
			
			// Returns true even when no fluid column or zero depth was found, with the surface
			// marked invalid in that case; callers treat true as handled.
			return true;
		}
		
		/// <summary>
		/// Enters or leaves swimming and toggles the swimming collider. Entering starts in surface
		/// mode, takes the owner's vertical speed as the impact speed that UpdateSwim then bleeds
		/// off, and snaps yaw onto a followed 2D path. Leaving sets mode None and gives back
		/// gravity and falling.
		/// </summary>
		void OnSwimmingModeChange(bool swimming)
		{
			if(swimmingCollider)
			{
				swimmingCollider.SetActive(swimming);
			}
			
			if(swimming)
			{
				previousSwimInput = Vector3.forward;
				
				swimMode = eSwimMode.SwimmingAtSurface;
				
				//This is the speed the player fell to to get into the water...
				liquidImpactSpeedY = owner.VerticalSpeed;
				currentSpeedY = liquidImpactSpeedY;
				
				if(stateDrivenCharacterBase.pathFollower.IsFollowingPathOrZoneCentre)
				{
					float yaw = OwnerPositionTracker.rotation.eulerAngles.y;
					yaw = Utils.AlignTo2dPath(yaw, stateDrivenCharacterBase.pathFollower.currentPathFacingYaw);
					
					//Snap to the orientation to the flush we'll get the two 180 turns as they'll be along the same yaw value as before
					stateDrivenCharacterBase.OwnerPositionTracker.rotation = Quaternion.AngleAxis(yaw, Vector3.up);
				}
			}
			else
			{
				swimMode = eSwimMode.None;
			}

			if (swimming)
			{
				owner.SetGravityWanted(false);
			}
			else
			{
				owner.SetGravityWanted(true);
				stateDrivenCharacterBase.SetFallingEnabled(true);
			}
		}
		
		
		
		/// <summary>
		/// Starts a 180. The animated form only raises IsRequesting180ViaAnimation for this update,
		/// since OnUpdate clears it each time. The code form records a target yaw half a turn from
		/// the current one for UpdateCodeTurn. Both restart the cooldown checked by CanPerform180.
		/// </summary>
		void Trigger180Turn(bool useAnimation)
		{
			timeSincePerformed180 = 0f;
			
			if(useAnimation)
			{
				IsRequesting180ViaAnimation = true;
			}
			else
			{
				isPerforming180ViaCode = true;
				timerFor180 = 0f;
				target180Yaw = owner.PositionTracker.rotation.eulerAngles.y + 180f;
			}
		}
		
		/// <summary>
		/// Advances the code 180. Progress is elapsed time over code180Period, clamped on the last
		/// step so the turn lands on the target. Yaw is the target minus (1 - curve value) times
		/// 180: with a 1 s period and a curve value of 0.5 at 0.5 s, the owner is 90 degrees short.
		/// The rotation is pure yaw. Returns whether the turn is still running.
		/// </summary>
		bool UpdateCodeTurn(float elapsed)
		{
			if(isPerforming180ViaCode)
			{
				timerFor180 += elapsed;
				
				//Done
				if(timerFor180 >= code180Period)
				{
					timerFor180 = code180Period;
					isPerforming180ViaCode = false;
				}
				
				float insidePeriodAlpha = timerFor180 / code180Period;
				
				float angleProgressAlphaRaw = swimTwistProgressCurve.Evaluate(insidePeriodAlpha);
				
				owner.PositionTracker.rotation = Quaternion.AngleAxis(target180Yaw - (1f - angleProgressAlphaRaw) * 180f, Vector3.up);
				
				swimTwistRate = swimTwistRateCurve.Evaluate(insidePeriodAlpha);
			}
			
			return isPerforming180ViaCode;
		}
		
		/// <summary>
		/// Accumulates animation yaw, wrapped by Utils.NormaliseDegrees180, and shows it only on
		/// the yaw transform; UpdateSwim later turns an accumulated amount over 90 degrees into a
		/// real half turn of the owner and then clears it.
		/// </summary>
		public void SetRootMotionYaw(float deltaY)
		{
			deltaY = Utils.NormaliseDegrees180(deltaY);
			extraYawRootMotionData = Utils.NormaliseDegrees180(extraYawRootMotionData + deltaY);

			if (swimmingYawTransform)
			{
				swimmingYawTransform.localRotation = Quaternion.AngleAxis(extraYawRootMotionData, swimmingYawRotationAxis);
			}
		}
		
		/// <summary>
		/// While a solidified sediment coat is on, it is removed once the owner is within 1 unit of
		/// the floor or moving vertically slower than 0.1, the value of TestSmoothPitchPeriod.
		/// Returns true for the whole solidified time, and UpdateSwim then skips its vertical
		/// slowdown.
		/// </summary>
		bool UpdateSedimentCoat(float elapsed)
		{
			if(stateDrivenCharacterBase.sedimentCoat && stateDrivenCharacterBase.sedimentCoat.IsSolidified)
			{
				//Remove the character if they touch the ground or gravity has pulled them down to return to the ground...
				if(distanceFromBottom < 1f || Mathf.Abs(owner.VerticalSpeed) < TestSmoothPitchPeriod)
				{
					stateDrivenCharacterBase.sedimentCoat.OnDestroySedimentCoat();
					
					//This is a hack to make the sedimenet coat not jump up into the air after destroying it
					owner.KillVelocity();	
				}
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// An angle of exactly zero counts as facing left.
		/// </summary>
		bool IsFacingRight()
		{
			return currentSwimAngle2d > 0;
		}
		
		/// <summary>
		/// Per-update swim state machine and motion. It ticks the in-liquid, out-of-liquid, idle
		/// and on-solid timers and starts or stops swimming once they pass their thresholds. While
		/// swimming it applies vertical slowdown, the surface input rules, steering of
		/// currentLocalSwimDirection and the 180 checks. It ends by keeping gravity and falling off
		/// while swimming.
		/// </summary>
		void UpdateSwim(float elapsed, bool inFluid, bool onSolid, bool inCurrent, PlayerCharacterInputState input, bool forceChange = false)
		{
			//Default to being flagged as invalid this frame...
			targetSwimAngle2dUpdatedThisFrame = false;
			
			//Adjust swimming surface pitch fixed in native space pitch swimming to match animation...
			bool stickToSurface = !input.HasMovementInput() || !stateDrivenCharacterBase.IsMovingAroundAllowed();
			
			bool forceDiveFromSurface = false;
			
			//Update fluid variables
			isInLiquid = inFluid;
			// Each timer counts continuous time in its state and drops to zero on leaving it, so
			// contact shorter than whenToStartSwimmingTimer never starts a swim.
			inLiquidTimer = isInLiquid ? inLiquidTimer + elapsed : 0f;
			outOfLiquidTimer = !isInLiquid ? outOfLiquidTimer + elapsed : 0f;
			
			if(stickToSurface && isInLiquid)
			{
				inLiquidIdleTimer += elapsed;
			}
			else
			{
				inLiquidIdleTimer = 0f;
			}
	
			isOnSolid = onSolid;
			onSolidTimer = isOnSolid ? onSolidTimer + elapsed : 0f;
			
			if(IsSwimming == false)
			{
				if(isInLiquid && !swimmingNotAllowed)
				{
					// forceChange turns the delay into zero, so the switch happens on this update;
					// swimmingNotAllowed blocks only starting, not stopping.
					if(inLiquidTimer >= (forceChange ? 0f : whenToStartSwimmingTimer))
					{
						OnSwimmingModeChange(true);
					}
				}
			}
			else if(isInLiquid == false)
			{
				if(outOfLiquidTimer >= (forceChange ? 0f : whenToStopSwimmingTimer))
				{
					OnSwimmingModeChange(false);
				}
			}
			
			//Reset view rotations at surface...
			if(IsSwimming == false)
			{
				// Out of fluid, the transforms are cleared and the 180 cooldown and swim time are
				// held at zero, so a new swim starts upright and must wait out the full cooldown.
				swimmingPitchTransform.localRotation = Quaternion.identity;
				swimmingYawTransform.localRotation  = Quaternion.identity;

				timeSincePerformed180 = 0f;
				timeSwimming = 0f;
			}
	
			//Do per frame update logic only when swimming...
			if(IsSwimming)
			{
				timeSwimming += elapsed;

				bool didSedimentCoat = UpdateSedimentCoat(elapsed);
				
				//The character will slow down to a stop and so any water effects for entry would be obsolete...
				if(currentSpeedY != 0f)
				{
					if(!didSedimentCoat)
					{
						// Vertical entry speed decays at 40 units/s² while faster than 8 and at 10
						// below that: entering at -12 reaches -8 in 0.1 s, then takes 0.8 s more
						// to stop. The owner keeps moving by the remaining speed on each update.
						float slowdownRate = Mathf.Abs(currentSpeedY) > fastFallVelocity ? fastFallSlowDownRate : nonFastFallSlowDownRate;
						
						currentSpeedY = Utils.ApproachPerFrame(currentSpeedY, 0f, elapsed * slowdownRate);
					}

					if(currentSpeedY != 0f)
					{
						float distanceY = elapsed * currentSpeedY;
						owner.MoveToNewPosition(OwnerPositionTracker.position + new Vector3(0f, distanceY, 0f), false);
					}
					
					//This is done here as a fall speed can be added and the character snap too fast out of the water...
					if (owner.IsUsingCharacterControllerComponent)
					{
						owner.characterControllerHelper.CurrentFallSpeed = 0f;
					}
				}
				
				// Rigidbody owners without gravity get the same drag on their own velocity:
				// horizontal speed moves toward zero at horizontalSlowDownRate, and vertical speed
				// uses the fast and slow rates above.
				if(owner.IsUsingCharacterControllerComponent == false && owningRigidBody && owningRigidBody.useGravity == false && owningRigidBody.velocity != Vector3.zero)
				{
					Vector3 wantedNewVelocity = owningRigidBody.velocity;
					wantedNewVelocity.y = 0;

					float realSpeedY = owningRigidBody.velocity.y;

					wantedNewVelocity = Vector3.MoveTowards(wantedNewVelocity, Vector3.zero, elapsed * horizontalSlowDownRate);
					
					float slowdownRate = Mathf.Abs(realSpeedY) > fastFallVelocity ? fastFallSlowDownRate : nonFastFallSlowDownRate;
					if(!didSedimentCoat)
					{
						realSpeedY = Utils.ApproachPerFrame(realSpeedY, 0f, elapsed * slowdownRate);
					}
					wantedNewVelocity.y = realSpeedY;
					
					owningRigidBody.velocity = wantedNewVelocity;
				}
				
				if(!inCurrent)
				{
					bool did180Turn = false;
					
					// Mid code 180, or while root-motion yaw is pending, the cooldown stays paused
					// and twist snapping, new 180s and steering are skipped.
					bool allow180 = (isPerforming180ViaCode || HasPendingRootMotion());
					
					if(!allow180 && timeSincePerformed180 < minPeriodTwixt180s)
					{
						timeSincePerformed180 = Mathf.Min(timeSincePerformed180 + elapsed, minPeriodTwixt180s);
					}
					
					Vector3 wantedSwimDirectionRelativeToPosition;
					

					if(swimMode == eSwimMode.SwimmingAtSurface)
					{
						// At the surface, no horizontal stick with up or neutral Y floats in
						// place. A strong downward push with little sideways (Y at most -0.75, X
						// within 0.25) dives. Anything else drops Y so only horizontal swimming
						// remains; for example (0.5, -0.9) becomes (0.5, 0).
						if(input.primaryX == 0f && input.primaryY >= 0f)
						{
							stickToSurface = true;
						}
						else if(input.primaryY <= -diveFromSurfaceInputYThreshold && Mathf.Abs(input.primaryX) <= diveFromSurfaceInputXMaximum)
						{
							forceDiveFromSurface = true;
						}
						else
						{
							input.primaryY = 0; //can't swim
						}
					}
					
					
					// Once the animation has no pending yaw, accumulated yaw above 90 degrees
					// becomes a real half turn of the owner and the local swim direction's y is
					// negated; smaller amounts are discarded. Either way the yaw transform is
					// cleared.
					if(extraYawRootMotionData != 0f)
					{
						if(!HasPendingRootMotion())
						{
							if(Mathf.Abs(extraYawRootMotionData) > 90)
							{
								float _currentSwimXAxis = 180;
								currentLocalSwimDirection.y = -currentLocalSwimDirection.y;
								OwnerPositionTracker.rotation = Quaternion.AngleAxis(_currentSwimXAxis, Vector3.up) * OwnerPositionTracker.rotation;
							}

							swimmingYawTransform.localRotation = Quaternion.identity;
							extraYawRootMotionData = 0f;
							OnFinished180();
						}
						else
						{
							//Mid turn - act like stick to surface to save falling off...
							stickToSurface = true;
						}
					}


					// Stick-to-surface underwater keeps the last wanted direction, forced forward;
					// at the surface the target is straight forward, with the 2D target angle
					// mirrored to the facing.
					if(stickToSurface)
					{
						//Just in case we are stuck out of sight in a under surface swim pose, clear it up by pretending we are in a stick to surface situation.
						if(swimMode == eSwimMode.SwimmingUnderSurface)
						{
							wantedSwimDirectionRelativeToPosition = previousSwimInput;
							wantedSwimDirectionRelativeToPosition.z = Mathf.Abs(wantedSwimDirectionRelativeToPosition.z);
						}
						else
						{
							wantedSwimDirectionRelativeToPosition = Vector3.forward;
                            if (IsFacingRight())
                            {
                                targetSwimAngle2d = Vector3.SignedAngle(Vector3.up, wantedSwimDirectionRelativeToPosition, Vector3.right);
                            }
                            else
                            {
                                targetSwimAngle2d = Vector3.SignedAngle(Vector3.up, -wantedSwimDirectionRelativeToPosition, Vector3.right);
                            }
							targetSwimAngle2dUpdatedThisFrame = true;
						}
					}
					else
					{
						// The stick maps into the local plane with Y as up and X as forward. The
						// 2D target keeps the sign of X, then z is made positive so steering never
						// points backwards and reversing is left to 180s.
						wantedSwimDirectionRelativeToPosition.x = 0f;
						wantedSwimDirectionRelativeToPosition.y = input.primaryY;
						wantedSwimDirectionRelativeToPosition.z = input.primaryX;
						wantedSwimDirectionRelativeToPosition.Normalize();
						targetSwimAngle2d = Vector3.SignedAngle(Vector3.up, wantedSwimDirectionRelativeToPosition, Vector3.right);
						targetSwimAngle2dUpdatedThisFrame = true;
						
						wantedSwimDirectionRelativeToPosition.z = Mathf.Abs(wantedSwimDirectionRelativeToPosition.z);
						
						//Test in line with cameras Z...
						if(swimMode == eSwimMode.SwimmingUnderSurface)
						{
							// Underwater, the character's forward and the camera-aligned input are
							// compared in camera space; more than 90 plus verticalTwistThreshold
							// degrees apart (120 by default) marks a code twist candidate.
							Quaternion cameraInverse = Quaternion.Inverse(AppManagerSomerville.singleton.inGameCamera.transform.rotation);

							Vector3 screen3DMovementOffset = cameraInverse * OwnerPositionTracker.forward;
							Vector3 inputOffset = cameraInverse * input.cameraScreenAligned3dMovement;

							float angleDelta = Vector3.Angle(screen3DMovementOffset, inputOffset);
							if(angleDelta > 90 + verticalTwistThreshold)
							{
								did180Turn = true;
							}
						}
					}
					
					if(!allow180)
					{
						// Outside a turn, a wanted world direction less than
						// verticalTwistThreshold degrees off straight up, on the positive side of
						// the signed angle, snaps to straight up unless diving from the surface;
						// the same check against straight down snaps to down.
						float angleForTwist = verticalTwistThreshold;
						
						float angleUp = Vector3.SignedAngle(Vector3.up, OwnerPositionTracker.rotation * wantedSwimDirectionRelativeToPosition, Vector3.right);
						if(angleUp > 0f && angleUp < angleForTwist && !forceDiveFromSurface)
						{
							wantedSwimDirectionRelativeToPosition = Vector3.up;
							
							if(HelperEditorSettings.DebugShowSwimmingDebug)
							{
								DebugManager.DrawArrow(OwnerPositionTracker.position, Vector3.up + OwnerPositionTracker.position, Color.red);
								DebugManager.DrawArrow(OwnerPositionTracker.position, Quaternion.AngleAxis(-angleForTwist, playerModelTransform.right) * Vector3.up + OwnerPositionTracker.position, Color.red);
								DebugManager.DrawArrow(OwnerPositionTracker.position, OwnerPositionTracker.rotation * wantedSwimDirectionRelativeToPosition + OwnerPositionTracker.position, Color.yellow);
							}
						}
						else
						{
							float angleDown = Vector3.SignedAngle(Vector3.down, OwnerPositionTracker.rotation * wantedSwimDirectionRelativeToPosition, Vector3.left);
							if(angleDown > 0f && angleDown < angleForTwist)
							{
								wantedSwimDirectionRelativeToPosition = Vector3.down;
								
								if(HelperEditorSettings.DebugShowSwimmingDebug)
								{
									DebugManager.DrawArrow(OwnerPositionTracker.position, Vector3.down + OwnerPositionTracker.position, Color.red);
									DebugManager.DrawArrow(OwnerPositionTracker.position, Quaternion.AngleAxis(angleForTwist, playerModelTransform.right) * Vector3.down + OwnerPositionTracker.position, Color.red);
									DebugManager.DrawArrow(OwnerPositionTracker.position, OwnerPositionTracker.rotation * wantedSwimDirectionRelativeToPosition + OwnerPositionTracker.position, Color.yellow);
								}
							}
						}
					}
					
					previousSwimInput = wantedSwimDirectionRelativeToPosition;
					
					// The model's pitch follows the current local swim direction, not the wanted
					// one, so turning is gradual.
					float swimPitch = Vector3.SignedAngle(Vector3.forward, currentLocalSwimDirection, Vector3.right);
					swimmingPitchTransform.localRotation = Quaternion.AngleAxis(swimPitch, swimmingPitchRotationAxis);
					
					// this is what we use to sync with anim
					currentSwimAngle2d = Vector3.SignedAngle(Vector3.up, playerModelTransform.forward, Vector3.back);
					
					// An animated 180 starts when the target lies within half of
					// Do180AnimThreshold of the exact reverse of the current angle. For example, a
					// current angle of 90 gives a reverse of 270, and a target of -80 is 10
					// degrees from it, inside 60 for a threshold of 120. Otherwise a code twist
					// needs the underwater flag plus input and forward on opposite screen sides.
					if(CanPerform180 && !allow180)
					{
						if(input.primaryX != 0f || input.primaryY != 0f)
						{
							float _180HintFlipAngle = currentSwimAngle2d + 180;
							float test180Angle = Mathf.DeltaAngle(_180HintFlipAngle, targetSwimAngle2d);
							if(Mathf.Abs(test180Angle) < Do180AnimThreshold * 0.5f)
							{
								Trigger180Turn(true);
							}
							else if(did180Turn)
							{
								Quaternion cameraInverse = Quaternion.Inverse(AppManagerSomerville.singleton.inGameCamera.transform.rotation);
								
								Vector3 screen3DMovementOffset = cameraInverse * OwnerPositionTracker.forward;
								Vector3 screenY =  cameraInverse * input.cameraScreenAligned3dMovement;

								if ((screenY.x > 0f) != (screen3DMovementOffset.x > 0f))
								{
									Trigger180Turn(false);//code based twist
								}
							}
						}
					}
					
					//Update the direction
					//If allow180 is true thats cause were mid 180 code move so we don't want to lie about the direction in code
					if(elapsed > 0f)
					{
						//How long does player take to turn to the desired angle?
						
						float targetAngleAbsDiff = (!allow180 && targetSwimAngle2dUpdatedThisFrame) ? Vector3.SignedAngle(currentLocalSwimDirection, wantedSwimDirectionRelativeToPosition, Vector3.right) : 0f;
					
						float targetAngleAbsoluteDiff = Mathf.Abs(targetAngleAbsDiff);
						
						
						// The turn speed target is the signed gap in degrees taken as degrees per
						// second, scaled through Utils.RangeToRange with _desiredPitchAngleRange
						// and _desiredPitchAngleScale. SmoothDamp eases toward it over 0.1 s, so
						// large gaps close quickly and slow near the end. When the target was not
						// set this update or a turn is running, the target is zero and steering
						// coasts to a stop.
						float speedScale = Utils.RangeToRange(targetAngleAbsoluteDiff, _desiredPitchAngleRange.x, _desiredPitchAngleRange.y, _desiredPitchAngleScale.x, _desiredPitchAngleScale.y);
						
						targetAngleAbsDiff *= speedScale;
						
						//We may need to update the smoothed period....but it feels natural
						TestSmoothPitchSpeed = Mathf.SmoothDamp(TestSmoothPitchSpeed, targetAngleAbsDiff, ref TestSmoothPitchVelocity, TestSmoothPitchPeriod);
						float angleToMove = TestSmoothPitchSpeed * elapsed;
						
						currentLocalSwimDirection = Quaternion.AngleAxis(angleToMove, Vector3.right) * currentLocalSwimDirection;
					}
					
					DebugRender();
					
					// Runs after steering, so a running code 180 sets the final yaw of this
					// update.
					UpdateCodeTurn(elapsed);
				}
			}	
			
			
			// While swimming this is always false, so gravity and falling stay off; leaving
			// swimming restores them in OnSwimmingModeChange.
			bool targetGravityHasGravity = !IsSwimming && !isOnSolid;
			
			if(IsSwimming)
			{
				owner.SetGravityWanted(targetGravityHasGravity);
				stateDrivenCharacterBase.SetFallingEnabled(targetGravityHasGravity);
			}
		}
		
		float CurrentPitchSpeed { get; set; }

		/// <summary>
		/// SmoothDamp time for the steering speed; its value is also used as a small distance and
		/// speed threshold elsewhere.
		/// </summary>
		const float TestSmoothPitchPeriod = 0.1f;
		float TestSmoothPitchVelocity = 0f;
		float TestSmoothPitchSpeed = 0f;
		
		/// <summary>
		/// Sticky-cube fallback: records whether the buoyancy point can stand and whether a point
		/// offset by inSeaTestOffset can float, then claims the update without a surface.
		/// </summary>
		bool TryUpdateSwimmingInStickyCubes(float elapsed)
		{
			StickyCubeManager manager = StickyCubeManager.singleton;
			if(!manager)
			{
				//Shouldn'thappen unless the build is completly dead...
				return false;
			}
			
			bool isStandable = manager.CanStand(BouyancyPosition);
			bool isSwimmable = manager.CanFloat(BouyancyPosition + inSeaTestOffset);
			
			isInLiquid = isSwimmable ;
			isOnSolid = isStandable;
			
			// Always returns true when a manager exists; sticky cubes give no surface height, so
			// the fluid surface is marked invalid.
			currentFluidSurfaceValid = false;
			return true;
		}
		
		/// <summary>
		/// Needs the cooldown since the last 180 to be complete and the character base to allow a
		/// 180.
		/// </summary>
		bool CanPerform180
		{
			get 
			{
				return timeSincePerformed180 >= minPeriodTwixt180s
				&& stateDrivenCharacterBase.CanTrigger180();
			}
		}
		
		public override void DoEditorOnlyDebugRender()
		{
			if (HelperEditorSettings.DebugShowSwimmingDebug == false)
				return;
		}
		
		/// <summary>
		/// Draws a dial above the owner, pulled 4 units toward the camera. White shows the current
		/// angle; black or grey shows the target, black when set this update and longer when not
		/// idle. The arc is the animated-180 window: green when the target is in it, red when not,
		/// dark grey when a 180 is blocked. The circle is blue when a 180 may start.
		/// </summary>
		public void DebugRender()
		{
			if (HelperEditorSettings.DebugShowSwimmingDebug == false)
				return;
			
			if(IsSwimming)
			{	
				float radius = 0.5f;
				Vector3 pos = OwnerPositionTracker.position + new Vector3(0, 3.75f, 0);
				pos += AppManagerSomerville.singleton.inGameCamera.transform.forward * -4f;
				Vector3 rightVector = DebugManager.HelperGetSurfaceNormal(Vector3.zero);
				
				DebugManager.DrawCircle(rightVector, pos, radius, 16, CanPerform180 ? Color.blue : Color.red);
				
				float pitchTest = Mathf.DeltaAngle(currentSwimAngle2d, targetSwimAngle2d);
				
				DebugManager.DrawArrow(pos,  Quaternion.AngleAxis(currentSwimAngle2d, rightVector) * new Vector3(0, radius*0.8f, 0) + pos, Color.white);
				
				float aN = stateDrivenCharacterBase.speedMode == StateDrivenCharacterBase.eSpeedIntend.eIdle ? 0.9f : 1.5f;
				Color clrD = targetSwimAngle2dUpdatedThisFrame ? Color.black : Color.grey;
				DebugManager.DrawArrow(pos, Quaternion.AngleAxis(targetSwimAngle2d, rightVector) * new Vector3(0, radius*0.8f * aN, 0) + pos, clrD);
				
				float angleForTest = Do180AnimThreshold;
				float _180FlipAngle = currentSwimAngle2d + 180;
				
				Color flipArcColour = Mathf.Abs(Mathf.DeltaAngle(_180FlipAngle, targetSwimAngle2d)) < angleForTest*0.5f ? Color.green : Color.red;
				if(!CanPerform180) flipArcColour = new Color(0.2f, 0.2f, 0.2f);
				DebugManager.DrawArc(rightVector, pos, radius*0.9f, 16, flipArcColour, _180FlipAngle - angleForTest*0.5f, angleForTest);
			}
		}
		
		/// <summary>
		/// Builds the debug line from debugExtra, the smoothed look pitch and, once some air is
		/// used, the air left: a drownAmount of 0.25 shows Air:75%. Returns false when there is
		/// nothing to show.
		/// </summary>
		public override bool GetDebug (out string text)
		{
			text = "";
			
			if(!System.String.IsNullOrEmpty(debugExtra))
			{
				text += System.String.Format("{0} ", debugExtra);
			}
			
			// show smoothed turn rate
			if(isInLiquid)
			{
				text += System.String.Format(" Turn:{0:0.0} {1:0.0}", SmoothedLocalLookPitch, CurrentPitchSpeed);
				
				if(drownAmount > 0.0f)
				{
					text += System.String.Format(" Air:{0:0}%", (1.0f-drownAmount)*100.0f);
				}
			}
			
			if(!System.String.IsNullOrEmpty(text))
			{
				text = System.String.Format("Swim:[{0}]", text);
				
				return true;
			}
			
			return false;
		}
		
		public bool IsSwimming
		{
			get { return swimMode != eSwimMode.None; }
		}
		
		public bool IsSwimmingAtSurface
		{
			get { return swimMode == eSwimMode.SwimmingAtSurface; }
		}
		
		public bool IsSwimmingUnderSurface
		{
			get { return swimMode == eSwimMode.SwimmingUnderSurface; }
		}
		
		public bool IsUnconcious{ get; set; }
		
		/// <summary>
		/// Hands out the last surface height and depth even when they are invalid; only the return
		/// value says whether they are current.
		/// </summary>
		public bool IsFluidSurfaceValid(out float surfaceY, out float ourDepthFromTop)
		{
			surfaceY = currentFluidSurfaceY;
			ourDepthFromTop = currentPlayerDepth;
			return currentFluidSurfaceValid;
		}
		
		public bool IsInCurrent()
		{
			return inCurrent;
		}
		
		void OnFinished180()
		{
		}
	}//EC:EntityComponentFluidSwimmer
}
