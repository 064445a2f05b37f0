/*
 * Charges the same way as the attraction field: active effect time adds up to timeToCharge,
 * stopping resets it, and the charge lasts timeStayingCharged seconds. When the charge expires,
 * the regular material returns. If canMove is set, a single impulse then pushes the Rigidbody
 * toward the current player transform taken from AppManagerSomerville's game settings.
 */
using UnityEngine;

namespace brivatia {
	public class ChargeTargetConnection : BlueChargeTarget
	{
		#region Variables & Properties

		[SerializeField] private float timeToCharge = 1;
		[SerializeField] private float timeStayingCharged = 4;

		[Space]
		public bool canMove = true;
		[ConditionalHide("canMove")] public float speedWhenAttracted = 1f;
		[SerializeField, ConditionalHide("canMove")] private Rigidbody rb;

		[Header("Visuals")]
		[SerializeField] private Renderer rend;
		[SerializeField] private Material regularMat;
		[SerializeField] private Material chargedMat;

		private bool charged;
		private bool attracted;
		private float chargeTime;
		private float timeSinceCharged;

		#endregion

		#region Protected Methods
		protected override void TriggerActiveEffect(float intensity, float deltaTime) 
		{
			chargeTime += deltaTime;
			if(chargeTime >= timeToCharge)
			{
				timeSinceCharged = 0;
				if (!charged)
				{
					charged = true;
					rend.material = chargedMat;
				}
			}
		}

		protected override void OnStopActiveEffect (bool stillInZone) 
		{
			chargeTime = 0;
		}

		protected override void OnEndUpdate(float deltaTime) 
		{
			if(charged)
			{
				timeSinceCharged += deltaTime;
				if(timeSinceCharged >= timeStayingCharged)
				{
					charged = false;
					rend.material = regularMat;
					MoveToJohn(deltaTime);
				}
			}
		}
		#endregion

		private void MoveToJohn(float deltaTime)
		{
			if(!canMove)
				return;
			var johnPos = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position;
			Vector3 direction = johnPos - rb.transform.position;
			// Unlike the attraction field, strength doesn't depend on distance. For example, mass
			// 2, deltaTime 0.02 and speed 1 give 1000*2*0.02 = 40, applied once along the
			// normalized direction.
			float strength = 1000 * rb.mass * deltaTime * speedWhenAttracted;
			strength = Mathf.Max(strength, 0.5f);
			direction = direction.normalized;
			direction.x *= strength;
			direction.y *= strength;
			direction.z *= strength;
			rb.AddForce(direction, ForceMode.Impulse);
		}

	}
}
