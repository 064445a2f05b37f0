/*
 * Sets one OffsetModifier's weight each frame from a GlobalDebug float. It is called by its master
 * controller, whose enable and disable tags decide whether it may be active. The value is scaled,
 * optionally negated and clamped, then eased toward the target at separate rates for rising,
 * falling and switching off.
 */
using RootMotion.FinalIK;
using System.Collections.Generic;
using UnityEngine;
namespace brivatia
{
	public class OffsetModifierController : MonoBehaviour
	{
		[Header("Source (from MainPlayer)")]
		public GlobalDebug.eVariable variable;
		public bool negateValue;

		[Header("Use these settings if you need to scale, flip or clamp the value before we send it to target")]
		public float scale = 1.0f;
		public bool clampAtZero = true;

		[Header("Which modifier")]
		public OffsetModifier offsetModifier;

		[Header("How fast weight increases")]
		public float valueLerpOnRate = 2.0f;
		[Header("How fast weight decreases")]
		public float valueLerpOffRate = 1.0f;
		[Header("How fast weight value turns off when disabled")]
		public float valueLerpDisableRate = 10.0f;

		[Header("Tags define when we are enabled/disabled")]
		public List<string> enableTags;
		public List<string> disableTags;

		public float currentValue;
		[Header("Owner")]
		public OffsetModifierMasterController owner;

		private void OnValidate()
		{
			if (!UnityUtils.CanValidateObjectNow(this.gameObject))
				return;

			if (this.offsetModifier == null)
				this.offsetModifier = this.GetComponent<OffsetModifier>();
		}

		public virtual void OnUpdate(OffsetModifierMasterController master, float elapsed)
		{
			bool active = false;
			float targetValue = 0.0f;

			if ((this.offsetModifier != null)
				&& !HelperEditorSettings.DebugDisableAllIK
				&& master.IsEnabled(this.enableTags, this.disableTags)
				&& (this.variable != GlobalDebug.eVariable.None))
			{
				float value;
				// A variable that GlobalDebug cannot read as a float leaves the controller
				// inactive, so its value eases toward zero.
				if (this.GetWeight(out value))
				{
					targetValue = value;
					active = true;
				}
			}

			if (this.currentValue != targetValue)
			{
				// When inactive, the target is zero and the disable rate applies (10 by default,
				// against 2 and 1). When active, rising and falling values use their own rates.
				float rate = this.valueLerpDisableRate;
				if (active)
				{
					rate = this.currentValue < targetValue ? this.valueLerpOnRate : this.valueLerpOffRate;
				}
				this.currentValue = Utils.ApproachPerFrame(this.currentValue, targetValue, elapsed * rate);
			}

			// The weight is only written when a modifier is assigned.
			if (this.offsetModifier != null)
				this.offsetModifier.weight = currentValue;
		}

		public float ConvertSourceToTargetValue(float value)
		{
			// The order is scale, then negate, then clamp: 0.4 with a scale of 2 and negate set
			// gives -0.8, which is clamped to 0; without negate it stays 0.8.
			value *= this.scale;

			if (this.negateValue)
				value = -value;

			if (this.clampAtZero && (value < 0.0f))
				value = 0.0f;

			return value;
		}

		public bool GetWeight(out float value)
		{
			if (GlobalDebug.Get().GetAsFloat(this.variable, out value))
			{
				value = this.ConvertSourceToTargetValue(value);
				return true;
			}
			return false;
		}
	}
}
