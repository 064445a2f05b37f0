/*
 * While vibrations arrive, the johnDummy object is shown and the player entity is hidden, once per
 * vibration stretch through dummyActive. A triggered resonance with canBreak swaps the fixed bar
 * for the physics bar, hides the dummy, restores the player, clears the shared target and disables
 * the component. Stopping vibrations undoes the dummy swap.
 */
using UnityEngine;

namespace brivatia
{
	public class ChargeTargetMetalBar : RedChargeTarget
	{
		[SerializeField] private GameObject fixedBar;
		[SerializeField] private GameObject physicsBar;
		[SerializeField] private GameObject johnDummy;
		[SerializeField] private float chargeTime = 1f;
		[SerializeField] private bool canBreak;

		private bool dummyActive;

		protected override void ReceiveVibration(float intensity, float deltaTime)
		{
			base.ReceiveVibration(intensity,deltaTime);
			if (!dummyActive)
			{
				johnDummy.SetActive(true);
				AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(true);
				dummyActive = true;
			}

		}

		protected override void TriggerResonanceEffect(float deltaTime)
		{
			if (canBreak)
			{
				fixedBar.SetActive(false);
				physicsBar.SetActive(true);
				johnDummy.gameObject.SetActive(false);
				enabled = false;
				// Releasing the shared slot lets other targets claim the charge after this bar
				// breaks.
				ProtoChargePower.currentRedChargeTarget = null;
				AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(false);
			}

		}

		protected override void OnStopVibrations(bool stillInZone)
		{
			base.OnStopVibrations(stillInZone);
			johnDummy.SetActive(false);
			AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(false);
			dummyActive = false;
		}
	}

}
