/*
 * Poses target by interpolating position, rotation and scale between the two keyframes that
 * bracket the animation value, which is first clamped to 0..1. A value of exactly 0 copies the
 * first keyframe directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Lerps between keyframe data as defined in a list - bit like an anim clip
	/// </summary>
	public class AnimationDriverTransform : AnimationDriverBase
	{
		[System.Serializable]
		public struct Keyframe
		{
			public float time;
			public Vector3 localPosition;
			public Quaternion localRotation;
			public Vector3 localScale;

			public static bool operator ==(Keyframe a, Keyframe b)
			{
				return a.time == b.time && a.localPosition == b.localPosition && a.localRotation.eulerAngles == b.localRotation.eulerAngles &&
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

		protected override void UpdateVisuals(bool forced = false)
		{
			float clampedAnim = Mathf.Clamp01(AnimationValue);
			ApplyValue(clampedAnim);
		}

		/// <summary>
		/// Expects keyframes sorted by ascending time. The first keyframe whose time is at least t
		/// ends the search and is blended with the keyframe before it. If no keyframe reaches t,
		/// the target is left unchanged.
		/// </summary>
		void ApplyValue(float t)
		{
			if (t == 0)
			{
				target.localPosition = keyframes[0].localPosition;
				target.localRotation = keyframes[0].localRotation;
				target.localScale = keyframes[0].localScale;
				return;
			}

			int keyframesCount = keyframes.Count;
			for (int i = 0; i < keyframesCount; i++)
			{
				if (keyframes[i].time >= t)
				{
					// With keyframes at 0, 0.5 and 1 and t 0.75, i is 2 and t01 is (0.75 − 0.5) /
					// 0.5 = 0.5.
					float t01 = (t - keyframes[i - 1].time) / (keyframes[i].time - keyframes[i - 1].time);
					target.localPosition = Vector3.Lerp(keyframes[i - 1].localPosition, keyframes[i].localPosition, t01);
					target.localRotation = Quaternion.Lerp(keyframes[i - 1].localRotation, keyframes[i].localRotation, t01);
					target.localScale = Vector3.Lerp(keyframes[i - 1].localScale, keyframes[i].localScale, t01);
					return;
				}
			}
		}
	}
}
