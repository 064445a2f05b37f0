/*
 * Animates target as offsets from the local pose snapshotted in OnAwake. Keyframe positions move
 * along the saved right, up and forward axes, keyframe Euler rotations are applied after the saved
 * rotation, and keyframe scales are added to the saved scale. UpdateVisuals clamps the animation
 * value to 0..1 and blends the two keyframes around it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Perform animation in local space DELTA that's applied to a snapshot taken at OnAwake
	/// </summary>
	public class AnimationDriverTransform_Local : AnimationDriverBase
	{
		[System.Serializable]
		public struct Keyframe
		{
			public float time;
			public Vector3 localPosition;
			public Vector3 localRotation;
			public Vector3 localScale;

			public static bool operator ==(Keyframe a, Keyframe b)
			{
				return a.time == b.time && a.localPosition == b.localPosition && a.localRotation == b.localRotation &&
				       a.localScale == b.localScale;
			}

			public static bool operator !=(Keyframe a, Keyframe b)
			{
				return !(a == b);
			}

			public override bool Equals(object obj)
			{
				if (obj is Keyframe)
					return this == (Keyframe)obj;
				return base.Equals(obj);
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		}

		[Space]
		public Transform target;
		public List<Keyframe> keyframes;

		/// <summary>
		/// Scales the blend factor inside a segment only, and a t of 0 ignores it. At 0.5, reaching
		/// a keyframe's time lands halfway between it and the one before. The pose then jumps to
		/// that keyframe as the next segment starts.
		/// </summary>
		[Range(0, 1.0f)]
		public float multiplierCurve = 1.0f;

		Vector3 savedPosition;
		Quaternion savedRotation;
		Vector3 savedScale;

		/// <summary>
		/// UpdateVisuals reads this snapshot, so target must be assigned before OnAwake, and the
		/// pose it has then becomes the rest pose.
		/// </summary>
		public override void OnAwake()
		{
			base.OnAwake();

			savedPosition = target.transform.localPosition;
			savedRotation = target.localRotation;
			savedScale = target.localScale;
		}

		protected override void UpdateVisuals(bool forced = false)
		{
			float clampedAnim = Mathf.Clamp01(AnimationValue);
			ApplyValue(clampedAnim);
		}


		void ApplyValue(float t)
		{
			//First Keyframe
			if (t == 0)
			{
				// Position offsets are along the target's saved right/up/forward axes, expressed
				// in parent space, so they do not change as the rotation is animated.
				target.localPosition = savedPosition +
				                       (savedRotation * Vector3.right) * keyframes[0].localPosition.x +
				                       (savedRotation * Vector3.up) * keyframes[0].localPosition.y +
				                       (savedRotation * Vector3.forward) * keyframes[0].localPosition.z;

				target.localRotation = savedRotation * Quaternion.Euler(keyframes[0].localRotation);
				// Scale is additive: a saved scale of (1,1,1) and a key of (0.5,0,0) give
				// (1.5,1,1).
				target.localScale = savedScale + keyframes[0].localScale;
				return;
			}

			int keyframesCount = keyframes.Count;
			for (int i = 0; i < keyframesCount; i++)
			{
				// Keyframes are expected in ascending time; if none reaches t, the target keeps
				// its current pose.
				if (keyframes[i].time >= t)
				{
					float t01 = (t - keyframes[i - 1].time) / (keyframes[i].time - keyframes[i - 1].time);
					target.localPosition = Vector3.Lerp(
						savedPosition + (savedRotation * Vector3.right) * keyframes[i - 1].localPosition.x + (savedRotation * Vector3.up) * keyframes[i - 1].localPosition.y +
						(savedRotation * Vector3.forward) * keyframes[i - 1].localPosition.z,
						savedPosition + (savedRotation * Vector3.right) * keyframes[i].localPosition.x + (savedRotation * Vector3.up) * keyframes[i].localPosition.y +
						(savedRotation * Vector3.forward) * keyframes[i].localPosition.z, t01 * multiplierCurve);


					target.localRotation = Quaternion.Lerp(savedRotation * Quaternion.Euler(keyframes[i - 1].localRotation),
						savedRotation * Quaternion.Euler(keyframes[i].localRotation), t01 * multiplierCurve);

					// n.b. We don't work in local space anymore
					target.localScale = Vector3.Lerp(savedScale + keyframes[i - 1].localScale, savedScale + keyframes[i].localScale, t01 * multiplierCurve);
					return;
				}
			}
		}
	}
}
