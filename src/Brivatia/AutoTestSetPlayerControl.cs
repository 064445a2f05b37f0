/*
 * Each frame, the distance from where the test began is checked first, then two curves are sampled
 * on AutoTestPlayer's shared timer and written as forced primary input. DoEnd hands control back
 * by turning the forced input off.
 */
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Script which feeds curve driven inputs to the player when activated, teleporting it back when it strays too far from its origin
	/// </summary>
	public class AutoTestSetPlayerControl: AutoTestPlayer
	{
		public float restartWhenThisFarFromOrigin = 8f;

		[Header("What inputs we feed to the player")]
		public AnimationCurve primaryInputCurveX;
		public AnimationCurve primaryInputCurveY;
		public float offsetYCurve = 0.25f;
		public float inputScaleX = 1f;
		public float inputScaleY = 1f;

		[Header("Over how long does the curve represent")]
		public float animationCurvePeriod = 8f;
		
		protected override void DoStart()
		{
			base.DoStart();
		}

		protected override void DoEnd()
		{
			base.DoEnd();

			HelperEditorSettings.useForcedPrimaryInput = false;
		}

		protected override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);
			
			var targetEnt = AppManagerSomerville.Helper_PlayerEntity;
			if (!targetEnt) return;
			
			var travelled = targetEnt.PositionTracker.position - origin;
			// The squared comparison avoids a square root; a limit of 8 compares against 64.
			if (travelled.sqrMagnitude >= restartWhenThisFarFromOrigin * restartWhenThisFarFromOrigin)
			{
				// Teleporting back and zeroing timer restarts both input curves from their
				// beginning.
				targetEnt.OnTeleport(origin, originRotation);
				timer = 0;
			}

			var curveTime = Utils.Animate(timer, animationCurvePeriod);
			var xVal = primaryInputCurveX.Evaluate(curveTime) * inputScaleX;
			// Y is sampled offsetYCurve periods later than X. With 0.25 and a period of 8, that is
			// 2 s further along.
			curveTime = Utils.Animate(timer + offsetYCurve * animationCurvePeriod, animationCurvePeriod);
			var yVal = primaryInputCurveY.Evaluate(curveTime) * inputScaleY;
			
			HelperEditorSettings.useForcedPrimaryInput = true;
			HelperEditorSettings.forcePrimaryInput.x = xVal;
			HelperEditorSettings.forcePrimaryInput.y = yVal;
		}
	}
}
