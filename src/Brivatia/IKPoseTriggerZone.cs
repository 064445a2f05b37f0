/*
 * Narrows the base trigger to four conditions: the player faces this object, stands inside an
 * optional zone, is not mid-turn, and holds an optional input. Any failed test returns false.
 */
using UnityEngine;
namespace brivatia
{
	public class IKPoseTriggerZone : IKPoseTriggerBase
	{
		[Header("Do we only apply IK when facing the target?")]
		public float mustBefacingTargetWithin = 90.0f;
		public bool disableDuring180 = true;

		[Header("Is an input required?")]
		public InputControllerSomerville.eControlType requiredInput;

		[Header("Do we only apply IK when in a zone")]
		public ZoneBase triggerZone;

		public override bool IsActive()
		{
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
				return false;

			EntityPlayer playerEntity = AppManagerSomerville.Helper_PlayerEntity;
			if (!playerEntity)
				return false;

			// Vector3.Angle lies between 0 and 180, so 0, or any value from 180 up, disables the
			// facing test. At 90, the player's forward must be within 90 degrees of this object's
			// forward.
			if ((mustBefacingTargetWithin > 0.0f) && (mustBefacingTargetWithin < 180.0f))
			{
				float angle = Vector3.Angle(this.transform.forward, playerEntity.PositionTracker.forward);
				if (angle > mustBefacingTargetWithin)
					return false;
			}

			if (this.triggerZone && !this.triggerZone.IsInside(playerEntity.WorldPosition))
				return false;

            EntityComponentIKManagerBiped bipedIKManager = playerEntity.GetEntityComponent<EntityComponentIKManagerBiped>();

            if (this.disableDuring180)
            {
                EntityComponentMasterPlayerController masterPlayerController = playerEntity.GetEntityComponent<EntityComponentMasterPlayerController>();
                // A pending root-motion yaw blocks the pose while disableDuring180 is set.
                if (masterPlayerController && masterPlayerController.stateDrivenCharacter.IsPendingRootMotionYaw)
                    return false;
            }

			if (this.requiredInput != InputControllerSomerville.eControlType.None)
			{
				if (!AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(this.requiredInput, InputControllerSomerville.eTrigger.OnHeld))
					return false;
			}

			return true;
		}
	}
}
