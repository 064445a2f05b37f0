/*
 * A blue charge target that builds charge under an active effect, shaking its pivot harder as
 * charge rises. At full charge it fires once: it plays the laser FX, drops out of carry, disables
 * carrying and pushes its rigidbody backwards. If it was carried when it fired, it also spawns or
 * reuses a dummy, plays its fall and adds a tenfold push. Without an active effect the charge
 * drains, and carrying is re-enabled once charge and the dummy's fall are both finished. Inside a
 * restrict_player_path shape it turns and slides to line up with that shape. Each frame a carry
 * shape is added to the zone while carried.
 */
using UnityEngine;

namespace brivatia
{
	public class ChargeTargetBlueRifleDad : BlueChargeTarget
	{
		[SerializeField] private float chargeSpeed = 1f;
		[SerializeField] private float depleteSpeed = 1f;
		[SerializeField] private float vibrationIntensity = 1f;
		[SerializeField] private float ejectForce = 5f;
		[SerializeField] private Transform pivot = null;
		[SerializeField] private CarryItem carryMe = null;
		[SerializeField] private ShapePrimitive carryShape = null; // Shape to add to zone when item is carried
		[SerializeField] private Rigidbody rb = null;
		[SerializeField] private ParticleSystem laserFX = null;

		[SerializeField] private float adjustPosSpeed = 20f;
		[SerializeField] private float adjustRotSpeed = 200f;

		[SerializeField] private SpawnableItem johnDummyPrefab;

		JohnDummyAnimation johnDummy;

		/// <summary>
		/// Clamped to 0..1, so reaching exactly 1 is what triggers firing.
		/// </summary>
		float powerCharge = 0f;
		/// <summary>
		/// Starts at 1 on a carried shot and counts down under input; while it is nonzero, carrying
		/// stays disabled.
		/// </summary>
		float johnFell = 0f;


		bool carried = false;
		bool wasCarried = false;
		bool shooting = false;

		// Methods
		protected override void TriggerPassiveEffect(float proximity, float deltaTime)
		{
		}
		protected override void TriggerActiveEffect(float intensity, float deltaTime)
		{
			// At intensity 0.5 and chargeSpeed 1, charging from 0 to full takes two seconds.
			powerCharge += deltaTime * intensity * chargeSpeed;
			powerCharge = Mathf.Clamp01(powerCharge);

			if(powerCharge == 1)
			{
				// The shooting flag limits these steps to one run per shot, while the smaller push
				// below repeats every frame at full charge.
				if(!shooting)
				{
					shooting = true;

					laserFX.Play();

					pivot.localPosition = Vector3.zero;
					carryMe.Release();
					carryMe.enabled = false;

					// Remembered so OnStopActiveEffect keeps the charge after a carried shot,
					// letting it drain through NoActiveEffect.
					wasCarried = carried;

					if (carried)
					{
						if (!johnDummy)
						{
							johnDummy = AppManagerSomerville.singleton.gameStatus.entityManager.SpawnHelper(johnDummyPrefab, Vector3.zero, Quaternion.identity).GetComponent<JohnDummyAnimation>();
						}
						johnDummy.PlayAnim(0, JohnDummyAnimation.OnEndAction.KeepPose);
						johnFell = 1f;

						rb.AddForce(-transform.forward * ejectForce * 10f);
					}
				}

				rb.AddForce(-transform.forward * ejectForce);
			}
			else
			{
				// Random.value lies in 0..1, so each axis offset falls in [0, charge·intensity]
				// and is never negative.
				pivot.localPosition = new Vector3(Random.value * powerCharge * vibrationIntensity, Random.value * powerCharge * vibrationIntensity, Random.value * powerCharge * vibrationIntensity);
			}
		}

		protected override void OnStopActiveEffect(bool stillInZone)
		{
			pivot.localPosition = Vector3.zero;
			// After a shot fired while not carried, the charge drops straight to 0 here instead of
			// draining.
			if (! wasCarried)
			{
				powerCharge = 0;
			}
		}

		protected override void NoActiveEffect(bool stillInZone, float deltaTime)
		{
			if(shooting)
			{
				// Once drained to 0, the shot ends and carrying returns only if the dummy's fall
				// is done (johnFell is 0).
				powerCharge -= deltaTime * depleteSpeed;
				powerCharge = Mathf.Clamp01(powerCharge);

				if (powerCharge == 0)
				{
					laserFX.Stop();
					shooting = false;
					carryMe.enabled = johnFell == 0f;
					wasCarried = false;
				}
			}

			ShapePrimitive mainBlockerShape = null;
			if (ShapeManager.IsInside("restrict_player_path", transform.position, out mainBlockerShape) && mainBlockerShape)
			{
				// Projecting onto the shape's forward axis keeps the current facing sign. A
				// near-perpendicular result falls back to the shape's forward.
				var adjustDir = Vector3.Project(transform.forward, mainBlockerShape.transform.forward);
				if (adjustDir.sqrMagnitude < 0.01)
				{
					adjustDir = mainBlockerShape.transform.forward;
				}
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(adjustDir), deltaTime * adjustRotSpeed);

				Vector3 pos = transform.position;
				// A shape yaw near ±90 (for example 90) centres z on the shape; any other yaw
				// centres x.
				float targetAngle = Mathf.Abs(Utils.NormaliseDegrees180(mainBlockerShape.transform.rotation.eulerAngles.y));
				// X Axis
				if (targetAngle > 45 && targetAngle < 135)
				{
					pos.z = Mathf.MoveTowards(pos.z, mainBlockerShape.transform.position.z, adjustPosSpeed * deltaTime);
				}
				// Z Axis
				else
				{
					pos.x = Mathf.MoveTowards(pos.x, mainBlockerShape.transform.position.x, adjustPosSpeed * deltaTime);
				}
				transform.position = pos;
			}

		}
		protected override void OnEndUpdate(float deltaTime)
		{
			// Handle John falling when taken out of the gun.
			if (johnFell > 0f && ! johnDummy.IsPlaying())
			{
				float crouch = 0f;
				AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveVertical, out crouch, InputControllerSomerville.eTrigger.OnHeld);
				// Only positive MoveVertical input lowers johnFell. At full input, going from 1 to
				// the 0.2 cutoff takes 0.8 seconds while the pose advances.
				johnFell -= Mathf.Clamp01(crouch) * deltaTime;
				johnDummy.SetPose(1, 1 - johnFell);

				if (johnFell <= 0.2f)
				{
					johnFell = 0;
					johnDummy.SwitchToAnimator(false);
					carryMe.enabled = powerCharge == 0;
				}
			}

			// Handle Carried
			if (!carried && CarryItem.currentCarryItem == carryMe)
			{
				carried = true;
				zone.AddShape(carryShape);
			}
			else if (carried && CarryItem.currentCarryItem != carryMe)
			{
				carried = false;
				zone.RemoveShape(carryShape);
			}
		}
	}
}
