/*
 * Logs a message on every frame in which the current input controller reports the required control
 * held; that control is MoveRight unless the inspector changes it.
 */
using UnityEngine;

namespace brivatia {
	public class DebugInputMoveRight : MonoBehaviour {
		public InputControllerSomerville.eControlType requiredInput = InputControllerSomerville.eControlType.MoveRight;

		private void Update() {
			if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(requiredInput, InputControllerSomerville.eTrigger.OnHeld)) {
				UnityEngine.Debug.Log("well it's movin right alright");
			}
		}
	}
}
