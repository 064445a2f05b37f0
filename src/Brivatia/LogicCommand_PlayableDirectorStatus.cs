using UnityEngine;
using UnityEngine.Playables;

namespace brivatia
{
	/// <summary>
	/// Condition that waits for timelines to stop or start playing. Inverse flips the Playing test
	/// so both modes share one loop.
	/// </summary>
	public class LogicCommand_PlayableDirectorStatus : LogicCommand_Condition
	{
		public enum GroupMode { EveryTarget, AnyTarget  }
		public enum ActiveTriggerMode {  StopsPlaying, StartsPlaying }

		public PlayableDirector[] playables;
		[ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)]public GroupMode groupTarget;
		public ActiveTriggerMode triggerMode;

		private bool Inverse => triggerMode == ActiveTriggerMode.StartsPlaying;

		public override bool DoneExecuting()
		{
			return Resolved();
		}

		private bool Resolved()
		{
			int targets = playables.Length;
			switch(groupTarget)
			{
				case GroupMode.EveryTarget:

					for(int i = 0; i < targets; i++)
					{
						// For StopsPlaying, any target still playing fails EveryTarget. For
						// StartsPlaying, any target not playing fails it.
						if((playables[i].state == PlayState.Playing) != Inverse)
							return false;
					}
					return true;

				case GroupMode.AnyTarget:

					for(int i = 0; i < targets; i++)
					{
						if((playables[i].state == PlayState.Playing) == Inverse)
							return true;
					}
					return false;
				
				// Unknown group modes never pass.
				default: return false;
			}
		}

		/// <summary>
		/// Runs when the state ends, for example when skipped. It forces each timeline into the
		/// state being waited for: jumping to the end, or starting play.
		/// </summary>
		public override void EndState()
		{
			int targets = playables.Length;
			for(int i = 0; i < targets; i++)
			{
				switch (triggerMode)
				{
					case ActiveTriggerMode.StopsPlaying:
						playables[i].time = playables[i].duration;
						break;
					case ActiveTriggerMode.StartsPlaying:
						playables[i].Play();
						break;
				}
			}
		}

		public override string DebugTextInfo()
		{
			string debugText = "";
			debugText += "Wait for ";
			debugText += ListObjectNames(playables, groupTarget == GroupMode.AnyTarget ? " or " : " and ");
			switch (triggerMode)
			{
				case ActiveTriggerMode.StopsPlaying: debugText += " to stop playing";
					break;
				case ActiveTriggerMode.StartsPlaying: debugText += " to start playing";
					break;
			}
			return debugText;

		}

	}
}
