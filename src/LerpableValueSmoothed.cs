/*
 * Eases the value toward the target with Mathf.SmoothDamp, so the up and down rates act as
 * smoothing times in seconds rather than speeds.
 */
using UnityEngine;

public class LerpableValueSmoothed : LerpableValue
{
	float smoothDampVelocity;
	
	protected override void OnUpdate(float elapsed)
	{
		if (currentValue > TargetValue)
		{
			currentValue = Mathf.SmoothDamp(currentValue, TargetValue, ref smoothDampVelocity, changeDownRate);
		} else
		{
			currentValue = Mathf.SmoothDamp(currentValue, TargetValue, ref smoothDampVelocity, changeUpRate);
		}
	}
}
