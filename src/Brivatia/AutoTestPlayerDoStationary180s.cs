/*
 * Makes the player turn on the spot by forcing a single frame of sideways input every delay
 * seconds, alternating left and right. Input is cleared every frame, so between flips the forced
 * stick sits at zero. DoEnd releases it.
 */
using UnityEngine;

namespace brivatia
{
	public class AutoTestPlayerDoStationary180s : AutoTestPlayer
	{
		public float delay = 4f;
		public float controllerInput = 1f;

		private eDirection direction = eDirection.Right;
		
		protected override void DoStart()
		{
			base.DoStart();
			
			direction = eDirection.Right;
		}

		protected override void DoEnd()
		{
			base.DoEnd();

			HelperEditorSettings.useForcedPrimaryInput = false;
		}
		
		protected override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			var targetEnt = AppManagerSomerville.Helper_PlayerEntity;
			if (!targetEnt) return;
			
			// add some input
			HelperEditorSettings.useForcedPrimaryInput = true;
			HelperEditorSettings.forcePrimaryInput.y = 0f;
			HelperEditorSettings.forcePrimaryInput.x = 0f;

			// timer comes from AutoTestPlayer. With delay 4, the first flip happens at 4 s and
			// goes from Right to Left.
			if (timer >= delay)
			{
				timer = 0f;
				direction = direction == eDirection.Left ? eDirection.Right : eDirection.Left;
				HelperEditorSettings.forcePrimaryInput.x = direction == eDirection.Left ? -controllerInput : controllerInput;
			}
		}

		private enum eDirection
		{
			None,
			Left,
			Right
		}
	}
}
