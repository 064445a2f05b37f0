/*
 * Moves an item carried jointly by a client at its front pivot and an NPC at its back pivot. Two
 * state machines run each update, the client's first and then the NPC's. Each one moves its own
 * pivot's height, and UpdatePositionAndRotation then places the item between the pivots, facing
 * from back to front. Dragging needs both carriers: the client waits in LiftingItem until
 * NPCStartCarrying has set an NPC, and the NPC waits in LiftingItem until the item is in use.
 * After both machines run, the chosen IK pose is written to each carrier's IK manager, rotated 180
 * degrees for the NPC. OnStart must run before updates, because it fills the side pose list and
 * the world-space pivots.
 */
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using UnityEngine.Assertions;
using static UnityEngine.EventSystems.EventTrigger;

namespace brivatia
{
	public class CharacterItemInteractionCarryTogether : CharacterItemInteractionBase
	{
		/// <summary>
		/// Both state machines share this enum. None is never stored; it means "no transition this
		/// frame", so that machine's timer keeps accumulating.
		/// </summary>
		private enum eState
		{
			None,
			Idle,
			ReachingForItem,
			LiftingItem,
			DraggingItem,
			Doing180,
			PuttingDownItem,
			Finish
		}

		[Header("Set IKPoses here")]
		public IKPoseBase dragPose;
		[Header("Can we grab this from any side?")]
		public bool allowGrabFromAnySide;
		[Header("Here you can specify unique poses for grabbing from certain side")]
		public IKPoseBase dragPose90;
		public IKPoseBase dragPose180;
		public IKPoseBase dragPose270;
		public IKPoseBase reverseDragPose; // using this pose, when the char is facing the opposite direction to the npc
		public Transform poseTransformParent;

		/// <summary>
		/// When the grab side has its own pose, that pose already accounts for the side, so no
		/// extra rotation is added. Indexing needs posesNESW filled by OnStart.
		/// </summary>
		private Quaternion OriginalGrabRotation => posesNESW[originalGrabSideIndex] ? Quaternion.identity : originalGrabRotation;

		[Header("When are we facing the reverse direction?")]
		public float reverseRelativeYaw = -90;
		public float timeToReachOut = 0.05f;
		public float dragAcceleration = 1f;
		public float dragDeceleration = 2f;
		public float maxDragSpeed = 1f;
		public float rotationRate = 360f;

		public float maxDragLeanAngleToApply = 5f;
		public float leanRate = 5f;
		public float leanRateBackToRest = 45f;

		/// <summary>
		/// Zero turns snapping off; see GetDragYaw.
		/// </summary>
		[Header("To restrict drag for left/right use 180")]
		public float snapDragAngle;
		public float snapDragOffsetAngle;

		private Transform originalParent;

		private bool is_attached;

		private List<IKPoseBase> posesNESW = new List<IKPoseBase>();
		
		[Header("End Positions")]
		[SerializeField][ScenePoint(Space.Self)] private Vector3 localFrontPivot;
		[SerializeField][ScenePoint(Space.Self)] private Vector3 localBackPivot;
		[Header("Any colliders/rigidbodies need turning off when we pick item up?")]
		public bool disableCollidersDuringInteraction = true;
		public bool disableRigidBodyDuringInteraction = true;
		public bool disable180DuringDrag = true;

		[Header("To apply some rotation whilst being dragged set these")]
		public Transform dragLeanRotationParent;

		[Header("If you want to emulate carrying something heavy")]
		public float verticalOffset = 0;
		public bool setCharactersYawFromDrag = true;

		/// <summary>
		/// Both running actions are refused while this interaction is active; every other action is
		/// allowed.
		/// </summary>
		public override bool IsActionAllowed(PlayerStatus.ePlayerAction action)
		{
			if (action == PlayerStatus.ePlayerAction.RunWhenInsideAndOutside ||
				action == PlayerStatus.ePlayerAction.RunWhenOutside)
				return false;
			return true;
		}

		/// <summary>
		/// Ramps from 0 to 1 over the first second of timeDragging; for example, 0.25 s gives 0.25
		/// and 3 s gives 1.
		/// </summary>
		private float TimeHeldScaler()
		{
			const float max_apply_time = 1f;
			if (timeDragging >= max_apply_time) return 1f;
			return timeDragging / max_apply_time;
		}

		public override bool IsAvailableForUse() => currentState == eState.Idle;
		/// <summary>
		/// The NPC machine reads this to decide when it may move into dragging.
		/// </summary>
		public override bool IsInUse => currentState != eState.Idle || currentClient;

		private EntityBase npcEntity;
		private EntityComponentIKManagerBiped npcIKManager;
		/// <summary>
		/// Returns null without a client; UpdateAttachment uses it to find the bone to parent to.
		/// </summary>
		private EntityComponentIKManagerBiped IKManager()
		{
			if (!currentClient)
				return null;
			return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
		}

		/// <summary>
		/// Passing false disables colliders and makes rigidbodies kinematic, and true restores
		/// them. Each flag gates its group independently.
		/// </summary>
		protected void SetPhysicsComponents(bool active)
		{
			if (disableCollidersDuringInteraction)
			{
				foreach (var col in colliders)
				{
					col.enabled = active;
				}
			}

			if (disableRigidBodyDuringInteraction)
			{
				foreach (var rigidbody in rigidbodies)
				{
					rigidbody.isKinematic = !active;
				}
			}
		}

		public override bool IsIKActive()
		{
			return IsInUse && currentIKWeight > 0;
		}

		private bool IsNPCIKActive()
		{
			return npcIKWeight > 0;
		}

		/// <summary>
		/// Converts the relative yaw to world yaw using the item's yaw plus the offset, snaps it
		/// with Utils.Snap, then subtracts the same base so the result is relative again.
		/// </summary>
		private float GetDragYaw(float yaw)
		{
			if (snapDragAngle != 0)
			{
				float base_yaw = transform.eulerAngles.y + snapDragOffsetAngle;
				return Utils.Snap(yaw + base_yaw, snapDragAngle) - base_yaw;
			}

			return yaw;
		}

		/// <summary>
		/// Gathers all five poses, including the reverse pose, for editor previewing.
		/// </summary>
		public override void DoValidate()
		{
			base.DoValidate();
			List<IKPoseBase> poses = new List<IKPoseBase>();
			IKToolPreviewable.HelperTryAddPose(poses, dragPose);
			IKToolPreviewable.HelperTryAddPose(poses, dragPose90);
			IKToolPreviewable.HelperTryAddPose(poses, dragPose180);
			IKToolPreviewable.HelperTryAddPose(poses, dragPose270);
			IKToolPreviewable.HelperTryAddPose(poses, reverseDragPose);
			IKToolPreviewable.MakePreviewable(gameObject, poses.ToArray(), null);
		}

		public override void OnStart()
		{
			base.OnStart();
			// The order is fixed as N, E, S, W, so the list index equals the grab side and side
			// times 90 gives the grab yaw. Unset poses are still added as nulls to keep indices
			// aligned.
			posesNESW = new List<IKPoseBase>();
			posesNESW.Add(dragPose);
			posesNESW.Add(dragPose90);
			posesNESW.Add(dragPose180);
			posesNESW.Add(dragPose270);

			// Pivots are captured in world space once. From then on they are moved only by the
			// state machines, not re-read from the transform.
			frontPivotPosition = transform.TransformPoint(localFrontPivot);
			backPivotPosition = transform.TransformPoint(localBackPivot);
			// This length is kept fixed while dragging; the back pivot is re-placed at this
			// distance from the front.
			itemLength = (frontPivotPosition - backPivotPosition).magnitude;
			restrictToPath = GetComponent<RestrictToPath>();
		}

		private eState currentState = eState.Idle;
		private eState currentNPCState = eState.Idle;

		public float currentDragYaw = 0;
		private float currentDragSpeed = 0;

		private int originalGrabSideIndex = 0;
		private float originalGrabYaw = 0;
		private Quaternion originalGrabRotation;

		private Vector3 frontPivotPosition;
		private Vector3 backPivotPosition;

		private float itemLength; // only used to prtect against item squashing from the back over the front

		private float targetFrontHeight;
		private float targetBackHeight;
		private readonly BipedSkeletonDefinition.eBone dragBone = BipedSkeletonDefinition.eBone.Root;
		private float stateTimer = 0;
		private float npcStateTimer = 0;

		private float currentIKWeight = 0;
		private float npcIKWeight = 0;

		private IKPoseBase currentPose;

		private float secondaryRotationYaw = 0;
		private float _secondaryRotationSpeedVelocity = 0;

		private float timeDragging = 0; // how long we have been in draggingOrLiftingState during this state;

		private bool hasPrimaryInput = false;
		private float primaryYaw = 0;
		private bool hasSecondaryInput = false;
		private float secondaryYaw = 0;

		/// <summary>
		/// Pose data is written after both state machines so it reflects this frame's item
		/// placement.
		/// </summary>
		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			UpdateState(elapsed);
			UpdateNPCState(elapsed);

			if (entityComponentIKManager && IsIKActive() && currentPose)
			{
				Transform target_transform = poseTransformParent ? poseTransformParent : transform;
				Vector3 pos = target_transform.position;

				var rotation = target_transform.rotation;
				// A nonzero grab yaw means the client grabbed from another side, so the pose
				// target is turned to that side.
				if (originalGrabYaw != 0)
				{
					rotation = OriginalGrabRotation * rotation;
				}

				currentPose.SetData(entityComponentIKManager.bipedIKManager, pos, rotation);
			}

			if (npcIKManager && IsNPCIKActive() && currentPose)
			{
				Transform target_transform = poseTransformParent ? poseTransformParent : transform;
				Vector3 pos = target_transform.position;
				// The NPC holds the opposite end, so the same pose is mirrored by a half turn
				// about the up axis.
				var rotation = Quaternion.AngleAxis(180,Vector3.up) * target_transform.rotation;

				currentPose.SetData(npcIKManager.bipedIKManager, pos, rotation);
			}
		}

		/// <summary>
		/// An entity without a biped IK manager is ignored, and no NPC is assigned.
		/// </summary>
		public void NPCStartCarrying (EntityBase entity)
		{
			var ikManager = entity.GetEntityComponent<EntityComponentIKManagerBiped>();
			if (ikManager)
			{
				npcEntity = entity;
				npcIKManager = ikManager;
			}
		}
		/// <summary>
		/// Only the current NPC can be cleared. The NPC machine sees the null on its next update
		/// and moves to Finish.
		/// </summary>
		public void NPCStopCarrying(EntityBase entity)
		{
			if (npcEntity == entity)
				npcEntity = null;
		}

		public override bool Is180Allowed => !disable180DuringDrag;

		/// <summary>
		/// IK weight is reset to 0 each frame and only the active state raises it. The pose
		/// defaults to dragPose, is replaced by the grab side's pose when one exists, and is
		/// overridden by the reverse pose when the client faces the other way.
		/// </summary>
		private void UpdateState(float elapsed)
		{
			currentIKWeight = 0;
			eState new_state = eState.None;

			currentPose = dragPose;
			if (originalGrabSideIndex != 0)
			{
				if (posesNESW[originalGrabSideIndex])
					currentPose = posesNESW[originalGrabSideIndex];
			}

			Quaternion drag_lean_rotation = Quaternion.identity;
			float lean_rate_back_to_rest = leanRateBackToRest;

			if (currentClient)
			{
				hasPrimaryInput = interactionController.GetUserInputPrimaryRotationAngle(ref primaryYaw);
				hasSecondaryInput = interactionController.GetUserInputSecondaryRotationAngle(ref secondaryYaw);
				// This is the signed angle about up from the item's forward to the client's
				// forward; a client facing opposite the item gives about ±180.
				float drag_yaw = Vector3.SignedAngle(transform.forward,
					currentClient.PositionTracker.forward,
					Vector3.up);

				drag_yaw = GetDragYaw(drag_yaw);
				
				if (reverseDragPose && Mathf.Abs(Mathf.DeltaAngle(drag_yaw, reverseRelativeYaw)) < 90)
				{
					currentPose = reverseDragPose;
				}
			}

			// Rebuilt every frame from the stored yaw so the pose rotation stays in step with the
			// grab side.
			originalGrabRotation = Quaternion.AngleAxis(originalGrabYaw, Vector3.up);
			switch (currentState)
			{
				case eState.Idle:
					if (currentClient != null)
					{

						if (allowGrabFromAnySide)
						{
							// The side index 0 to 3 becomes a yaw of 0, 90, 180 or 270.
							originalGrabSideIndex = Utils.CalcInteractionSide(currentClient.WorldPosition, transform);
							originalGrabYaw = originalGrabSideIndex * 90;
						}
						else
						{
							originalGrabYaw = 0;
						}
						originalGrabRotation = Quaternion.AngleAxis(originalGrabYaw, Vector3.up);


						SetPhysicsComponents(false);
						currentDragSpeed = 0;
						// Steering starts from the item's current world yaw.
						currentDragYaw = transform.rotation.eulerAngles.y;
						timeDragging = 0;
						new_state = eState.ReachingForItem;
					}

					break;
				case eState.ReachingForItem:
					// The weight ramps linearly; with timeToReachOut 0.05 and 0.025 s elapsed in
					// the state it is 0.5.
					currentIKWeight = Mathf.Clamp((stateTimer / timeToReachOut), 0, 1f);

					if (!HasRequiredInput(currentClient, false))
					{
						new_state = eState.Finish;
					}
					else if (stateTimer >= timeToReachOut)
					{
						secondaryRotationYaw = transform.eulerAngles.y;
						_secondaryRotationSpeedVelocity = 0;

						new_state = eState.LiftingItem;
					}


					break;
				case eState.LiftingItem:
					currentIKWeight = 1f;
					// The client is snapped horizontally to the pose transform, keeping its own
					// height.
					UpdateJohnPosition();
				
					float desired_height = currentClient.PositionTracker.position.y + verticalOffset;
					// The front pivot rises at one unit per second because elapsed is the step
					// limit; a 0.5 rise takes 0.5 s.
					frontPivotPosition.y = Mathf.MoveTowards(frontPivotPosition.y, desired_height, elapsed);
					UpdatePositionAndRotation();

					if (!HasRequiredInput(currentClient, false))
					{
						new_state = eState.PuttingDownItem;
					}
					else if (frontPivotPosition.y >= desired_height)
					{
						// Without an NPC, no transition is made and the client keeps holding the
						// lifted end.
						if (npcEntity)
							new_state = eState.DraggingItem;
					}

					break;
				case eState.DraggingItem:
					// Losing the NPC mid-drag returns the client to holding the lifted end.
					if (!npcEntity)
					{
						new_state = eState.LiftingItem;
					}
					else
					{
						if (interactionController.IsDoing180())
						{
							new_state = eState.Doing180;
						}
						else
						{
							new_state = UpdateDragItem(elapsed,ref drag_lean_rotation,ref lean_rate_back_to_rest);
						}
					}

					break;
				case eState.Doing180:
					if (!interactionController.IsDoing180())
					{
						// After the turn, the client reaches for the item and lifts it again.
						new_state = eState.ReachingForItem;
					}
					break;
				case eState.PuttingDownItem:
					currentIKWeight = 1f;
					// The front drops to the client's height in one frame, and the item is
					// unparented.
					frontPivotPosition.y = currentClient.PositionTracker.position.y;
					UpdateAttachment(false);
					new_state = eState.Finish;
					break;
				case eState.Finish:
					SetPhysicsComponents(true);
					// Clearing the client and returning to Idle makes IsInUse false, which
					// releases the NPC machine from dragging.
					currentClient = null;
					new_state = eState.Idle;
					break;
			}

			if (new_state != eState.None)
			{
				currentState = new_state;
				stateTimer = 0;
			}
			else
			{
				stateTimer += elapsed;
			}
			
			// timeDragging grows only while rotation input is held in these states and resets to 0
			// otherwise.
			if(currentState == eState.ReachingForItem || currentState == eState.DraggingItem)
			{
				if (hasPrimaryInput || hasSecondaryInput)
					timeDragging += elapsed;
				else
					timeDragging = 0;
			}

			if (dragLeanRotationParent)
			{
				// The lean eases toward identity at the rest rate unless UpdateDragItem set a lean
				// and a faster rate this frame.
				dragLeanRotationParent.localRotation = Quaternion.RotateTowards(dragLeanRotationParent.localRotation,
					drag_lean_rotation,
					elapsed * lean_rate_back_to_rest);
			}
		}


		/// <summary>
		/// Mirrors the client machine but drives the back pivot. Transitions depend on whether an
		/// NPC is set and on IsInUse.
		/// </summary>
		private void UpdateNPCState(float elapsed)
		{
			npcIKWeight = 0;
			eState new_state = eState.None;
			switch (currentNPCState)
			{
				
				case eState.Idle:
					if (npcEntity)
					{
						new_state = eState.ReachingForItem;
					}
					break;
				case eState.ReachingForItem:
					if (!npcEntity)
					{
						new_state = eState.Finish;
					}
					else
					{
						npcIKWeight = Mathf.Clamp((npcStateTimer / timeToReachOut), 0, 1f);
						if (npcStateTimer >= timeToReachOut)
						{
							new_state = eState.LiftingItem;
						}
					}

					break;
				case eState.LiftingItem:
					if (!npcEntity)
					{
						new_state = eState.Finish;
					}
					else
					{
						npcIKWeight = 1f;
						UpdateNPCPosition();

						float desired_height = npcEntity.PositionTracker.position.y + verticalOffset;
						backPivotPosition.y = Mathf.MoveTowards(backPivotPosition.y, desired_height, elapsed);
						UpdatePositionAndRotation();

						if (backPivotPosition.y >= desired_height)
						{
							// The NPC waits at lifted height until the client side is in use.
							if (IsInUse)
								new_state = eState.DraggingItem;
						}
					}

					break;
				case eState.DraggingItem:
					if (!npcEntity)
					{
						new_state = eState.Finish;
					}
					else
					{
						if (!IsInUse)
						{
							new_state = eState.LiftingItem;
						}
						else
						{
							npcIKWeight = 1f;
							UpdateNPCPosition();
							// While dragging, the back height follows the NPC directly rather than
							// easing.
							backPivotPosition.y = npcEntity.PositionTracker.position.y + verticalOffset;
							UpdatePositionAndRotation();
						}
					}

					break;
				case eState.PuttingDownItem:
					npcIKWeight = 1f;
					backPivotPosition.y = npcEntity.PositionTracker.position.y;
					new_state = eState.Finish;
					break;
				case eState.Finish:
					
					npcEntity = null;
					new_state = eState.Idle;
					break;
			}

			if (new_state != eState.None)
			{
				currentNPCState = new_state;
				npcStateTimer = 0;
			}
			else
			{
				npcStateTimer += elapsed;
			}
		}

		public void UpdateAttachment(bool want_attached)
		{
			if (want_attached != is_attached)
			{	
				if (want_attached)
				{
					originalParent = transform.parent;
					var ikManager = IKManager();
					if (ikManager)
					{
						var skelInst = ikManager.bipedSkeletonInstance;
						GameObject handObject = skelInst.GetBone(dragBone);
						if (handObject)
						{
							transform.SetParent(handObject.transform, true);
						}
					}
				}
				else
				{
					transform.SetParent(originalParent);
				}
				is_attached = want_attached;
			}
		}


		/// <summary>
		/// Turns currentDragYaw toward the primary input at rotationRate degrees per second and
		/// accelerates only when the remaining turn is under 45 degrees. It moves both pivots,
		/// applies lean, and returns PuttingDownItem once the required input is gone, otherwise
		/// None.
		/// </summary>
		eState UpdateDragItem(float elapsed, ref Quaternion drag_lean_rotation, ref float lean_rate)
		{
			eState new_state = eState.None;
			currentIKWeight = 1f;

			float desiredDragSpeed = 0;
			if (hasPrimaryInput)
			{
				float rotation_yaw_diff = GetDragYaw(primaryYaw);
				// The difference is measured before this frame's turn, so speed up is decided on
				// the pre-turn heading.
				float angle_diff = Mathf.DeltaAngle(currentDragYaw, rotation_yaw_diff);
				currentDragYaw = Mathf.MoveTowardsAngle(currentDragYaw, rotation_yaw_diff,elapsed* rotationRate);
				if (angle_diff < 45f)
				{
					desiredDragSpeed = maxDragSpeed; ;
				}
			}

			// Speed rises by dragAcceleration and falls by dragDeceleration per second; with
			// acceleration 1 and a 0.1 s frame, speed gains 0.1 up to maxDragSpeed.
			currentDragSpeed =
				Mathf.MoveTowards(currentDragSpeed, desiredDragSpeed, (currentDragSpeed < desiredDragSpeed) ? elapsed * dragAcceleration: elapsed * dragDeceleration);
		
			if (currentDragSpeed > 0)
			{
				Quaternion drag_rotation = Quaternion.AngleAxis(currentDragYaw, Vector3.up);
				var drag_direction = drag_rotation * Vector3.forward;
				
				// Move items, horizontal only
				{
					Vector3 new_location = frontPivotPosition + (drag_direction * (currentDragSpeed * elapsed));
					new_location.y = currentClient.PositionTracker.position.y + verticalOffset;
					frontPivotPosition = new_location;
					// The back pivot is placed itemLength from the new front position, toward
					// where it was, so it trails the front. Its height is then set to the NPC's.
					new_location = new_location + ((backPivotPosition - new_location).normalized * itemLength);
					new_location.y = npcEntity.PositionTracker.position.y + verticalOffset;
					backPivotPosition = new_location;
					UpdatePositionAndRotation();
					
					if (setCharactersYawFromDrag)
						currentClient.PositionTracker.rotation = drag_rotation;
				}
			}

			if (currentDragSpeed > 0)
			{
				// The relative drag yaw is snapped to a multiple of 90 and turned a further 90,
				// giving a horizontal axis perpendicular to that cardinal direction to tilt the
				// item about.
				Vector3 drag_direction =
					Quaternion.AngleAxis(Utils.Snap(currentDragYaw - transform.eulerAngles.y, 90) + 90, Vector3.up) * Vector3.forward;

				drag_lean_rotation = Quaternion.AngleAxis(maxDragLeanAngleToApply, drag_direction);
				lean_rate = leanRate;
			}

			if (restrictToPath)
			{
				bool allow_later_progress, allow_backward_progress;
				// RestrictToPath gets its manual update after the item has moved this frame.
				restrictToPath.DoManualUpdate(out allow_later_progress, out allow_backward_progress);
			}

			// The client is re-snapped to the pose after the item moved so it stays at its grip
			// point.
			UpdateJohnPosition();

			if (!HasRequiredInput(currentClient, false))
			{
				new_state = eState.PuttingDownItem;
			}

			return new_state;
		}

		/// <summary>
		/// Only x and z come from the pose transform; the client's height is kept.
		/// </summary>
		void UpdateJohnPosition()
		{
			var position = currentPose.transform.position;
			position.y = currentClient.PositionTracker.position.y;
			currentClient.PositionTracker.position = position;
		}

		void UpdateNPCPosition()
		{
			var position = currentPose.transform.position;
			position.y = npcEntity.PositionTracker.position.y;
			npcEntity.PositionTracker.position = position;
		}

		/// <summary>
		/// The item is centred between the pivots, with its forward pointing from back to front.
		/// </summary>
		void UpdatePositionAndRotation()
		{
			transform.position = (frontPivotPosition + backPivotPosition) / 2;
			transform.rotation = Quaternion.LookRotation(frontPivotPosition - backPivotPosition);
		}

		private RestrictToPath restrictToPath;
	}
}
