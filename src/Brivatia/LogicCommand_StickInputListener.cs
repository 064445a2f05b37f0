using UnityEngine;

namespace brivatia {
	public class LogicCommand_StickInputListener : LogicCommand_Condition {
		/// <summary>
		/// Only defers to the base implementation.
		/// </summary>
		public override void OnEnable() {
			base.OnEnable();
		}

		public override bool DoneExecuting() {
			base.DoneExecuting();

			// Under NPC control the condition passes without reading any input.
			if(AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.controlMode == StateDrivenCharacterBase.eControlMode.NPCControl) {
				Debug.Log($"LogicCommand_ButtonInputListener - player is NPC auto pressing button");

				return true;
			}

			// Holding either movement axis on the current input controller is enough.
			if(
				AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveHorizontal, InputControllerSomerville.eTrigger.OnHeld) ||
				AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveVertical, InputControllerSomerville.eTrigger.OnHeld)
			) {
				return true;
			}

			return false;
		}

		public override string DebugTextInfo() => $"Wait for any Stick Input";
	}
}
