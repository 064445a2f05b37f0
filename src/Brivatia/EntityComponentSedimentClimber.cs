/*
 * Runs a climbing state machine for frozen sediment puddles on each update. Three rays (mid, head
 * and feet) are cast along the character's flattened forward. The current Mode then decides the
 * animator parameters and where the position tracker goes. Idle starts a climb when an action is
 * pressed near a climbable surface; StartClimbingBottom warps onto the surface; Climbing holds the
 * character against it until it exits at the top or bottom or falls. The exit modes end through
 * the animator tags or OnAnimationStateExit, and Finish restores physics and returns to Idle.
 * OnOwnerInitialised must run before OnUpdate, and DoValidate must have filled the animator
 * hashes.
 */
using UnityEngine;

namespace brivatia
{
	public class EntityComponentSedimentClimber : EntityComponent
	{
		/// <summary>
		/// None is never stored in mode; UpdatePuddleClimbing uses it as the "no transition this
		/// frame" value.
		/// </summary>
		public enum Mode
		{
			None,
			Idle,
			StartClimbingBottom,
			Climbing,
			ExitingAtTop, 
			ExitingAtBottom,
			Finish,
			Falling,
		}

		[Header("Frozen Sediment Puddle Climbing")]
		[Tooltip("This raycast detects frozen puddles that the character could climb.")]
		[Min(0.1f)]
		public float sedimentPuddleRaycastDistance = 2.0f;

		[Tooltip("The distance away from a frozen sediment puddle that John will start climbing.")]
		[Min(0.0f)]
		public float sedimentPuddleClimbStartDistance = 1.0f;
		
		/// <summary>
		/// The head and feet rays start this far above or below the mid ray. All three rays share
		/// the same direction and length.
		/// </summary>
		[Range(0.0f, 5.0f)]
		public float headRaycastHeightOffset = 0.5f;

		[Range(-5.0f, 0.0f)]
		public float feetRaycastHeightOffset = -0.5f;

		[Tooltip("This distance is the offset from the climbable surface of the sediment puddle that is applied while climbing")]
		[Min(0.0f)]
		public float puddleSurfaceOffsetWhenClimbing = 0.6f;

		[Tooltip("The time it takes to warp towards the sediment clibming position")]
		[Min(0.01f)]
		public float warpToClimbingPositionTime = 0.2f;

		[Header("Animation Data")]
		public string animTriggerLadderActionStart  = "trigger_start_ladder_action";
		public string animTriggerLadderActionEnd  = "trigger_end_ladder_action";
		public string animTriggerLadderUp           = "intend_up";
		public string animTriggerLadderDown         = "intend_down";
		public string animBoolShouldEndSedimentLadderClimb = "should_end_sediment_ladder_climb";
		public string animContextIntLadderMount   = "ladder_context_int";
		/// <summary>
		/// Mount and exit values are all written to the same animator integer, so the meaning of
		/// each number depends on which trigger goes with it.
		/// </summary>
		public int    animContextMountBottom;
		public int    animContextMountTop         = 1;
		public int    animContextExitTop;
		public int    animContextExitBottom          = 1;
		public int    animContextExitFalling      = 2;

		/// <summary>
		/// These hashes are serialized and stay 0 until DoValidate computes them from the strings
		/// above.
		/// </summary>
		[SerializeField, HideInInspector]
		private int animTriggerLadderActionStartHash = 0;

		[SerializeField, HideInInspector]
		private int animTriggerLadderActionEndHash = 0;

		[SerializeField, HideInInspector]
		private int animTriggerLadderUpHash = 0;

		[SerializeField, HideInInspector]
		private int animTriggerLadderDownHash = 0;

		[SerializeField, HideInInspector]
		private int animBoolShouldEndSedimentLadderClimbHash = 0;

		[SerializeField, HideInInspector]
		private int animContextIntLadderMountHash = 0;

		[Header("Debug")]
		public bool drawDebug = false;

		private Mode mode = Mode.Idle;
		private StateDrivenCharacterBase stateDrivenCharacter = null;
		private EntityComponentSedimentMovementInhibitor sedimentMovementInhibitor = null;

		/// <summary>
		/// True in every active mode, including StartClimbingBottom, the two exit modes and
		/// Falling.
		/// </summary>
		public bool IsClimbing => mode != Mode.Idle && mode != Mode.Finish;
		private Animator ourAnimator => stateDrivenCharacter.ikManager.owningAnimator;

		/// <summary>
		/// Only layer 0 of the animator is checked; any one of the three tags counts as being back
		/// on normal locomotion.
		/// </summary>
		private bool isOnMainLoco
		{
			get
			{
				return
					Utils.CheckAnimatorTag(ourAnimator, 0, "loco") ||
					Utils.CheckAnimatorTag(ourAnimator, 0, "idle") ||
					Utils.CheckAnimatorTag(ourAnimator, 0, "pivoting");
			}
		}

		/// <summary>
		/// Reset to 0 on each mode change and otherwise increased by the frame's elapsed time; only
		/// StartClimbingBottom reads it.
		/// </summary>
		float modeTimer  = 0.0f;
		Vector3 climbStartPosition = Vector3.zero;
		Quaternion climbStartRotation = Quaternion.identity;
		SedimentPuddleClimbCastInfo headClimbCastInfo;
		SedimentPuddleClimbCastInfo midClimbCastInfo;
		SedimentPuddleClimbCastInfo feetClimbCastInfo;

		/// <summary>
		/// Set when a climb starts and during the warp. CalculateIdealClimbingPosition combines
		/// this point with the normal of the result it is given.
		/// </summary>
		Vector3 baseClimbRayHitPosition = Vector3.zero;
		Brivatia.SedimentPuddle.RaycastResult baseClimbRaycastResult;

		protected override void DoValidate()
		{
			animTriggerLadderActionStartHash = Animator.StringToHash(animTriggerLadderActionStart);
			animTriggerLadderActionEndHash = Animator.StringToHash(animTriggerLadderActionEnd);
			animTriggerLadderUpHash        = Animator.StringToHash(animTriggerLadderUp);
			animTriggerLadderDownHash      = Animator.StringToHash(animTriggerLadderDown);
			animContextIntLadderMountHash    = Animator.StringToHash(animContextIntLadderMount);
			animBoolShouldEndSedimentLadderClimbHash    = Animator.StringToHash(animBoolShouldEndSedimentLadderClimb);
			// A hit can never be farther than the ray length, so a larger start distance would
			// never apply; for example, 3 with a ray of 2 becomes 2.
			sedimentPuddleClimbStartDistance = Mathf.Min(sedimentPuddleClimbStartDistance, sedimentPuddleRaycastDistance);
		}

		private static void RaycastSedimentPuddle(
			Vector3 origin,
			Vector3 direction,
			float distance,
			out SedimentPuddleClimbCastInfo climbCastInfo)
		{
			climbCastInfo = new SedimentPuddleClimbCastInfo();
			Brivatia.SedimentPuddle.RaycastInput raycastInput = new Brivatia.SedimentPuddle.RaycastInput
			{
				origin = origin,
				direction = direction,
				distance = distance
			};

			// didHit is the return value of RaycastPuddles, and raycastResult is filled through
			// its out parameter.
			climbCastInfo.didHit = Brivatia.EnvironmentalSedimentSystem.RaycastPuddles(raycastInput, out climbCastInfo.raycastResult);
		}

		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);

			stateDrivenCharacter = owner.GetComponentInChildren<StateDrivenCharacterBase>();
			sedimentMovementInhibitor = owner.GetEntityComponent<EntityComponentSedimentMovementInhibitor>();
		}

		private bool ShouldStartClimbing(PlayerCharacterInputState input)
		{
			return input.actionAPressed || input.actionBPressed;
		}

		private bool IntendUp(PlayerCharacterInputState input)
		{
			return input.primaryY > 0.5f;
		}

		private bool IntendDown(PlayerCharacterInputState input)
		{
			return input.primaryY < -0.5f;
		}

		/// <summary>
		/// Example: hit point (0,0,5), normal (0,0,-1) and offset 0.6 give (0,0,4.4), just off the
		/// surface.
		/// </summary>
		private Vector3 CalculateIdealClimbingPosition(Brivatia.SedimentPuddle.RaycastResult raycastResult)
		{
			return baseClimbRayHitPosition + raycastResult.hit.normal * puddleSurfaceOffsetWhenClimbing;
		}

		private Vector3 CalculateFlattenedForward()
		{
			Vector3 flattenedForward = transform.forward;
			flattenedForward.y = 0;
			// If forward is almost vertical, removing y leaves near zero, so negative up is
			// flattened and used instead.
			if(flattenedForward.sqrMagnitude < Mathf.Epsilon)
			{
				flattenedForward = -transform.up;
			}

			flattenedForward.Normalize();

			return flattenedForward;
		}

		/// <summary>
		/// A surface must be both frozen and climbable; one of the two alone does not count.
		/// </summary>
		private static bool CanClimb(SedimentPuddleClimbCastInfo climbCastInfo)
		{
			return climbCastInfo.raycastResult.isFrozen && climbCastInfo.raycastResult.isClimbable;
		}

		public void OnAnimationStateExit(SedimentClimberAnimationState climberAnimationState, AnimatorStateInfo animatorStateInfo)
		{
			// A null state gives false. Only the mode named by the state's leaveModeOnExit can be
			// left, and only from the exit or falling modes.
			bool canLeaveMode = climberAnimationState && mode == climberAnimationState.leaveModeOnExit;
			if(canLeaveMode && (mode == Mode.ExitingAtTop || mode == Mode.ExitingAtBottom || mode == Mode.Falling))
			{
				mode = Mode.Finish;
				modeTimer = 0.0f;
			}
		}

		private void UpdatePuddleClimbing(float elapsed, EntityAnimated entity, PlayerCharacterInputState input)
		{
			Mode nextMode = Mode.None;
			int intendUpDown = 0;

			Vector3 flattenedForward = CalculateFlattenedForward();
			RaycastSedimentPuddle(base.transform.position,
				flattenedForward, 
				sedimentPuddleRaycastDistance,
				out midClimbCastInfo);

			RaycastSedimentPuddle(base.transform.position + Vector3.up * headRaycastHeightOffset,
				flattenedForward, 
				sedimentPuddleRaycastDistance,
				out headClimbCastInfo);

			RaycastSedimentPuddle(base.transform.position + Vector3.up * feetRaycastHeightOffset,
				flattenedForward, 
				sedimentPuddleRaycastDistance,
				out feetClimbCastInfo);

			// A hit only allows a climb to start when it is closer than
			// sedimentPuddleClimbStartDistance.
			bool canStartClimbing = midClimbCastInfo.didHit ? midClimbCastInfo.raycastResult.hit.distance < sedimentPuddleClimbStartDistance  : false;

			Animator ourAnimator = stateDrivenCharacter.ikManager.owningAnimator;

			switch (mode)
			{
				case Mode.Idle:
				{
					// sedimentMovementInhibitor and stateDrivenCharacter come from
					// OnOwnerInitialised and are used without null checks.
					if (CanClimb(midClimbCastInfo) && canStartClimbing && !sedimentMovementInhibitor.shouldMovementBeInhibited) 
					{
						if (ShouldStartClimbing(input))
						{
							// Clears any end trigger still set from an earlier climb, so it is not
							// taken up together with the new start trigger.
							ourAnimator.ResetTrigger(animTriggerLadderActionEndHash);

							// Start Climbing animation
							ourAnimator.SetInteger(animContextIntLadderMountHash, animContextMountBottom);
							ourAnimator.SetTrigger(animTriggerLadderActionStartHash);
							// Physics stays off for the whole climb and is turned back on only in
							// Finish.
							entity.SetPhysicsWanted(false);
							climbStartPosition = entity.WorldPosition;
							climbStartRotation = entity.WorldRotation;
							nextMode = Mode.StartClimbingBottom;
							baseClimbRayHitPosition = midClimbCastInfo.raycastResult.hit.point;
							baseClimbRaycastResult = midClimbCastInfo.raycastResult;
						}
					}
				}
				break;

				case Mode.StartClimbingBottom:
				{
					// Example: with a warp time of 0.2 and a timer of 0.1 the fraction is 0.5;
					// once the timer reaches 0.2 it is forced to 1 and the mode moves on to
					// Climbing.
					float warpFraction = modeTimer / warpToClimbingPositionTime;
					if(modeTimer >= warpToClimbingPositionTime)
					{
						warpFraction = 1.0f;
						nextMode = Mode.Climbing;
						
						if(midClimbCastInfo.didHit)
						{
							baseClimbRayHitPosition = midClimbCastInfo.raycastResult.hit.point;

							// A surface that is hit but is not frozen and climbable at the end of
							// the warp sends the character into a fall instead of the climb.
							if (!CanClimb(midClimbCastInfo))
							{
								// Fall
								ourAnimator.SetBool(animBoolShouldEndSedimentLadderClimbHash, true);
								ourAnimator.SetInteger(animContextIntLadderMountHash, animContextExitFalling);
								ourAnimator.SetTrigger(animTriggerLadderActionEndHash);

								nextMode = Mode.Falling;
							}
						}
					}
					
					if(midClimbCastInfo.didHit)
					{
						baseClimbRaycastResult = midClimbCastInfo.raycastResult;
					}

					Vector3 targetClimbPosition = CalculateIdealClimbingPosition(baseClimbRaycastResult);
					// Keeping the start height makes the warp move only across the xz plane.
					targetClimbPosition.y = climbStartPosition.y;
					OwnerPositionTracker.position = Vector3.Lerp(climbStartPosition, targetClimbPosition, warpFraction);
					// The character turns to face into the surface, opposite its normal.
					OwnerPositionTracker.rotation = Quaternion.Slerp(climbStartRotation, Quaternion.LookRotation(-baseClimbRaycastResult.hit.normal), warpFraction);
				}
				break;

				case Mode.Climbing:
				{
					float originalCharacterY = OwnerPositionTracker.position.y;
					// Computed even when the mid ray missed, but applied only when it hit. The
					// height is kept, so this code never changes y while climbing.
					Vector3 newPos = midClimbCastInfo.raycastResult.hit.point + -flattenedForward * puddleSurfaceOffsetWhenClimbing;
					newPos.y = originalCharacterY;
					
					if(IntendUp(input))
					{
						intendUpDown = 1;
					}
					else if(IntendDown(input))
					{
						intendUpDown = -1;
					}

					if (midClimbCastInfo.didHit)
					{
						OwnerPositionTracker.position = newPos;
					}

					// No climbable surface at the head blocks upward intent, and none at the feet
					// blocks downward; for example, an intent of 1 with the head ray failing
					// becomes min(0,1)=0.
					if(!CanClimb(headClimbCastInfo) && CanClimb(midClimbCastInfo))
					{
						intendUpDown = Mathf.Min(0, intendUpDown);
					}
					else if(!CanClimb(feetClimbCastInfo) && CanClimb(midClimbCastInfo))
					{
						intendUpDown = Mathf.Max(0, intendUpDown);
					}

					// Big assumption here that the raycast angled upwards is reliably hitting the underside of the walking surface, and not the
					// top because it stopped colliding with the walking surface
					bool didClimbOntoTopSurface = !midClimbCastInfo.didHit || midClimbCastInfo.didHit && !canStartClimbing || midClimbCastInfo.didHit && Vector3.Dot(midClimbCastInfo.raycastResult.hit.normal, Vector3.up) > 0.85f;
					bool beyondTopClimbSurface = didClimbOntoTopSurface || (midClimbCastInfo.didHit && !headClimbCastInfo.didHit);
					if (beyondTopClimbSurface)
					{
						ourAnimator.SetTrigger(animTriggerLadderActionEndHash);
						ourAnimator.SetInteger(animContextIntLadderMountHash, animContextExitTop);
						ourAnimator.SetBool(animBoolShouldEndSedimentLadderClimbHash, true);
						nextMode = Mode.ExitingAtTop;
					}
					else if(!CanClimb(midClimbCastInfo))
					{
						ourAnimator.SetBool(animBoolShouldEndSedimentLadderClimbHash, true);
						ourAnimator.SetInteger(animContextIntLadderMountHash, animContextExitFalling);
						ourAnimator.SetTrigger(animTriggerLadderActionEndHash);
						nextMode = Mode.Falling;
					}
					else if(stateDrivenCharacter.OwningCharacterController.collisionFlags.HasFlag(CollisionFlags.Below))
					{
						ourAnimator.SetTrigger(animTriggerLadderActionEndHash);
						ourAnimator.SetInteger(animContextIntLadderMountHash, animContextExitBottom);
						ourAnimator.SetBool(animBoolShouldEndSedimentLadderClimbHash, true);
						nextMode = Mode.ExitingAtBottom;
					}
				}
				break;
				
				// Both exit modes finish as soon as the animator is back on a loco, idle or
				// pivoting state; OnAnimationStateExit can also finish them sooner.
				case Mode.ExitingAtTop:
				case Mode.ExitingAtBottom:
				{
					if(isOnMainLoco)
					{
						nextMode = Mode.Finish;
					}
				}
				break;
				
				case Mode.Falling:
				{
					// A fall also ends on touching ground, even before the animator is back on
					// locomotion.
					if(isOnMainLoco || stateDrivenCharacter.OwningCharacterController.collisionFlags.HasFlag(CollisionFlags.Below))
					{
						nextMode = Mode.Finish;
					}
				}
				break;
				
				case Mode.Finish:
				{
					// Clears both triggers and the end flag so the next climb starts from a clean
					// animator state.
					ourAnimator.ResetTrigger(animTriggerLadderActionStartHash);
					ourAnimator.ResetTrigger(animTriggerLadderActionEndHash);
					ourAnimator.SetBool(animBoolShouldEndSedimentLadderClimbHash, false);
					entity.SetPhysicsWanted(true);
					nextMode = Mode.Idle;
				}
				break;
			}

			// On a transition the timer restarts at 0, so the new mode first sees a timer of 0 on
			// the following update.
			if (nextMode != Mode.None && nextMode != mode)
			{
				mode = nextMode;
				modeTimer = 0f;
			}
			else 
			{
				modeTimer += elapsed;
			}

			// The up and down parameters are set as bools despite their names. Leaving Idle
			// untouched keeps whatever was written last.
			if(mode != Mode.Idle)
			{
				ourAnimator.SetBool(animTriggerLadderUpHash, (intendUpDown > 0));
				ourAnimator.SetBool(animTriggerLadderDownHash, (intendUpDown < 0));
			}
		}

		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			var input = stateDrivenCharacter.GetHistoricInput(0);
			UpdatePuddleClimbing(elapsed, owner as EntityAnimated, input);
		}

		/// <summary>
		/// Red means a miss, green a hit close enough to start climbing, and yellow a hit that is
		/// too far away.
		/// </summary>
		private Color GetGizmoColor(SedimentPuddleClimbCastInfo climbCastInfo)
		{
			if(!climbCastInfo.didHit)
			{
				return ColourLibrary.Red.Bright;
			}

			if(climbCastInfo.raycastResult.hit.distance < sedimentPuddleClimbStartDistance)
			{
				return ColourLibrary.Green.Paris;
			}		

			return ColourLibrary.Yellow.Cyber;	
		}

		/// <summary>
		/// Draws the rays cached by the last update, so the colours lag the live state by one
		/// frame.
		/// </summary>
		private void OnDrawGizmos()
		{
			if (drawDebug)
			{				
				Vector3 flattenedForward = CalculateFlattenedForward();
				Gizmos.color = GetGizmoColor(midClimbCastInfo);
				Gizmos.DrawRay(transform.position, flattenedForward * sedimentPuddleRaycastDistance);

				Gizmos.color = GetGizmoColor(headClimbCastInfo);
				Gizmos.DrawRay(transform.position + Vector3.up * headRaycastHeightOffset, flattenedForward * sedimentPuddleRaycastDistance);

				Gizmos.color = GetGizmoColor(feetClimbCastInfo);
				Gizmos.DrawRay(transform.position + Vector3.up * feetRaycastHeightOffset, flattenedForward * sedimentPuddleRaycastDistance);
			}
		}

		private struct SedimentPuddleClimbCastInfo
		{
			public Brivatia.SedimentPuddle.RaycastResult raycastResult;
			public bool didHit;
		}
	}
}
