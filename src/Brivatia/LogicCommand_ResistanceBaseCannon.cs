/*
 * Starts or stops the resistance base cannon gameplay and completes on the same call.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_ResistanceBaseCannon : LogicCommand_Action
	{
		public enum eAction
		{
			StartGameplay,
			Stop,
		}

		public ResistanceBaseCannonGameplay GameplayController;
		public eAction action;
		
		public override bool DoneExecuting()
		{
			base.DoneExecuting();

			// With no controller assigned, every call returns false and the command keeps waiting.
			if(!GameplayController)
				return false;

			switch (action)
			{
				case eAction.StartGameplay:
					GameplayController.TriggerStartExecuting();
					break;

				case eAction.Stop:
					GameplayController.TriggerStopExecuting();
					break;
			}

			return true;
		}
	}
}
