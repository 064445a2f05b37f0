using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Drives a multi tweener with the anim value
	/// </summary>
	public class AnimationDriverMultiTweener : AnimationDriverBase
	{
		public MultiTweener multiTweener;

		/// <summary>
		/// Falls back to the first MultiTweener found on this object or its children.
		/// </summary>
		protected override void DoValidate()
		{
			base.DoValidate();

			if (multiTweener == null)
			{
				multiTweener = GetComponentInChildren<MultiTweener>();
			}
		}

		protected override void UpdateVisuals(bool forced = false)
		{
			if (multiTweener)
			{
				multiTweener.anim = AnimationValue;
			}
		}
	}
}
