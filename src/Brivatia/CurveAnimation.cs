/*
 * Evaluates an Inspector-set AnimationCurve at the given value in place of the base identity
 * mapping.
 */
using UnityEngine;

namespace brivatia
{
	//-----------------------------------------------------------------------------
	public class CurveAnimation : CurveBase
	{
		public AnimationCurve curve;

		override public float Evaluate(float anim)
		{
			return curve.Evaluate(anim);
		}
	}
}
