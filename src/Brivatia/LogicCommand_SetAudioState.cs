/*
 * Sets a Wwise state, logs its name through UnityWwiseDebug, and completes on the same call.
 */
using AK.Wwise;
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_SetAudioState : LogicCommand_Action
	{
		public State stateToSet;

		public override bool DoneExecuting()
		{
			stateToSet.SetValue();
			UnityWwiseDebug.Log("Setting Audio State...");
			UnityWwiseDebug.Log(stateToSet.Name);
			return true;
		}
		
		public override string DebugTextInfo()
		{
			// The state's name is shown only when the state reports itself valid. Otherwise red
			// text is returned.
			if (stateToSet.IsValid())
			{
				return $"<color=yellow>Set audio state: {stateToSet.Name}</color>";
			}

			return "<color=red>No audio state set!</color>";
		}
	}
}
