/*
 * Drives an IK pose on the player entity from a trigger object. Each Update asks the overridable
 * IsActive and applies the pose's collision and rotation overrides when that answer changes. It
 * then checks the pose's distance and angle limits and eases a weight toward 1 or 0 before passing
 * the weight and this transform to the pose. OnDisable switches the overrides back off if they
 * were applied.
 */
using UnityEngine;
namespace brivatia
{
	public class IKPoseTriggerBase : MonoBehaviour
	{
		[Header("IK to enable")]
		public IKPoseBase ikPose;

		private float currentWeight;
		private float desiredWight;
		private bool wasActive;

		private EntityBase currentClient;

		private void OnValidate()
		{
			IKToolPreviewable.MakePreviewable(this.gameObject, this.ikPose, null);
		}

		private void Update()
		{
			// Update Entity
			this.OnUpdate(Time.deltaTime);
		}

		public virtual bool IsActive()
		{
			// Can be overriden to change when the IK is turned on
			return true;
		}

		protected virtual void OnUpdate(float elapsed)
		{
			if ((AppManagerSomerville.IsGameAndMainPlayerReady == false)
				|| (this.ikPose == null))
				return;

			// Entity
			this.currentClient = AppManagerSomerville.Helper_PlayerEntity;
			if (!this.currentClient)
				return;

			// Disable
			bool shouldEnable = false;
			bool isActive = this.IsActive();
			// This runs before the active branch, so the collision and rotation overrides follow
			// IsActive even when the distance or angle limits later fail.
			this.UpdateCharacterSettings(isActive);

			if (isActive)
			{
				this.ikPose.UpdateUserTransform(elapsed, this.currentClient.PositionTracker, this.transform);

				shouldEnable = true;
				// A limit of zero or less turns that check off.
				if (shouldEnable 
					&& (this.ikPose.maximumDistanceAway > 0.0f))
				{
					shouldEnable = ((this.currentClient.PositionTracker.position - this.transform.position).magnitude <= this.ikPose.maximumDistanceAway);
				}
				if (shouldEnable 
					&& (this.ikPose.maximumAngleAway > 0.0f))
				{
					shouldEnable = (Vector3.Angle(this.transform.forward, this.currentClient.PositionTracker.forward) <= this.ikPose.maximumAngleAway);
				}
			}

			// Lifetime
			this.desiredWight = shouldEnable ? 1.0f : 0.0f;
			// A rising weight uses turnOnRate and a falling weight uses turnOffRate, each scaled
			// by the frame time.
			float curveRate = this.desiredWight > this.currentWeight ? this.ikPose.turnOnRate : this.ikPose.turnOffRate;
			this.currentWeight = Utils.ApproachPerFrame(this.currentWeight, this.desiredWight, elapsed * curveRate);

			// At weight zero nothing is written, so the pose stops feeding IK once it has fully
			// faded.
			if (this.currentWeight == 0.0f)
				return;

			// Set IK
			EntityComponentIKManagerBiped ikManager = this.currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
			BipedIKManager bipedIkManger = (ikManager != null) ? ikManager.bipedIKManager : null;
			if (bipedIkManger != null)
				this.ikPose.SetData(bipedIkManger, this.transform.position, this.transform.rotation, this.currentWeight);
		}

		private void OnDisable()
		{
			if (this.wasActive)
			{
				this.UpdateCharacterSettings(false);
				this.currentClient = null;
			}
		}

		/// <summary>
		/// This acts only on a change from wasActive, so the physics and rotation flags are set
		/// once per transition rather than every frame.
		/// </summary>
		private void UpdateCharacterSettings(bool isActive)
		{
			if (!this.currentClient)
				return;

			if (isActive != this.wasActive)
			{
				if (this.ikPose.disableCollisionWhenInUse)
					this.currentClient.SetPhysicsWanted(!isActive);

				if (this.ikPose.overrideRotationWhenInUse)
					this.currentClient.DisabledRotationSetting = isActive;

				this.wasActive = isActive;
			}
		}
	}
}
