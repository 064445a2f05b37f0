/*
 * Runs the player sideways at a fixed input until it has stayed nearly still for over a second,
 * then reverses. Speed is measured from the change in world position since the previous frame.
 * DoEnd releases the forced input.
 */
using UnityEngine;

namespace brivatia
{
	public class AutoTestPlayerRunBackAndForthIntoWalls : AutoTestPlayer
	{
		public float controllerInput = 1f;
		private eDirection direction = eDirection.Right;
		
		private float timeStationary = 0f;
		private Vector3 lastPosition;
		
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

			// don't do anything if frame-rate is being heavily abused
			if (elapsed == 0f) return;
			
			var targetEnt = AppManagerSomerville.Helper_PlayerEntity;
			if (!targetEnt) return;
			
			var camInverseRotation = Quaternion.Inverse(AppManagerSomerville.singleton.inGameCamera.transform.rotation);
			var relativeWorldTravelledAmount = camInverseRotation * (targetEnt.PositionTracker.position - origin);

			// add some input
			HelperEditorSettings.useForcedPrimaryInput = true;
			HelperEditorSettings.forcePrimaryInput.x = 0f;
			HelperEditorSettings.forcePrimaryInput.y = 0f;
			HelperEditorSettings.forcePrimaryInput.x = direction == eDirection.Left ? -controllerInput : controllerInput;
			
			// how fast are we going
			var speed = (lastPosition - targetEnt.WorldPosition).magnitude / elapsed;
			if (speed < 0.1f)
			{
				timeStationary += elapsed;
				// Stationary time resets whenever the player moves faster, so only an unbroken
				// second of stillness flips direction.
				if (timeStationary > 1f)
				{
					direction = direction == eDirection.Left ? eDirection.Right : eDirection.Left;
					timeStationary = 0;
				}
			}
			else
			{
				timeStationary = 0f;
			}

			lastPosition = targetEnt.WorldPosition;
		}

		private enum eDirection
		{
			None,
			Left,
			Right
		}
	}
}
