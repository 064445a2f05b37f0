/*
 * Places one or both hands of an entity on the surface of a zone when the entity is close enough,
 * optionally facing the zone and optionally holding an input. Update resolves the entity and runs
 * the private IsActive test. For each chosen hand it takes the zone point closest to a shoulder,
 * pulls it slightly back, orients the hand to the zone's surface normal, and sends it to the biped
 * IK at full weight. The placed positions are cached for GetGrabPoint.
 */
using UnityEngine;
namespace brivatia
{
	public class IKTouchBounds : MonoBehaviour
	{
		private enum eHand
		{
			LeftHand,
			RightHand,
			BothHands,
			ClosestHand
		}

		[Header("Which Hand.s to use")]
		[SerializeField]
		private eHand hand = eHand.BothHands;

		[Header("If this is affecting someone other than the Player.")]
		[SerializeField]
		private EntityReference entityReference = null;

		[Header("How close do you need to be?")]
		public float minDistance = 1.0f;

		[Header("Do we only apply IK when facing the target?")]
		public bool onlyWhenFacingTarget = true;
		public bool disableDuring180 = true;

		[Header("Is an input required?")]
		public InputControllerSomerville.eControlType requiredInput;
		public InputControllerSomerville.eDigitalInput digitalInput;

		[Header("Debug")]
		public bool showDebug = false;

		[Header("The bounds to touch")]
		[SerializeField]
		private ZoneBase bounds = null;

		private Vector3 rightPos;
		private Vector3 leftPos;
		private const float shoulderWidth = 0.2f;
		private const float inOffset = 0.07f;
		/// <summary>
		/// This holds the result of the last Update that reached the activity test and is what the
		/// public IsActive returns.
		/// </summary>
		private bool active = false;
		/// <summary>
		/// This records which hand ClosestHand mode chose last, so GetGrabPoint returns the
		/// matching position.
		/// </summary>
		private bool rightPlaced = false;


		private void Update()
		{
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
				return;

			// Without an entity reference, the main player is used.
			EntityBase entity = (EntityBase)entityReference ?? AppManagerSomerville.Helper_PlayerEntity;
			if (!entity)
				return;

			this.active = this.IsActive(entity);
			if (!this.active)
				return;

			EntityComponentIKManagerBiped ikManager = entity.GetEntityComponent<EntityComponentIKManagerBiped>();
			BipedIKManager bipedIKManager = (ikManager != null) ? ikManager.bipedIKManager : null;
			if (bipedIKManager == null)
				return;

			Transform trans = entity.transform;
			// This turns a direction 90 degrees about the entity's left axis, so a reach straight
			// ahead becomes the entity's up. It is applied to the reach direction before the hand
			// rotation is built.
			Quaternion rotationFixer = Quaternion.AngleAxis(90.0f, -trans.right);

			Vector3 shoulderCentre = trans.position;
			shoulderCentre.y += ShoulderHeight();

			// The shoulders sit 0.2 either side of the centre along the entity's right axis.
			Vector3 shoulderSpan = trans.right * shoulderWidth;

			switch (this.hand)
			{
				case eHand.LeftHand:
					this.PlaceLeftHand(bipedIKManager, trans, rotationFixer, shoulderCentre - shoulderSpan);
					break;
				case eHand.RightHand:
					this.PlaceRightHand(bipedIKManager, trans, rotationFixer, shoulderCentre + shoulderSpan);
					break;
				case eHand.BothHands:
					this.PlaceLeftHand(bipedIKManager, trans, rotationFixer, shoulderCentre - shoulderSpan);
					this.PlaceRightHand(bipedIKManager, trans, rotationFixer, shoulderCentre + shoulderSpan);
					break;
				case eHand.ClosestHand:
					{
						Vector3 v = this.bounds.GetClosestPoint(shoulderCentre) - shoulderCentre;
						// A positive dot means the closest zone point lies on the right side. With
						// a span of (0.2,0,0) and an offset of (-0.5,0,0.3), the dot is -0.1, so
						// the left hand is used.
						bool isRightClosest = Vector3.Dot(v, shoulderSpan) > 0;
						this.rightPlaced = isRightClosest;
						if (isRightClosest)
							this.PlaceRightHand(bipedIKManager, trans, rotationFixer, shoulderCentre + shoulderSpan);
						else
							this.PlaceLeftHand(bipedIKManager, trans, rotationFixer, shoulderCentre - shoulderSpan);
					}
					break;
			}
		}
		private void PlaceLeftHand(BipedIKManager bipedIKManager, Transform trans, Quaternion rotationFixer, Vector3 shoulderOffset)
		{
			this.leftPos = this.bounds.GetClosestPoint(shoulderOffset);

			// This is the reach direction from shoulder to surface; the hand is pulled 0.07 back
			// along it so it rests just short of the closest point.
			Vector3 n = (this.leftPos - shoulderOffset).normalized;
			this.leftPos -= n * inOffset;
			// The hand's up follows the zone normal at the contact point, and its forward follows
			// the turned reach direction.
			Quaternion r = CalcRotation(rotationFixer * n, this.bounds.GetNormal(this.leftPos), Vector3.right);
			bipedIKManager.SetPositionalRotationalIK(BipedIKLerp.eIKPart.LeftHand, 1.0f, this.leftPos, r, this.gameObject);

			if (this.showDebug)
			{
				DebugManager.DrawArrow(this.leftPos, this.leftPos + r * Vector3.forward * 0.1f, Color.blue, 0.01f);
				DebugManager.DrawArrow(this.leftPos, this.leftPos + r * Vector3.right * 0.1f, Color.red, 0.01f);
				DebugManager.DrawArrow(this.leftPos, this.leftPos + r * Vector3.up * 0.1f, Color.green, 0.01f);
				DebugManager.DrawArrow(this.leftPos, this.leftPos + rotationFixer * (this.leftPos - shoulderOffset) * 0.1f, Color.magenta, 0.01f);
				DebugManager.DrawArrow(this.leftPos, this.leftPos + this.bounds.GetNormal(this.leftPos) * 0.1f, Color.yellow, 0.01f);
			}
		}
		private void PlaceRightHand(BipedIKManager bipedIKManager, Transform trans, Quaternion rotationFixer, Vector3 shoulderOffset)
		{
			this.rightPos = this.bounds.GetClosestPoint(shoulderOffset);

			Vector3 n = (this.rightPos - shoulderOffset).normalized;
			this.rightPos -= n * inOffset;
			Quaternion r = CalcRotation(rotationFixer * n, this.bounds.GetNormal(this.rightPos), -Vector3.right);
			bipedIKManager.SetPositionalRotationalIK(BipedIKLerp.eIKPart.RightHand, 1.0f, this.rightPos, r, this.gameObject);

			if (this.showDebug)
			{
				DebugManager.DrawArrow(this.rightPos, this.rightPos + r * Vector3.forward * 0.1f, Color.blue, 0.01f);
				DebugManager.DrawArrow(this.rightPos, this.rightPos + r * Vector3.right * 0.1f, Color.red, 0.01f);
				DebugManager.DrawArrow(this.rightPos, this.rightPos + r * Vector3.up * 0.1f, Color.green, 0.01f);
				DebugManager.DrawArrow(this.rightPos, this.rightPos + rotationFixer * (this.rightPos - shoulderOffset) * 0.1f, Color.magenta, 0.01f);
				DebugManager.DrawArrow(this.rightPos, this.rightPos + this.bounds.GetNormal(this.rightPos) * 0.1f, Color.yellow, 0.01f);
			}
		}
		/// <summary>
		/// Builds a rotation whose up is exactly the given up and whose forward is the given
		/// forward flattened against it. Crossing with up twice removes the part of forward that
		/// lies along up. When forward is nearly parallel to up, the cross product collapses, so
		/// the axis of the rotation from world forward to forward is used instead.
		/// </summary>
		private Quaternion CalcRotation( Vector3 forward, Vector3 up, Vector3 side)
		{
			Vector3 cross = Vector3.Cross(up, forward);
			if (cross.sqrMagnitude <= 0.001f)
			{
				Quaternion.FromToRotation(Vector3.forward, forward).ToAngleAxis(out float angle, out cross);
			}
			forward = Vector3.Cross(cross, up);
			return Quaternion.LookRotation(forward, up);
		}
		private float ShoulderHeight()
		{
			// Shoulder height drops by the crouch target: with a targetCrouch of 0.3, the
			// shoulders sit 1.2 above the entity position.
			return 1.5f - AppManagerSomerville.singleton.gameSettings.stateDrivenCharacterBase.targetCrouch;
		}
		public bool IsActive()
		{
			return this.active;
		}
		private bool IsActive(EntityBase entity)
		{
			Vector3 shoulderCentre = entity.WorldPosition;
			shoulderCentre.y += ShoulderHeight();

			// This is the offset from the shoulder centre to the nearest zone point, used for both
			// the facing test and the distance test.
			Vector3 v = this.bounds.GetClosestPoint(shoulderCentre) - shoulderCentre;

			// Rotating the offset into the position tracker's local space makes a negative z mean
			// the zone is behind the entity.
			if (this.onlyWhenFacingTarget && ((Quaternion.Inverse(entity.PositionTracker.rotation) * v).z < 0.0f))
				return false;

			// A minDistance of zero means the shoulder centre must be inside the zone. Otherwise
			// the closest point must be within minDistance, compared squared, so 1.0 gives 1.0.
			if ((this.minDistance == 0.0f) && !this.bounds.IsInside(shoulderCentre))
				return false;
			if ((this.minDistance != 0.0f) && (v.sqrMagnitude > this.minDistance * this.minDistance))
				return false;

            EntityComponentIKManagerBiped bipedIKManager = entity.GetEntityComponent<EntityComponentIKManagerBiped>();

            if (this.disableDuring180)
            {
                EntityComponentMasterPlayerController masterPlayerController = entity.GetEntityComponent<EntityComponentMasterPlayerController>();
                if (masterPlayerController && masterPlayerController.stateDrivenCharacter.IsPendingRootMotionYaw)
                    return false;
            }

			if (this.requiredInput != InputControllerSomerville.eControlType.None)
			{
				if (!AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(this.requiredInput, InputControllerSomerville.eTrigger.OnHeld))
					return false;
			}
			if (this.digitalInput != InputControllerSomerville.eDigitalInput.None)
			{
				if (!AppManagerSomerville.singleton.inputControllerManager.currentInputController.TestDigitalInput(this.digitalInput))
					return false;
			}

			return true;
		}

		/// <summary>
		/// This returns positions cached by the last placement; BothHands gives the midpoint of the
		/// two hands.
		/// </summary>
		public Vector3 GetGrabPoint()
		{
			switch (this.hand)
			{
				case eHand.LeftHand:
					return this.leftPos;
				case eHand.RightHand:
					return this.rightPos;
				case eHand.BothHands:
					return (this.rightPos + this.leftPos) * 0.5f;
				case eHand.ClosestHand:
					return this.rightPlaced ? this.rightPos : this.leftPos;
			}
			// Reached only for a value outside the defined hands.
			throw new System.NullReferenceException("Idk how the hell you got this error.");
		}
	}
}
