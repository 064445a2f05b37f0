/*
 * A fully intense active effect arms a timed explosion and switches to the charged material.
 * OnEndUpdate then advances the timer, blinks the optional beeper, and explodes after
 * timeBeforeExplosion seconds if canExplode is set. An impact from the carry item's OnImpact event
 * explodes it early. Explode spawns the explosion entity here and resets the timer, beeper and
 * material, so it can be armed again.
 */
using UnityEngine;

namespace brivatia {
	public class ChargeTargetReleaseCharge : BlueChargeTarget
	{
		#region Variables & Properties

		[SerializeField] private Transform pivot;
		[SerializeField] private CarryItem carryItem;
		[SerializeField] private EntityBase chargeExplosion;
		[SerializeField] private GameObject beeper;
		[SerializeField] private bool canExplode = true;
		[SerializeField] private float timeBeforeExplosion = 4;
		[SerializeField] private float beepSpeed = 7;

		[Header("Rendering")]
		[SerializeField] private Renderer rend;
		[SerializeField] private Material regularMat;
		[SerializeField] private Material matCharged;

		private float explosionTimer;
		private bool timedExplosion;

		#endregion
		private void Start()
		{
			carryItem.OnImpact += OnImpact;
		}

		#region Protected Methods
		protected override void TriggerPassiveEffect (float proximity, float deltaTime) 
		{
		}

		protected override void TriggerActiveEffect(float intensity, float deltaTime) 
		{
			if (intensity >= 1)
			{
				timedExplosion = true;
				rend.material = matCharged;
			}
		}

		protected override void OnEndUpdate(float deltaTime) 
		{
			if(timedExplosion)
			{
				explosionTimer += deltaTime;
				if (beeper)
				{
					// The blink phase is 1-(1-t)^2, which changes ever faster as time passes; at t
					// = 3 it is -3. The beeper is on while sin(phase*beepSpeed) is positive.
					float timer = 1 - (1 - explosionTimer) * (1 - explosionTimer);
					beeper.SetActive(Mathf.Sin(timer * beepSpeed) > 0);
				}
				if(explosionTimer >= timeBeforeExplosion && canExplode)
					Explode();
			}
		}

		public override void InstantCharge()
		{

		}
		#endregion

		private void OnImpact()
		{
			if (timedExplosion && canExplode)
				Explode();
		}

		private void Explode()
		{
			AppManagerSomerville.singleton.gameStatus.entityManager.SpawnEntity(chargeExplosion, transform.position, Quaternion.identity);
			timedExplosion = false;
			explosionTimer = 0;
			if (beeper)
				beeper.SetActive(false);
			rend.material = regularMat;
		}
	}
}
