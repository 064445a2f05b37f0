/*
 * Keeps a door openness value in 0..1. It rises by openSpeed*intensity per second under the active
 * effect and falls by fallSpeed per second otherwise. The hinge's local euler angles are
 * interpolated between the closed and opened angles by that value.
 */
using UnityEngine;

namespace brivatia {
	public class ChargeTargetTrapDoor : BlueChargeTarget
	{
		#region Variables & Properties

		[SerializeField] private Transform doorHinge;
		[SerializeField] private float openSpeed = 5;
		[SerializeField] private float fallSpeed = 1;
		[SerializeField] private Vector3 fullyClosedEuler = Vector3.zero;
		[SerializeField] private Vector3 fullyOpenedEuler = Vector3.right * 90;

		private float openness;

		#endregion

		#region Protected Methods
		protected override void TriggerPassiveEffect (float proximity, float deltaTime) 
		{
		}

		protected override void TriggerActiveEffect(float intensity, float deltaTime) 
		{
			openness += openSpeed * intensity * deltaTime;
			UpdateDoor();
		}

		protected override void NoActiveEffect(bool stillInZone, float deltaTime) 
		{
			openness -= fallSpeed * deltaTime;
			UpdateDoor();
		}
		#endregion

		private void UpdateDoor()
		{
			// Clamping keeps openness from building up beyond either end, so the door responds at
			// once when the effect changes.
			openness = Mathf.Clamp01(openness);
			doorHinge.localEulerAngles = Vector3.Lerp(fullyClosedEuler, fullyOpenedEuler, openness);
		}
	}
}
