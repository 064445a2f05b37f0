/*
 * Charges after its active effect has built up timeToCharge seconds, then for timeStayingCharged
 * seconds pulls other attraction fields within radius toward itself. If a partner cannot move,
 * this object moves toward the partner instead. Stopping the active effect resets chargeTime, and
 * each later charging call while charged restarts the stay timer. Movement goes through
 * GetAttractedTowards, which on first use makes the Rigidbody non-kinematic and disables the
 * toDisable components. StopAttraction undoes that and restores the saved parent. When the charge
 * runs out, the same overlap hits are used to release every partner.
 */
using UnityEngine;

namespace brivatia {
	public class ChargeTargetAttractionField : BlueChargeTarget
	{
		#region Variables & Properties

		[SerializeField] private float timeToCharge = 1;
		[SerializeField] private float timeStayingCharged = 4;
		[SerializeField] private LayerMask layerMask;
		[SerializeField] private MonoBehaviour[] toDisable;

		[Header("Attraction Range")]
		public float radius = 10f;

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
		private Transform ogParent;

		private GameObject attractFX;

		#endregion

		#region Protected Methods
		protected override void TriggerActiveEffect(float intensity, float deltaTime) 
		{
			chargeTime += deltaTime;
			if(chargeTime >= timeToCharge)
			{
				timeSinceCharged = 0;
				// The material swap and FX start happen only on the switch into charged; repeated
				// calls just hold the stay timer at zero.
				if (!charged)
				{
					charged = true;
					rend.material = chargedMat;
					attractFX = ProtoChargePower.StartAttractFX(this);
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
				// layerMask limits which colliders are found. The component is looked up on the
				// collider or its parents, so child colliders of a field count too.
				var hits = Physics.OverlapSphere(transform.position, radius, layerMask);

				foreach(var hit in hits)
				{
					ChargeTargetAttractionField attracted = hit.GetComponent<ChargeTargetAttractionField>() ?? hit.GetComponentInParent<ChargeTargetAttractionField>();
					if(attracted && attracted != this)
					{
						// A movable partner is pushed toward this zone; otherwise this object
						// moves toward the partner's zone. GetAttractedTowards returns at once if
						// this object can't move either.
						if(attracted.canMove)
							attracted.GetAttractedTowards(zone, deltaTime);
						else
							GetAttractedTowards(attracted.zone, deltaTime);
					}
				}
				if(timeSinceCharged >= timeStayingCharged)
				{
					charged = false;
					rend.material = regularMat;
					ProtoChargePower.StopAttractFX(attractFX);
					foreach (var hit in hits)
					{
						ChargeTargetAttractionField attracted = hit.GetComponent<ChargeTargetAttractionField>() ?? hit.GetComponentInParent<ChargeTargetAttractionField>();
						if(attracted && attracted != this)
						{
							if(attracted.canMove)
								attracted.StopAttraction();
							else
								StopAttraction();
						}	
					}
				}
			}
		}

		public virtual void GetAttractedTowards(ZoneBase targetZone, float deltaTime)
		{
			if(!canMove)
				return;
			if (!attracted)
			{
				attracted = true;
				ogParent = transform.parent;
				rb.isKinematic = false;

				foreach(var comp in toDisable)
				{
					comp.enabled = false;
				}
			}
			Vector3 targetPos = targetZone.GetClosestPoint(transform.position);
			// Once the nearest point of the target lies inside this object's own zone, the body
			// becomes kinematic and is reparented under the target zone's parent so it rides along
			// with it.
			if(zone.IsInside(targetPos))
			{
				if(!rb.isKinematic)
				{
					rb.isKinematic = true;
					ogParent = transform.parent;
					transform.parent = targetZone.transform.parent;
				}
				return;
			}
			Vector3 direction = targetPos - zone.transform.position;
			// Strength falls with squared distance: mass 1, deltaTime 0.02, speed 1 and distance 4
			// give 1000*1*0.02*1/16 = 1.25. The floor of 0.5 keeps distant objects moving.
			float strength = 1000 * rb.mass * deltaTime * speedWhenAttracted / direction.sqrMagnitude;
			strength = Mathf.Max(strength, 0.5f);
			direction = direction.normalized * strength;
			// If the target point equals the zone position, strength becomes infinite and the zero
			// normalized vector times infinity gives NaN; that impulse is replaced by zero.
			if (float.IsNaN(direction.x))
			{
				direction = Vector3.zero;
			}
			rb.AddForce(direction, ForceMode.Impulse);
		}

		public virtual void StopAttraction()
		{
			if(!canMove)
				return;
			attracted = false;
			// Velocity is cleared so the released body doesn't keep drifting on the impulses it
			// has built up.
			rb.isKinematic = false;
			rb.velocity = Vector3.zero;
			transform.parent = ogParent;

			foreach (var comp in toDisable)
			{
				comp.enabled = true;
			}
		}
		#endregion
	}
}
