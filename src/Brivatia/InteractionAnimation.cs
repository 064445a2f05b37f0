/*
 * Drives a character's Animator, a prop Animator and any extra prop Animators from the progress of
 * an interaction found in this object's parents, either a CharacterItemInteraction01, a
 * CharacterItemInteractionCrankWheel, or both. On each update the raw progress is mapped into a
 * pose range, smoothed and written as a float parameter, and the interaction's state decides when
 * the interaction layer is entered or left. Entering plays the named state and a coroutine blends
 * the layer weight up. Leaving fires an exit or success trigger and blends the weight down. While
 * reaching or using, IK limb targets come from the interaction's pose, and stick input shifts the
 * hips or elbows in camera space. LateUpdate can turn a separate object by the frame-to-frame
 * change of the client's attach bone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Holds no Animator of its own until a client appears; the character Animator and IK manager
	/// are taken from the client's children.
	/// </summary>
	public class InteractionAnimation : RegisteredObject
	{
		/// <summary>
		/// Member names double as Animator state names: the main state uses the name as is, and
		/// "Into" and "Out" are appended for the entry and exit states.
		/// </summary>
		public enum eAnimationInteractionState
		{
			None,
			LeverPullDown,
			DoorLiftUp,
			CrankWheelRight,
			LeverFloorPull,
			GeneratorPull,
			CarBootLiftUp,
			GateLatch,
			SlideDoor,
			PowerTransfer,
			HayBale,
			FrontDoor,
			DogHouse,
			UpturnedVanSlideDoor,
			BasementDoor,
			FridgeDoor,
			DrawerHigh,
			DrawerLow,
			ShelfLift,
			ElevatorDoorLift,
			BookcaseTip,
			PushDebris,
			WindowLift,
			Hug,
			ChildHandhold,
			RatchetRelease,
			SwipeBox,
			PushPallet,
			BridgeLift,
			LifeRingPull,
			OverturnedCar,
			PullDebris,
			LandingGear,
			BusJack_Pull,
			PlankTip,
			KidConduit,
			PullBag,
			BookcaseLift,
			LatchPull,
			BusJack_PullFail,
			SewerGate,
			PetBento
		}
		public enum eAnimationVariation
		{
			Normal,
			Heavy,
			Light
		}

		/// <summary>
		/// BlendPeriod is the blend length in seconds, and the curve is sampled at normalized time
		/// 0..1, with the result clamped to 0..1 as the layer weight; with a period of 0.2, the
		/// sample after 0.1 s is taken at 0.5.
		/// </summary>
		[System.Serializable]
		public class BlendData
		{
			public float BlendPeriod = 0.2f;
			public AnimationCurve AnimCurve = new AnimationCurve();
		}
		/// <summary>
		/// When it has at least one key, it remaps the pose-range position inside GetAnimFrame
		/// before smoothing; an empty curve leaves the position unchanged.
		/// </summary>
		public AnimationCurve animCurve;
		/// <summary>
		/// Records which blend was last started, so that enter and exit blends are triggered only
		/// once and are not restarted on every update.
		/// </summary>
		private enum eState{None, EnterTriggered, ExitTriggered, Active}
		protected Animator animator;
		public Animator propAnimator;
		public List<Animator> extraPropAnimators;
		protected AnimatorOverrideController animatorOverrideController;
		protected EntityComponentIKManagerBiped entityComponentIKManager;
		protected AnimIKManager animIkManager;
		private CharacterItemInteraction01 interaction;
		private CharacterItemInteractionCrankWheel interactionCrankWheel;
		private EntityBase currentClient = null;
		/// <summary>
		/// frame is the latest raw progress and previousFrame is the value from the update before,
		/// which is used to find the direction. smoothedFrame and currentVelocity are SmoothDamp
		/// state shared by every GetAnimFrame call, so each call advances the damping.
		/// </summary>
		private float frame, currentVelocity, smoothedFrame, previousFrame, smoothedDirection;
		[Header("Interaction Animation")]
		public eAnimationInteractionState animState;

		/// <summary>
		/// Smoothing time handed to Mathf.SmoothDamp; the small default makes the parameter follow
		/// the progress almost at once.
		/// </summary>
		public float smoothDampTime = 0.005f;
		public GameObject animationDrivesThisGameObject;
		private Vector3 previousLocalPosition;
		private Quaternion previousLocalRotation;

		/// <summary>
		/// Raw progress 0..1 is mapped linearly onto [startPose, endPose] of the clip; with 0.2 and
		/// 0.8, an input of 0.5 gives 0.2 + 0.6 * 0.5 = 0.5.
		/// </summary>
		[Range(0, 0.99f)]
		public float startPose;
		[Range(0, 0.99f)]
		public float endPose = 0.99f;

		/// <summary>
		/// The layer is looked up by this name on the client's Animator, and BlendLayer sets its
		/// weight through the same name.
		/// </summary>
		public string interactionLayerName = "interaction";
		public string animFrameParameter = "layer_interaction_progress";

		public float intoAnimSpeedMultplier = 1f;
		/// <summary>
		/// A negative value turns this off. Otherwise, once progress reaches it, the exit blend
		/// starts and fires "trigger_interaction_success" instead of the exit trigger.
		/// </summary>
		public float useSuccessAtValue = -1f;
		public float outofAnimSpeedMultplier = 1f;
		public string multiplierParameterName = "interaction_speed";

		/// <summary>
		/// A value of -1 means the layer is not resolved yet; it is looked up later in Idle,
		/// UsingItem and LateUpdate once an Animator exists.
		/// </summary>
		private int layerIndex = -1;

		[Header("Interaction Layer Blend On/Off Curves")]
		public BlendData BlendOnCurve;
		public BlendData BlendOffCurve;
		[Header("Into/Outof Anims")]
		public bool useIntoAnim;
		public bool useOutOfAnim;
		/// <summary>
		/// If progress at exit is at or above enableDelayAfterInteractionTime, the blend-down waits
		/// outBlendDelay seconds first; with a threshold of 0.9, progress 0.95 and a delay of 0.5,
		/// the weight holds for 0.5 s.
		/// </summary>
		public float outBlendDelay;
		public float enableDelayAfterInteractionTime;
		/// <summary>
		/// When set, and the current or next state on the layer has the tag "reverseProgress", the
		/// character's parameter is written as 1 minus the smoothed value.
		/// </summary>
		public bool reverseInteractionProgressParameter;

		[Header("Input stick joint movement (screen space)")]
		public JointOffset[] JointOffsetList;

		/// <summary>
		/// When set, hand IK weights are read from Animator float parameters where they exist,
		/// instead of coming from the layer weight.
		/// </summary>
		public bool useAnimIKWeights;

		public enum eOffsetJoint
		{
			Hips,
			LeftElbow,
			RightElbow
		}

		/// <summary>
		/// Negative stick values scale offsetMin and positive ones scale offsetMax; primaryX -0.5
		/// with offsetMin.x -0.1 gives -0.05. intentSmoothed and velocity are the SmoothDamp state
		/// for each entry.
		/// </summary>
		[Serializable]
		public class JointOffset
		{
			public eOffsetJoint joint;

			[HideInInspector]
			public Vector3 intentSmoothed;
			public float inputDampTime = 0.1f;
			public Vector3 offsetMin = new Vector2(-0.1f, -0.1f);
			public Vector3 offsetMax = new Vector2(0.1f, 0.1f);
			[HideInInspector]
			public Vector3 velocity = new Vector3(0f, 0f, 0f); 
		}

		private string animStateName;
		/// <summary>
		/// Normalized progress of the running blend, from 0 to 1. A blend that interrupts another
		/// starts at BlendPeriod * (1 - journeyTime), so a 30% finished blend with a period of 0.2
		/// hands over at a journey of 0.14.
		/// </summary>
		private float journeyTime;
		/// <summary>
		/// The weight last written by BlendLayer; SetIKTargets uses it so that arm IK fades in and
		/// out together with the layer.
		/// </summary>
		private float currentLayerWeight;
		/// <summary>
		/// The BlendLayer coroutine that is running, if any; TriggerInteractionBlend stops it
		/// before it starts a new one.
		/// </summary>
		private Coroutine activeCoroutine;
		private Coroutine animFrameCoroutine;

		[Header("IK")]
		public bool enableLimbPoseIK = true;
		public bool overrideIKPoseCurves = true;
		public bool enableRotationIK = true;

		/// <summary>
		/// Copied from the interaction on each update, and used to choose the branch of the state
		/// switch.
		/// </summary>
		private CharacterItemInteraction01.eState interactionState, lastInteractionState;
		private CharacterItemInteractionCrankWheel.eState interactionCrankWheelState, lastInteractionCrankWheelState;

		private eState animTriggerState, lastAnimTriggerState;
		private float stateTimer;
		private Quaternion startRotation;
		/// <summary>
		/// Copied from the interaction while it is in use and cleared otherwise. It gates IK
		/// targets when useAnimIKWeights is off, and it gates the crank wheel's enter blend.
		/// </summary>
		private bool isIKActive = true;
		
		/// <summary>
		/// animStateName is set only when one of the interactions exists and animState is not None;
		/// while it stays null, both update methods skip their state switch.
		/// </summary>
		public override void OnAwake()
		{
			stateTimer = 0;

			interaction = GetComponentInParent<CharacterItemInteraction01>();
			interactionCrankWheel = GetComponentInParent<CharacterItemInteractionCrankWheel>();


			if (interaction != null || interactionCrankWheel != null)
			{
				if (animState != eAnimationInteractionState.None)
					animStateName = Enum.GetName(typeof(eAnimationInteractionState), animState);
				else
					Debug.LogWarning("No animation state set in Interaction Animation Component");
			}
		}

		/// <summary>
		/// Stays true until LateUpdate records the reference rotations, on the first frame the main
		/// state plays at full weight.
		/// </summary>
		private bool resetAttachTransform = true;
		private Quaternion rotationOffset = Quaternion.identity;
		/// <summary>
		/// Returns early when elapsed is zero, so progress, blends and joint offsets all hold still
		/// while time is stopped.
		/// </summary>
		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			if (elapsed == 0) return;

			if (interaction != null)
			{
				Interaction01Update(elapsed);
			}

			if (interactionCrankWheel != null)
			{
				InteractionCrankWheelUpdate(elapsed);
			}

			//JointOffsets
			if (animIkManager != null && animator != null)
			{
				// Stick offsets apply only while a player uses the interaction. Afterwards each
				// entry decays toward zero and is skipped once it reaches zero exactly, leaving
				// the last offset it wrote.
				for (int i = 0; i < JointOffsetList.Length; i++)
				{
					var data = JointOffsetList[i];
					var intent = Vector3.zero;
					if ((interaction != null && interaction.IsInUseByPlayer) || (interactionCrankWheel != null && interactionCrankWheel.IsInUseByPlayer))
					{
						// Input sample 0 is read from the player-driven character helper; primaryX
						// and primaryY are the stick axes.
						var historicInput = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.GetHistoricInput(0);

						var camLocalRotation = AppManagerSomerville.singleton.inGameCamera.transform.rotation;
						var horizontalOffset = historicInput.primaryX < 0 ? data.offsetMin.x * Mathf.Abs(historicInput.primaryX) : data.offsetMax.x * Mathf.Abs(historicInput.primaryX);
						var verticalOffset = historicInput.primaryY < 0 ? data.offsetMin.y * Mathf.Abs(historicInput.primaryY) : data.offsetMax.y * Mathf.Abs(historicInput.primaryY);
					
						intent = new Vector3(horizontalOffset, verticalOffset,0);
					}
					else if (data.intentSmoothed != Vector3.zero)
					{
						intent = Vector3.zero;
						data.intentSmoothed = Vector3.SmoothDamp(data.intentSmoothed, Vector3.zero, ref data.velocity, data.inputDampTime);
					}
					else
						continue;

					data.intentSmoothed = Vector3.SmoothDamp(data.intentSmoothed, intent, ref data.velocity, data.inputDampTime);

					// TransformDirection turns the camera-local intent into world space, so
					// pushing the stick right moves the joint right as seen on screen.
					var offset = AppManagerSomerville.singleton.inGameCamera.transform.TransformDirection(data.intentSmoothed);
					
					// The hips take the offset directly as a global offset, while each elbow takes
					// it as a goal offset on that arm's limb chain.
					switch (data.joint)
					{
						case eOffsetJoint.Hips:
							animIkManager.HipsGlobalOffset = offset;
							break;
						case eOffsetJoint.LeftElbow:
							animIkManager.SetLimbGoalOffset(LimbChain.LeftArm, offset);
							break;
						case eOffsetJoint.RightElbow:
							animIkManager.SetLimbGoalOffset(LimbChain.RightArm,  offset);
							break;
						default:
							continue;
					}

				}
			}
		}

		/// <summary>
		/// Callers treat a negative result as no such layer on the given Animator.
		/// </summary>
		public int GetLayerIndex(Animator animator)
		{
			return SomervilleUtils.AnimatorGetLayerIndex(animator, interactionLayerName);
		}

		public string GetAnimName()
		{
			return Enum.GetName(typeof(eAnimationInteractionState), animState);
		}

		/// <summary>
		/// Entries that are destroyed or null, and Animators without the parameter, are skipped, so
		/// the list may mix props that differ in setup.
		/// </summary>
		private void UpdateExtraPropAnimatorsSetTriggers(string triggerName)
		{
			if (extraPropAnimators != null)
			{
				for (int i = 0; i < extraPropAnimators.Count; i++)
				{
					Animator extraAnimator = extraPropAnimators[i];
					if (extraAnimator)
					{
						if (SomervilleUtils.AnimatorHasParameter(extraAnimator, triggerName))
						{
							SomervilleUtils.AnimatorSetTrigger(extraAnimator, triggerName, false);
						}
					}
				}
			}
		}

		private void UpdateExtraPropAnimatorsResetTriggers(string triggerName)
		{
			if (extraPropAnimators != null)
			{
				for (int i = 0; i < extraPropAnimators.Count; i++)
				{
					Animator extraAnimator = extraPropAnimators[i];
					if (extraAnimator)
					{
						if (SomervilleUtils.AnimatorHasParameter(extraAnimator, triggerName))
						{
							SomervilleUtils.AnimatorResetTrigger(extraAnimator, triggerName, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the raw frame, not the mapped and smoothed value, to each extra Animator that has
		/// the progress parameter.
		/// </summary>
		private void UpdateExtraPropAnimatorsProgress()
		{
			if (extraPropAnimators != null)
			{
				for (int i = 0; i < extraPropAnimators.Count; i++)
				{
					Animator extraAnimator = extraPropAnimators[i];
					if (extraAnimator)
					{
						if (SomervilleUtils.AnimatorHasParameter(extraAnimator, animFrameParameter))
						{
							extraAnimator.SetFloat(animFrameParameter, frame);
						}
					}
				}
			}
		}

		/// <summary>
		/// A target of 1 enters the interaction and a target of 0 leaves it. Entering clears exit
		/// and success triggers that are still pending from an earlier exit, re-fires the enter
		/// trigger on the props, and starts the Into or main state. Leaving with useOutOfAnim fires
		/// the exit or success trigger, sets the out speed, pushes the current progress and starts
		/// a possibly delayed blend. Either way the weight blend runs in a fresh BlendLayer
		/// coroutine.
		/// </summary>
		private void TriggerInteractionBlend(float elapsed, BlendData blendData, float target = 0f)
		{
			var layerIndex = SomervilleUtils.AnimatorGetLayerIndex(animator, interactionLayerName);

			if (target > 0)
			{
				SomervilleUtils.AnimatorResetTrigger(animator, "trigger_interaction_exit", false);
				if (propAnimator)
				{
					if (SomervilleUtils.AnimatorHasParameter(propAnimator, "trigger_interaction_exit"))
					{
						SomervilleUtils.AnimatorResetTrigger(propAnimator, "trigger_interaction_exit", false);
					}

					if (SomervilleUtils.AnimatorHasParameter(propAnimator, "trigger_interaction_enter"))
					{
						SomervilleUtils.AnimatorResetTrigger(propAnimator, "trigger_interaction_enter", false);
						// Resetting and then setting leaves a single fresh enter trigger, whatever
						// was pending before.
						SomervilleUtils.AnimatorSetTrigger(propAnimator, "trigger_interaction_enter", false);
					}
				}

				SomervilleUtils.AnimatorResetTrigger(animator, "trigger_interaction_success", false);
				if (propAnimator)
				{
					if (SomervilleUtils.AnimatorHasParameter(propAnimator, "trigger_interaction_success"))
					{
						SomervilleUtils.AnimatorResetTrigger(propAnimator, "trigger_interaction_success", false);
					}
				}

				UpdateExtraPropAnimatorsResetTriggers("trigger_interaction_exit");
				UpdateExtraPropAnimatorsResetTriggers("trigger_interaction_enter");
				UpdateExtraPropAnimatorsSetTriggers("trigger_interaction_enter");
			}

			if (useIntoAnim)
			{
				if (layerIndex > -1)
				{
					// Does nothing if the Into state is already playing, so entering again does
					// not rewind it.
					if (!animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(animStateName + "Into"))
					{
						if (target == 1)
						{
							animator.SetFloat(multiplierParameterName, intoAnimSpeedMultplier);

							// Only the base layer cross-fades. On other layers the state starts at
							// once, and BlendLayer fades the layer weight instead.
							if (layerIndex == 0)
							{
								animator.CrossFadeInFixedTime(animStateName + "Into", blendData.BlendPeriod, layerIndex);
							}
							else
							{
								animator.Play(animStateName + "Into", layerIndex);
							}
						}
					}
				}
			}
			else
			{
				if (!animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(animStateName))
				{
					if (layerIndex > -1)
					{
						if (target == 1)
						{
							animator.Play(animStateName, layerIndex);
						}
					}
				}
			}

			// Set when a blend was still running, so that the new BlendLayer continues from the
			// matching point instead of from the start.
			var interrupting = false;
			if (activeCoroutine != null)
			{
				interrupting = true;
				StopCoroutine(activeCoroutine);
				activeCoroutine = null;
			}
			if (useOutOfAnim)
			{
				if (target == 0)
				{
					if (layerIndex > -1)
					{
						var triggerName = "trigger_interaction_exit";

						if (useSuccessAtValue > -1)
						{
							// With useSuccessAtValue 0.8, progress of 0.85 at exit fires the
							// success trigger, and 0.7 fires the exit trigger.
							if (frame >= useSuccessAtValue)
							{
								triggerName = "trigger_interaction_success";
							}

						}

						animator.SetFloat(multiplierParameterName, outofAnimSpeedMultplier);
						
						SomervilleUtils.AnimatorSetTrigger(animator, triggerName, false);
						
						if (propAnimator)
						{
							if (SomervilleUtils.AnimatorHasParameter(propAnimator, triggerName))
							{
								SomervilleUtils.AnimatorSetTrigger(propAnimator, triggerName, false);
							}
						}

						UpdateExtraPropAnimatorsSetTriggers(triggerName);

						// Pushes the progress once more so the out state starts from the pose the
						// character is in.
						animator.SetFloat(animFrameParameter,  GetAnimFrame(frame, reverseInteractionProgressParameter));

						var delayTime = frame >= enableDelayAfterInteractionTime ? outBlendDelay : 0f;
						// Returns here so that only the delayed blend is started and the plain
						// blend below is not.
						activeCoroutine = StartCoroutine(BlendLayer(elapsed, blendData, interrupting, target, delayTime));
						return;
					}
				}
			}

			activeCoroutine = StartCoroutine(BlendLayer(elapsed, blendData, interrupting, target));
		}

		/// <summary>
		/// For about one BlendPeriod it rewrites the given frame to the character and every prop
		/// each frame, advancing by the fixed elapsed it was given and not by Time.deltaTime.
		/// </summary>
		private IEnumerator BlendAnimFrame(float elapsed, BlendData blendData, float frame)
		{
			var journey = 0f;
			while (journey <= blendData.BlendPeriod)
			{
				journey += elapsed;
				var journeyNormalized = Mathf.Clamp01(journey / blendData.BlendPeriod);

				blendData.AnimCurve.Evaluate(journeyNormalized);

				animator.SetFloat(animFrameParameter, frame);
				if (propAnimator)
				{
					if (SomervilleUtils.AnimatorHasParameter(propAnimator, animFrameParameter))
					{
						propAnimator.SetFloat(animFrameParameter, frame);
					}
				}

				UpdateExtraPropAnimatorsSetTriggers("animTriggerName");
				UpdateExtraPropAnimatorsProgress();

				yield return null;
			}
		}

		/// <summary>
		/// The weight comes only from the curve: the off curve must fall from 1 to 0 and the on
		/// curve must rise, and target is written once the loop ends. With a period of 0.2 and
		/// steps of 0.05 s, samples fall at about 0, 0.25, 0.5, 0.75 and 1.
		/// </summary>
		private IEnumerator BlendLayer(float elapsed, BlendData blendData, bool IsInterrupting, float target, float delayTime = 0f)
		{
			var journey = 0f;
			var delayTimer = 0f;

			if (IsInterrupting)
			{
				journey = blendData.BlendPeriod * (1f - journeyTime);
			}
			else
			{
				journeyTime = 0;
			}

			// The delay counts real frame time and leaves the layer weight untouched while it
			// waits.
			while (delayTimer < delayTime)
			{
				delayTimer += Time.deltaTime;
				yield return null;
			}

			while (journey <= blendData.BlendPeriod)
			{
				journeyTime = journey;
				var journeyNormalized = Mathf.Clamp01(journey / blendData.BlendPeriod);
				journeyTime = journeyNormalized;
				var weight = Mathf.Clamp01(blendData.AnimCurve.Evaluate(journeyNormalized));
				journey += Time.deltaTime;
				currentLayerWeight = weight;
				SomervilleUtils.AnimatorSetLayerWeight(animator, interactionLayerName, weight);
				yield return null;
			}

			// Writes the exact target so the weight does not rest on the last curve sample, and
			// sets journeyTime to 1 so a later interrupt starts at a journey of 0.
			currentLayerWeight = target;
			journeyTime = 1f;
			SomervilleUtils.AnimatorSetLayerWeight(animator, interactionLayerName, target);
			StopCoroutine(activeCoroutine);
			// StopAllCoroutines ends every coroutine this component started, not only the blend.
			StopAllCoroutines();
			activeCoroutine = null;
		}

		/// <summary>
		/// Maps, remaps, smooths and clamps the progress. With startPose 0 and endPose 0.99, input
		/// 0.5 maps to 0.495, is remapped by animCurve if it has keys, is damped toward that, and
		/// is then clamped to 0..0.999. A NaN input is logged and replaced by 0.
		/// </summary>
		private float GetAnimFrame(float input, bool reverse = false)
		{
			var animClipNormalizedRange = endPose - startPose;

			if (float.IsNaN(input))
			{
				Debug.LogError($"InteractionAnimation GetAnimFrame {name} using NAN");
				input = 0;
			}

			var framePosition = startPose + (animClipNormalizedRange * input);

			if (animCurve.length > 0)
				framePosition = animCurve.Evaluate(framePosition);

			smoothedFrame = Mathf.SmoothDamp(smoothedFrame, framePosition, ref currentVelocity, smoothDampTime);

			// The reverse check runs only after the layer index has been resolved.
			if (layerIndex > -1 & reverse == true)
			{
				if (animator.GetNextAnimatorStateInfo(layerIndex).IsTag(
					    "reverseProgress") || animator.GetCurrentAnimatorStateInfo(layerIndex).IsTag("reverseProgress"))
				{
					return Mathf.Clamp(1f - smoothedFrame, 0, 0.999f);
				}
			}
			return Mathf.Clamp(smoothedFrame, 0f, 0.999f);
		}

		/// <summary>
		/// Legs always get full weight and arms get the given weight. Each target is applied when
		/// it is active and enabled, or when IsPrefab reports true for this object.
		/// </summary>
		private void SetIKTargets(IKPoseBase pose, float weight, bool reverseCurve = false)
		{
			if (animIkManager == null || enableLimbPoseIK == false || pose == null)
				return;
			
			animIkManager.SetLimbWeight(LimbChain.RightLeg,1f, true);
			animIkManager.SetLimbWeight(LimbChain.LeftLeg,1f, true);
			animIkManager.SetLimbWeight(LimbChain.LeftArm,weight, true);
			animIkManager.SetLimbWeight(LimbChain.RightArm,weight, true);

			var IKPoseTargets = pose.IKPoseTargets();
			for (var i = 0; i < IKPoseTargets.Length; i++)
			{
				var ikPoseTarget = IKPoseTargets[i];
				if (ikPoseTarget == null)
					continue;
				if (ExtensionsUtility.IsPrefab(gameObject) || ikPoseTarget.isActiveAndEnabled == true)
				{
					var tWeight = 0f;
					// In this branch only the left and right hand targets can read the "AD_IK_..."
					// parameters, other parts fall back to the curve or the weight, and isIKActive
					// is not checked.
					if (useAnimIKWeights == true)
					{
						var paramWeight = ikPoseTarget.part == BipedIKLerp.eIKPart.LeftHand
							? "AD_IK_Left_Hand_Weight"
							: "";
						paramWeight = ikPoseTarget.part == BipedIKLerp.eIKPart.RightHand
							? "AD_IK_Right_Hand_Weight"
							: paramWeight;

						float paramWeightValue;
						if (paramWeight != "" && SomervilleUtils.AnimatorGetFloat(animator, paramWeight, out paramWeightValue) == true)
						{
							tWeight = paramWeightValue;
						}
						else
						{
							// With the target's curve on and overrideIKPoseCurves off, weight 0.5
							// with a curve value of 0.8 and targetWeight 0.5 gives 0.4; otherwise
							// the weight passes through unchanged.
							tWeight = ikPoseTarget.useAnimtionCurve && !overrideIKPoseCurves
								? ikPoseTarget.animationCurve.Evaluate(weight) * ikPoseTarget.targetWeight
								: weight;
						}

						// Rotation weight follows the position weight unless enableRotationIK is
						// off, in which case only the position is pulled.
						var rWeight = enableRotationIK ? tWeight : 0f;
						animIkManager.SetBipedLimbTarget(ikPoseTarget.part, ikPoseTarget.gameObject.transform, tWeight, rWeight, null);
					}
					else
					{
						tWeight = ikPoseTarget.useAnimtionCurve && !overrideIKPoseCurves
							? ikPoseTarget.animationCurve.Evaluate(weight) * ikPoseTarget.targetWeight
							: weight;

						if (isIKActive == true)
						{
							var rWeight = enableRotationIK ? tWeight : 0f;
							animIkManager.SetBipedLimbTarget(ikPoseTarget.part,
								ikPoseTarget.gameObject.transform, tWeight, rWeight, null);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Reads the interaction's progress and state, and reports back whether the character is
		/// still inside a state tagged "interacting". The client is cached on first sight and is
		/// cleared when the interaction stops being used.
		/// </summary>
		private void Interaction01Update(float elapsed)
		{
			interaction.useLimbIK = enableLimbPoseIK;
			
			previousFrame = frame;
			frame = interaction.GetTransmitterData();
			// Cleared on every update and set again below only while the current state on the
			// layer has the "interacting" tag.
			interaction.waitingForAnimStateToComplete = false;
			
			interactionState = interaction.CurrentState;
			if (!currentClient)
			{
				currentClient = interaction.GetCurrentClient();
			}
			
			// While the interaction is in use or still sending data, all Animators get progress.
			// Otherwise the client and IK are dropped, but the props still follow progress so they
			// settle after release.
			if (interaction.IsInUse ||interaction.updateSentDataThisFrame)
			{
				isIKActive = interaction.IsIKActive();
				if (animator)
				{
					animator.SetFloat(animFrameParameter, GetAnimFrame(frame, reverseInteractionProgressParameter));

					if (layerIndex >= 0)
					{
						interaction.waitingForAnimStateToComplete = animator.GetCurrentAnimatorStateInfo(layerIndex).IsTag("interacting");
					}
				}
				
				if (propAnimator)
				{
					if (SomervilleUtils.AnimatorHasParameter(propAnimator, animFrameParameter))
					{
						propAnimator.SetFloat(animFrameParameter, GetAnimFrame(frame));
					}
				}

				UpdateExtraPropAnimatorsProgress();
			}
			else
			{
				currentClient = null;
				stateTimer = 0f;
				isIKActive = false;
				if (propAnimator)
				{
					if (SomervilleUtils.AnimatorHasParameter(propAnimator, animFrameParameter))
					{
						propAnimator.SetFloat(animFrameParameter, GetAnimFrame(frame));
					}
				}

				UpdateExtraPropAnimatorsProgress();
			}

			

			if (animStateName != null)
			{
				lastAnimTriggerState = animTriggerState;
				// Each branch guards its blend with animTriggerState, so a state that lasts many
				// updates starts its enter or exit blend only once.
				switch (interactionState)
				{
					case CharacterItemInteraction01.eState.None:
						break;
					case CharacterItemInteraction01.eState.Idle:
					{
						// The first update in Idle with a client and no Animator picks up the
						// client's Animator, IK manager and layer index.
						animTriggerState = eState.None;

						if (currentClient && animator == null)
						{
							animator = currentClient.GetComponentInChildren<Animator>();
							animIkManager = currentClient.GetComponentInChildren<AnimIKManager>();

							if (animator)
							{
								layerIndex = GetLayerIndex(animator);
							}
						}
						
						if (propAnimator)
						{
							if (SomervilleUtils.AnimatorHasParameter(propAnimator, animFrameParameter))
							{
								propAnimator.SetFloat(animFrameParameter, GetAnimFrame(frame));
							}
						}

						UpdateExtraPropAnimatorsProgress();
						break;
					}
					case CharacterItemInteraction01.eState.ReleasingItem:
					{
						// The exit blend waits until no data is sent in this update; until then
						// the progress is still written.
						if (!interaction.updateSentDataThisFrame)
						{
							if (animTriggerState != eState.ExitTriggered)
							{
								TriggerInteractionBlend(elapsed, BlendOffCurve,  0);
								animTriggerState = eState.ExitTriggered;

							}
						}
						else
						{
							if (animator)
							{
							
								animator.SetFloat(animFrameParameter, GetAnimFrame(frame, reverseInteractionProgressParameter));
								if (propAnimator)
								{
									if (SomervilleUtils.AnimatorHasParameter(propAnimator, animFrameParameter))
									{
										propAnimator.SetFloat(animFrameParameter, frame);
									}
								}
							
								UpdateExtraPropAnimatorsProgress();
							}
						}

						break;
					}
					case CharacterItemInteraction01.eState.ReachingForItem:
					{
						// Fetches the client's Animator and IK manager again, starts the enter
						// blend once, and then writes the first progress.
						if (lastInteractionState != CharacterItemInteraction01.eState.ReachingForItem)
						{
							if (currentClient != null)
							{
								animator = currentClient.GetComponentInChildren<Animator>();
								animIkManager = currentClient.GetComponentInChildren<AnimIKManager>();
								
								if (animator != null)
								{
									if (animTriggerState != eState.EnterTriggered)
									{
										TriggerInteractionBlend(elapsed, BlendOnCurve, 1);
										animTriggerState = eState.EnterTriggered;
									}
								}
								
								if (animator != null)
								{
									
									animator.SetFloat(animFrameParameter, GetAnimFrame(frame, reverseInteractionProgressParameter));
									if (propAnimator)
									{
										if (SomervilleUtils.AnimatorHasParameter(propAnimator, animFrameParameter))
										{
											propAnimator.SetFloat(animFrameParameter, GetAnimFrame(frame));
										}
									}
								
									UpdateExtraPropAnimatorsProgress();
								}
							}
						}

						SetIKTargets(interaction.IKPose, currentLayerWeight, false);
						break;
					}
					case CharacterItemInteraction01.eState.UsingItem:
					{
						if (layerIndex < 0)
						{
							if (animator != null)
							{
								layerIndex = GetLayerIndex(animator);
							}
						}
						
						stateTimer += elapsed;

						// Rising progress eases the direction toward 0 and falling progress eases
						// it toward 1. When progress does not change, the direction is set to the
						// progress value itself, and the edge cases snap it to 0 or 1.
						if (SomervilleUtils.AnimatorHasParameter(animator, "interaction_direction"))
						{
							if (frame > previousFrame)
							{
								if (frame > 0)
								{
									smoothedDirection = smoothedDirection.ApproachPerFrame(0f, 0.1f);
								}
								else
								{
									smoothedDirection = 0;
								}
							}
							else if (frame < previousFrame)
							{
								if (frame < 1f)
								{
									smoothedDirection = smoothedDirection.ApproachPerFrame(1f, 0.1f);
								}
								else
								{
									smoothedDirection = 1f;
								}
							}
							else
							{
								smoothedDirection = frame;
							}

							animator.SetFloat("interaction_direction", smoothedDirection);
						}
						
						if (animator)
						{
							animator.SetFloat(animFrameParameter, GetAnimFrame(frame, reverseInteractionProgressParameter));
						}

						if (propAnimator)
						{
							if (SomervilleUtils.AnimatorHasParameter(propAnimator, animFrameParameter))
							{
								propAnimator.SetFloat(animFrameParameter, GetAnimFrame(frame));
							}
						}
						
						UpdateExtraPropAnimatorsProgress();
						SetIKTargets(interaction.IKPose, currentLayerWeight);
						// Ends with the exit blend when the interaction is released, or when
						// progress reaches useSuccessAtValue; otherwise the state stays Active.
						if (!interaction.IsInUse && !interaction.updateSentDataThisFrame)
						{
							if (animTriggerState != eState.ExitTriggered)
							{
								
								TriggerInteractionBlend(elapsed, BlendOffCurve,  0);
								animTriggerState = eState.ExitTriggered;

							}
						}
						else if (useSuccessAtValue > -1)
						{
							if (frame >= useSuccessAtValue)
							{
								if (animTriggerState != eState.ExitTriggered)
								{
									TriggerInteractionBlend(elapsed, BlendOffCurve,  0);
									animTriggerState = eState.ExitTriggered;

								}
							}
							else
							{
								animTriggerState = eState.Active;
							}
						}
						else
						{
							animTriggerState = eState.Active;
						}

						break;
					}
					case CharacterItemInteraction01.eState.Finish:
					{
						if (animator != null)
						{
							if (animTriggerState != eState.ExitTriggered)
							{
								TriggerInteractionBlend(elapsed, BlendOffCurve,  0);
								animTriggerState = eState.ExitTriggered;

							}
						}

						break;
					}
				}
			}
		}

		/// <summary>
		/// The crank wheel supplies revolution progress. Its client, state and IK flag are
		/// refreshed only while a player uses it, so the switch keeps acting on the last state it
		/// copied.
		/// </summary>
		private void InteractionCrankWheelUpdate(float elapsed)
		{
			interactionCrankWheel.useLimbIK = enableLimbPoseIK;
			previousFrame = frame;
			frame = interactionCrankWheel.GetRevolutionProgress();
			if (interactionCrankWheel.IsInUseByPlayer)
			{
				currentClient = interactionCrankWheel.GetCurrentClient();
				interactionCrankWheelState = interactionCrankWheel.CurrentState;
				isIKActive = interactionCrankWheel.IsIKActive();
			}
			else
			{
				currentClient = null;
				stateTimer = 0;
				isIKActive = false;
			}

			if (animStateName != null)
			{
				lastAnimTriggerState = animTriggerState;
				switch (interactionCrankWheelState)
				{
					case CharacterItemInteractionCrankWheel.eState.None:
						break;
					case CharacterItemInteractionCrankWheel.eState.Idle:
					{
						animTriggerState = eState.None;
						if (interactionCrankWheel.GetCurrentClient() != null)
						{
							if (animator == null)
							{
								animator = currentClient.GetComponentInChildren<Animator>();
								animIkManager = currentClient.GetComponentInChildren<AnimIKManager>();

								if (animator)
								{
									layerIndex = GetLayerIndex(animator);
								}
							}
						}

						break;
					}
					case CharacterItemInteractionCrankWheel.eState.PuttingDownItem:
					{
						if (animTriggerState != eState.ExitTriggered)
						{
							TriggerInteractionBlend(elapsed, BlendOffCurve, 0);
							animTriggerState = eState.ExitTriggered;
						}

						break;
					}
					case CharacterItemInteractionCrankWheel.eState.ReachingForItem:
					{
						if (lastInteractionCrankWheelState != CharacterItemInteractionCrankWheel.eState.ReachingForItem && currentClient != null)
						{
							animator = currentClient.GetComponentInChildren<Animator>();
							animIkManager = currentClient.GetComponentInChildren<AnimIKManager>();
							if (animator != null)
							{
								if (animTriggerState != eState.EnterTriggered)
								{
									// The enter blend waits for IK to be active and is tried again
									// on later updates until it starts.
									if (isIKActive == true)
									{
										TriggerInteractionBlend(elapsed, BlendOnCurve, 1);
										animTriggerState = eState.EnterTriggered;
									}
								}
							}

							if (animator != null)
							{
								animator.SetFloat(animFrameParameter, GetAnimFrame(frame, reverseInteractionProgressParameter));
								if (propAnimator)
								{
									if (SomervilleUtils.AnimatorHasParameter(propAnimator, animFrameParameter))
									{
										propAnimator.SetFloat(animFrameParameter, GetAnimFrame(frame));
									}
								}
							
								UpdateExtraPropAnimatorsProgress();
							}
						}

						SetIKTargets(interactionCrankWheel.pickUpPose, currentLayerWeight);
						break;
					}
					case CharacterItemInteractionCrankWheel.eState.UsingItem:
					{
						frame = interactionCrankWheel.GetRevolutionProgress();
						stateTimer += elapsed;
						animator.SetFloat(animFrameParameter, GetAnimFrame(frame, reverseInteractionProgressParameter));
						if (propAnimator)
						{
							if (SomervilleUtils.AnimatorHasParameter(propAnimator, animFrameParameter))
							{
								propAnimator.SetFloat(animFrameParameter, GetAnimFrame(frame));
							}
						}
						
						UpdateExtraPropAnimatorsProgress();

						if (SomervilleUtils.AnimatorHasParameter(animator, "interaction_direction"))
						{
							// Rising progress eases the direction toward 0 and anything else
							// toward 1, moving 0.1 per frame. previousFrame holds the progress
							// from the previous update.
							smoothedDirection = smoothedDirection.ApproachPerFrame(frame > previousFrame ? 0f : 1f, 0.1f);
							animator.SetFloat("interaction_direction", smoothedDirection);
						}

						SetIKTargets(interactionCrankWheel.pickUpPose, currentLayerWeight);
						// Marks the interaction Active only while IK is active.
						if (isIKActive == true)
						{
							animTriggerState = eState.Active;
						}

						break;
					}
					case CharacterItemInteractionCrankWheel.eState.Finish:
					{
						if (animator != null)
						{
							if (animTriggerState != eState.ExitTriggered)
							{
								TriggerInteractionBlend(elapsed, BlendOffCurve, 0);
								animTriggerState = eState.ExitTriggered;
							}
						}

						break;
					}
				}
			}
		}

		/// <summary>
		/// Runs after animation has been evaluated, so the attach bone already holds this frame's
		/// pose. It acts only while the main state plays on a layer above 0.99 weight, so a
		/// half-blended layer does not turn the object.
		/// </summary>
		private void LateUpdate()
		{
			if (animationDrivesThisGameObject && animator != null && currentClient)
			{
				if (layerIndex < 0)
				{
					layerIndex = GetLayerIndex(animator);
				}

				if (layerIndex > -1)
				{
					
					if (animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(animStateName) ||
					    animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(animStateName + "Out"))
					{
						if (animator.GetLayerWeight(layerIndex) > 0.99f )
						{
							if (layerIndex > -1)
							{
								if (animator.GetCurrentAnimatorStateInfo(layerIndex).IsName(animStateName))
								{
									var skeleton = currentClient.GetComponentInChildren<BipedSkeletonRuntimeInstance>();

									if (skeleton)
									{
										var followTransform = skeleton.GetBone(BipedSkeletonDefinition.eBone.Attach);
										// On the first qualifying frame it only records the
										// object's rotation and the bone's local rotation and
										// position, and changes nothing.
										if (resetAttachTransform)
										{
											rotationOffset = Quaternion.Inverse(followTransform.transform.rotation) * animationDrivesThisGameObject.transform.rotation; ;
											startRotation = animationDrivesThisGameObject.transform.rotation;
											previousLocalRotation = followTransform.transform.localRotation;
											previousLocalPosition = followTransform.transform.localPosition;
											resetAttachTransform = false;
										}
										else
										{
											
											// Near zero progress the object is set to
											// startRotation, recorded on the first frame.
											if (frame < 0.01f)
											{
												animationDrivesThisGameObject.transform.rotation = startRotation;
											}
											else
											{

												var localRot = followTransform.transform.localRotation;
												var localPos = followTransform.transform.localPosition;
												
												// Applies the bone's local rotation change since the
												// last frame on top of the object's rotation, so the
												// object follows the hand relative to where it
												// started.
												animationDrivesThisGameObject.transform.rotation *= Quaternion.Inverse(previousLocalRotation) * localRot ;
												previousLocalRotation = followTransform.transform.localRotation;
												previousLocalPosition = followTransform.transform.localPosition;
											};
										}
									}
								}
							}
						}
					}
				}
				else if (currentClient == null && !resetAttachTransform && frame < 1f && animationDrivesThisGameObject && !interaction.IsDisabled)
				{
					if (animationDrivesThisGameObject)
						animationDrivesThisGameObject.transform.rotation = Quaternion.RotateTowards(animationDrivesThisGameObject.transform.rotation, startRotation, 10f);
				}
			}
		}
	}
}
