/*
 * Adds two ways for a burning object to go out: entering the extinguish_combustable_zone shape, or
 * staying still for a randomly drawn idle period. It clears isOnFire only after base.OnUpdate has
 * run, so the finish hook fires on the following tick.
 */
using UnityEngine;

namespace brivatia
{
	public class CombustableMoveable : CombustableSimple
	{
		[Header( "CombustableMoveable" )]
		 public bool checkForExtinguishZone = true;
		 public bool extinguishOnIdle = true;
		[MinMaxAttribute( 0, 10 )] public Vector2 extinguishOnIdleRange = new Vector2( 2, 4 );
		private float extinguishOnIdlePeriod;

		private Vector3 lastPosition;
		private float idleTimer;

		public override void OnInitialise()
		{
			base.OnInitialise();

			lastPosition = transform.position;
			extinguishOnIdlePeriod = Random.Range( extinguishOnIdleRange.x, extinguishOnIdleRange.y );
		}

		public override void OnUpdate( float elapsed )
		{
			base.OnUpdate( elapsed );

			if (canNoLongerCatchFire == false)
			{
				if (IsOnFire == true)
				{
					if (checkForExtinguishZone)
					{
						if (ShapeManager.IsInside( "extinguish_combustable_zone", transform.position ) == true)
						{
							isOnFire = false;
						}
					}
					// Partial fix, will prevent at least some of the cases where the 
					// flechette becomes a permanent fire
					if (transform.position - lastPosition == Vector3.zero)
					{
						// Unity's Vector3 equality allows a tiny tolerance, so near-zero drift
						// still counts as idle, while any real movement restarts the timer.
						idleTimer += elapsed;
					}
					else
					{
						idleTimer = 0.0f;
					}

					if(extinguishOnIdle && idleTimer >= extinguishOnIdlePeriod)
					{
						isOnFire = false;
					}
				}

				lastPosition = transform.position;
			}
		}
	}
}
