/*
 * Applies one change to a reality pod, picked by action, and completes on the same call. With no
 * pod assigned it returns false and keeps waiting.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_RealityPodAction : LogicCommand_Action
	{

		public enum eAction
		{
			SetTimeRequiredForFullCharge,
			PreventPodCharging,
			EnablePodCharging,
			ResetPodChargeLevel,
			DestroyRealityPod,
			ActivateRealityPod,
			DeactivateAndHide,
		}

		public RealityLayersRealityPod realityPod;
		public eAction action;

		/// <summary>
		/// ConditionalHide ties both timing fields to the SetTimeRequiredForFullCharge action,
		/// which is the only action that reads them.
		/// </summary>
		[ConditionalHide("action", (int)eAction.SetTimeRequiredForFullCharge)]
		public float timeRequiredForFullCharge = 3;

		[ConditionalHide("action", (int)eAction.SetTimeRequiredForFullCharge)]
		public float timeRequiredToCoolOff = 1.5f;
		
		public override bool DoneExecuting()
		{
			base.DoneExecuting();

			if(!realityPod)
				return false;

			switch (action)
			{
				case eAction.SetTimeRequiredForFullCharge:
					// Both timings are written together. If they have not been edited, the pod
					// gets 3 for a full charge and 1.5 to cool off.
					realityPod.timeRequiredForFullCharge = timeRequiredForFullCharge;
					realityPod.timeRequiredToCoolOff = timeRequiredToCoolOff;
					break;

				case eAction.PreventPodCharging:
					realityPod.SetPodChargingAllowed(false);
					break;

				case eAction.EnablePodCharging:
					realityPod.SetPodChargingAllowed(true);
					break;

				case eAction.ResetPodChargeLevel:
					// The progress field is written directly, with no pod method called.
					realityPod.chargeProgress = 0;
					break;

				case eAction.DestroyRealityPod:
					realityPod.DestroyRealityPod();
					break;

				case eAction.ActivateRealityPod:
					realityPod.SetPodActive();
					break;

				case eAction.DeactivateAndHide:
					realityPod.DeactivateAndHide();
					break;
			}


			return true;
		}
	}
}
