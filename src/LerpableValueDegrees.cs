/*
 * Treats the value as an angle in degrees and steps it the shortest way round; for example, from
 * 350 toward 10 it rises past 360, then snaps to 10 once the gap fits within one step.
 */
using UnityEngine;

public class LerpableValueDegrees : LerpableValue
{
	protected override void OnUpdate(float elapsed)
	{
		var angle = Mathf.DeltaAngle(currentValue, TargetValue);
		var diff = elapsed * (angle < 0 ? -changeDownRate : changeUpRate);
		if (Mathf.Abs(angle) <= Mathf.Abs(diff))
		{
			currentValue = TargetValue;
		}
		else
		{
			currentValue += diff;
		}
	}
}
