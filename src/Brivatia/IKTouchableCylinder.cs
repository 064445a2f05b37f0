using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// A touchable bar (a cylinder around the line from startOffset to endOffset), for example the
	/// edge of a ledge ahead: each enabled hand reaches for the point on the bar nearest its
	/// shoulder, at IK weight weight, while the character stands within the active range of the
	/// bar (measured on the ground plane).
	/// </summary>
	public class IKTouchableCylinder : IKTouchableBase
	{
		[Header("The bar: its two ends, relative to this object or in world space")]
		public bool usingLocalOffsets = true;
		public Vector3 startOffset = Vector3.zero;
		public Vector3 endOffset = Vector3.right;
		public float radius = 0.0f;

		[Header("Which hands may touch, and how strongly")]
		public bool leftEnabled = true;
		public bool rightEnabled = true;
		[Range(0.0f, 1.0f)]
		public float weight = 1.0f;

		[Header("How close (ground distance) the character must be")]
		public float activeRange = 1.0f;
		/// <summary>
		/// Replaces activeRange when above zero.
		/// </summary>
		[HideInInspector]
		public float overrideActiveRange = -1.0f;

		[Header("Also turn the hands to these world rotations")]
		public bool setRotationsToo = false;
		public Quaternion leftHandRotation = Quaternion.identity;
		public Quaternion rightHandRotation = Quaternion.identity;

		/// <summary>
		/// Shoulders estimated from the root when the skeleton has none: half their span to each
		/// side, and their height.
		/// </summary>
		private const float shoulderHalfWidth = 0.2f;
		private const float shoulderHeight = 1.4f;

		private bool hasLeftTarget;
		private bool hasRightTarget;
		private Vector3 leftTarget;
		private Vector3 rightTarget;

		public override bool GetIKTouchDetails(Vector3 position, Quaternion rotation, BipedSkeletonRuntimeInstance skeleton)
		{
			hasLeftTarget = false;
			hasRightTarget = false;

			if (!isActiveAndEnabled || weight <= 0.0f || (!leftEnabled && !rightEnabled))
			{
				return false;
			}

			Vector3 start = usingLocalOffsets ? transform.TransformPoint(startOffset) : startOffset;
			Vector3 end = usingLocalOffsets ? transform.TransformPoint(endOffset) : endOffset;

			float range = overrideActiveRange > 0.0f ? overrideActiveRange : activeRange;
			Vector3 toBar = ClosestPointOnBar(start, end, position) - position;
			toBar.y = 0.0f;
			if (toBar.sqrMagnitude > range * range)
			{
				return false;
			}

			if (leftEnabled)
			{
				Vector3 shoulder = ShoulderPosition(skeleton, BipedSkeletonDefinition.eBone.LeftShoulder, position, rotation, -shoulderHalfWidth);
				leftTarget = TouchPoint(start, end, shoulder);
				hasLeftTarget = true;
			}

			if (rightEnabled)
			{
				Vector3 shoulder = ShoulderPosition(skeleton, BipedSkeletonDefinition.eBone.RightShoulder, position, rotation, shoulderHalfWidth);
				rightTarget = TouchPoint(start, end, shoulder);
				hasRightTarget = true;
			}

			return true;
		}

		public override void SetIKTouch(BipedIKManager ikManager)
		{
			if (!ikManager)
			{
				return;
			}

			if (hasLeftTarget)
			{
				SetHand(ikManager, BipedIKLerp.eIKPart.LeftHand, leftTarget, leftHandRotation);
			}

			if (hasRightTarget)
			{
				SetHand(ikManager, BipedIKLerp.eIKPart.RightHand, rightTarget, rightHandRotation);
			}
		}

		private void SetHand(BipedIKManager ikManager, BipedIKLerp.eIKPart hand, Vector3 target, Quaternion handRotation)
		{
			if (setRotationsToo)
			{
				ikManager.SetPositionalRotationalIK(hand, weight, target, handRotation, gameObject);
			}
			else
			{
				ikManager.SetPositionalIK(hand, weight, target, gameObject);
			}
		}

		/// <summary>
		/// The point on the bar's surface nearest the shoulder.
		/// </summary>
		private Vector3 TouchPoint(Vector3 start, Vector3 end, Vector3 shoulder)
		{
			Vector3 onLine = ClosestPointOnBar(start, end, shoulder);
			Vector3 toShoulder = shoulder - onLine;
			if (radius > 0.0f && toShoulder.sqrMagnitude > radius * radius)
			{
				onLine += toShoulder.normalized * radius;
			}
			return onLine;
		}

		private static Vector3 ClosestPointOnBar(Vector3 start, Vector3 end, Vector3 point)
		{
			Vector3 line = end - start;
			float lengthSq = line.sqrMagnitude;
			if (lengthSq <= 0.0f)
			{
				return start;
			}
			float t = Mathf.Clamp01(Vector3.Dot(point - start, line) / lengthSq);
			return start + line * t;
		}

		/// <summary>
		/// The shoulder bone's position before IK, else an estimate from the root.
		/// </summary>
		private static Vector3 ShoulderPosition(BipedSkeletonRuntimeInstance skeleton, BipedSkeletonDefinition.eBone bone, Vector3 position, Quaternion rotation, float side)
		{
			Vector3 shoulder = position + rotation * new Vector3(side, shoulderHeight, 0.0f);
			if (skeleton && skeleton.GetBone(bone))
			{
				skeleton.GetBonePreIK(bone, ref shoulder);
			}
			return shoulder;
		}
	}
}
