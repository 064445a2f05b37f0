/*
 * Drives a door-like item from where the interacting character stands inside a cuboid zone. Each
 * update turns the character's depth through the zone into a 0 to 1 distance, maps it through a
 * curve to a target animation value (negated when the character entered in reverse), and eases the
 * current value toward that target. When released, the value instead swings back to rest with a
 * decaying oscillation. The value goes to the animators every update and to the receivers when it
 * changes. A small state machine latches the entry direction and switches physics off during the
 * walk-through and back on at the end, and while walking through, the IK pose for the entry
 * direction is applied.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using UnityEngine.Serialization;

namespace brivatia
{
	[ExecuteInEditMode]
	public class CharacterItemInteractionWalkThroughDoor : CharacterItemInteractionBase
	{
		/// <summary>
		/// Indexed by direction: element 0 is used when entered forward, element 1 when entered in
		/// reverse.
		/// </summary>
		[Header("IK Pose - forward & reverse")]
		public IKPoseBase[] poses;

		/// <summary>
		/// Compared against the absolute animation value in IsIKActive; with the default 0 to 1,
		/// any value of magnitude up to 1 allows IK.
		/// </summary>
		[Header("You can define when IK is valid with this range")]
		[MinMaxAttribute(0f, 1f)]
		public Vector2 ikPoseActiveRange = new Vector2(0f, 1f);
		
		[Header("Any colliders/rigidbodies need turning off when we pick item up?")]
		public bool disableCollidersDuringInteraction = true;
		public bool disableRigidBodyDuringInteraction = true;
		
		[Header("Players position into this shape dictates the animation")]
		public ShapeCuboid walkthroughShape;
		public ShapeCuboid walkthroughShapeReverse;
		
		[Header("DampPeriod governs how fast the doors move when the player has hold of them")]
		public float dampPeriod = 0.1f;
		
		[Header("How the door etc opens as player walks through")]
		public AnimationCurve externalAnimOverDistanceCurve;

		[Header("What the player will animate")]
		public List<AnimationDriverBase> animators;


		/// <summary>
		/// Zero disables this. Otherwise, once the current value reaches it, the target is pinned
		/// at 1 and the item stops being available until a transmitted 0 resets it.
		/// </summary>
		[Header("Does this item become usuable once fully opened")]
		public float fullyActivateOnceGetThisFar;

		enum eState
		{
			None,
			Idle,
			WalkingThrough,
			ReleasingItem,
			Finish,
		}

		eState currentState = eState.Idle;

		float stateTimer;
		float currentAnim;
		float targetAnim;
		float _currentVelocity;
		
		[Header("How doors will swing shut when released etc")]
		public float oscillationPeriod = 2f;
		public float oscillationTotalPeriod = 2f;
		
		float currentDistanceThroughZone;
		bool isInZone;
		bool isNoLongerInteractive;

		enum eDirection
		{
			Forward,
			Reverse
		}
		eDirection _directionEntered;
		/// <summary>
		/// While idle this follows the live facing, so the first update with a new client sees the
		/// right direction. Once the state machine leaves Idle, it returns the direction latched at
		/// entry.
		/// </summary>
		eDirection DirectionEntered
		{
			get 
			{
				if (currentState == eState.Idle)
				{
					return LiveDirectionFacing;
				}
				return _directionEntered;
			}
		}

		bool doorsHeld;
		
		bool oscillationInProgress;
		float oscillationTimer;
		float oscillationInitialValue;
		
		[AddButton(AddTo.Self)]
		[Header("Feedback")]
		public List<SceneCommunicatorReceiver> receivers = new List<SceneCommunicatorReceiver>();

		public override void DoValidate()
		{
			base.DoValidate();
            IKToolPreviewable.MakePreviewable(gameObject, poses, transform);
        }
	
		public override bool IsAvailableForUse()
		{
			// A locked item (see fullyActivateOnceGetThisFar) stays unavailable even when idle.
			return (currentState == eState.Idle && isNoLongerInteractive == false);
		}

		public override bool IsInUse
		{
			get 
			{
				return (currentState != eState.Idle || currentClient);
			}
		}

		EntityComponentIKManagerBiped IKManager()
		{
			if (!currentClient)
			{
				return null;
			}
			return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
		}
		
		/// <summary>
		/// Passing false switches colliders off and makes rigidbodies kinematic; true restores
		/// them. Each half runs only when its flag is set.
		/// </summary>
		protected void SetPhysicsComponents(bool active)
        {
            if (disableCollidersDuringInteraction)
            {
                foreach (Collider col in colliders)
                {
                    col.enabled = active;
                }
            }
            if (disableRigidBodyDuringInteraction)
            {
                foreach (Rigidbody r in rigidbodies)
                {
                    r.isKinematic = !active;
                }
            }
        }
		
		eDirection LiveDirectionFacing
		{
			get
			{
				if (currentClient == null)
				{
					return eDirection.Forward;
				}
				// 90 is passed as the angle limit between the shape's forward and the client's
				// tracked forward; failing that test counts as reverse.
				bool facing_forward = Utils.IsFacingDirectionFlat(walkthroughShape.transform.forward, currentClient.PositionTracker.forward, 90f);
				if (!facing_forward)
				{
					return eDirection.Reverse;
				}
				return eDirection.Forward;
			}
		}
		
		public override void OnUpdate(float elapsed)
		{
			if (AppManagerSomerville.IsGameAndMainPlayerReady == false)
			{
				return;
			}
			if (elapsed <= 0f)
			{
				return;
			}
			base.OnUpdate(elapsed);
			
			currentDistanceThroughZone = 0f;
			isInZone = false;
			
			if (walkthroughShape && currentClient && walkthroughShape.IsInside(currentClient.WorldPosition))
			{
				isInZone = true;
				// Only rotation and position are undone, so local z is still in world units and is
				// scaled by hand below. Example: a z scale of 4 gives a half extent of 2; a local
				// z of 1 gives 0.5, mapped to 0.75, or 0.25 when entered in reverse.
				Vector3 localClientWorldPos = (Quaternion.Inverse(walkthroughShape.transform.rotation) * (currentClient.WorldPosition - walkthroughShape.transform.position));
				float lengthAxisScale = walkthroughShape.transform.localScale.z;
				float lengthHalfExtent = lengthAxisScale * 0.5f;
				float z = (localClientWorldPos.z / lengthHalfExtent);
				z = (z * 0.5f + 0.5f);
				currentDistanceThroughZone = z;
				if (DirectionEntered == eDirection.Reverse)
				{
					currentDistanceThroughZone = 1f - currentDistanceThroughZone;
				}
			}

			var origAnim = currentAnim;

			// Once the threshold is reached, the target is no longer recomputed from position.
			if (fullyActivateOnceGetThisFar == 0f || currentAnim < fullyActivateOnceGetThisFar)
			{
				if (isInZone)
				{
					targetAnim = externalAnimOverDistanceCurve.Evaluate(currentDistanceThroughZone);
				}
				else
				{
					targetAnim = 0f;
				}

				if (DirectionEntered == eDirection.Reverse)
				{
					targetAnim = -targetAnim;
				}
			}
			else
			{
				if (targetAnim < 1f)
				{
					targetAnim = 1f;
					isNoLongerInteractive = true;
				}
			}

			// A zero target means released: the current value is captured once and swung back with
			// an amplitude that shrinks to zero over oscillationTotalPeriod, then snapped to
			// exactly 0.
			if (targetAnim == 0f)
			{
				doorsHeld = false;
				if (oscillationInProgress == false && currentAnim != 0f)
				{
					oscillationInProgress = true;
					oscillationTimer = 0f;
					oscillationInitialValue = currentAnim;
				}
				
				oscillationTimer += elapsed;
				if (oscillationTimer >= oscillationTotalPeriod)
				{
					oscillationInProgress = false;
					currentAnim = 0f;
				}
				else
				{
					// The quarter-period offset shifts the phase of Utils.Oscillate by a quarter
					// of oscillationPeriod.
					float oscillation = Utils.Oscillate(oscillationTimer + oscillationPeriod * 0.25f, oscillationPeriod);
					oscillation *= oscillationInitialValue;
					
					// Linear decay. Example: with a total period of 2 and a timer of 0.5, 0.75 of
					// the captured amplitude remains.
					float reduceOscillationOverTime = 1f - (oscillationTimer / oscillationTotalPeriod);		// from 1 -> 0
                    currentAnim = oscillation * reduceOscillationOverTime;
                }
			}
			else
			{
				// Holding counts only while the client is in the zone; SmoothDamp keeps its
				// velocity across updates in _currentVelocity.
				doorsHeld = isInZone;
				oscillationInProgress = false;
                currentAnim = Mathf.SmoothDamp(currentAnim, targetAnim, ref _currentVelocity, dampPeriod);
			}

			foreach (var animator in animators)
			{
				animator.SetAnimation(currentAnim);
			}
			// Receivers hear only changes, while animators get the value every update.
			if (origAnim != currentAnim)
			{
				for (int i = 0; i < receivers.Count; i++)
				{
					receivers[i].OnReceive(currentAnim);
				}
			}

			// Runs before the IK block, so a transition made now already decides whether the pose
			// is applied this update.
			UpdateState(elapsed);

			if (entityComponentIKManager && currentDistanceThroughZone > 0f && IsIKActive() && poses.Length > 0)
			{
				// The pose applies only while walking through, still facing the entry direction
				// and not turning around. When this item needs no user input, an input-driven
				// interaction in progress also suppresses it.
				bool in_use = (currentState == eState.WalkingThrough && DirectionEntered == LiveDirectionFacing) && !interactionController.IsDoing180();
				if (in_use && HasNoUserInputRequirement && interactionController.IsItemInteractionUsingInputInProgress)
				{
					in_use = false;
				}
				if (in_use)
				{
					// The enum value doubles as the pose index.
					int indexPose = (int)DirectionEntered;
					if (indexPose >= 0 && indexPose < poses.Length)
					{
						var pose = poses[indexPose];
						if (pose)
						{
							Transform t = transform;
							var targetRot = t.rotation;
							var targetPos = t.position;

							pose.SetData(entityComponentIKManager.bipedIKManager, targetPos, targetRot);
						}
					}
				}
			}
		}

		public override bool IsIKActive()
		{
			// Magnitude is used because reverse entry produces negative values.
			float animMagnitude = Mathf.Abs(currentAnim);
			bool in_ik_visible_range = animMagnitude >= ikPoseActiveRange.x && animMagnitude <= ikPoseActiveRange.y;
			return (IsInUse && in_ik_visible_range);
		}

		void UpdateState(float elapsed)
		{
			// None means stay in the current state; any other value is a transition that also
			// resets stateTimer.
			eState nextState = eState.None;
			switch (currentState)
			{
				case eState.Idle:
					{
						if (currentClient != null)
						{
							// Physics is switched off and the entry direction latched on the first
							// update that has a client.
							SetPhysicsComponents(false);
							_directionEntered = LiveDirectionFacing;
							doorsHeld = false;
							nextState = eState.WalkingThrough;
						}
					}
					break;
				case eState.WalkingThrough:
					{
						// Leaving the zone lets the item release. ReleasingItem and Finish then
						// each take one update before the client is cleared and physics restored.
						if (doorsHeld == false && isInZone == false)
						{
							nextState = eState.ReleasingItem;
						}
					}
					break;
				case eState.ReleasingItem:
					nextState = eState.Finish;
					break;
				case eState.Finish:
					SetPhysicsComponents(true);
					currentClient = null;
					nextState = eState.Idle;
					break;
			}
			if (nextState != eState.None)
			{
				currentState = nextState;
				stateTimer = 0f;
			}
			else
			{
				stateTimer += elapsed;
			}
		}

		/// <summary>
		/// Sends the 0 to 1 zone distance, not the animation value.
		/// </summary>
		public override float GetTransmitterData()
		{
			return currentDistanceThroughZone;
		}

		/// <summary>
		/// Incoming data is written straight into currentAnim. Once locked, anything but 0 is
		/// ignored; 0 unlocks and resets the value.
		/// </summary>
		protected override void SetFromTransmitterData(float data, bool allowBroadcast)
		{
			base.SetFromTransmitterData(data, allowBroadcast);
			if (isNoLongerInteractive)
			{
				if (data == 0f)
				{
					isNoLongerInteractive = false;
					currentAnim = data;
                    Debug.Log(string.Format("Making {0} interactive again", name));
                }
			}
			else
			{
				currentAnim = data;
			}
		}
	}
}
