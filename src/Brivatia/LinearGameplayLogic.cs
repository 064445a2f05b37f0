/*
 * Runs an ordered array of LogicCommand assets one at a time, moving to the next only when the
 * current one reports DoneExecuting. DoUpdate, called each frame by the base class, waits until
 * the app is ready and unpaused, until the readiness chosen by executeMode is met and, optionally,
 * until streaming is idle. It then calls Init once. Init checks reload-control commands, may start
 * partway through the sequence after an active checkpoint, and gives fire-event commands this
 * GameObject as their sender. Play, Pause, Stop and Restart only change the command index and the
 * paused flag; Restart also calls Reset on every command.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class LinearGameplayLogic : LinearGameplayLogicBase
	{
		/// <summary>
		/// Holds the last message logged by each instance, keyed by instance; entries are
		/// overwritten, never removed.
		/// </summary>
		private static Dictionary<LinearGameplayLogic, string> debugDictionary = new Dictionary<LinearGameplayLogic, string>();
		private static GameObject debugActiveLinearGameplayLogic = null;

		public LogicCommand[] logicCommands;
		public LogicCommand[] prefabSerializedLogicCommands;
		/// <summary>
		/// Cached count of logicCommands, set in Init and ResetCommands. DoUpdate compares the
		/// index against this value rather than the array length.
		/// </summary>
		int length;
		int currentCommand;
		bool paused;
		bool initialised;
		bool hasStartedExecution;
		public AppManagerSomerville.eExecuteMode executeMode = AppManagerSomerville.eExecuteMode.WaitTillPlayerCreated;
		public bool waitUntilLoadingFinishedBeforeExecuting = true;
		[Header("This is deprecated - the default behaviour is now keep running once started ignore further loading taking place")]
		public bool suspendLogicWhenFurtherLoadingTakesPlace= true; // See waitUntilLoadingFinishedBeforeExecuting

		public static string DebugCurrentActive()
		{
			if(debugActiveLinearGameplayLogic)
			{
				return debugActiveLinearGameplayLogic.name;
			}
			return "unknown";
		}

		public override eDebugStatus GetDebugInfo()
		{
			// Compared with the array length, so an empty array reports Finished.
			if(currentCommand >= logicCommands.Length)
			{
				return eDebugStatus.Finished;
			}

			// Any nonzero index counts as Started, including a start past a checkpoint set by
			// Init.
			if(currentCommand != 0)
			{
				return eDebugStatus.Started;
			}

			return eDebugStatus.Ready;
		}

		public static void SetActiveLinearGamePlayerLogicForDebugInEditor(GameObject gameObject)
		{
			debugActiveLinearGameplayLogic = gameObject;
		}

		public static void PostErrorInEditorOnly(string message, bool postDialog = false)
		{
			// Posts only when the build settings allow debug menu access; otherwise the message is
			// dropped.
			if (AppManagerSomerville.singleton.appBuildSettings.allowDebugMenuAccessInBuild)
			{
				string parentName = debugActiveLinearGameplayLogic ? debugActiveLinearGameplayLogic.name : "unknown_owner";
				string str = string.Format("[{0}]:{1}", parentName, message);
				if (postDialog)
				{
					DebugManager.PostErrorDialog(parentName, str);
				}
				else
				{
					Debug.LogError(str);
				}
			}
		}

		void Init()
		{
			// Validation
			length = logicCommands.Length;

			// When several reload controls are active checkpoints, the last one wins. Example:
			// active checkpoints at indices 2 and 5 make execution start at index 6.
			for (int i = 0; i < length; i++)
			{
				LogicCommand_GameReloadControl reloadControl = logicCommands[i] as LogicCommand_GameReloadControl;
				if(reloadControl)
				{
					if(reloadControl.reloadPoint == null)
					{
						DebugManager.PostErrorDialog("Reload Point is Null", $"Reload point in LGPL {name} is null - logic may be undefined", "ok");
					}
					else
					{
						if (reloadControl.IsActiveCheckpoint())
						{
							currentCommand = i + 1;
						}
					}
				}
			}

			// init command data
			for (int i = 0; i < length; i++)
			{
				var logicCommand = logicCommands[i];
				if (logicCommand is LogicCommand_FireEvent)
				{
					(logicCommand as LogicCommand_FireEvent).m_EventSender = this.gameObject;
				}
			}


			initialised = true;
		}

		bool isReady
		{
			get
			{
				switch (executeMode)
				{
					// executeMode picks which app readiness flag gates the first run; any other
					// mode counts as ready immediately.
					case AppManagerSomerville.eExecuteMode.WaitTillGameReady: { return AppManagerSomerville.IsGameReady; }
					case AppManagerSomerville.eExecuteMode.WaitTillPlayerCreated: { return AppManagerSomerville.IsGameAndMainPlayerReady; }
					default: { return true; }
				}
			}
		}

		void ProcessDebugLogging(LogicCommand command)
		{
			if (DebugManager.singleton == null || DebugManager.singleton.DebugLogicLoggingEnabled == false) return;
			if (command != null)
			{
				string scene = $"[{this.gameObject.scene.name}]";
				string msg = $"{scene}{name}:{command.DebugTextInfo()}";
				// Posts only when the text differs from this instance's previous message, so a
				// command that waits for many frames is logged once.
				if(debugDictionary.ContainsKey(this) == false || !debugDictionary[this].Equals(msg))
				{
					debugDictionary[this] = msg;
					DebugManager.PostMessage($"LGL:{msg}");
				}
			}
		}

		protected override void DoUpdate(float elapsed)
		{
			if (!AppManagerSomerville.IsGameReadyAndNotPausedOrShuttingDown)
			{
				return;
			}
			bool shouldCommandSetContinue = true;
			// Readiness and streaming are checked only until Init has run; after that, later
			// loading no longer holds the sequence back.
			if (!initialised)
			{
				bool isStreamBusy = AppManagerSomerville.singleton.streamManager.IsBusy();
				if ((!isReady) || (waitUntilLoadingFinishedBeforeExecuting && isStreamBusy))
				{
					shouldCommandSetContinue = false;
				}
				if (!shouldCommandSetContinue && hasStartedExecution && isReady)
				{
					shouldCommandSetContinue = true;
				}
			}
			if (shouldCommandSetContinue)
			{
				if (!hasStartedExecution)
				{
					hasStartedExecution = true;
				}
				if (!initialised)
				{
					Init();
				}
				// At most one command advances per frame. A paused or finished sequence does
				// nothing, and a null command entry holds the index in place.
				if (currentCommand < length && !paused)
				{
					int oldCurrentCommand = currentCommand;
					var c = logicCommands[currentCommand];

					// Logging and debug easy diagnostic
					ProcessDebugLogging(c);

					// Execution
					if ((logicCommands[currentCommand] != null) && logicCommands[currentCommand].DoneExecuting() && (oldCurrentCommand == currentCommand))
					{
						currentCommand++;
					}
				}
			}
		}
		public void Play()
		{
			paused = false;
		}
		public void Stop()
		{
			// Rewinds to the first command without resetting command state; Restart is the variant
			// that also resets.
			currentCommand = 0;
			paused = true;
		}
		public void Pause()
		{
			paused = true;
		}
		public void Restart()
		{
			ResetCommands();
			currentCommand = 0;
			paused = false;
		}
		public bool Ended()
		{
			// Compares against the array length, not the cached length.
			return currentCommand == logicCommands.Length;
		}

		public bool IsPlaying()
		{
			return initialised && !paused && !Ended();
		}

		public int GetCurrentCommandIndex()
		{
			return currentCommand;
		}

		public void ResetCommands()
		{
			// Also refreshes the cached length, so changes to the array since Init are picked up.
			length = logicCommands.Length;

			for (int i = 0; i < length; i++)
			{
				logicCommands[i].Reset();
			}
		}
	}
}
