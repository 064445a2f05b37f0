/*
 * Makes blocks inside a charge zone shake as a group, then flings one of them along the player's
 * facing when the vibration stops. The static fields are shared by every instance. A block that is
 * not being vibrated joins the group when another block in its zone already shakes. With
 * onlyShakeOne set, only the last entry in the group shakes, and that block becomes the one
 * launched. When the launched block is fast enough and this block lies inside the zone tagged
 * Finish, that zone's first child is switched on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class ChargeTargetConductiveBlock : RedChargeTarget
	{
		[SerializeField] private float shakeIntensity = 0.2f;
		[SerializeField] private float releaseForce = 100f;
		[SerializeField] private bool onlyShakeOne = true;
		
		/// <summary>
		/// Block that shook most recently; shared so any instance's stop event can launch it.
		/// </summary>
		private static ChargeTargetConductiveBlock blockToShoot;
		/// <summary>
		/// Frame of the last launch, starting at -1 so the first launch is never blocked.
		/// </summary>
		private static int launchFrame = -1;
		private ChargeTargetConductiveBlock[] otherBlocks;
		private Vector3 restingPos;
		/// <summary>
		/// Group size at the last shake, kept so the launch force still scales with it after the
		/// group list is cleared.
		/// </summary>
		private int previousNumberOfShakingBlocks;
		/// <summary>
		/// Shared by all instances; emptied whenever red charge power is zero or below.
		/// </summary>
		private static List<ChargeTargetConductiveBlock> shakingBlocks = new List<ChargeTargetConductiveBlock>();

		private float shakeMultiplier = 5f;
		private float velocityRequiredToopenDoor = 15f;

		protected override void NoVibrations(bool stillInZone, float deltaTime)
		{
			if (onlyShakeOne)
			{
				// Resonance spreads: this block joins the group if any other block inside this
				// target's zone is already shaking.
				otherBlocks = FindObjectsOfType<ChargeTargetConductiveBlock>();
				foreach (ChargeTargetConductiveBlock block in otherBlocks)
				{
					if (block.transform != transform && zone.IsInside(block.transform.position))
					{
						if (shakingBlocks.Contains(block) && !shakingBlocks.Contains(this))
						{
							shakingBlocks.Add(this);
						}
					}
				}

				if (shakingBlocks.Contains(this) && ProtoChargePower.currentRedChargePower > 0f)
				{
					TriggerResonanceEffect(deltaTime);
				}
				else if (ProtoChargePower.currentRedChargePower <= 0f)
				{
					// Power at or below zero records the resting position and empties the shared
					// group for every block.
					restingPos = transform.position;
					shakingBlocks.Clear();
				}
			}

			if (blockToShoot)
			{
				Rigidbody blockToShootrb = blockToShoot.GetComponent<Rigidbody>();
				if (GameObject.FindGameObjectWithTag("Finish"))
				{
					// With the default threshold, the launched block must reach 15 units per
					// second; the local zone below is the Finish object's zone, not the inherited
					// field.
					if (blockToShootrb.velocity.magnitude >= velocityRequiredToopenDoor)
					{
						ZoneBase zone = GameObject.FindGameObjectWithTag("Finish").GetComponent<ZoneBase>();
						if (zone.IsInside(transform.position))
						{
							zone.transform.GetChild(0).gameObject.SetActive(true);
						}
					}
				}
			}
		}

		protected override void TriggerResonanceEffect(float deltaTime)
		{
			if (!shakingBlocks.Contains(this))
				shakingBlocks.Add(this);

			if(!onlyShakeOne || shakingBlocks[shakingBlocks.Count - 1] == this)
			{

				// Intensity grows with group size: defaults 0.2 × 3 blocks × 5 = 3, used as the
				// radius of a fresh random velocity each frame.
				float intensity = shakeIntensity * (shakingBlocks.Count) * shakeMultiplier;
				GetComponent<Rigidbody>().velocity = UnityEngine.Random.insideUnitSphere * intensity;

				blockToShoot = this;
			}
			previousNumberOfShakingBlocks = shakingBlocks.Count;
		}
		
		protected override void OnStopVibrations(bool stillInZone)
		{
			base.OnStopVibrations(stillInZone);
			Vector3 forceDir = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.forward;
			// Example: 0.2 × 3 blocks × 5 × 100 = 300 units of force along the player's facing.
			float intensity = shakeIntensity * previousNumberOfShakingBlocks * shakeMultiplier * releaseForce;
			// Blocks that stop in the same frame launch the shared block only once.
			if (blockToShoot && launchFrame != Time.frameCount)
			{
				launchFrame = Time.frameCount;
				Rigidbody blockrb = blockToShoot.GetComponent<Rigidbody>();
				blockrb.velocity = Vector3.zero;
				blockrb.AddForce(forceDir * intensity);
			}
		}
	}
}
