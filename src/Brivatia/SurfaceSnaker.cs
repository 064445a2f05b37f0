/*
 * Moves a chain of sphere segments across collision geometry toward a target position, with the
 * head segment steering and every later segment following it. OnUpdate refreshes the target and
 * calls UpdateSnaker, which splits the frame into one or two UpdateTraversal steps. In each step
 * MoveHead turns the head within the plane of a smoothed surface normal and moves it, then puts it
 * back on a surface. After that, AlignSegments drags each later segment to one diameter behind its
 * predecessor, and UpdateSegmentCollisions resolves those segments against the surface. Surface
 * contact comes from StalkerSurfaceManager's quick test when it is enabled, and otherwise from ray
 * casts, sphere casts or an overlap sphere. SurfaceSnakerSegment holds each segment's centre and
 * normal and applies the push or pull that puts it back onto geometry.
 */
using System.Collections.Generic;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
	[ExecuteAlways, AddComponentMenu("brivatia/Entity/SurfaceSnaker")]
	public class SurfaceSnaker : CameraHook
	{
		/// <summary>
		/// Set by OnOwnerTeleported so that the next traversal aligns and resolves the segments
		/// even when MoveHead reports no movement; cleared at the end of UpdateSnaker.
		/// </summary>
		private bool ForceNextUpdate;
		/// <summary>
		/// Set to true whenever a segment falls back to the cast-based surface search; this class
		/// only sets it and never clears it.
		/// </summary>
		public bool SlowSSDUsed;

		/// <summary>
		/// Reads the shared static flag; when true, the head and segments try
		/// QuickSegmentCollisionCheck first and only use casts if it finds nothing.
		/// </summary>
		private bool QuickSurfaceOptimisationIsEnabled
		{
			get
			{
				return StalkerSurfaceManager._OptimisationEnabled;
			}
		}

		/// <summary>
		/// Recomputed on every GatherCollisions call from radius, the mode's distance scale and
		/// speedScale, so it always holds the value from the latest gather.
		/// </summary>
		protected float MaxCastDistance
		{
			get;
			set;
		}

		/// <summary>
		/// Set in GatherCollisions to radius * sphereCastRadiusScale and used by CollideRay in
		/// every mode other than RayCasts.
		/// </summary>
		protected float SphereCastRadius
		{
			get;
			set;
		}

		/// <summary>
		/// Head orientation, with currentSmoothForward as forward and currentSteeringNormal as up;
		/// rebuilt after each head move and whenever the segments are recreated.
		/// </summary>
		public Quaternion CurrentSmoothRotation
		{
			get;
			protected set;
		}
		
		/// <summary>
		/// OverlapSphere changes only how the head finds its surface; segments always go through
		/// GatherCollisions, which sphere casts in any mode other than RayCasts.
		/// </summary>
		public enum eGroundDetectionMode
		{
			RayCasts,
			SphereCasts,
			OverlapSphere
		}

		/// <summary>
		/// ResolveHeadSurface sets None when it found any hit and NoCollidersNearby when it found
		/// none.
		/// </summary>
		public enum eErrorCode
		{
			None,
			CollidersInsideHead,
			NoCollidersNearby,
		}

		/// <summary>
		/// MoveHead derives testMode each step: AtTargetPosition while parked, MoveBlindlyForward
		/// while the blind timer is above zero, and Normal otherwise.
		/// </summary>
		public enum eMode
		{
			Normal,
			MoveBlindlyForward,
			AtTargetPosition,
		}
		
		/// <summary>
		/// Stores one arrow as two consecutive points; for example, idx 1 writes elements 2 and 3,
		/// and the write is skipped when the offset is not below Length - 2.
		/// </summary>
		public void SetConstantDebugArrow(int idx, Vector3 a, Vector3 b)
		{
			var offset = idx * 2;
			if (offset < debugArrows.Length - 2)
			{
				debugArrows[offset] = a;
				debugArrows[offset + 1] = b;
			}
		}

		/// <summary>
		/// reachedTargetPosition stores the plain target, so this compares against MyTargetPosition
		/// using Unity's approximate Vector3 equality.
		/// </summary>
		public bool HasReachedTarget
		{
			get
			{
				return weHaveReachedTargetPosition && MyTargetPosition == reachedTargetPosition;
			}
		}
		
		public eGroundDetectionMode detectionMode;

		public eErrorCode errorCode;

		/// <summary>
		/// Segment radius; segments are spaced one diameter apart, and cast distances, reach
		/// thresholds and the pull speed all scale from it.
		/// </summary>
		public float radius;
		/// <summary>
		/// Once the head comes within one radius of a target, an offset of currentSmoothForward *
		/// radius * this is added; for example, radius 0.5 and scale 2 give a point 1 unit further
		/// along the current heading.
		/// </summary>
		[Header("If you want to make the snaker move slightly passed the target position set this above zero")]
		public float aimAheadOfTargetPositionScale;
		[Header("RayCast Data")]
		public float rayCastDistanceScale;
		[Header("SphereCast Data")]
		public float sphereCastRadiusScale;
		public float sphereCastDistanceScale;
		const float SmoothingNormalRotationSpeed = 90f;
		
		/// <summary>
		/// When false, MoveHead never changes the blind timer, so once EnsureSegmentsCreated zeroes
		/// it the mode stays Normal.
		/// </summary>
		public bool allowMoveBlindlyOn = false;
		/// <summary>
		/// MoveHead reads this before overwriting it, and EnsureSegmentsCreated resets it, so a
		/// value written from outside lasts only until the next head move.
		/// </summary>
		public eMode testMode = eMode.Normal;
		
		[Header("Set this if the our position is on the floor")]
		public bool raiseSnakeCentreToLiftFromFloor;
		public bool debugRenderMeshesForHeadAndSegments;
		/// <summary>
		/// KeyCode.None disables the toggle; any other key flips mesh rendering when pressed during
		/// UpdateSnaker.
		/// </summary>
		public KeyCode debugToggleOnKey;
		public bool updateInEditor;
		/// <summary>
		/// Turns on logging and debug arrows inside SurfaceSnakerSegment.ResolveCollisions.
		/// </summary>
		public bool debugDoSingleStep;
		/// <summary>
		/// Stops positions, yaw and the head's steering normal from changing while detection and
		/// speed logic still run.
		/// </summary>
		public bool debugLogicApplyNoMovement;
		public bool showAllDebug = false;
		/// <summary>
		/// When assigned, its position replaces the target on every OnUpdate.
		/// </summary>
		public Transform optionalTarget;
		
		/// <summary>
		/// Each entry gives one cast direction: Vector3.up pitched by y degrees around right, then
		/// yawed by x degrees around up, so (0, 90) gives Vector3.forward.
		/// </summary>
		List<Vector2> collisionRayGenerator;
		
		/// <summary>
		/// Multiplies the distance moved; values above 1 also add substeps (floor of the value,
		/// capped at 2) and lengthen MaxCastDistance.
		/// </summary>
		[Range(0.1f, 10.0f)]
		public float speedScale;
		/// <summary>
		/// speedRange.y is also the fixed speed used while moving blindly forward.
		/// </summary>
		public Vector2 speedRange;
		/// <summary>
		/// Flat distance to the target is passed with this range and speedRange to
		/// Utils.RangeToRange to get the base speed.
		/// </summary>
		public Vector2 speedDistanceRange;
		/// <summary>
		/// The absolute yaw change in degrees is passed with this range to Utils.RangeToRange, with
		/// outputs 1 and 0, to get a speed multiplier for turns.
		/// </summary>
		public Vector2 reduceSpeedWithTurn;
		
		/// <summary>
		/// Ramps speed up linearly over the first second of movement; for example, 0.25 s in gives
		/// quarter speed. Reset on every early return from MoveHead.
		/// </summary>
		float timeSinceStationary;
		public LayerMask collisionMask;
		/// <summary>
		/// Maximum yaw turn in degrees per second; at elapsed 1/60 the head turns at most 6 degrees
		/// per step.
		/// </summary>
		const float directionChangeSpeed = 360f;
		/// <summary>
		/// Raw normal from the latest head surface resolution; currentSteeringNormal is
		/// SmoothDamped toward it with a 0.1 s smoothing time.
		/// </summary>
		Vector3 targetSteeringNormal;
		Vector3 currentSteeringNormal;
		/// <summary>
		/// One SmoothDamp velocity per segment index, with index 0 used for the head's steering
		/// normal; grown in MoveHead when there are more segments than entries.
		/// </summary>
		Vector3[] currentNormalVelocities;
		/// <summary>
		/// Yaw in degrees about the steering normal, measured in the frame that rotates Vector3.up
		/// onto that normal; seeded from the transform's yaw.
		/// </summary>
		float currentYawInNormalSpace;
		Vector3 currentSmoothForward;
		bool hasTargetPosition;
		Vector3 internalTargetPosition;
		bool extraTargetSet;
		Vector3 extraTargetOffset;
		
		/// <summary>
		/// Set when the head comes within the reach threshold; reachedTargetPosition stores
		/// MyTargetPosition as it was at that moment.
		/// </summary>
		bool weHaveReachedTargetPosition;
		Vector3 reachedTargetPosition;
		
		public int segmentsWanted;
		
		List<SurfaceSnakerSegment> ourSegments = new List<SurfaceSnakerSegment>();
		
		/// <summary>
		/// While playing, stops OnUpdate from driving movement, so UpdateSnaker must be called from
		/// elsewhere; target updates in OnUpdate still run.
		/// </summary>
		bool disableUnityUpdate;

		
		const float moveBlindlyOnPeriod = 0.5f; // How long do we carry on in the same direction after we lose the target position visibility
		float moveBlindlyOnTimer; // This isn't an eagerness, it's used to count how much longer we carry on for
		
		
		Vector3[] debugArrows;

		private static ProfilerMarker s_SurfaceSnakerProfileMarker = new ProfilerMarker(ProfilerCategory.Ai, "Somerville.SurfaceSnaker.Update");

		/// <summary>
		/// The head segment's centre, or the transform position while no segments exist.
		/// </summary>
		public Vector3 Centre
		{
			get
			{
				if (ourSegments.Count > 0)
				{
					return ourSegments[0].Centre;
				}
				else
				{
					return transform.position;
				}
			}
		}

		/// <summary>
		/// Set every traversal to segment 1's centre (or the head's if it is the only segment)
		/// moved one radius against the steering normal.
		/// </summary>
		public Vector3 CentreOnSurface
		{
			get;
			set;
		}

		public override bool CameraHookWanted
		{
			get
			{
				return debugRenderMeshesForHeadAndSegments;
			}
		}

		/// <summary>
		/// With three or more segments, faces from segment 2 toward segment 1, uses their averaged
		/// normals as up, and drops one radius from their midpoint; for example, centres (0,1,0)
		/// and (0,1,2) with up normals and radius 1 give a +z facing at (0,0,1).
		/// </summary>
		public void CalcEntityPositionRotation(out Vector3 position, out Quaternion rotation)
		{
			if(ourSegments.Count >= 3)
			{
				Vector3 firstSegment = ourSegments[2].Centre;
				Vector3 secondSegment = ourSegments[1].Centre;
				Vector3 segmentDiff = Vector3.Normalize(secondSegment - firstSegment);
				Vector3 avgNormal = (ourSegments[1].lastNormal + ourSegments[2].lastNormal).normalized;
				rotation = Quaternion.LookRotation(segmentDiff, avgNormal);
				position = (Vector3.Lerp(firstSegment, secondSegment, 0.5f)) + rotation * (Vector3.down * radius);
			}
			else
			{
				rotation = CurrentSmoothRotation;
				position = transform.position + rotation * (Vector3.down * radius);
			}
		}

		/// <summary>
		/// Indexes ourSegments[0] directly, so it needs at least one segment; the offset is in head
		/// space, so (0,0,1) gives a point one unit ahead of the head.
		/// </summary>
		public Vector3 CalcSmoothLookPosition(Vector3 offset)
		{
			return CurrentSmoothRotation * offset + ourSegments[0].Centre;
		}

		/// <summary>
		/// A new or changed target drops the aim-ahead offset so that it is worked out again, and
		/// it clears the reached flag; setting the same target again keeps both.
		/// </summary>
		public void SetTargetPosition(Vector3 position)
		{
			if(!hasTargetPosition || internalTargetPosition != position)
			{
				extraTargetSet = false;
			}
			hasTargetPosition = true;
			internalTargetPosition = position;
			if(weHaveReachedTargetPosition && internalTargetPosition != reachedTargetPosition)
			{
				weHaveReachedTargetPosition = false;
			}
		}

		/// <summary>
		/// Leaves the reached and aim-ahead state untouched; MyTargetPosition then falls back to
		/// the transform position.
		/// </summary>
		public void ClearTargetPosition()
		{
			hasTargetPosition = false;
		}

		public bool HasTarget
		{
			get
			{
				return hasTargetPosition;
			}
		}
		
		public Vector3 MyTargetPosition 
		{
			get
			{
				if(hasTargetPosition)
				{
					return internalTargetPosition;
				}
				else
				{
					return transform.position;
				}
			}
		}

		/// <summary>
		/// Movement and reach tests use this padded point, while reachedTargetPosition stores the
		/// plain target.
		/// </summary>
		public Vector3 MyTargetPositionWithExtra
		{
			get
			{
				return extraTargetSet ? MyTargetPosition + extraTargetOffset : MyTargetPosition;
			}
		}

		public float diameter
		{
			get
			{
				return radius * 2;
			}
		}
		
		/// <summary>
		/// Forces a rebuild even when the segment count already matches, which also resets yaw,
		/// rotation, error code and the blind timer.
		/// </summary>
		public void OnStart()
		{
			EnsureSegmentsCreated(true);
		}

		public void DisableUnityUpdate()
		{
			disableUnityUpdate = true;
		}

		/// <summary>
		/// Targets update in edit mode too, because of ExecuteAlways, but segments are built and
		/// moved only while playing.
		/// </summary>
		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			if(optionalTarget)
			{
				SetTargetPosition(optionalTarget.position);
			}
			// The aim-ahead offset is chosen only once per target, from the heading at the moment
			// the head first comes within one radius of it.
			if(aimAheadOfTargetPositionScale > 0 && HasTarget && !extraTargetSet && ourSegments.Count > 0)
			{
				float extraDistanceToMoveTargetThreshold = radius * 1;
				if((MyTargetPosition - ourSegments[0].Centre).sqrMagnitude < extraDistanceToMoveTargetThreshold * extraDistanceToMoveTargetThreshold)
				{
					extraTargetSet = true;
					extraTargetOffset = currentSmoothForward * (radius * aimAheadOfTargetPositionScale);
				}
			}
			
			if(Application.isPlaying)
			{
				if(disableUnityUpdate)
				{
					return;
				}
				EnsureSegmentsCreated(false);
			
				UpdateSnaker(elapsed);
			}
		}

		/// <summary>
		/// A rebuild discards all segment positions and respawns them around the transform through
		/// OnCreated, so per-segment normals also start again at up.
		/// </summary>
		private void EnsureSegmentsCreated(bool force)
		{
			if (force || segmentsWanted != ourSegments.Count)
			{
				currentYawInNormalSpace = transform.eulerAngles.y;
				currentSmoothForward = transform.forward;
				CurrentSmoothRotation = Quaternion.LookRotation(currentSmoothForward, currentSteeringNormal);
				errorCode = eErrorCode.None;
				moveBlindlyOnTimer = 0;
				testMode = eMode.Normal;
				
				ourSegments.Clear();
				for (int i = 0; i < segmentsWanted; i++)
				{
					var seg = new SurfaceSnakerSegment();
					seg.OnCreated(this, i);
					ourSegments.Add(seg);
				}
			}
		}

		/// <summary>
		/// A zero elapsed returns before any movement, so a paused frame leaves everything in
		/// place.
		/// </summary>
		public void UpdateSnaker(float elapsed)
		{
			if(debugToggleOnKey != KeyCode.None)
			{
				if(Input.GetKeyDown(debugToggleOnKey))
				{
					debugRenderMeshesForHeadAndSegments = !debugRenderMeshesForHeadAndSegments;
				}
			}
			
			EnsureSegmentsCreated(false);

			if (ourSegments.Count == 0)
				return;

			if (elapsed == 0)
				return;

			const int maxIterationsPerFrame = 2;
			// For example, speedScale 3.7 and elapsed 0.02 give min(3, 2) = 2 substeps of 0.01
			// each.
			int iterationsPerFrame = 1;
			
			if(speedScale > 1.0f)
				iterationsPerFrame = Mathf.Min((int)speedScale, maxIterationsPerFrame);

			if (iterationsPerFrame > 1)
			{
				float remainingElapsed = elapsed;
				int iterations = iterationsPerFrame;
				float thisIterationElapsed = elapsed / iterations;
				for(int iterationIdx = 0; iterationIdx < iterations; iterationIdx++)
				{
					// The last substep takes whatever remains, so the substeps add up to elapsed
					// despite float rounding.
					float thisElapsed = iterationIdx == (iterations - 1) ? remainingElapsed : thisIterationElapsed;
					remainingElapsed -= thisIterationElapsed;

					UpdateTraversal(thisElapsed);
				}
			}
			else
			{
				UpdateTraversal(elapsed);
			}

			// Cleared only after all substeps, so a forced update applies to every substep of this
			// frame.
			ForceNextUpdate = false;
		}

		void UpdateTraversal(float elapsed)
		{
			// Segments follow only when the head actually moved or an update was forced.
			if (MoveHead(elapsed) || ForceNextUpdate)
			{
				AlignSegments(elapsed);
				UpdateSegmentCollisions(elapsed);
			}

			// Uses segment 1 as the body point when it exists, so the surface point sits behind
			// the head.
			var onSurfaceIdx = ourSegments.Count > 1 ? 1 : 0;
			CentreOnSurface = -currentSteeringNormal * radius + ourSegments[onSurfaceIdx].centre;
		}

		void CheckForTargetDirectlyAboveOrBelowSurfaceWeAreOn(out bool targetMostlyAboveOrBelow, out bool targetMostlyPerpendicular)
		{
			// Basically a Vector.Dot to find the angle between the horizontal plane and the target position
			// Returning where the target is mostly perpendicular or mostly above/below us
			if(HasTarget)
			{
				bool testForAboveorBelow = false;
				bool testPerpendicular = false;
				
				int segmentIndex = 0;
				var segment = ourSegments[segmentIndex];
				var dif = MyTargetPositionWithExtra - segment.Centre;
				// The angle from the steering normal classifies the target: under 10 or over 170
				// degrees counts as above or below, 80 to 100 counts as perpendicular, and
				// anything else as neither; a target straight ahead on flat ground gives 90.
				float angle = Vector3.Angle(dif.normalized, currentSteeringNormal);
				if(angle < 10.0f)
				{
					testForAboveorBelow = true;
				}
				else if(angle > 170.0f)
				{
					testForAboveorBelow = true;
				}

				if(testForAboveorBelow || testPerpendicular)
				{
					targetMostlyAboveOrBelow = true;
					targetMostlyPerpendicular = false;
					return;
				}
				else if (angle >= 80 && angle <= 100)
				{
					targetMostlyAboveOrBelow = false;
					targetMostlyPerpendicular = true;
					return;
				}
			}
			targetMostlyAboveOrBelow = false;
			targetMostlyPerpendicular = false;
		}
		
		/// <summary>
		/// Returns true only when the head was moved and put back on a surface; no target, a parked
		/// head, reaching the target or a zero move all return false.
		/// </summary>
		bool MoveHead(float elapsed)
		{
			if (currentNormalVelocities == null || currentNormalVelocities.Length < ourSegments.Count)
				currentNormalVelocities = new Vector3[ourSegments.Count];

			#region Pre-movement adjustments
			
			if(!HasTarget)
			{
				// We don't have a target we way want to go to
				testMode = eMode.Normal;
				timeSinceStationary = 0;
				return false;
			}

			// While parked on an unchanged padded target the head stays put; any change clears the
			// parked flag and movement continues.
			if(weHaveReachedTargetPosition)
			{
				if(MyTargetPositionWithExtra == reachedTargetPosition)
				{
					// Nothing has happened to the target position, there is nothing further we can do
					testMode = eMode.AtTargetPosition;
					timeSinceStationary = 0;
					return false;
				}
				else
				{
					weHaveReachedTargetPosition = false;
				}
			}

			SurfaceSnakerSegment headSegment = ourSegments[0];

			bool targetMostlyAboveOrBelow, targetMostlyPerpendicular;
			CheckForTargetDirectlyAboveOrBelowSurfaceWeAreOn(out targetMostlyAboveOrBelow, out targetMostlyPerpendicular);

			// With radius 1 the threshold is 1.5 (2.25 squared) when the target is above or below,
			// and 0.2 (0.04 squared) otherwise, because a target off the surface cannot be reached
			// along it.
			float threshold = targetMostlyAboveOrBelow ? radius * 1.5f : radius / 5; // Setting this threshold lower means the snake will move closer to the navigation target
			threshold *= threshold;
			
			if ((MyTargetPositionWithExtra - headSegment.Centre).sqrMagnitude <= threshold)
			{
				// Doing this stops the snake from jerking along with some surface normals are combined when the target position y is the same as the snake centre
				reachedTargetPosition = MyTargetPosition;
				weHaveReachedTargetPosition = true;
				timeSinceStationary = 0;
				return false;
			}
			#endregion

			#region State changes

			if(allowMoveBlindlyOn)
			{
				// The timer counts down only while the target is not above or below, and it is
				// refilled to the full period whenever the target is above or below.
				if (moveBlindlyOnTimer > 0 && !targetMostlyAboveOrBelow)
				{
					moveBlindlyOnTimer = Utils.ApproachPerFrame(moveBlindlyOnTimer, 0, elapsed);
				}

				if(targetMostlyAboveOrBelow)
				{
					moveBlindlyOnTimer = moveBlindlyOnPeriod; // This is how long to stay true after we don't have a direct view of the target position
				}
				else if(testMode == eMode.MoveBlindlyForward)
				{
					if(targetMostlyPerpendicular)
					{
						// If the target is almost perpendicular to the ground, then the snake will try forever to follow it on a seperate path, so end this behaviour by bringing the timer to 0
						moveBlindlyOnTimer = 0;
					}
				}
			}
			testMode = moveBlindlyOnTimer > 0.0f ? eMode.MoveBlindlyForward : eMode.Normal; // Convert from the timer to the mode
			
			if(!HasTarget && testMode != eMode.MoveBlindlyForward)
			{
				timeSinceStationary = 0;
				return false;
			}

			timeSinceStationary += elapsed;
			#endregion

			#region Movement
			float speed = 0.0f;
			var dif = MyTargetPositionWithExtra - ourSegments[0].Centre;
			float distanceToTarget = dif.magnitude;
			if (HasTarget || moveBlindlyOnTimer > 0)
			{
				// Get our flat direction since we cannot climb/fly
				var flatDif = Quaternion.FromToRotation(currentSteeringNormal, Vector3.up) * dif;	// Rotate the normal to be Vector3.up
				flatDif.y = 0;								// Since we're now in hip space, Vector3.up (useful) is our 'normal' (flat)
				
				// Speed depends on the in-plane distance only, so height along the normal does not
				// speed the head up.
				speed = Utils.RangeToRange(flatDif.magnitude, speedDistanceRange.x, speedDistanceRange.y, speedRange.x, speedRange.y);

				if (timeSinceStationary < 1.0f)
				{
					float timeNormalized = timeSinceStationary / 1.0f;
					speed *= timeNormalized;
				}

				// Moving blindly skips both the ramp and turning, keeping the current yaw at full
				// speed.
				if(testMode == eMode.MoveBlindlyForward)
				{
					speed = speedRange.y; // Regardless of anything else, we want to move forwards
				}
				else
				{
					if(distanceToTarget > 0.1f)
					{
						// Get our desired yaw in tangent space
						float wantedYawInTangentSpace = Vector3.SignedAngle(Vector3.forward, flatDif, Vector3.up);
						// DeltaAngle gives the shortest signed difference, so a current yaw of 350
						// and a wanted yaw of 10 give +20.
						float wantedYawChange = Mathf.DeltaAngle(currentYawInNormalSpace, wantedYawInTangentSpace);

                        float yawMaxDelta = directionChangeSpeed * elapsed;
                        
						// Reduce our maximum speed as our change in direction increases
						float reducedSpeedScale = Utils.RangeToRange(Mathf.Abs(wantedYawChange), reduceSpeedWithTurn.x, reduceSpeedWithTurn.y, 1.0f, 0.0f);
						speed *= reducedSpeedScale;

						if(!debugLogicApplyNoMovement)
						{
							// The yaw snaps to the wanted value when it is within this step's
							// limit; otherwise it moves by the limit in the wanted direction.
							if(yawMaxDelta >= Mathf.Abs(wantedYawChange))
							{
								currentYawInNormalSpace = wantedYawInTangentSpace;
							}
							else
							{
								currentYawInNormalSpace += wantedYawChange > 0.0f ? yawMaxDelta : -yawMaxDelta;
							}
						}
					}
				}
			}
			
			bool onlyAppliedSurfaceMove = false;
			// Yaw is applied about Vector3.up first and then carried onto the surface by the
			// up-to-normal rotation, so the yaw stays measured in the tangent frame.
			Quaternion segmentOrientation = Quaternion.FromToRotation(Vector3.up, currentSteeringNormal) * Quaternion.AngleAxis(currentYawInNormalSpace, Vector3.up);
			var wantedForward = segmentOrientation * Vector3.forward;
			currentSmoothForward = wantedForward;
			if (!debugLogicApplyNoMovement)
			{
				Vector3 move = wantedForward * speed * speedScale * elapsed;

				if (move == Vector3.zero)
				{
					return false; // If no movement is intended shortcut the return logic, so we don't re-orient the final orientation after the code has done its thing.
				}

				Vector3 wantedPosition = ourSegments[0].Centre + move;
				if(!onlyAppliedSurfaceMove)
				{
					ourSegments[0].Centre = wantedPosition;
				}
			}
			
			// Tries the quick surface snap first; only if it finds nothing does the cast-based
			// resolution run and mark SlowSSDUsed.
			if(QuickSurfaceOptimisationIsEnabled)
			{
				var headPosition = ourSegments[0].Centre;
				if (!QuickSegmentCollisionCheck(0, headPosition))
				{
					SlowSSDUsed = true;
					ResolveHeadSurface(elapsed);
				}
			}
			else
			{
				ResolveHeadSurface(elapsed);	// Do the calculation even if the snake isnt moving
			}
			CurrentSmoothRotation = Quaternion.LookRotation(currentSmoothForward, currentSteeringNormal);
			return true;
			#endregion
		}

		/// <summary>
		/// Snaps the centre one radius out along the surface normal, so location (0,0,0) with an up
		/// normal and radius 0.5 gives (0,0.5,0). Only the head's steering normal is updated here;
		/// segment normals are left unchanged.
		/// </summary>
		bool QuickSegmentCollisionCheck(int segmentIndex, Vector3 segmentCentre)
		{
			if(StalkerSurfaceManager.DoSurfaceTest(segmentCentre, out Vector3 location, out Vector3 normal))
			{
				Vector3 snappedSegmentCentre = normal * radius + location;
				ourSegments[segmentIndex].Centre = snappedSegmentCentre;
				DebugManager.DrawArrow(segmentCentre, snappedSegmentCentre, Color.white, 0);
				
				if(segmentIndex == 0)
				{
					targetSteeringNormal = normal;
					currentSteeringNormal = Vector3.SmoothDamp(currentSteeringNormal, targetSteeringNormal, ref currentNormalVelocities[segmentIndex], 0.1f);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// OverlapSphere mode uses the nearest collider point and sorts it as inside or nearby by
		/// comparing its distance with the radius; when no collider is found, or in the other
		/// modes, it falls back to GatherCollisions.
		/// </summary>
		void ResolveHeadSurface(float elapsed)
		{
			// Collide
			int segmentIndex = 0;
			SurfaceSnakerSegment segment = ourSegments[segmentIndex];

			List<RaycastHit> insideHits = new List<RaycastHit>();
			List<RaycastHit> nearbyHits = new List<RaycastHit>();

			#region Find Collisions
			if (detectionMode == eGroundDetectionMode.OverlapSphere && segment.FindClosestCollision(out Vector3 closestPoint))
			{
				var dif = Centre - closestPoint;
				var normal = dif.normalized;

				RaycastHit closestHit = new RaycastHit();
				closestHit.point = closestPoint;
				closestHit.normal = normal;
				closestHit.distance = dif.magnitude;

				if(closestHit.distance <= segment.MyRadius)
				{
					insideHits.Add(closestHit);
				}
				else
				{
					nearbyHits.Add(closestHit);
				}
			}
			else
			{
				insideHits = GatherCollisions(segment.Centre, out nearbyHits);
			}
			#endregion
		
			if(!debugLogicApplyNoMovement)
			{
				// The raw normal changes only when a hit was resolved, but smoothing toward the
				// last raw normal continues every call.
				if (segment.ResolveCollisions(elapsed, insideHits, nearbyHits, out Vector3 normalPriorToSmoothing))
				{
					targetSteeringNormal = normalPriorToSmoothing;
				}
				
				currentSteeringNormal = Vector3.SmoothDamp(currentSteeringNormal, targetSteeringNormal, ref currentNormalVelocities[segmentIndex], 0.1f);
			}

			if (insideHits.Count == 0 && nearbyHits.Count == 0)
			{
				errorCode = eErrorCode.NoCollidersNearby;
			}
			else
			{
				errorCode = eErrorCode.None;
			}
		}

		/// <summary>
		/// Each segment keeps its direction from its predecessor but is placed exactly one diameter
		/// away; with radius 0.5, a predecessor at (0,0,0) pulls a segment at (0,0,-3) to (0,0,-1).
		/// </summary>
		void AlignSegments(float elapsed)
		{
			if (ourSegments.Count == 0)
				return;

			SurfaceSnakerSegment prevSegment = ourSegments[0];

			for (int i = 1; i < ourSegments.Count; i++)
			{
				SurfaceSnakerSegment thisSegment = ourSegments[i];

				Vector3 dif = prevSegment.Centre - thisSegment.Centre;
				Vector3 wantedCentre = -dif.normalized * diameter + prevSegment.Centre;

				if (!debugLogicApplyNoMovement)
				{
					thisSegment.Centre = wantedCentre;
				}

				prevSegment = thisSegment;
			}
		}

		/// <summary>
		/// Starts at index 1 because the head was already resolved in MoveHead; each segment's
		/// normal is smoothed with its own velocity slot.
		/// </summary>
		void UpdateSegmentCollisions(float elapsed)
		{
			for (int i = 1; i < ourSegments.Count; i++)
			{
				SurfaceSnakerSegment segment = ourSegments[i];
				if (QuickSurfaceOptimisationIsEnabled && QuickSegmentCollisionCheck(i, segment.Centre))
				{
					continue;
				}
				SlowSSDUsed = true;

				List <RaycastHit> insideHits = GatherCollisions(segment.Centre, out List<RaycastHit> nearbyHits);

				if (segment.ResolveCollisions(elapsed, insideHits, nearbyHits, out Vector3 normalPriorToSmoothing))
				{
					segment.lastNormal = Vector3.SmoothDamp(segment.lastNormal, normalPriorToSmoothing, ref currentNormalVelocities[i], 0.1f);
				}
			}
		}

		/// <summary>
		/// Returns whether any collider on collisionMask overlaps the sphere.
		/// </summary>
		bool TestCollision(Vector3 centre, float radius)
		{
			if (Physics.CheckSphere(centre, radius, collisionMask.value))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Draws for each camera: the head uses the smooth rotation, and every other segment faces
		/// its predecessor with its own lastNormal as up.
		/// </summary>
		protected override void OnCameraPreRender(ScriptableRenderContext context, Camera camera)
		{
			if (camera && gameObject)
			{
				if (debugRenderMeshesForHeadAndSegments)
				{
					Mesh headMesh;
					Material headMaterial;
					Mesh segmentMesh;
					Material segmentMaterial;
					if (SomervilleGameSettings.GetSurfaceSnakerDetails(out headMesh, out headMaterial, out segmentMesh, out segmentMaterial))
					{
						// Scales the mesh to the diameter on each axis, so radius 0.5 gives unit
						// scale.
						var scale = new Vector3(radius, radius, radius) * 2;
						for (var i = 0; i < ourSegments.Count; ++i)
						{
							var rotation = CurrentSmoothRotation;
							if (i > 0)
							{
								rotation = Quaternion.LookRotation((ourSegments[i - 1].Centre - ourSegments[i].Centre).normalized, ourSegments[i].lastNormal);
							}

							if (ourSegments[i] != null)
							{
								Mesh mesh = i == 0 ? headMesh : segmentMesh;
								Material material = i == 0 ? headMaterial : segmentMaterial;
								if (mesh)
								{
									Matrix4x4 matrix = Matrix4x4.TRS(ourSegments[i].Centre, rotation, scale);
									Graphics.DrawMesh(mesh, matrix, material, gameObject.layer, camera);	// NB we will be miles out if the camera uses a small fov (via camera.projectionMatrix)
								}
							}
						}
					}
				}
			}
		}

		void OnDrawGizmos()
		{
			if (HelperEditorSettings.ShowNavigationDebugInfo())
			{
				DoDebugDrawing();
			}
		}

		void OnDrawGizmosSelected()
		{
			DoDebugDrawing();
		}

		/// <summary>
		/// Skipped while mesh rendering is on; per-segment drawing currently returns immediately.
		/// </summary>
		void DoDebugDrawing()
		{
			if(debugRenderMeshesForHeadAndSegments)
				return;
			
			for (int i = 0; i < ourSegments.Count; i++)
			{
				ourSegments[i].DoDebugDrawing();
			}
		}

		Vector3 CollisionRay(int index)
		{
			Vector3 result = Quaternion.AngleAxis(collisionRayGenerator[index].y, Vector3.right) * Vector3.up;
			result = Quaternion.AngleAxis(collisionRayGenerator[index].x, Vector3.up) * result;
			return result;
		}

		/// <summary>
		/// Counters on StalkerSurfaceManager go up only for casts that hit.
		/// </summary>
		bool CollideRay(Vector3 centre, int index, float radius, float maxDistance, out RaycastHit hit, out bool hitInsideRadius)
		{
			var ray = CollisionRay(index);
			if (detectionMode == eGroundDetectionMode.RayCasts)
			{
				if (Physics.Raycast(new Ray(centre, ray), out hit, maxDistance, collisionMask.value))
				{
					StalkerSurfaceManager.StalkerRayCastsThisFrame++;
					hitInsideRadius = hit.distance <= radius;
					return true;
				}
			}
			else
			{
				if (Physics.SphereCast(new Ray(centre, ray), SphereCastRadius, out hit, maxDistance, collisionMask.value))
				{
					StalkerSurfaceManager.StalkerSphereCastsThisFrame++;
					// SphereCast reports how far the sphere travelled, so the distance is
					// recomputed from the centre to the contact point to compare it with radius
					// the same way as a ray hit.
					hit.distance = (hit.point - centre).magnitude;
					hitInsideRadius = hit.distance <= radius;
					return true;
				}
			}

			hitInsideRadius = false;
			return false;
		}

		/// <summary>
		/// Returns hits within radius and sends farther hits out through nearCollisions; for
		/// example, radius 0.5, scale 3 and speedScale 2 give a cast distance of 3.
		/// </summary>
		public List<RaycastHit> GatherCollisions(Vector3 centre, out List<RaycastHit> nearCollisions)
		{
			MaxCastDistance = radius * (detectionMode == eGroundDetectionMode.SphereCasts ? sphereCastDistanceScale : rayCastDistanceScale);
			SphereCastRadius = radius * sphereCastRadiusScale;
			if (speedScale > 1.0f)
			{
				MaxCastDistance *= speedScale;
			}

			List<RaycastHit> insideCollisions = new List<RaycastHit>();
			nearCollisions = new List<RaycastHit>();
			for (int i = 0; i < collisionRayGenerator.Count; i++)
			{
				if (CollideRay(centre, i, radius, MaxCastDistance, out RaycastHit hit, out bool hitInsideRadius))
				{
					if (hitInsideRadius)
					{
						insideCollisions.Add(hit);
					}
					else
					{
						nearCollisions.Add(hit);
					}
				}
			}

			return insideCollisions;
		}

		/// <summary>
		/// Respawns the segments around the transform's new position and forces the next traversal
		/// to align and resolve them.
		/// </summary>
		public void OnOwnerTeleported(bool isNavLinkTeleport = false)
		{
			EnsureSegmentsCreated(true);
			ForceNextUpdate = true;
		}

		public void SetDebugVisibility(bool show)
		{
			debugRenderMeshesForHeadAndSegments = show;
		}
	}
	
	/// <summary>
	/// Represents a position in space that exists a certain distance from its predecessor.
	/// </summary>
	public class SurfaceSnakerSegment
	{
		/// <summary>
		/// Exposed both as this field and through Centre; the two read and write the same value.
		/// </summary>
		public Vector3 centre;
		/// <summary>
		/// Starts as up; smoothed by UpdateSegmentCollisions and used for rendering and
		/// CalcEntityPositionRotation.
		/// </summary>
		public Vector3 lastNormal = Vector3.up;
		public SurfaceSnaker owner;
		/// <summary>
		/// Buffer for OverlapSphereNonAlloc, so at most 8 colliders are considered and any more are
		/// ignored.
		/// </summary>
		Collider[] colliders = new Collider[8];

		/// <summary>
		/// Our own maximum radius that can collide
		/// </summary>
		public float MyRadius
		{
			// Reads the owner's radius each time, so radius changes apply immediately.
			get
			{
				return owner.radius;
			}
		}

		public Vector3 Centre
		{
			get { return centre; }
			set { centre = value; }
		}

		private bool IsValid
		{
			get
			{
				return owner != null;
			}
		}
		
		public void OnCreated(SurfaceSnaker _owner, int ourSegmentIndex)
		{
			owner = _owner;
			
			centre = owner.transform.position;

			// Offsets each segment by (index - 1.5) diameters backward; with radius 0.5, index 0
			// sits 1.5 units ahead, index 1 0.5 ahead and index 2 0.5 behind the transform.
			Vector3 dif = (float)(ourSegmentIndex - 1.5f) * (-owner.transform.forward * owner.radius * 2);
			if(owner.raiseSnakeCentreToLiftFromFloor)
			{
				dif += owner.transform.up * owner.radius;
			}
			
			centre += dif;
		}

		/// <summary>
		/// The smallest hit distance is the deepest penetration; an empty list returns -1, and
		/// callers only pass lists that are not empty.
		/// </summary>
		private int FindMostPenetratingCollision(List<RaycastHit> hits)
		{
			if (hits.Count == 1)
			{
				return 0;
			}
			int hitIndex = -1;
			float penetrationLength= 0;
			for (int i = 0; i < hits.Count; ++i)
			{
				var hit = hits[i];
				float pen = hit.distance;
				if (hitIndex == -1 || penetrationLength > pen)
				{
					hitIndex = i;
					penetrationLength = pen;
				}
			}

			return hitIndex;
		}

		/// <summary>
		/// Hits inside the radius take priority and push the centre straight out to the radius, for
		/// example 0.2 for a hit at 0.3 with radius 0.5. Nearby hits pull it in by at most elapsed
		/// * diameter per call: a hit at 1.2 with elapsed 0.02 moves only 0.02 of the 0.7 needed.
		/// </summary>
		public bool ResolveCollisions(float elapsed, List<RaycastHit> hitsInside, List<RaycastHit> hitsNearby, out Vector3 bestSurfaceNormal)
		{
			// Used only in the debug log messages.
			float largestSeenMove = 0;
			if (hitsInside.Count > 0)
			{
				// Somebody is inside our radius, so move away from them
				var hitIndex = FindMostPenetratingCollision(hitsInside);
				var hit = hitsInside[hitIndex];
				float distRemaining = MyRadius - hit.distance;
				if (distRemaining > largestSeenMove)
				{
					largestSeenMove = distRemaining;
				}

				Vector3 dif = Centre - hit.point;
				Vector3 pushAmount = dif.normalized * distRemaining;

				if(!owner.debugLogicApplyNoMovement)
				{
					Centre += pushAmount;
				}

				if (owner.debugDoSingleStep)
				{
					owner.SetConstantDebugArrow(0, Centre, hit.point);
				}
				var validHit = hitsInside[hitIndex];
				bestSurfaceNormal = validHit.normal;
				if (owner.debugDoSingleStep)
				{
					Debug.Log($"Push from surface (x{hitsInside.Count} hits) largest={largestSeenMove}m");
				}

				return true;
			}
			else if (hitsNearby.Count > 0)
			{
				// Pull them closer in

				RaycastHit hit = hitsNearby[FindMostPenetratingCollision(hitsNearby)];
				float distToMove = hit.distance - MyRadius;
				if (distToMove > 0)
				{
					distToMove = Mathf.Min(elapsed * owner.radius * 2f, distToMove);
					if (distToMove > largestSeenMove)
					{
						largestSeenMove = distToMove;
					}

					Vector3 dif = Centre - hit.point;
					Vector3 pullAmount = -dif.normalized * distToMove;

					if(!owner.debugLogicApplyNoMovement)
					{
						Centre += pullAmount;
					}

					if (owner.debugDoSingleStep)
					{
						owner.SetConstantDebugArrow(0, Centre, hit.point);
					}
				}

				if (owner.debugDoSingleStep)
				{
					Debug.Log($"Pull to surface (x{hitsNearby.Count} hits) largest={largestSeenMove}m");
				}
				bestSurfaceNormal = hit.normal;
				return true;
			}
			else
			{
				if (owner.debugDoSingleStep)
				{
					Debug.Log($"No rays collided!");
				}
				// With no hits the reported normal is up, but callers ignore it because false is
				// returned, so existing normals stay in place.
				bestSurfaceNormal = Vector3.up;
				return false;
			}
		}

		public void DoDebugDrawing()
		{
			return;
		}
		
		/// <summary>
		/// Searches 1.5 radii around the centre and keeps the nearest collider point; it returns
		/// false and leaves hit at zero when nothing overlaps.
		/// </summary>
		public bool FindClosestCollision(out Vector3 hit)
		{
			hit = Vector3.zero;
			int closestIndex = -1;
			float closestDist = 0;
			int colliderCount = Physics.OverlapSphereNonAlloc(Centre, MyRadius * 1.5f, colliders, owner.collisionMask.value);
			for (int i = 0; i < colliderCount; ++i)
			{
				Vector3 p = colliders[i].ClosestPoint(Centre);
				var distSqr = (p - Centre).sqrMagnitude;
				if (closestIndex == -1 || distSqr < closestDist)
				{
					hit = p;
					closestDist = distSqr;
					closestIndex = i;
				}
			}

			return closestIndex != -1;
		}
	}
}
