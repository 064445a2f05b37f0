/*
 * Publishes per-foot grounded amounts as animator floats, read from authored curves at the looped
 * time of layer 0's current state. The biped style writes two parameters and the quadruped style
 * four; both are refreshed on enter and on every update, then zeroed on exit. A blend factor that
 * only rises during a transition scales the curves, so planting fades in instead of jumping.
 */
using UnityEngine;
/// <summary>
/// Drop onto an animation state to track foot grounding during locomotion
/// </summary>
public class FootPlantingAnimBehaviour : StateMachineBehaviour
{
	public enum eWalkStyle
	{
		Biped,
		Quadruped
	}

	public eWalkStyle walkStyle;
	
	//Left and Right foot Planted names for Bipedal behaviours
	[Header("Bipedal Walk")]
	public AnimationCurve leftFootPlantingCurve;
	public AnimationCurve rightFootPlantingCurve;

	public const string leftFootPlantParamName = "left_foot_grounded";
	public const string rightFootPlantParamName = "right_foot_grounded";

	//Left and Right foot Planted names for Quadruped behaviours
	[Header("Quadrupedal Walk")]
	public AnimationCurve frontLeftFootPlantingCurve;
	public AnimationCurve frontRightFootPlantingCurve;
	public AnimationCurve rearLeftFootPlantingCurve;
	public AnimationCurve rearRightFootPlantingCurve;

	public const string frontLeftFootPlantParamName = "front_left_foot_grounded";
	public const string frontRightFootPlantParamName = "front_right_foot_grounded";
	public const string rearLeftFootPlantParamName = "rear_left_foot_grounded";
	public const string rearRightFootPlantParamName = "rear_right_foot_grounded";

	/// <summary>
	/// Reset to 0 on entry; during a transition it tracks the highest transition progress seen, and
	/// outside one it is 1.
	/// </summary>
	private float blendInAmount;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		blendInAmount = 0f;
		SetFootPlantingParameters(animator);
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		SetFootPlantingParameters(animator);
	}

	/// <summary>
	/// A missing curve counts as a foot that is never grounded.
	/// </summary>
	private static float EvaluateAnimCurveIfExists(AnimationCurve animationCurve, float normalisedTime)
	{
		if (animationCurve != null) return animationCurve.Evaluate(normalisedTime);
		return 0f;
	}

	private void SetFootPlantingParameters(Animator animator)
	{
		// Always reads layer 0 and its current state, whatever layer this behaviour sits on.
		var isInTransition = animator.IsInTransition(0);

		// The blend in amount should make the foot planted amount ramp up during transitions,
		// otherwise the IK causes crazy spiking at frame 0 of a transition to another state.
		if (isInTransition)
		{
			blendInAmount = Mathf.Max(blendInAmount, animator.GetAnimatorTransitionInfo(0).normalizedTime);
		}
		else
		{
			blendInAmount = 1f;
		}

		var currentStateInfo = animator.GetCurrentAnimatorStateInfo(0);
		// Repeat keeps only the fraction of the loop, so a normalizedTime of 2.3 samples the
		// curves at 0.3.
		var currentStateNormalisedTime = Mathf.Repeat(currentStateInfo.normalizedTime, 1f);

		switch (walkStyle)
		{
			case eWalkStyle.Biped:
				var leftFootAmount = EvaluateAnimCurveIfExists(leftFootPlantingCurve, currentStateNormalisedTime);
				var rightFootAmount = EvaluateAnimCurveIfExists(rightFootPlantingCurve, currentStateNormalisedTime);
				
				// During a transition, taking the max with the value already in the animator means
				// a parameter only rises and never drops below its earlier value. Example: a curve
				// value of 1 at 40% of the transition gives 0.4, unless the parameter already
				// holds more.
				if (isInTransition)
				{
					animator.SetFloat(leftFootPlantParamName,
						      Mathf.Max(animator.GetFloat(leftFootPlantParamName), leftFootAmount * blendInAmount));
					
					animator.SetFloat(rightFootPlantParamName,
						Mathf.Max(animator.GetFloat(rightFootPlantParamName), rightFootAmount * blendInAmount));
				}
				else
				{
					animator.SetFloat(leftFootPlantParamName, leftFootAmount * blendInAmount);
					animator.SetFloat(rightFootPlantParamName, rightFootAmount * blendInAmount);
				}
				break;
			case eWalkStyle.Quadruped:
				
				var frontLeftFootAmount = EvaluateAnimCurveIfExists(frontLeftFootPlantingCurve, currentStateNormalisedTime) * blendInAmount;
				var frontRightFootAmount = EvaluateAnimCurveIfExists(frontRightFootPlantingCurve, currentStateNormalisedTime) * blendInAmount;
				var rearLeftFootAmount = EvaluateAnimCurveIfExists(rearLeftFootPlantingCurve, currentStateNormalisedTime) * blendInAmount;
				var rearRightFootAmount = EvaluateAnimCurveIfExists(rearRightFootPlantingCurve, currentStateNormalisedTime) * blendInAmount;

				// Uses the same max rule as the biped case, applied after the blend factor has
				// been multiplied in.
				if (isInTransition)
				{
					frontLeftFootAmount =
						Mathf.Max(animator.GetFloat(frontLeftFootPlantParamName),
							frontLeftFootAmount);
					frontRightFootAmount =
						Mathf.Max(animator.GetFloat(frontRightFootPlantParamName),
							frontRightFootAmount);
					rearLeftFootAmount =
						Mathf.Max(animator.GetFloat(rearLeftFootPlantParamName), rearLeftFootAmount);
					rearRightFootAmount =
						Mathf.Max(animator.GetFloat(rearRightFootPlantParamName), rearRightFootAmount);
				}

				animator.SetFloat(frontLeftFootPlantParamName, frontLeftFootAmount);
				animator.SetFloat(frontRightFootPlantParamName, frontRightFootAmount);
				animator.SetFloat(rearLeftFootPlantParamName, rearLeftFootAmount);
				animator.SetFloat(rearRightFootPlantParamName, rearRightFootAmount);
				break;
		}
		
	}

	/// <summary>
	/// Zeroing on exit leaves no stale grounded values once the state is left.
	/// </summary>
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		switch (walkStyle)
		{
			case eWalkStyle.Biped:
				animator.SetFloat(leftFootPlantParamName, 0f);
				animator.SetFloat(rightFootPlantParamName, 0f);
				break;
			case eWalkStyle.Quadruped:
				animator.SetFloat(frontLeftFootPlantParamName, 0f);
				animator.SetFloat(frontRightFootPlantParamName, 0f);
				animator.SetFloat(rearLeftFootPlantParamName, 0f);
				animator.SetFloat(rearRightFootPlantParamName, 0f);
				break;
		}
	}

}
