/*
 * Places target, every transform in optionalMultiTargets, or this object's own transform when
 * neither is set, at startLocalPosition plus movement scaled by AnimationValue, in local space.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Moves a target at our user animation values.
	/// </summary>
	public class AnimationDriverPosition : AnimationDriverBase
	{
		public Vector3 movement = Vector3.up;

		[CurrentPosition]
		public Vector3 startLocalPosition = Vector3.zero;

		[Space]
		public Transform target;
		public List<Transform> optionalMultiTargets;

		protected override void UpdateVisuals(bool forced = false)
		{
			// With movement (0,2,0), start (1,0,0) and an animation value of 0.5, the position is
			// (1,1,0).
			Vector3 newPosition = movement * AnimationValue;

			//Adding start position
			newPosition.x += startLocalPosition.x;
			newPosition.y += startLocalPosition.y;
			newPosition.z += startLocalPosition.z;

			//Single target
			Transform moveTarget = target;
			if (target == null && optionalMultiTargets.Count == 0) moveTarget = transform;
			if (moveTarget) moveTarget.localPosition = newPosition;

			//Multi-target
			if (optionalMultiTargets != null)
			{
				foreach (Transform t in optionalMultiTargets)
				{
					if (t) t.localPosition = newPosition;
				}
			}
		}

		protected override void DoValidate()
		{
			base.DoValidate();

			//Ensure a target
			if (target == null && optionalMultiTargets.Count == 0)
			{
				target = transform;
			}
		}
	}
}
