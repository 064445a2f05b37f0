/*
 * Swaps two object sets while the active effect is charging and restores them if charging stops
 * early. After timeToCharge seconds of charging it applies the once-charged sets and disables
 * itself. The while-charging sets stay in whatever state they were in then.
 */
using UnityEngine;

namespace brivatia {
	public class ChargeTargetEnableObjects : BlueChargeTarget
	{
		#region Variables & Properties

		[SerializeField] private float timeToCharge = 1;
		[SerializeField] private GameObject[] enableWhileCharging;
		[SerializeField] private GameObject[] disableWhileCharging;
		[SerializeField] private GameObject[] enabledOnceCharged;
		[SerializeField] private GameObject[] disableOnceCharged;
		private bool charging;
		private float chargeTime;

		#endregion

		#region Protected Methods
		protected override void TriggerActiveEffect(float intensity, float deltaTime) 
		{
			if(!charging)
			{
				charging = true;
				foreach(var go in enableWhileCharging)
				{
					go.SetActive(true);
				}
				foreach(var go in disableWhileCharging)
				{
					go.SetActive(false);
				}
			}
			// chargeTime is never reset when charging stops, so interrupted sessions add up toward
			// timeToCharge.
			chargeTime += deltaTime;
			if(chargeTime >= timeToCharge)
			{
				foreach(var go in enabledOnceCharged)
				{
					go.SetActive(true);
				}
				foreach(var go in disableOnceCharged)
				{
					go.SetActive(false);
				}
				enabled = false;
			}
		}

		protected override void OnStopActiveEffect (bool stillInZone) 
		{
			if(charging)
			{
				charging = false;
				foreach(var go in enableWhileCharging)
				{
					go.SetActive(false);
				}
				foreach(var go in disableWhileCharging)
				{
					go.SetActive(true);
				}
			}
		}
		#endregion
	}
}
