/*
 * Starts or stops vehicle spawning on a reality layers vehicle stream and completes on the same
 * call.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_RealityLayersRoadAction : LogicCommand_Action
	{
		public enum eAction
		{
			StartSpawningVehicles,
			StopSpawningAndLooping,
		}

		public RealityLayersVehicleStream vehicleStream;
		public eAction action;
		
		public override bool DoneExecuting()
		{
			// The base result is ignored.
			base.DoneExecuting();

			// With no stream assigned, every call returns false, so the command keeps waiting
			// until one is set.
			if(!vehicleStream)
				return false;

			switch (action)
			{
				case eAction.StartSpawningVehicles:
					vehicleStream.StartSpawningVehicles();
					break;

				case eAction.StopSpawningAndLooping:
					vehicleStream.StopSpawningAndLooping();
					break;
			}

			return true;
		}
	}
}
