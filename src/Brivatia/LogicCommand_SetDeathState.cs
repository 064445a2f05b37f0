/*
 * Scripted logic step that overwrites the current player status's death type with the chosen value
 * and always completes on its first run.
 */
using UnityEngine;

namespace brivatia {
	public class LogicCommand_SetDeathState : LogicCommand_Action {
		public PlayerStatus.ePlayerDeathType deathState = PlayerStatus.ePlayerDeathType.Ragdoll;

		public override bool DoneExecuting() {
			AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerDeathType = deathState;

			return true;
		}

		public override string DebugTextInfo() => "Set Player Death State to: " + deathState.ToString();
	}
}
