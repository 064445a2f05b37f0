/*
 * Logic step that starts, stops or waits on an AIControlBox, finishing at once when no box is
 * assigned. TriggerAndWaitToComplete triggers only on its first poll, tracked by commandTriggered,
 * then waits for the box to finish. Reset clears that flag so a restarted sequence triggers again.
 */
using UnityEngine;
using brivatia;
namespace brivatia
{
	public class LogicCommand_AIControlBox : LogicCommand_Action
	{
		public enum Action
		{
			Start,
			TriggerAndWaitToComplete,
			Stop,
			WaitToComplete
		}

		[AddButton(AddTo.NewChild)]
		public AIControlBox controlBox;
		public Action action;
		bool commandTriggered;

		public override void Reset()
		{
			base.Reset();
			commandTriggered = false;
		}

		public override bool DoneExecuting()
		{
			if (!controlBox)
			{
				return true;
			}
			switch (action)
			{
				// Start and Stop act and finish on the same poll.
				case Action.Start:
					controlBox.Trigger();
					return true;
				case Action.TriggerAndWaitToComplete:
					if (commandTriggered == false)
					{
						controlBox.Trigger();
						commandTriggered = true;
					}
					return controlBox.IsAIControlBoxFinished();

				case Action.Stop:
					controlBox.Cancel();
					return true;
				case Action.WaitToComplete:
					return controlBox.IsAIControlBoxFinished();
			}
			return false;
		}

		public override string DebugTextInfo()
		{
			string action = "";
			if (controlBox)
			{
				switch (this.action)
				{
					case Action.Start: { action += "Start "; break; }
					case Action.Stop: { action += "Stop "; break; }
					case Action.WaitToComplete: { action += "WaitToComplete "; break; }
					case Action.TriggerAndWaitToComplete: { action += "Start and wait for "; break; }
				}

				action += "<color=yellow>" + controlBox.name + "</color>";
			}
			else
			{
				action += "<color=red>ERROR: Control Box cannot be empty</color>";
			}
			return action;
		}
	}
}
