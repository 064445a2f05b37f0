/*
 * Asks the app manager singleton to end the game, returning to the front end if exitToFrontEnd is
 * set, and completes immediately.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_QuitGame : LogicCommand_Action
	{
		public bool exitToFrontEnd = true;
		public override bool DoneExecuting()
		{
			AppManagerSomerville.singleton.RequestEndGame(exitToFrontEnd);
			return true;
		}

		public override string DebugTextInfo()
		{
			// The front-end suffix is added only when exitToFrontEnd is true.
			return $"Quit Game{(exitToFrontEnd ? " To Front End" : "")}";
		}
	}
}
