using Obi;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Holds a carried bulb on an Obi rope; pulling away from the walkable centre slows John,
	/// builds pull progress and, once it nears 1, breaks the wire and moves on to the next settings
	/// entry.
	/// </summary>
	public class PrototypeHomeDanglingLightbulb : MonoBehaviour
	{
		[System.Serializable]
		public class wireSettings
		{
			public Transform wireAttachPointOnCeiling;
			public ObiParticleAttachment particleAttachment;

			[Header("Walkable range")]
			public Transform centerOfWalkableRangeOnFloor;

			[Header("Breaking the wire")]
			public Transform optionalApproachThisPointToBreakWire;
			public System.Collections.Generic.List<GameObject> objectsToEnableWhenWireBreaks;
			public System.Collections.Generic.List<GameObject> objectsToDisableWhenWireBreaks;
			[Header("Wire settings")]
			public float wireLength = 0.6f;
			/// <summary>
			/// Slowdown ramps linearly between these two distances; they must differ or the ramp
			/// divides by zero.
			/// </summary>
			public float johnSlowsAtDistance = 1.5f;
			public float johnHaltsAtDistance = 2.5f;
			[Header("Timing")]
			public float pullDurationBeforeArmTrembleBegins = 1f;
			public float trembleDurationBeforeWireBreaks = 1f;
			/// <summary>
			/// Full cone width in degrees; John must stand within half of it on either side of the
			/// break point.
			/// </summary>
			public float approachThisPointAngleTolerance = 90f;


		}

		// Serialised fields
		[Header("When to start 'pulling' on the wire")]
		public float startPullingWireWhenWalkSpeedLimitedTo = 0.2f;
		/// <summary>
		/// Used as the pull-direction angle that gives full pull progress; 90 gives none, and the
		/// value must not equal 90.
		/// </summary>
		public float johnMustFaceAwayWithThisAngleTolerance = 60f;
		[Header("Wire length fudge")]
		public float wireLengthIncreaseWhenPulledSlightly = 0.2f;
		public float wireLengthIncreaseWhenPulledFully = 0.3f;
		[Header("Placeholder animation while pulling the wire")]
		public float armStartsTremblingAtPullProgressPoint = 0.7f;
		public float leanDistanceBeforeTremble = 0.35f;
		public float extraLeanDuringTremble = 0.2f;
		public AnimationCurve leanSpeed = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		public float bulbTiltAngle = -85f;
		public float bulbTiltAngleWhenLeaning = -45f;
		public float trembleAmplitude = 0.005f;
		public float trembleFreqency = 63f;

		// Settings when the game starts
		public wireSettings settingsBeforeWireBreaks;

		// Wire settings to gradually 'break' the wire.
		[Header("After 'breaking' the wire from the ceiling, it's possible to break it again if this list has more than one entry.")]
		public System.Collections.Generic.List<wireSettings> settingsAfterWireBreaks;

		[Header("ObiRope elements")]
		public CharacterItemInteractionSimpleCarry bulbPickup;
		public Transform obiRopeAnchorPoint; // Move this up and down when the rope breaks
		public ObiRopeCursor obiRopeCursor;
		public ObiRope obiRope;

		[Header("Debug options")]
		public bool debugDrawPullProgressBar = false;
		public bool debugDrawWalkableArea = true;

		PlayerCharacterInput playerCharacterInput = new PlayerCharacterInput();

		Vector3 directionFromCentreToJohn = Vector3.zero;
		float johnDistanceFromCenter = 0f;
		Vector3 bulbDefaultCarryOffset = Vector3.zero; // We read it from the carried item at Start
		bool wasCarryingBulbOnPreviousFrame = false;

		// Pull progress
		float pullProgress = 0f;

		// Wire breaking
		float floorHeight = 0f;
		Vector3 directionFromCenterToAreaWhereWireBreaks = Vector3.zero;
		int numberOfTimesWireHasBroken = 0;
		/// <summary>
		/// Starts as the pre-break settings, then becomes settingsAfterWireBreaks entries in order
		/// as the wire breaks.
		/// </summary>
		wireSettings currentSettings;

		void Start()
		{
			// Store the default bulb carry offset
			bulbDefaultCarryOffset = bulbPickup.carryOnOffset;

			// Start at the first settings
			currentSettings = settingsBeforeWireBreaks;
		}

		void Update()
		{
			// Ready?
			if (AppManagerSomerville.IsGameAndMainPlayerReady && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase != null && obiRopeCursor != null)
			{
				// Hold the bulb?
				if (bulbPickup.IsInUse)
				{
					// Update measurements
					UpdateMeasurements();

					// Change John's speed
					ChangePlayerSpeed();

					// Update pull progress - must happen after 'ChangePlayerSpeed'!
					UpdatePullProgress();

					// Animate the interaction - must happen after 'UpdatePullProgress'!
					AnimateTheCarriedBulb();

					// Is the wire about to break?
					CheckIfWireShouldBreakNow();

					// For doing the "just started picking up" stuff
					wasCarryingBulbOnPreviousFrame = true;
				}
				else
					if(wasCarryingBulbOnPreviousFrame == true)
					{
						// Was carrying on the last frame - restore John's speed
						AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefWalkSpeedMultiplier = 1f;
						AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefRunSpeedMultiplier = 1f;
						wasCarryingBulbOnPreviousFrame = false;
					}

				// Wire length fudge
				AdjustWireSlack();
			}
        }


		void UpdateMeasurements()
		{
			// Distances are measured flat on the floor plane, so height differences never affect
			// slowdown or pull.
			directionFromCentreToJohn = AppManagerSomerville.Helper_PlayerEntity.transform.position - currentSettings.centerOfWalkableRangeOnFloor.position;
			directionFromCentreToJohn.y = 0f;
			johnDistanceFromCenter = directionFromCentreToJohn.magnitude;

			if(currentSettings.optionalApproachThisPointToBreakWire != null)
			{
				directionFromCenterToAreaWhereWireBreaks = currentSettings.optionalApproachThisPointToBreakWire.position - currentSettings.centerOfWalkableRangeOnFloor.position;
				directionFromCenterToAreaWhereWireBreaks.y = 0f;
			}
		}
		void ChangePlayerSpeed()
		{
			// Make John move slower the further away he is? (increases with pull progress)
			if(AppManagerSomerville.IsGameReady && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase != null)
			{
				// Example: slows at 1.5, halts at 2.5, John at 2.0 gives a distance factor of 0.5.
				float distanceFactor = Mathf.Clamp01((johnDistanceFromCenter - currentSettings.johnSlowsAtDistance) / (currentSettings.johnHaltsAtDistance - currentSettings.johnSlowsAtDistance));
				// Normalised, so the factor only depends on facing; facing back
				// toward the centre makes it negative and speeds John up.
				float directionFactor = Vector3.Dot(directionFromCentreToJohn.normalized, AppManagerSomerville.Helper_PlayerEntity.transform.forward);

				// Calculate both additively?
				float speedMultiplier = 1f - distanceFactor * directionFactor;
				float counteractMaxSpeed = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase._runTargetSpeed;
				// Divided by the run target speed so the multiplier counteracts it; a zero target
				// speed gives zero instead of dividing by zero.
				float finalSpeedMultiplier = counteractMaxSpeed == 0f ? 0f : speedMultiplier / counteractMaxSpeed;

				AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefWalkSpeedMultiplier = finalSpeedMultiplier;
				AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefRunSpeedMultiplier = finalSpeedMultiplier;
				AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefTransitionTime = 0f;
			}
		}

		void AnimateTheCarriedBulb()
		{
			// Make the bulb move whilst John is pulling it
			Vector3 defaultBulbPos = bulbPickup.transform.parent.TransformPoint(bulbDefaultCarryOffset);
			Vector3 newBulbPos = defaultBulbPos;
			if(pullProgress > 0f)
			{
				// Lean John towards the center of the ceiling
				// Also tilt the bulb's angle?
				Vector3 directionFromJohnToCeiling = (defaultBulbPos - currentSettings.wireAttachPointOnCeiling.position).normalized;
				Vector3 leanTarget = defaultBulbPos + directionFromJohnToCeiling * leanDistanceBeforeTremble;

				// Fake FK placeholder animation, prevents non-linear results at the end (e.g. in cases where the curve doesn't hit 1.0 exactly)
				float placeholderFK = leanSpeed.Evaluate(pullProgress / armStartsTremblingAtPullProgressPoint);
				newBulbPos = Vector3.Lerp(defaultBulbPos, leanTarget, placeholderFK);


				// Make the arm tremble before the wire breaks?
				if(pullProgress > armStartsTremblingAtPullProgressPoint && numberOfTimesWireHasBroken < settingsAfterWireBreaks.Count)
				{
					// Lean even more
					float leanAlpha = (pullProgress - armStartsTremblingAtPullProgressPoint) / (1f - armStartsTremblingAtPullProgressPoint);
					newBulbPos += directionFromJohnToCeiling * extraLeanDuringTremble * leanAlpha;

					// Animate a fake arm movement (Just sine wave, up/down)
					Vector3 directionToCeiling = (newBulbPos - AppManagerSomerville.Helper_PlayerEntity.gameObject.transform.position);
					newBulbPos += directionToCeiling * Mathf.Sin(Time.timeSinceLevelLoad * trembleFreqency) * trembleAmplitude;
				}
			}

			// Apply it as a relative offset in the bulb's parent's space
			Vector3 newCarryOffset = bulbPickup.transform.parent.InverseTransformPoint(newBulbPos);
			bulbPickup.carryOnOffset = newCarryOffset;
			// Tilt uses raw pull progress, so it keeps changing through the tremble phase as well.
			bulbPickup.carryOnEuler = new Vector3(Mathf.Lerp(bulbTiltAngle, bulbTiltAngleWhenLeaning, pullProgress), 0f, 0f);
		}

		void UpdatePullProgress()
		{
			// Tug on the wire?
			bool tugging = false;
			playerCharacterInput.OnReadInputs(true, false, 0f, 0f);
			Vector3 input3d = new Vector3(playerCharacterInput.InputState.cameraFloorAligned3dMovementX,
				0f,
				playerCharacterInput.InputState.cameraFloorAligned3dMovementZ);
			float inputMagnitude = input3d.magnitude;



			// Tugging only counts once the distance slowdown has pushed the walk multiplier below
			// the threshold, so ChangePlayerSpeed must run first.
			if(AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefWalkSpeedMultiplier < startPullingWireWhenWalkSpeedLimitedTo &&
				inputMagnitude > 0.1f)
			{
				// Are we facing away from the player?
				float angleBetweenPlayerEntityFacingDirAndPullingDir = Vector3.Angle(input3d, directionFromCentreToJohn);
				// Stick input must point roughly away from the centre, within 90 degrees of the
				// centre-to-John direction.
				if(angleBetweenPlayerEntityFacingDirAndPullingDir < 90f)
				{
					// Part 1: Constant approach of pull progress towards 'tremble meter' before he reaches the limit and the wire breaks off
					tugging = true;
					float lengthOfInput3dThisFrame = input3d.magnitude;
					if(pullProgress < armStartsTremblingAtPullProgressPoint)
					{
						// Not trembling yet, smoothly, Pull up the 'pull progress ¨
						float durationFactor = lengthOfInput3dThisFrame / currentSettings.pullDurationBeforeArmTrembleBegins;
						pullProgress += durationFactor * Time.deltaTime;
					}
					else
					{
						// Pulling until the wire breaks
						// The division line here is, of course, at the z of armStartsTremblingAtPullProgressPoint
						float durationFactor = lengthOfInput3dThisFrame / (currentSettings.trembleDurationBeforeWireBreaks / (1f - armStartsTremblingAtPullProgressPoint));
						pullProgress += durationFactor * Time.deltaTime;
					}



					// Part 2: Only increase it as John turns to face towards the point where he can finally break the wire.

					// Get a percentage of how close to 'directly approaching the desired point' they are, based on the configurable angle tolerance
					float angleFactor = 1f;
					// Caps progress by the input angle: 1 when it equals
					// johnMustFaceAwayWithThisAngleTolerance, 0 at 90 degrees.
					float directionFactor = Mathf.Clamp01((angleBetweenPlayerEntityFacingDirAndPullingDir - 90f) / (johnMustFaceAwayWithThisAngleTolerance - 90f));
					angleFactor = directionFactor;


					// Bonus nuance! Also, support delicate and more aggressive player inputs
					// This is a cheeky, entirely invented system about how 'pulling' also requires a degree of exaggerated stick movement, and not when sticking a stick forward only slightly!
					// The inputMagnitude also needs to be < 0.7f or something to guarantee the added pull progress is above 0
					if(inputMagnitude < 0.7f)
					{
						// Light stick input caps progress at its magnitude, so a gentle push can
						// never reach the break threshold.
						angleFactor = Mathf.Min(directionFactor, inputMagnitude);
					}

					// Finally, apply the found 'angleFactor' limit on pull progress'
					pullProgress = Mathf.Min(pullProgress, angleFactor);
				}

			}
			// Remove some pull progress?
			if(!tugging)
			{
				// Releasing drains progress at 3 per second, so it takes about a third of a second
				// to go from full to zero.
				pullProgress = Mathf.Clamp01(pullProgress - Time.deltaTime * 3f);
			}
		}

		void CheckIfWireShouldBreakNow()
		{
			// Break the wire when pull progress reaches full?
			if(numberOfTimesWireHasBroken < settingsAfterWireBreaks.Count && pullProgress > 0.98f)
			{
				if(currentSettings.optionalApproachThisPointToBreakWire != null)
				{
					// Does John approach the point where it's okay to break?
					float angleFromCenterToWireBreakingPoint = Vector3.Angle(directionFromCentreToJohn, directionFromCenterToAreaWhereWireBreaks);
					if(angleFromCenterToWireBreakingPoint < currentSettings.approachThisPointAngleTolerance * 0.5f)
					{
						// Okay, break it!
						BreakWire();
					}
				}
				else
				{
					// No point required, just break it
					BreakWire();
				}
			}
		}

		void BreakWire()
		{
			// Each break uses the next list entry; once every entry is used, further breaks are
			// ignored.
			if(numberOfTimesWireHasBroken < settingsAfterWireBreaks.Count)
			{
				// Enable and disable various objects
				foreach(var objectToEnable in currentSettings.objectsToEnableWhenWireBreaks)
				{
					Utils.EnsureActive(objectToEnable, true);
				}
				foreach(var objectToDisable in currentSettings.objectsToDisableWhenWireBreaks)
				{
					Utils.EnsureActive(objectToDisable, false);
				}

				// Break connection with ceiling and floor
				if(currentSettings.particleAttachment)
					currentSettings.particleAttachment.breakThreshold = 1f;

				// Apply the next settings
				currentSettings = settingsAfterWireBreaks[numberOfTimesWireHasBroken];
				// Incremented after indexing, so the first break uses entry 0.
				++numberOfTimesWireHasBroken;
				pullProgress = 0f;

				// Apply the next wire length and Obi attachment point
				obiRopeAnchorPoint.position = currentSettings.wireAttachPointOnCeiling.position;
			}
		}

		void AdjustWireSlack()
		{
		}

        void OnDrawGizmos()
        {
			if(AppManagerSomerville.IsGameReady && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase != null)
			{
				// Only when bulb is carried right now
				if(bulbPickup.IsInUse)
				{
					if(debugDrawPullProgressBar)
					{
						Vector3 playerPos = AppManagerSomerville.Helper_PlayerEntity.gameObject.transform.position;
						Vector3 playerFwdDir = AppManagerSomerville.Helper_PlayerEntity.gameObject.transform.forward;
						Debug.DrawRay(playerPos + playerFwdDir, Vector3.up, Color.magenta);
						Debug.DrawRay(playerPos + playerFwdDir, Vector3.up * pullProgress, Color.green);
					}

					if(debugDrawWalkableArea)
					{
						// Walkable range between limits
						DebugManager.DrawCircle(Vector3.up, currentSettings.centerOfWalkableRangeOnFloor.position, currentSettings.johnSlowsAtDistance, 20, Color.yellow);

						// Fence to approach
						Color fenceColor = Color.red;
						if(numberOfTimesWireHasBroken < settingsAfterWireBreaks.Count)
						{
							// A tolerance of 360 or more, or no break point, means the break can
							// happen from any direction.
							if(currentSettings.optionalApproachThisPointToBreakWire == null || currentSettings.approachThisPointAngleTolerance >= 360f)
							{
								fenceColor = Color.green;
							}
							else
							{
								// Calc angle from Vector3.forward to the exact approach direction, e.g. -30f or 70f
								float centerAngle = Vector3.SignedAngle(Vector3.forward, directionFromCenterToAreaWhereWireBreaks, Vector3.up);
								float halfAngle = currentSettings.approachThisPointAngleTolerance * 0.5f;

								// Draw it green from that angle - halfAngle
								DebugManager.DrawArc(Vector3.up, currentSettings.centerOfWalkableRangeOnFloor.position, currentSettings.johnHaltsAtDistance, 12, Color.green, centerAngle - halfAngle, currentSettings.approachThisPointAngleTolerance);
							}
						}

						// Playable limit
						DebugManager.DrawCircle(Vector3.up, currentSettings.centerOfWalkableRangeOnFloor.position, currentSettings.johnHaltsAtDistance, 20, fenceColor);
					}
				}
			}
        }
    }
}
