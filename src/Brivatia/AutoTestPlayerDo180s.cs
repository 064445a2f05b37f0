/*
 * Drives the player back and forth along the camera's right or forward axis by forcing controller
 * input. It turns round once the player passes travelRadius either side of a centre shifted by
 * centreOffset from origin, or when a wall blocks it. Each frame it recomputes the axis from the
 * current camera, draws the two turn points and writes the forced input. DoEnd releases the forced
 * input.
 */
using UnityEngine;

namespace brivatia
{
	public class AutoTestPlayerDo180s : AutoTestPlayer
	{
		[Range(0f, 40f)] public float travelRadius = 2f;
		[Range(-10f, 10f)] public float centreOffset = 0f;
		public float controllerInput = 1f;
		public eAxis axis;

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
			
			var axisDirection = axis == eAxis.X ? AppManagerSomerville.singleton.inGameCamera.transform.right : AppManagerSomerville.singleton.inGameCamera.transform.forward;
			// With radius 2 and offset 1, the turn points sit 1 unit behind and 3 units ahead of
			// origin along the axis.
			var startP = axisDirection * (-travelRadius + centreOffset);
			var endP = axisDirection * (travelRadius + centreOffset);
			
			
			// Debug draw points
			DebugManager.DrawArrow(origin + startP + new Vector3(0f, 2), origin + startP, Color.red, 0f);
			DebugManager.DrawArrow(origin + endP + new Vector3(0f, 2), origin + endP, Color.red, 0f);
			
			var camInverseRotation = Quaternion.Inverse(AppManagerSomerville.singleton.inGameCamera.transform.rotation);
			// Applying the inverse camera rotation expresses the player's offset from origin in
			// camera space, so x runs along camera right and z along camera forward.
			var relativeWorldTravelledAmount = camInverseRotation * (targetEnt.PositionTracker.position - origin);
			var travelled = axis == eAxis.X ? relativeWorldTravelledAmount.x : relativeWorldTravelledAmount.z;
			
			// Example: with offset 1, a travelled value of 3.5 becomes 2.5, which is past radius
			// 2, so the player turns Left.
			travelled -= centreOffset;
			if (travelled > travelRadius)
			{
				direction = eDirection.Left;
			}
			else if (travelled < -travelRadius)
			{
				direction = eDirection.Right;
			}
			
			// did we hit a wall?
			if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.characterIsBlockedByCollision2D > 0.1f)
			{
				direction = direction == eDirection.Left ? eDirection.Right : eDirection.Left;
			}
			
			// add some input
			HelperEditorSettings.useForcedPrimaryInput = true;
			// Both axes are zeroed first so only the chosen axis carries input. Axis X drives
			// input x, and axis Z drives input y.
			HelperEditorSettings.forcePrimaryInput.x = 0f;
			HelperEditorSettings.forcePrimaryInput.y = 0f;
			
			if (axis == eAxis.X)
			{
				HelperEditorSettings.forcePrimaryInput.x = direction == eDirection.Left ? -controllerInput : controllerInput;
			}
			else
			{
				HelperEditorSettings.forcePrimaryInput.y = direction == eDirection.Left ? -controllerInput : controllerInput;
			}
		}

		private enum eDirection
		{
			None,
			Left,
			Right
		}

		public enum eAxis
		{
			X, 
			Z
		}
	}
}
