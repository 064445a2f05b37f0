/*
 * Moves a ground-bound entity. It works only while the entity's mode is OnFoot. Speed comes from a
 * distance ramp gated by how far the entity faces away from its target. The velocity eases toward
 * that speed along the flattened forward direction, and movement is applied along the detected
 * floor, with optional gravity. Yaw is damped toward the target, or toward a one-frame idle
 * override. In the LockedToTargetPosition override mode it instead moves straight to the target
 * and reports arrival every frame. SetOverrideIdleYaw must be called before each OnUpdate that
 * should use it, because the update clears it at its end.
 */
using UnityEngine;
using Brivatia;
using Brivatia.SortUtils;
#pragma warning disable 1591

namespace brivatia
{
	[AddComponentMenu("brivatia/Entity/EntityComponentRollingMover")]
	public class EntityComponentRollingMover : EntityComponentSimpleMover
	{
		[Header("Simple Movement Controls")]
		public float acceleration = 1;

		public float maxSpeed = 1;

		[Header("Specify how we should slow down as we get near to target")]
		public float slowSpeedAtDistance = 2.0f;
		/// <summary>
		/// Speed ramps down within slowSpeedAtDistance. Inside stopWhenInRange the target counts as
		/// reached and speed is zeroed.
		/// </summary>
		public float stopWhenInRange = 1.0f;

		[Header("Turn speed and when to move")]
		public float turnSpeed = 360;

		public float dontMoveWhenFacingAwayAngle = 30.0f;

		protected float _yawSpeedVelocity;

		/// <summary>
		/// Not serialized, so it always starts at zero. It is public so other code can read or set
		/// the velocity.
		/// </summary>
		[System.NonSerialized]
		public Vector3 currentVelocity;

		protected float yawSpeedDampPeriod = 0.25f;

		/// <summary>
		/// When false, only the along-floor movement is applied, with no gravity update.
		/// </summary>
		public bool GravityEnabled { get; set; } = true;

		protected override bool WeUseCharacterMoverComponent => false;

		private bool angleAwayNegative;

		private float TurnSpeed
		{
			get => CurrentMovementScale * turnSpeed;
		}

		public float MaxSpeed
		{
			get => CurrentMovementScale * maxSpeed;
		}

		public float Acceleration
		{
			get => CurrentAccelerationScale * acceleration;
		}

		public override void OnReset()
		{
			base.OnReset();
		}

		private bool hasOverrideIdleYaw;
		private float overrideIdleYaw;

		/// <summary>
		/// Lasts for one update only: it is cleared at the end of OnUpdate. It applies when there
		/// is no target or the target was just reached, and only while the movement scale is above
		/// zero.
		/// </summary>
		public void SetOverrideIdleYaw(float yaw)
		{
			hasOverrideIdleYaw = true;
			overrideIdleYaw = yaw;
		}

		public override void OnUpdate(float elapsed)
		{
			if (!gameObject.activeInHierarchy)
			{
				return;
			}

			if (CurrentMode != eMode.OnFoot)
			{
				return;
			}

			// Counts up on every OnFoot update. The locked mode uses it for its 0.5 s ramp-in.
			TimeInCurrentOverrideSpeedMode += elapsed;

			// Moves the whole flat offset to the target in one step rather than moving by
			// velocity, scaled over the first 0.5 s: at 0.25 s half the remaining offset is
			// covered. currentVelocity is set only to report MaxSpeed. Yaw and smoothing are
			// skipped.
			if (OverrideSpeedMode == eOverrideSpeedMode.LockedToTargetPosition)
			{
				if (hasTarget)
				{
					var toTarget = GetTargetPosition() - OwnerPositionTracker.position;

					toTarget.y = 0;

					if (TimeInCurrentOverrideSpeedMode < 0.5f)
					{
						toTarget *= (TimeInCurrentOverrideSpeedMode / 0.5f);
					}

					if (elapsed > 0)
					{
						currentVelocity = new Vector3(0, 0, MaxSpeed);
					}


					DoMovement(elapsed, toTarget);

					OnReachedTarget();
				}

				return;
			}

			float currentSpeed = 0.0f;
			Vector3 currentForward = owner.PositionTracker.forward;
			Vector3 horizontalForward = OwnerPositionTracker.forward;

			horizontalForward.y = 0;
			horizontalForward.Normalize();

			// Defaults to the current yaw, so the entity keeps its facing when there is no target.
			var yawWanted = owner.PositionTracker.eulerAngles.y;

			bool hasReachedTarget = false;

			if (hasTarget)
			{
				Vector3 top = GetTargetPosition();
				// Flattened distance to the reachable target decides stopping, while direction and
				// ramp use the final target position.
				Vector3 wantedTargetPoint = ReachableTargetPosition - owner.PositionTracker.position;

				wantedTargetPoint.y = 0;

				float distanceToTargetReachable = wantedTargetPoint.magnitude;

				Vector3 toTarget = top - owner.PositionTracker.position;
				Vector3 toTargetProjectedOnHorizontalPlane = new Vector3(toTarget.x, 0, toTarget.z);
				yawWanted = Vector3.SignedAngle(Vector3.forward, toTargetProjectedOnHorizontalPlane, Vector3.up);

				var angleAway = Vector3.SignedAngle(currentForward, toTargetProjectedOnHorizontalPlane, owner.PositionTracker.up);

				var goingToNavMeshSubTarget = IsGoingToNavMeshSubTarget();

				if (CurrentMovementScale > 0 && Mathf.Abs(angleAway) < dontMoveWhenFacingAwayAngle)
				{
					{
						var distanceToLocalTarget = toTargetProjectedOnHorizontalPlane.magnitude;

						// Heading to a navmesh sub target uses full MaxSpeed without the ramp, so
						// intermediate points don't slow the entity. The stop test below still
						// applies.
						if ((goingToNavMeshSubTarget == false) && (stopWhenInRange <= slowSpeedAtDistance))
						{
							currentSpeed = distanceToLocalTarget.RangeToRange(0, slowSpeedAtDistance, 0, MaxSpeed);
						}
						else
						{
							currentSpeed = MaxSpeed;
						}

						// Stop distance is measured to the actual destination - so we don't underestimate our stopped position
						if (distanceToTargetReachable <= stopWhenInRange)
						{
							hasReachedTarget = true;
							currentSpeed = 0.0f;
						}
					}
				}

				// Also reached when the flat distance to the final target is inside the stop
				// range, regardless of facing.
				if (toTargetProjectedOnHorizontalPlane.sqrMagnitude <= (stopWhenInRange * stopWhenInRange))
				{
					hasReachedTarget = true;
				}


				if (hasReachedTarget)
				{
					OnReachedTarget();
				}
			}


			Vector3 velocityToUse = Vector3.zero;

			// Velocity follows the flattened forward direction only, so the entity steers by
			// turning, never by moving sideways.
			velocityToUse = (horizontalForward) * currentSpeed;

			// Example: Acceleration 1 and elapsed 0.02 change the speed by at most 0.02 this
			// frame.
			currentVelocity = Vector3.MoveTowards(currentVelocity, velocityToUse, elapsed * this.Acceleration);

			DoMovement(elapsed, elapsed * currentVelocity);


			// Rotation is skipped when the scale is zero or less, which also avoids dividing by
			// zero below. Dividing the damp period by the scale makes turns faster at higher
			// scales: 0.25 / 0.5 gives 0.5 s, and 0.25 / 2 gives 0.125 s.
			if (CurrentMovementScale > 0)
			{
				if (hasOverrideIdleYaw && (!hasTarget || hasReachedTarget))
				{
					yawWanted = overrideIdleYaw;
				}

				var wantedAngle = Mathf.SmoothDampAngle(OwnerPositionTracker.eulerAngles.y, yawWanted, ref _yawSpeedVelocity, yawSpeedDampPeriod / CurrentMovementScale);

				Quaternion wantedRotation = Quaternion.AngleAxis(wantedAngle, Vector3.up);

				owner.MoveToNewRotation(wantedRotation);
			}

			UpdateSmoothVelocityParameters(elapsed);

			hasOverrideIdleYaw = false;

		}

		private void DoMovement(float elapsed, Vector3 horizontalMovement)
		{
			// GROUND DETECT!

			// That's no way to move a ship

			float localGroundY;
			Vector3 localGroundNormal;

			// If no floor is detected, the entity does not move at all this frame: no gravity and
			// no horizontal movement.
			if (owner.characterControllerHelper.DoFloorDetection(false, -1, -1, out localGroundY, out localGroundNormal))
			{
				Vector3 result;

				if (GravityEnabled)
				{
					// Gravity is applied first, then the horizontal movement follows the floor.
					result = owner.characterControllerHelper.UpdateGravity(elapsed, localGroundY);

					owner.MoveToNewPosition(result);
				}


				// The floor pitch is worked out from the current yaw and the ground normal, so
				// forward movement follows slopes.
				var floorPitch = Utils.CalcLocalFloorPitch(OwnerPositionTracker.rotation.eulerAngles.y, localGroundNormal);

				if (owner.characterControllerHelper.ApplyRootMotionAlongFloor(horizontalMovement, floorPitch, true, false, out result))
				{
					owner.MoveToNewPosition(result);
				}
			}
		}


		//----------------


		public override bool GetDebug(out string text)
		{
			// Shows the override mode in cyan only when one is active, and the speed as the
			// magnitude of currentVelocity.
			text = string.Format("Rolling:[{0} {1} {2:0.0}ms]", (hasTarget) ? "Moving" : "No Target", (OverrideSpeedMode != eOverrideSpeedMode.None) ? OverrideSpeedMode.ToString().AddRichTextColourTag(Color.cyan) : "", currentVelocity.magnitude);
			return true;
		}
	}
}
