/*
 * Turns incoming float signals into an animation value that subclasses show through UpdateVisuals.
 * OnReceive drops input while inactive or equal to the current target, reshapes it in Digital play
 * mode and hands it to SetAnimation. SetAnimation either snaps at once or leaves OnUpdate to step
 * currentValue toward targetValue over the turn-on or turn-off duration, optionally smoothed.
 * AnimationValue maps currentValue through the input range, the curve and the reverse flag, and
 * changes are passed on to an optional retransmitter.
 */
using UnityEngine;

namespace brivatia
{
	[ExecuteInEditMode]
	public class AnimationDriverBase : SceneCommunicatorReceiver
	{
		public enum eMode
		{
			Analogue,
			Digital,
		}

		public enum eStyle
		{
			Clamp,//input value gets mapped from 0 to 1 to handle the curve
			Modulate,//input value wraps around if higher than the input range max
		}

		[Header("How do we treat input")]
		public eMode mode;

		//this is really "latched"
		[ConditionalHide("mode", 1)]
		public bool stopIfInbetween;

		[Space]
		[Tooltip("Here we can modify the input range used to produce the output range")]
		public MinMax _inputRange = new MinMax(0.0f, 1.0f);

		[Header("Deprecating")]
		[HideInInspector]
		public eStyle style;

		public float startValue;

		[Tooltip("Should a curve define the animation?")]
		[Space]
		public bool useCurve;

		[ConditionalHide("useCurve")]
		public AnimationCurve animationCurve;

		[ConditionalHide("useCurve")]
		public bool differentCurveWhenTurningOff;
		[ConditionalHide("differentCurveWhenTurningOff")]
		public AnimationCurve turnOffCurve;


		[Header("Want it the other way around?")]
		public bool reverseAnimation;

		[Space]
		[Tooltip("Leave 0 if you want fully analogue")]
		public float turnOnDuration;
		[Tooltip("Leave 0 if you want fully analogue")]
		public float turnOffDuration;

		[Header("Damping")]
		public bool damped;
		[Tooltip("Approximately the time it will take to reach the target")]
		public float dampTime = 0.1f;

		[Header("If you want to transmit the anim value")]
		[AddButton(AddTo.Self)]
		public SceneCommunicatorTransmitter retransmitter;

		/// <summary>
		/// The curve branch returns early, so reverseAnimation only takes effect when useCurve is
		/// off. The turn-off curve is chosen whenever the last SetAnimation lowered the target.
		/// </summary>
		protected float AnimationValue
		{
			get
			{
				float value = currentValue;

				///Input style
				//Ensure correct value
				switch (style)
				{
					case eStyle.Clamp:
						if (_inputRange.min == _inputRange.max)
						{
							// A zero-width range gives all or nothing keyed on targetValue, not
							// currentValue: with min and max both 2, the value is 1 as soon as the
							// target is 2, even mid-transition.
							value = (targetValue == _inputRange.min) ? 1.0f : 0.0f;
						}
						else
						{
							value = Utils.RangeToRange(value, _inputRange.min, _inputRange.max, 0.0f, 1.0f);
						}
						break;
					case eStyle.Modulate:
						// Only max is used here: with max 1, a value of 2.5 becomes 0.5.
						value = value % _inputRange.max;
						break;
				}

				///Anim style
				//Use curve
				if (useCurve)
				{
					if (differentCurveWhenTurningOff && turningOff)
					{
						return turnOffCurve.Evaluate(value);
					}

					return animationCurve.Evaluate(value);
				}

				//No Curve
				if (reverseAnimation)
				{
					value = 1.0f - value;
				}

				return value;
			}
		}

		float currentValue;
		float targetValue;
		bool turningOff;
		float dampVelocity;

		public override bool OnReceive(float data)
		{
			if (!(isActiveAndEnabled))
			{
				return false;
			}

			if (targetValue == data)
			{
				return false;
			}

			//If we're in game
			if (Application.isPlaying)
			{
				///With Knowledge of mode
				if (mode == eMode.Digital)
				{
					// With range 0..1, -0.2 becomes 0 and 1.3 becomes 1. An input of 0.4 lies in
					// between, so it is replaced by currentValue under stopIfInbetween, which
					// halts any transition, or otherwise by the existing target so nothing moves.
					if (data <= _inputRange.min)
					{
						data = _inputRange.min;
					}
					else if (data >= _inputRange.max)
					{
						data = _inputRange.max;
					}
					else
					{
						data = stopIfInbetween ? currentValue : targetValue;
					}
				}
			}

			SetAnimation(data);

			return true;
		}

		/// <summary>
		/// Snaps only outside play mode or when the duration for the direction of travel is zero.
		/// With turnOnDuration 0 and turnOffDuration 2, raising the target snaps and lowering it is
		/// left to OnUpdate.
		/// </summary>
		public virtual void SetAnimation(float anim)
		{
			//Let's remember if we're turning off
			turningOff = targetValue > anim ? true : false;
			targetValue = anim;

			//If we're not playing, or there's not lerping, snap to end values
			if (Application.isPlaying == false || (IsLerping == false && currentValue != targetValue))
			{
				currentValue = targetValue;
				UpdateVisuals();

				//transmit
				if (retransmitter)
				{
					retransmitter.OnTransmit(currentValue);
				}
			}
		}

		protected bool IsLerping
		{
			get
			{
				if (currentValue >= targetValue)
				{
					return (turnOffDuration > 0.0f);
				}
				else
				{
					return (turnOnDuration > 0.0f);
				}
			}
		}

		public override void OnUpdate(float elapsed)
		{
			if (currentValue != targetValue)
			{
				// elapsed 0.02 with turnOnDuration 0.5 gives a rate of 0.04 for
				// Utils.ApproachPerFrame. The duration is chosen again by direction on each tick,
				// so reversing mid-transition switches speed at once.
				float rate = elapsed / ((currentValue < targetValue) ? turnOnDuration : turnOffDuration);
				float move = Utils.ApproachPerFrame(currentValue, targetValue, rate);

				//If we want to damp value instead
				if (damped)
				{
					// SmoothDamp chases the stepped value rather than targetValue, so damping adds
					// roughly dampTime of lag on top of the duration; dampVelocity carries between
					// ticks.
					currentValue = Mathf.SmoothDamp(currentValue, move, ref dampVelocity, dampTime, elapsed);
				}
				else
				{
					currentValue = move;
				}

				UpdateVisuals();

				//Feeding into transmit
				if (retransmitter)
				{
					retransmitter.OnTransmit(currentValue);
				}
			}
		}

		public override void OnAwake()
		{
			base.OnAwake();

			targetValue = currentValue = startValue;
		}

		protected virtual void UpdateVisuals(bool forced = false)
		{
			//Overload
		}

		public override void ForceValue(float value)
		{
			currentValue = targetValue = value;

			if (isActiveAndEnabled == false)
			{
				return;
			}

			UpdateVisuals(true);

			//transmit
			if (retransmitter)
			{
				retransmitter.ForceValue(currentValue);
			}
		}

		public float GetCurrentValue()
		{
			return currentValue;
		}
	}
}
