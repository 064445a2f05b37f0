/*
 * Links this zone into a shared conduction circuit held in static fields on ProtoChargePower:
 * conductionSource, conductionZone and conductors. Once the game and main player are ready, the
 * first frame tags every shape of the zone as conductive water. After that, each frame decides the
 * zone's role. A player inside the zone (and crouching, if required) makes it the source when none
 * is held. Otherwise the zone joins the circuit while it overlaps the shared conduction zone and
 * leaves it when it stops overlapping. Joining plays the FX and adds the zone's shapes; leaving
 * undoes both.
 */
using UnityEngine;


namespace brivatia
{
	public class ChargePowerConductor : MonoBehaviour
	{
		// Variables

		[SerializeField] private ZoneBase zone = null;
		[SerializeField] private ParticleSystem[] FX = null;
		[SerializeField] private bool requiresCrouching = false;

		/// <summary>
		/// Adds the tag only to shapes that lack it, so running this again adds no duplicate tags.
		/// </summary>
		private void CheckTag()
		{
			foreach (var shape in zone.GetShapes())
			{
				if (!shape.HasTag("conductive_water"))
				{
					shape.tags.Add("conductive_water");
				}
			}
		}

		private int length = 0;
		private bool connected = false;
		private bool initialized = false;


		void Initialize()
		{
			CheckTag();
			initialized = true;
		}

		// Methods

		private void Update()
		{
			if (AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				if (!initialized)
				{
					Initialize();
				}

				// Without the crouch requirement the input is never read and stays 0.
				// canClaimAsSource then ignores playerCrouched anyway.
				float crouchInput = 0;
				if (requiresCrouching)
				{
					AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveVertical, out crouchInput, InputControllerSomerville.eTrigger.OnHeld);
				}

				// A held input of -0.5 counts as crouched, while -0.1 does not.
				bool playerCrouched = crouchInput < -0.2f;
				bool canClaimAsSource = PlayerInZone() && (!requiresCrouching || playerCrouched);

				if (canClaimAsSource)
				{
					// The zone only claims the source when it is not already connected and
					// InConductionSource reports false. It then becomes both the source and a
					// member of the circuit.
					if (!connected && !ProtoChargePower.InConductionSource())
					{
						SetAsConductionSource();
						ConnectToPlayerCircuit();
					}
				}
				else
				{
					// When this zone was the source and the player leaves it, the shared zone and
					// source are cleared. Its FX and its conductors entry are left as they are
					// here.
					if (ProtoChargePower.conductionSource == zone)
					{
						ProtoChargePower.ClearConductionZone();
						ProtoChargePower.conductionSource = null;
						connected = false;
					}
					else if (IsConnectedToPlayerCircuit())
					{
						if (!connected)
						{
							ConnectToPlayerCircuit();
						}
					}
					else if (connected)
					{
						DisconnectFromPlayerCircuit();
					}
				}
			}
		}


		/// <summary>
		/// Adds exactly the zone's shapes that DisconnectFromPlayerCircuit later removes, and
		/// registers this conductor in the shared list.
		/// </summary>
		void ConnectToPlayerCircuit()
		{
			foreach (ParticleSystem particle in FX)
			{
				particle.Play();
			}
			foreach (var shape in zone.GetShapes())
			{
				ProtoChargePower.conductionZone.AddShape(shape);
			}
			ProtoChargePower.conductors.Add(this);
			connected = true;
		}

		public void DisconnectFromPlayerCircuit()
		{
			foreach (ParticleSystem particle in FX)
			{
				particle.Stop();
			}
			foreach (var shape in zone.GetShapes())
			{
				ProtoChargePower.conductionZone.RemoveShape(shape);
			}
			ProtoChargePower.conductors.Remove(this);
			connected = false;
		}

		void SetAsConductionSource()
		{
			// Clears any previous circuit first, so shapes from an older source do not remain in
			// the shared zone.
			if (ProtoChargePower.conductionSource)
			{
				ProtoChargePower.ClearConductionZone();
			}

			ProtoChargePower.conductionSource = zone;
		}

		bool PlayerInZone()
		{
			return zone.IsInside(AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position);
		}


		bool IsConnectedToPlayerCircuit()
		{
			// An empty shared zone never counts as overlapping, so nothing joins until a source
			// has added shapes.
			if (ProtoChargePower.conductionZone.GetShapes().Length == 0) return false;

			return ProtoChargePower.conductionZone.Overlaps(zone);
		}
	}
}
