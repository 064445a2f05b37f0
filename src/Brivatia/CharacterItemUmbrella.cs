/*
 * Tilts the umbrella pivot from horizontal input and, when the WindManager's force is above 1, can
 * flip it inside out by swapping two child objects. While flipped, input only nudges the tilt
 * slowly against the wind, and IsActionAllowed refuses every action while the item is in use.
 * OnUpdateAimingUmbrella reads windManager throughout, so it depends on OnInitialise having
 * resolved it.
 */
using Brivatia;
using System;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Handles the Umbrella specific behaviour
	/// </summary>
	public class CharacterItemUmbrella : CharacterItemBase
	{
		[Header("Umbrella")]
		public Transform pivot;
		[SerializeField] private NamedReference windManagerRef = default;

		[SerializeField] private GameObject umbrellaRightSide = null;
		[SerializeField] private GameObject umbrellaWrongSide = null;

		[SerializeField] private float airPenetration = 2f;
		[SerializeField] private float stability = 8f;

		public bool upsideDown = false;

		[HideInInspector] public WindManager windManager;

		public float currentHeldValue = 0f;

		public override void OnInitialise(EntityComponentItemController _owner)
		{
			base.OnInitialise(_owner);

			if(NamedReferenceManager.Find(windManagerRef))
			{
				windManager = windManagerRef.GetComponentOnInstance<WindManager>();
			}

			umbrellaRightSide.SetActive(true);
			umbrellaWrongSide.SetActive(false);
		}

		public void OnUpdateAimingUmbrella( float horizontal_input )
		{
			if( upsideDown )
			{
				// When flipped, input accumulates scaled by airPenetration over wind force: input
				// 1, deltaTime 0.02, airPenetration 2 and force 4 add 0.01 a frame.
				currentHeldValue += horizontal_input * Time.deltaTime * airPenetration / windManager.currentForce;
			}
			else
			{
				currentHeldValue = horizontal_input;
			}

			currentHeldValue = Mathf.Clamp( currentHeldValue, -1f, 1f );

			Vector3 newUmbrellaDir = new Vector3( currentHeldValue, 0f, 0f );

			if( windManager.currentForce > 1f )
			{
				// With wind direction (1,0,0), a held value of -0.6 gives a dot of -0.6 and the
				// umbrella stays upright, while -0.4 flips it.
				bool newUpsideDown = Vector3.Dot( newUmbrellaDir, windManager.currentDirection ) > -0.5f;
				SetUmbrellaUpsideDown( newUpsideDown );

				if( upsideDown )
				{
					newUmbrellaDir += windManager.currentDirection;

					newUmbrellaDir += new Vector3( UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value )
									* windManager.currentDirection.x * ( windManager.currentForce / stability );
				}
			}
			else
			{
				SetUmbrellaUpsideDown( false );
			}

			pivot.LookAt( pivot.position + Vector3.up + newUmbrellaDir );
		}

		void SetUmbrellaUpsideDown( bool newState )
		{
			if( upsideDown == newState )
			{
				return;
			}

			upsideDown = newState;

			umbrellaRightSide.SetActive( !newState );
			umbrellaWrongSide.SetActive( newState );

			if( upsideDown )
			{
				// The flipped state starts from the wind's x component, so later input accumulates
				// from where the wind pushed.
				currentHeldValue = windManager.currentDirection.x;
			}
		}

		public override bool IsActionAllowed(PlayerStatus.ePlayerAction action, bool inUse)
		{
			var mustPutItDown = inUse && upsideDown;

			if(mustPutItDown)
			{
				return false;
			}

			return base.IsActionAllowed(action, inUse);
		}
	}
}
