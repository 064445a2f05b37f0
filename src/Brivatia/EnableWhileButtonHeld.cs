/*
 * Every frame enables the given component while the chosen control is held and disables it again
 * as soon as the control is released.
 */
using UnityEngine;

namespace brivatia {
	public class EnableWhileButtonHeld : MonoBehaviour {
		[SerializeField] private InputControllerSomerville.eControlType button;
		[SerializeField] private MonoBehaviour toEnable;

		private void Update() {
			toEnable.enabled = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(this.button, InputControllerSomerville.eTrigger.OnHeld);
		}
	}
}
