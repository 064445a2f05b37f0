/*
 * Each passive tick adds an upward impulse scaled by mass, then multiplies vertical velocity by
 * proximity, so the item rises close to the source and is damped farther away.
 */
using UnityEngine;

namespace brivatia
{
	public class ChargeTargetVolatileFloat : BlueChargeTarget
	{
		[SerializeField] private float riseSpeed = 10.1f;
		[SerializeField] private Rigidbody rb = null;


		// Methods
		protected override void TriggerPassiveEffect(float proximity, float deltaTime)
		{
			rb.AddForce(riseSpeed * deltaTime * rb.mass * Vector3.up, ForceMode.Impulse);
			Vector3 v = rb.velocity;
			v.y *= proximity;
			rb.velocity = v;
		}


		protected override void TriggerActiveEffect(float intensity, float deltaTime)
		{
		}
	}
}
