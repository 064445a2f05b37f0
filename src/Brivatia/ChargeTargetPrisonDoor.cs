/*
 * On resonance, the door's rigidbody turns non-kinematic and gets one impulse along the player's
 * facing at forcePoint. The door then releases the shared target, disables itself so it fires only
 * once, and enables the LadderOnGround component.
 */
using UnityEngine;

namespace brivatia
{
	public class ChargeTargetPrisonDoor : RedChargeTarget
	{
		[SerializeField] private Rigidbody rb;
		[SerializeField] private Transform forcePoint;
		[SerializeField] private float force = 10f;
		[SerializeField] private LadderOnGround ladderOnGround;

		protected override void TriggerResonanceEffect(float deltaTime)
		{
			rb.isKinematic = false;
			Vector3 forceDir = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.forward;
			// The impulse is scaled by deltaTime, so its size depends on the frame length.
			rb.AddForceAtPosition(forceDir * force * deltaTime, forcePoint.position, ForceMode.Impulse);
			ProtoChargePower.currentRedChargeTarget = null;
			enabled = false;
			ladderOnGround.enabled = true;
		}
	}
}
