/*
 * Scripted logic step that changes one player setting on the current player status: drowning
 * immunity, input, or movement. It completes immediately.
 */
using UnityEngine;

namespace brivatia {
	public class LogicCommand_SetPlayerAbility : LogicCommand_Action {
		public enum eAction {
			None,
			DisableDrowning,
			EnableDrowning,
			DisablePlayerInput,
			EnablePlayerInput,
			DisablePlayerMovement,
			EnablePlayerMovement,
		}

		/// <summary>
		/// Defaults to None, which matches no case and completes without changing anything.
		/// </summary>
		public eAction action;

		public override bool DoneExecuting() {
			switch(action) {
				case eAction.DisableDrowning:
					// Disabling drowning sets playerCannotDrown to true, so the flag is the
					// inverse of the action name.
					AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerCannotDrown = true;
					break;
				case eAction.EnableDrowning:
					AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerCannotDrown = false;
					break;
				case eAction.DisablePlayerInput:
					// Input and movement both go through SetActionAllowed with the matching action
					// kind; false forbids the action and true allows it.
					AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.PlayerInput, false);
					break;
				case eAction.EnablePlayerInput:
					AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.PlayerInput, true);
					break;
				case eAction.DisablePlayerMovement:
					AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.MoveAround, false);
					break;
				case eAction.EnablePlayerMovement:
					AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.MoveAround, true);
					break;
			}

			return true;
		}

		public override string DebugTextInfo() => action.ToString();
	}
}
