/*
 * Forwards every active effect call to the linked SimpleButton's Activate with that deltaTime; the
 * passive effect does nothing.
 */
using UnityEngine;

namespace brivatia {
	public class ChargeTargetSimpleButton : BlueChargeTarget
	{
		#region Variables & Properties

		[SerializeField] private SimpleButton button;

		#endregion

		#region Protected Methods
		protected override void TriggerPassiveEffect (float proximity, float deltaTime) 
		{
		}

		protected override void TriggerActiveEffect(float intensity, float deltaTime) 
		{
			button.Activate(deltaTime);
		}
		#endregion
	}
}
