/*
 * Swings two bridge halves about their local z angles in opposite directions while the active
 * effect runs, each clamped to its own pitch range. Start reads the starting angles and unwraps
 * them to -180..180 so they compare with the signed limits. When both halves reach one end
 * together the direction flips, so continued activation moves the bridge back the other way.
 * Electricity particles start with the passive effect and stop only when the target is no longer
 * in the zone.
 */
using UnityEngine;

namespace brivatia {
	public class ChargeTargetOpenBridge : BlueChargeTarget
	{
		#region Variables & Properties

		[SerializeField] private Transform rightSidePivot;
		[SerializeField] private Transform leftSidePivot;
		[SerializeField] private float speed = 10;
		[SerializeField] private float rightSideMinPitch = -40;
		[SerializeField] private float rightSideMaxPitch = -6;
		[SerializeField] private float leftSideMinPitch;
		[SerializeField] private float leftSideMaxPitch = 40;
		[SerializeField] private ParticleSystem[] electricity;
		[SerializeField] private bool inverse;

		private Vector3 rightSideEuler;
		private Vector3 leftSideEuler;
		private float openSign = 1;
		private bool passiveFX;

		#endregion
		private void Start()
		{
			rightSideEuler = rightSidePivot.localEulerAngles;
			leftSideEuler = leftSidePivot.localEulerAngles;
			rightSideEuler.z = UnwrapAngle(rightSideEuler.z);
			leftSideEuler.z = UnwrapAngle(leftSideEuler.z);
			openSign = inverse ? -1 : 1;
		}

		#region Protected Methods

		protected override void TriggerPassiveEffect (float proximity, float deltaTime) 
		{
			if(!passiveFX)
				foreach(var fx in electricity)
					fx.Play();
			passiveFX = true;
		}

		protected override void TriggerActiveEffect(float intensity, float deltaTime) 
		{
			// Exact equality works because Clamp returns the limit itself once it is passed.
			// openSign -1 drives the right side toward its max and the left side toward its min.
			if (rightSideEuler.z == rightSideMinPitch && leftSideEuler.z == leftSideMaxPitch)
			{
				openSign = -1f;
			}
			if (rightSideEuler.z == rightSideMaxPitch && leftSideEuler.z == leftSideMinPitch)
			{
				openSign = 1f;
			}

			rightSideEuler.z -= speed * deltaTime * openSign * intensity;
			leftSideEuler.z += speed * deltaTime * openSign * intensity;

			rightSideEuler.z = Mathf.Clamp(rightSideEuler.z, rightSideMinPitch, rightSideMaxPitch);
			rightSidePivot.localEulerAngles = rightSideEuler;

			leftSideEuler.z = Mathf.Clamp(leftSideEuler.z, leftSideMinPitch, leftSideMaxPitch);
			leftSidePivot.localEulerAngles = leftSideEuler;
		}

		protected override void NoActiveEffect(bool stillInZone, float deltaTime)
		{
			if(!stillInZone)
			{
				passiveFX = false;
				foreach(var fx in electricity)
					fx.Stop();
			}
		}
		#endregion

		private float UnwrapAngle(float angle)
		{
			// Euler angles come back as 0..360, so 350 becomes -10 and fits ranges such as
			// -40..-6.
			if(angle > 180f)
			{
				return angle - 360f;
			}
			else if(angle < -180f)
			{
				return angle + 360f;
			}
			return angle;
		}
	}
}
