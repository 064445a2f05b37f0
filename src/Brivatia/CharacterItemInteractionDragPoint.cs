using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace brivatia
{
	[ExecuteInEditMode]
	public class CharacterItemInteractionDragPoint : CharacterItemInteractionBaseInputDevice
	{
		[Tooltip("Is this part of a group drag?")]
		[AddButton(AddTo.Self)]
		public InteractionDataGroupDrag groupDragData;
		[Header("Once used do we stay that way")]
		public bool disableOnceUsed = true;
		[Header("Stop walking on pickup/putdown?")]
		public bool isStationaryDuringPickup = true;
		public bool isStationaryDuringPutDown = true;
		public float timeToReachOut = 0.05f;
		public float timeToPutDown = 0.5f;
		[Header("We can transmit data depending on how long we have been held")]
		public float activatePeriodOnHeld = 1.0f;
		[Header("IK Pose")]
		public IKPoseBase pickUpPose;
		[Header("For single handed carrying - you may want to use the other hand - define left handed use here")]
		public IKPoseBase pickUpPoseLeftHanded;
		private float currentValue;
		private float stateTimer;
		private float currentIKWeight;
		enum eState
		{
			None,
			Idle,
			ReachingForItem,
			UsingItem,
			ReleasingItem,
			Finish
		}
		private eState currentState = eState.Idle;
		private bool leftHandedIKPreferred;
		private Transform ParentTransform
		{
			get {return groupDragData != null? groupDragData.parentDragItem : transform;}
		}
		public override void DoValidate()
		{
			base.DoValidate();
			List<IKPoseBase> poses = new List<IKPoseBase>();
			IKToolPreviewable.HelperTryAddPose(poses, pickUpPose);
			IKToolPreviewable.HelperTryAddPose(poses, pickUpPoseLeftHanded);
			IKToolPreviewable.MakePreviewable(gameObject, poses.ToArray());
		}

		public override void OnStart()
		{
   			base.OnStart();
			heldTimer = 0;
		}

		public override bool IsAvailableForUse()
		{
			return currentState == eState.Idle && !isDisabled;
		}

		public override bool IsInUse
		{
			get {return currentState != eState.Idle || currentClient != null;}
		}

		EntityComponentIKManagerBiped IKManager()
		{
			if(currentClient == null)
				return null;

			return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
		}

		protected void SetPhysicsComponents(bool active)
		{
			if(disableCollidersDuringInteraction == true)
			{
				foreach(var item in colliders)
				{
					item.enabled = active;
				}
			}
			if(disableRigidBodyDuringInteraction == true)
			{
				foreach(var item in rigidbodies)
				{
					item.isKinematic = !active;
				}
			}
		}

		IKPoseBase CurrentPose
		{
			get
			{
				return pickUpPoseLeftHanded != null && leftHandedIKPreferred?
					pickUpPoseLeftHanded : pickUpPose;
			}
		}
			
		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);
			UpdateState(elapsed);
			if(entityComponentIKManager != null && IsIKActive() == true)
			{
				var pose = CurrentPose;
				if(pose != null)
				{
					var tform = transform;
					var quat = tform.rotation;
					var pos = tform.position;
					pose.SetData(entityComponentIKManager.bipedIKManager, pos, quat, currentIKWeight);
				}
			}
		}
		public override bool IsIKActive()
		{
			return IsInUse;
		}

		void UpdateState(float elapsed)
		{
			currentIKWeight = 0;
			eState newEStatE = eState.None;
			var currentPose = CurrentPose;
			switch(currentState)
			{
				case eState.Idle:
					heldTimer = 0.0f;
					if(currentClient != null)
					{
						SetPhysicsComponents(false);
						leftHandedIKPreferred = pickUpPoseLeftHanded && 
							interactionController.UseLeftHandedIKPose(transform.position);
						newEStatE = eState.ReachingForItem;
					}			
				break;
				
				case eState.ReachingForItem:
				{
					if(currentPose != null)
					{
						currentPose.UpdateUserTransform(elapsed, currentClient.PositionTracker, transform);
					}

					currentIKWeight = Mathf.Clamp(stateTimer / timeToReachOut, 0, 1);
					// Did we fail? Maybe item is too far away?
					if(HasRequiredInputAndAbleToInteract() == false)
					{
						newEStatE = eState.Finish;
					}
					else if(stateTimer >= timeToReachOut)
					{
						newEStatE = eState.UsingItem;
					}
				}
				break;

				case eState.UsingItem:
				{
					newEStatE = UpdateCharacterDragsItem(elapsed);
		     		currentIKWeight = 1;
					heldTimer += elapsed;
				}
				break;

				case eState.ReleasingItem:
				{
		     		float t = Mathf.Min(1, stateTimer / timeToPutDown);
					t = CurveManager.EvaluateCurve(CurveBase.eType.EaseInOutSine, t);
		     		currentIKWeight = 1 - t;
					if(t >= 1)
					{
						newEStatE = eState.Finish;
					}
				}
				break;
		     		
				case eState.Finish:
				{
					SetPhysicsComponents(true);
					currentClient = null;
					newEStatE = eState.Idle;
				}
				break;
			}

			// Override offset handle
			if(groupDragData != null)
			{
				if(groupDragData.owner == this)
				{
					var shouldOffset = CanClientDragItem();
					float time = shouldOffset? groupDragData.offsetOnPeriod : groupDragData.offsetOffPeriod;
					var pos = shouldOffset? groupDragData.offsetAppliedWhenCarried : Vector3.zero;
					if(time > 0)
					{
						groupDragData.applyOffsetHere.transform.localPosition = 
							Vector3.Lerp(groupDragData.applyOffsetHere.transform.localPosition, 
								pos, elapsed / time);
					}
					else
					{
						groupDragData.applyOffsetHere.transform.localPosition = pos;	
					}                   
				}

				// Assign as master handler of the group drag for others to sync to.
				if(CanClientDragItem())               
				{		   
					groupDragData.owner = this;  
				}         
			}

			if(newEStatE != eState.None)
			{
				currentState = newEStatE;
				stateTimer = 0;
			}
			else
			{
				stateTimer += elapsed;
			}
		}

		public void GetOurIdealLocationFromCurrentClient(out Vector3 position)
		{
			var pos = currentClient.WorldPosition;

			pos.y = transform.position.y;

			switch(BipedSkeletonDefinition.eBone.RightHand)
			{
				case BipedSkeletonDefinition.eBone.None:
				break;

				case BipedSkeletonDefinition.eBone.Root:
				break;

				default:
				{
					Vector3 targetPos = Vector3.zero;
					if(entityComponentIKManager.bipedSkeletonInstance.GetBonePreIK(BipedSkeletonDefinition.eBone.RightHand, ref targetPos))
					{
						pos = targetPos;
						pos.y = transform.position.y;
					}
				}
				break;
			}
			position = pos;
		}

		bool CanClientDragItem()
		{
			if(currentState != eState.UsingItem)
				return false;

			// Is master of the group? or not part of one at all?
			return groupDragData == null || (groupDragData.AmILeadUser(currentClient) && groupDragData.AreMinimumInteractionsUsed());
		}

		eState UpdateCharacterDragsItem(float elapsed)
		{
			// lost ability to do this? 
			if(HasRequiredInput(currentClient, false) == false )
			{
				if(disableOnceUsed == true)
					isDisabled = true;
				return eState.ReleasingItem;
			}

			eState rVal = eState.None;
			currentIKWeight = 1;
			if(CanClientDragItem() == false)
			{
				var pose = CurrentPose;
				if(pose != null)
				{
					pose.UpdateUserTransform(elapsed, currentClient.PositionTracker, transform);
				}
				GetIdealInteractionLocation(out var pos, out var quat);
				currentClient.PositionTracker.rotation = Quaternion.RotateTowards(
					currentClient.PositionTracker.rotation, quat, elapsed * 360.0f);
					
				return rVal;
			}
			else
			{
				GetOurIdealLocationFromCurrentClient(out var position);

				if(groupDragData != null && groupDragData.parentDragItem)
				{
					// Offset us from the parent.
					position -= (transform.position - groupDragData.parentDragItem.position);
				}
				ParentTransform.position = Vector3.MoveTowards(ParentTransform.position,
					position, elapsed * 2.0f);
			}
			return rVal;
		}

		float GetTarget(float input)
		{
            return 1;
		}

		float heldTimer;
		public override float GetTransmitterData()
		{
			float lockedValue = InteractionUpdateTemporarilyLocked? 0 : this.InteractionLockedMaxValue;
			return Mathf.Min(Utils.RangeToRange(heldTimer, 
			0, activatePeriodOnHeld, 0, 1),
			lockedValue);
		}

		// If we have a pick up pose, we use that. Otherwise, use default 'move towards' stance where the item is.
		public override void GetIdealInteractionLocation(out Vector3 position, out Quaternion rotation)
		{
			if(CurrentPose != null)
			{
				CurrentPose.GetIdealCharacterRoot(transform.position, transform.rotation, out position, out rotation);
			}
			else
				base.GetIdealInteractionLocation(out position, out rotation);
		}

		public override bool IsActionAllowed(PlayerStatus.ePlayerAction action)
		{
			if(base.IsActionAllowed(action) == false)
				return false;
			if(action == PlayerStatus.ePlayerAction.MoveAround)
			{
				if(isStationaryDuringPickup == true && currentState == eState.ReachingForItem)
				{
					return false;
				}
				if(isStationaryDuringPutDown == true && currentState == eState.ReleasingItem)
				{
					return false;
				}
			}
			return true;
		}
	}
}
