/*
 * Makes a charged object rise, hover and drift toward the player while blue charge power lasts.
 * Charging uses the same timer scheme as the other timed targets, and InstantCharge or Charge set
 * chargeTime to timeToCharge so that one call charges it. While charged, it claims
 * ProtoChargePower.currentBlueChargeTarget if that is empty. For the first timeStayingCharged
 * seconds it rises until its local height passes maxLocalHeight, then hovers. After that it hovers
 * only while power remains and the player is close enough; otherwise it drops the charge and
 * releases the shared target. SetMaxHeight and ResetMaxHeight temporarily swap the two limits.
 */
using UnityEngine;

namespace brivatia {
	public class ChargeTargetLevitate : BlueChargeTarget, IBluePowerTarget
	{
		#region Variables & Properties

		[SerializeField] private float timeToCharge = 1;
		[SerializeField] private float timeStayingCharged = 4;
		[SerializeField] private Rigidbody rb;

		[Header("Movement")]
		[SerializeField] private float riseSpeed = 10.1f;
		[SerializeField] private float maxDistanceToJohn = 6f;
		[SerializeField] private float maxLocalHeight = 10;
		[SerializeField] private float attractionForce;

		[Header("Visuals")]
		[SerializeField] private Renderer rend;
		[SerializeField] private Material regularMat;
		[SerializeField] private Material chargedMat;

		[HideInInspector]public bool charged;
		private float chargeTime;
		private float timeSinceCharged;

		private Vector3 cache;

		#endregion

		public void InstantCharge(float deltaTime)
		{
			chargeTime = timeToCharge;
			TriggerActiveEffect(1, deltaTime);
		}

		public void Charge(IBluePowerSource source)
		{
			chargeTime = timeToCharge;
			// With chargeTime already at timeToCharge, the fixed 0.02 step passes the threshold,
			// so this call always charges.
			TriggerActiveEffect(1, 0.02f);
		}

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
				rb.useGravity = true;

				var playerTransform = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform;
				var playerPos = playerTransform.position;
				// diff is how far the object is above the player. The hover condition allows at
				// most twice maxDistanceToJohn.
				float diff = rb.transform.position.y - playerPos.y;

				if(!ProtoChargePower.currentBlueChargeTarget)
					ProtoChargePower.currentBlueChargeTarget = this;

				if (timeSinceCharged >= timeStayingCharged)
				{
					// The player position is moved to the object's height before measuring to the
					// zone. The squared distance is then compared with maxDistanceToJohn squared.
					playerPos.y = rb.transform.position.y;
					float distance = Vector3.SqrMagnitude(zone.GetClosestPoint(playerPos) - playerPos);
					if(ProtoChargePower.currentBlueChargePower > 0 && distance <= maxDistanceToJohn * maxDistanceToJohn && diff < maxDistanceToJohn * 2)
					{
						Hover(diff, maxDistanceToJohn, deltaTime);
						Attract(playerPos, deltaTime);
					}
					else
					{
						charged = false;
						rend.material = regularMat;
						rb.useGravity = true;
						if(ProtoChargePower.currentBlueChargeTarget == this)
							ProtoChargePower.currentBlueChargeTarget = null;
					}
				}
				else if(rb.transform.localPosition.y > maxLocalHeight)
				{
					Hover(rb.transform.localPosition.y, maxLocalHeight, deltaTime);
					if(ProtoChargePower.currentBlueChargePower > 0)
						Attract(playerPos, deltaTime);
				}
				else
				{
					Rise(deltaTime);
					if(ProtoChargePower.currentBlueChargePower > 0)
						Attract(playerPos, deltaTime);
				}
			}
		}
		#endregion

		private void Hover(float currentHeight, float targetHeight, float deltaTime)
		{
			rb.useGravity = false;
			var velocity = rb.velocity;
			// Hovering turns gravity off and eases vertical velocity toward a slight -0.1 descent
			// by riseSpeed/4 per second, about 2.5 with the default 10.1.
			velocity.y = Mathf.MoveTowards(velocity.y, -0.1f, (riseSpeed / 4) * deltaTime);
			rb.velocity = velocity;
		}

		private void Rise(float deltaTime)
		{
			rb.useGravity = true;
			// Each call adds riseSpeed*mass*deltaTime of upward impulse, which adds up to about
			// riseSpeed of upward velocity per second, with gravity still on.
			rb.AddForce(riseSpeed * rb.mass * deltaTime * Vector3.up, ForceMode.Impulse);
		}

		private void Attract(Vector3 playerPos, float deltaTime)
		{
			// Projecting onto the horizontal plane keeps the pull from changing height. The
			// impulse grows with distance to the player.
			rb.AddForce(attractionForce * deltaTime * Vector3.ProjectOnPlane(playerPos - rb.transform.position, Vector3.up), ForceMode.Impulse);
		}

		public Rigidbody GetRigidbody()
		{
			return rb;
		}

		public void SetMaxHeight(float maxHeight, float pivotHeight)
		{
			// cache.x marks that the original limits are saved, so only the first SetMaxHeight
			// after a reset stores them; ResetMaxHeight restores them and clears the mark.
			if (cache.x == 0)
			{
				cache.Set(1, maxDistanceToJohn, maxLocalHeight);
			}
			maxDistanceToJohn = Mathf.Abs(AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position.y - pivotHeight) + maxHeight;

			maxLocalHeight = pivotHeight + maxHeight;
		}

		public void ResetMaxHeight()
		{
			cache.x = 0;
			maxDistanceToJohn = cache.y;
			maxLocalHeight = cache.z;
		}
	}
}
