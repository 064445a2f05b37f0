/*
 * Models a burnable object that, while flagged as near fire, counts up to a randomly drawn
 * ignition period and then burns until a randomly drawn lifetime runs out, or burns indefinitely
 * if that lifetime is zero. Nearness is pushed in from outside through SetNearFire. OnUpdate
 * compares isOnFire with wasOnFire after running its own timers. Because of that, a subclass can
 * set or clear isOnFire directly and still get OnStartBurning or OnFinishBurning on the next
 * change.
 */
using UnityEngine;

namespace brivatia
{
	public class CombustableBase : RegisteredObject
	{
		[Header( "How far away can we ignite other combustables" )]
		public float spreadRadius = 1f;

		[Header( "How long it takes before we start to burn" )]
		[MinMaxAttribute( 0, 20 )] public Vector2 ignitionPeriodRange = new Vector2( 4, 6 );

		[Header( "If we don't burn forever how long do we burn for" )]
		[MinMaxAttribute( 0, 120 )] public Vector2 burnLifetimeRange = new Vector2( 8, 16 );

		[SerializeField] protected bool isOnFire;
		private bool wasOnFire;
		private float ignitionPeriod;
		private float burnLifetime;
		protected bool canNoLongerCatchFire;
		private bool isNearFire;
		private float nearFireTimer;
		private float burnTimer;

		public bool IsOnFire
		{
			get { return isOnFire; }
		}

		public bool CanCatchFire
		{
			get { return !canNoLongerCatchFire && !isOnFire; }
		}

		public bool HasBurnLifetime
		{
			get { return burnLifetime > 0f; }
		}

		public bool CanBeRelit
		{
			// Only objects that burn indefinitely can be relit; an object with a lifetime is
			// locked out for good in OnFinishBurning.
			get { return !HasBurnLifetime; }
		}

		public void SetNearFire( bool _isNearFire )
		{
			isNearFire = _isNearFire;
		}

		public bool IsWithinBurnRange( Vector3 position )
		{
			// Compares squared distances to avoid a square root: a spreadRadius of 2 accepts
			// squared distances up to 4, which is 2 units away.
			return (position - transform.position).sqrMagnitude <= spreadRadius * spreadRadius;
		}

		private void Start()
		{
			OnInitialise();
		}

		public override bool DoRegister( bool register )
		{
			return RegisteredObjectManagerSingleton<CombustableBase>.Register( this, register );
		}

		public virtual void OnInitialise()
		{
			ignitionPeriod = Random.Range( ignitionPeriodRange.x, ignitionPeriodRange.y );
			burnLifetime = Random.Range( burnLifetimeRange.x, burnLifetimeRange.y );
		}

		public virtual void OnStartBurning()
		{
			isOnFire = true;
		}

		public virtual void OnFinishBurning()
		{
			isOnFire = false;

			if (!CanBeRelit)
			{
				canNoLongerCatchFire = true;
			}
		}

		public override void OnUpdate( float elapsed )
		{
			base.OnUpdate( elapsed );

			if (canNoLongerCatchFire)
			{
				return;
			}

			if (!IsOnFire)
			{
				if (isNearFire)
				{
					nearFireTimer += elapsed;

					if (nearFireTimer >= ignitionPeriod)
					{
						isOnFire = true;
						nearFireTimer = 0f;
					}
				}
				else
				{
					// Moving out of a fire's reach restarts the ignition count from zero.
					nearFireTimer = 0f;
				}
			}
			else
			{
				burnTimer += elapsed;

				if (HasBurnLifetime && burnTimer >= burnLifetime)
				{
					isOnFire = false;
				}
			}

			if (wasOnFire != isOnFire)
			{
				if (isOnFire)
				{
					OnStartBurning();
				}
				else
				{
					OnFinishBurning();
				}

				wasOnFire = isOnFire;
			}
		}
	}
}
