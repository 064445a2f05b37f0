/*
 * Resonance hands the pipe to physics by making its rigidbody non-kinematic; stopping vibrations
 * resets the charge value.
 */
using UnityEngine;

namespace brivatia
{
	public class ChargeTargetVentPipe : RedChargeTarget
	{
		[SerializeField] private float chargeTime = 1f;
		[SerializeField] private Rigidbody rb;
		
		private bool isInside;
		private float charge;
		
		protected override void TriggerResonanceEffect(float deltaTime)
		{
			rb.isKinematic = false;
		}

		protected override void OnStopVibrations(bool stillInZone)
		{
			base.OnStopVibrations(stillInZone);
			charge = 0f;
		}
	}

}
