/*
 * Drives a vehicle along its pivot's forward axis. The active effect accelerates it toward
 * maxSpeed; without it, speed decays toward zero unless the vehicle is rolling down a slope. Each
 * move probes for walls in the direction of travel: breakable walls can absorb the hit, and
 * otherwise the vehicle stops and breaks if it was above breakVelocity. The pivot is then placed
 * between two downward ground probes, which sets its pitch and the slope strength fed back into
 * speed. Once broken, the rumble and acceleration are ignored, but coasting and slope rolling
 * still run.
 */
using UnityEngine;

namespace brivatia {
	public class ChargeTargetVehicle : BlueChargeTarget
	{
		#region Variables & Properties

		[SerializeField] private Transform carPivot;
		[SerializeField] private Transform rumblePivot;

		[Header("Vehicles move forward. Pay attention to the blue arrow of the pivot transform.")]
		[SerializeField] private float acceleration = 1;
		[SerializeField] private float maxSpeed = 10;
		[SerializeField] private float deceleration = 2;
		[SerializeField] private Transform frontGroundCheck;
		[SerializeField] private Transform backGroundCheck;
		[SerializeField] private LayerMask groundLayer;
		[SerializeField] private LayerMask wallLayer;
		[SerializeField] private float slopeInfluence = 10;
		
		[Header("Break on Impact with wall")]
		[SerializeField] private float breakVelocity = 0.1f;
		[SerializeField] private ParticleSystem smokeWhenBroken;

		[SerializeField] private float maxRumbleIntensity = 1f;
		[SerializeField] private float rumbleSpeed = 2f;

		private float currentSpeed;
		private float slopeStrength;
		private bool broken;
		private Vector3 basePos;

		#endregion

		private void Start() {
			basePos = rumblePivot.localPosition;
		}

		#region Protected Methods

		protected override void TriggerPassiveEffect(float proximity, float deltaTime) 
		{
			if(broken)
				return;
			float rumbleTimer = MathUtils.CheapSin(deltaTime * rumbleSpeed) * Random.Range(0, maxRumbleIntensity) * proximity;
			rumblePivot.localPosition = basePos + new Vector3(rumbleTimer, rumbleTimer, rumbleTimer);
		}

		protected override void TriggerActiveEffect(float intensity, float deltaTime) 
		{
			if(broken)
				return;
			// currentSpeed is a distance per call, because MoveVehicle adds forward*currentSpeed
			// to the position without deltaTime.
			currentSpeed = Mathf.MoveTowards(currentSpeed, maxSpeed, acceleration * intensity * deltaTime);
			MoveVehicle();
		}

		protected override void NoActiveEffect (bool stillInZone, float deltaTime) 
		{
			// Deceleration is skipped while the vehicle rolls down a slope backward (facing uphill
			// with speed ≤ 0) or forward (facing downhill with speed ≥ 0), so the slope term can
			// keep it rolling.
			if (!(slopeStrength >= 0.1f && currentSpeed <= 0 || slopeStrength <= -0.1f && currentSpeed >= 0))
			{
				currentSpeed = Mathf.MoveTowards(currentSpeed, 0, deceleration * deltaTime);
			}
			MoveVehicle();
		}
		#endregion

		private void MoveVehicle()
		{
			RaycastHit wallHit = default(RaycastHit);
			// Walls are probed at least 1 unit ahead, or as far as this call moves, in the
			// direction of travel only.
			float probeDistance = Mathf.Max(1f, Mathf.Abs(currentSpeed));
			if(currentSpeed > 0 && Physics.Raycast(frontGroundCheck.position, carPivot.forward, out wallHit, probeDistance, wallLayer))
			{
				TryCollide(wallHit);
			}
			else if (currentSpeed < 0 && Physics.Raycast(backGroundCheck.position, -carPivot.forward, out wallHit, probeDistance, wallLayer))
			{
				TryCollide(wallHit);
			}
			EvaluateRotation(wallHit);
			// slopeStrength is forward.y, so facing uphill lowers speed and facing downhill raises
			// it. For example, 0.2 * slopeInfluence 10 * deltaTime 0.02 subtracts 0.04.
			if (slopeStrength != 0)
				currentSpeed -= Time.deltaTime * slopeStrength * slopeInfluence;
			carPivot.position = carPivot.position + (carPivot.forward * currentSpeed);
		}

		private void TryCollide(RaycastHit hit)
		{
			BreakableWall wall = hit.transform.GetComponent<BreakableWall>();
			if(wall && wall.TryBreaking(currentSpeed))
			{
				// A broken wall only slows the vehicle by its speedReduction; the vehicle keeps
				// moving.
				currentSpeed -= wall.speedReduction;
				return;
			}
			// Any other hit stops the vehicle. Only a speed above breakVelocity also breaks it,
			// which with a positive breakVelocity rules out hits while reversing.
			if(currentSpeed > breakVelocity)
			{
				smokeWhenBroken.Play();
				broken = true;
			}

			currentSpeed = 0;
		}

		private void EvaluateRotation(RaycastHit hit)
		{
			Vector3 frontFoot = frontGroundCheck.position;
			Vector3 backFoot = backGroundCheck.position;

			// The hit argument only serves as the out variable here. Each foot sits 1 unit above
			// ground found within 5 units below its check point. If no ground is found, the foot
			// sits 1 unit below the pivot, tipping the vehicle toward the missing ground.
			if (Physics.Raycast(frontGroundCheck.position, Vector3.down, out hit, 5, groundLayer))
			{
				frontFoot = hit.point;
				frontFoot.y += 1;
			}
			else
			{
				frontFoot.y = carPivot.position.y - 1;
			}

			if (Physics.Raycast(backGroundCheck.position, Vector3.down, out hit, 5, groundLayer))
			{
				backFoot = hit.point;
				backFoot.y += 1;
			}
			else
			{
				backFoot.y = carPivot.position.y - 1;
			}

			// The rotation looks from the back foot to the front foot to set the pitch. The pivot
			// moves to their midpoint, 1 unit above the ground when both probes hit.
			carPivot.rotation = Quaternion.LookRotation(frontFoot - backFoot);
			carPivot.position = (frontFoot + backFoot) / 2;
			slopeStrength = carPivot.forward.y;
		}
	}
}
