/*
 * Base for action steps whose EndState completes the step by polling DoneExecuting once.
 */
using UnityEngine;
using brivatia;
namespace brivatia
{
	public abstract class LogicCommand_Action : LogicCommand
	{
		public override void EndState()
		{
			this.DoneExecuting();
		}
	}
}
