/*
 * Keeps a spawned item hovering over the ground it was spawned on, rising as the player nears.
 * Proximity runs from 1 at the player to 0 at maxDistance. The target height is groundHeight plus
 * a height times proximity, using chargedHeight while blue charge is positive and passiveHeight
 * otherwise. The ground is re-sampled when the player leaves range.
 */
using UnityEngine;

namespace brivatia
{
	public class PassiveFloatingItem : SpawnableItem
	{
		// Variables

		[SerializeField] private float maxDistance = 2f;
		[SerializeField] private float passiveHeight = 2f;
		[SerializeField] private float chargedHeight = 4f;
		[SerializeField] private float risingSpeed = 1f;
		[SerializeField] private float fallingSpeed = 2f;
		[SerializeField] private LayerMask layerMask = 67840;

		private float groundHeight;
		private bool newRise = false;


		// Methods
		public override void OnSpawned(bool hidden)
		{
			base.OnSpawned(hidden);
			groundHeight = GetGroundHeight(transform.position);
		}


		private float GetGroundHeight(Vector3 pos)
		{
			// Lifting the ray start slightly keeps it from beginning inside the surface the item
			// rests on.
			pos.y += 0.01f;
			if (Physics.Raycast(pos, Vector3.down, out RaycastHit hit, 100f, layerMask))
			{
				return hit.point.y;
			}

			return float.NegativeInfinity;
		}


		private float SpeedFromHeight(float height)
		{
			return height > transform.position.y ? risingSpeed : fallingSpeed;
		}


		/// <summary>
		/// While risen, the vertical gap is ignored, so the item's own climb does not push the
		/// player out of range.
		/// </summary>
		private float GetSqrDistanceToPlayer(Vector3 pos, Vector3 johnPos)
		{
			if (newRise)
			{
				pos.y = johnPos.y;
			}

			return Vector3.SqrMagnitude(pos - johnPos);
		}

		private void Update()
		{
			if (AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				float deltaTime = Time.deltaTime;

				var player = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
				float sqrDistance = GetSqrDistanceToPlayer(transform.position, player.position);
				// With maxDistance 2 and the player 1 unit away, the squared distance is 1 and
				// proximity is 0.75. Beyond 2 units proximity turns negative.
				float proximity = 1 - (sqrDistance / (maxDistance * maxDistance));

				Vector3 pos = transform.position;
				if (proximity > 0f)
				{
					if (!newRise)
					{
						newRise = true;
					}

					if (ProtoChargePower.currentBlueChargePower > 0f)
					{
						pos.y = Mathf.MoveTowards(pos.y, groundHeight + chargedHeight * proximity, risingSpeed * deltaTime);
					}
					else
					{
						float targetHeight = groundHeight + passiveHeight * proximity;
						// Uses the rising speed when below the target height and the falling speed
						// when above it.
						pos.y = Mathf.MoveTowards(pos.y, targetHeight, SpeedFromHeight(targetHeight) * deltaTime);
					}
				}
				else
				{
					if (newRise)
					{
						// The ground is sampled from the current position once on leaving range,
						// before the item sinks back to it.
						groundHeight = GetGroundHeight(pos);
						newRise = false;
					}

					pos.y = Mathf.MoveTowards(pos.y, groundHeight, fallingSpeed * deltaTime);
				}

				transform.position = pos;
			}
		}
	}
}
