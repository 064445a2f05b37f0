/*
 * Each resonating frame, pushes the cube away from the red power source, unless a raycast of
 * length radius from the pivot in that same direction hits a crushAgainst layer. In that case it
 * only logs.
 */
using UnityEngine;

namespace brivatia
{
	public class ChargeTargetCrushableCube : RedChargeTarget
	{
		[SerializeField] private Transform pivot;
		[SerializeField] private Rigidbody rb;
		[SerializeField] private LayerMask crushAgainst;
		[SerializeField] private float radius = 1f;

		protected override void TriggerResonanceEffect(float deltaTime)
		{
			// Checking for a wall against the cube
			Vector3 dir = pivot.position - ProtoChargePower.redPower.position;
			if(Physics.Raycast(pivot.position, dir, radius, crushAgainst))
			{
				print("crushing against smth");
			}
			else
			{
				// dir is not normalized, so the push grows with the cube's distance from the power
				// source.
				rb.AddForce(dir * 10f * deltaTime, ForceMode.Impulse);
			}
		}
		
		private void OnValidate()
		{
			if (!pivot)
				pivot = transform;
			if (!rb)
				rb = GetComponent<Rigidbody>();
		}
	}
}
