/*
 * Drives a PlayableDirector with one action and completes on the same call. The debug text names
 * the action and the director.
 */
using AK.Wwise;
using UnityEngine;
using UnityEngine.Playables;

namespace brivatia
{
	public class LogicCommand_PlayableDirectorControl : LogicCommand_Action
	{
		public enum Action { Play, Stop, Pause, Restart}
		public PlayableDirector playable;
		public Action action;

		public override bool DoneExecuting()
		{
			switch (action)
			{
				case Action.Play:
					playable.Play();
					break;
				case Action.Stop:
					playable.Stop();
					break;
				case Action.Pause:
					playable.Pause();
					break;
				case Action.Restart:
					// Stop runs before Play so that playback begins again instead of carrying on
					// from a pause.
					playable.Stop();
					playable.Play();
					break;
			}
			
			return true;
		}
		
		public override string DebugTextInfo()
		{
			// Shows red text when no director is assigned, before its name is read.
			if(!playable) return "<color=red>ERROR: Playable cannot be empty</color>";

			string debugText = "";

			switch(action)
			{
				case Action.Play: debugText += "Play "; break;
				case Action.Stop: debugText += "Stop "; break;
				case Action.Pause: debugText += "Pause "; break;
				case Action.Restart: debugText += "Restart "; break;
			}

			debugText += $"<color=yellow>{playable.name}</color>";
			
			return debugText;
		}
	}
}
