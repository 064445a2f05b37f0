/*
 * Polls a reality pod on each call for one of three states, chosen by condition.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_RealityPodCondition : LogicCommand_Condition
	{
		public enum eCondition
		{
			WaitForPodToBeCharged,
			PodCanBeDestroyedByChargingPurple,
			WaitForPodToBeDestroyed,
		}

		public RealityLayersRealityPod realityPod;
		public eCondition condition;

		[ConditionalHide("condition", (int)eCondition.WaitForPodToBeCharged)] [Range(0,1)]
		public float chargeRequired = 1;
		
		public override bool DoneExecuting()
		{

			switch (condition)
			{
				case eCondition.WaitForPodToBeCharged:
					// With no pod this case passes at once, while the other two cases wait. For
					// example, with chargeRequired 0.75 it passes as soon as chargeProgress
					// reaches 0.75.
					return !realityPod || realityPod.chargeProgress >= chargeRequired;
				
				case eCondition.PodCanBeDestroyedByChargingPurple:
					return realityPod && realityPod.CanPodBeDestroyedByChargingPurple();

				case eCondition.WaitForPodToBeDestroyed:
					return realityPod && realityPod.podHasBeenDestroyed;

				// A value outside the three cases counts as met.
				default:
					return true;
			}
		}
	}
}
