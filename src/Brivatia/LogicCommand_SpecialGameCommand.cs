/*
 * Scripted logic step that, for UnloadUnusedAssets, asks Unity to unload unreferenced assets. It
 * starts that operation and completes without waiting for it to finish.
 */
using UnityEngine;

namespace brivatia {
	public class LogicCommand_SpecialGameCommand : LogicCommand_Action {
		public enum eCommand {
			None,
			UnloadUnusedAssets
		}

		public eCommand command = eCommand.UnloadUnusedAssets;

		public override bool DoneExecuting() {
			if(command == eCommand.UnloadUnusedAssets) {
				Resources.UnloadUnusedAssets();
			}

			return true;
		}

		public override string DebugTextInfo() => $"{command.ToString()}";
	}
}
