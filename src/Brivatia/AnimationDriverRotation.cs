/*
 * Sets the local rotation of target, each transform in optionalMultiTargets, or its own transform
 * when neither is set. The angle around rotationAxis is taken from rotationRange by the animation
 * value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class AnimationDriverRotation : AnimationDriverBase
	{
		public Vector2 rotationRange = new Vector2(0, 360);
		public Vector3 rotationAxis = Vector3.up;

		[Space]
		public Transform target;
		public List<Transform> optionalMultiTargets;

		protected override void UpdateVisuals(bool forced = false)
		{
			// Utils.RangeToRange maps AnimationValue from 0..1 onto rotationRange.x..y in degrees
			// before AngleAxis builds the rotation.
			Quaternion myRotation = Quaternion.AngleAxis(Utils.RangeToRange(AnimationValue, 0.0f, 1.0f, rotationRange.x, rotationRange.y),
				rotationAxis);

			//Single target
			Transform rotationTarget = target;
			if (target == null && optionalMultiTargets.Count == 0) rotationTarget = transform;
			if (rotationTarget) rotationTarget.localRotation = myRotation;

			//Multi-target
			if (optionalMultiTargets != null)
			{
				foreach (Transform t in optionalMultiTargets)
				{
					if (t) t.localRotation = myRotation;
				}
			}
		}
	}
}
