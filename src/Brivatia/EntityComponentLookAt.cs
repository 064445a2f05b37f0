/*
 * Drives a character's head-look toward a requested target object and feeds the result to up to
 * four consumers: animator look layers and yaw/pitch parameters, a Final IK AimIK solver, a Final
 * IK LookAtIK solver, and a direct head/neck rotation correction. Callers post a target with
 * RequestLookAtTarget or SetFromLookTargetPOI. Each late update, UpdateLook consumes that request
 * and advances a look-mode state machine that ramps a look amount up and down over eased periods.
 * It then derives a focus point blended between a rest object and the yaw-clamped target.
 * UpdateLook does nothing until a rest object exists, which OnOwnerInitialised creates when none
 * is assigned.
 */
using RootMotion.FinalIK;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class EntityComponentLookAt : EntityComponent
	{
		/// <summary>
		/// Chooses which axis of the sensor bone counts as forward. Only the pre-IK branch of
		/// GetLookSensorTransform reads the individual axis values; the post-IK branch uses the
		/// bone's own forward for every style other than UseRootForward.
		/// </summary>
		public enum eLookForwardStyle
		{
			UseRootForward,
			UseSensorBoneForward,
			UseSensorBoneBack,
			UseSensorBoneLeft,
			UseSensorBoneRight,
		}

		public eLookForwardStyle lookForwardStyle = eLookForwardStyle.UseRootForward;
		/// <summary>
		/// Degree limits used only to place the lookActiveTargetObject marker; they do not limit
		/// the animator parameters or the focus point.
		/// </summary>
		public Vector2 LookPitchRange = new Vector2(-40f, 40f);
		public Vector2 LookYawRange = new Vector2(-90f, 90f);

		public InputControllerSomerville.eControlType horizontalControl = InputControllerSomerville.eControlType.SecondaryHorizontal;
		public InputControllerSomerville.eControlType verticalControl = InputControllerSomerville.eControlType.SecondaryVertical;

		[Header("Look Details")]
		public BipedSkeletonDefinition.eBone lookSensorBonePosition = BipedSkeletonDefinition.eBone.Head;
		public GameObject lookRestPositionObject;
		public GameObject lookActiveTargetObject;

		[Header("Aim IK (optional")]
		public AimIK aimIK;
		/// <summary>
		/// When set, OnOwnerInitialised rebuilds the AimIK bone chain from the skeleton definition,
		/// provided the definition also enables AimIK setup.
		/// </summary>
		public bool rebuildAimIK;

		[Header("Look IK (optional")]
		public LookAtIK lookAtIK;
		/// <summary>
		/// Bones handed to the LookAtIK spine chain in order; when the list is empty the chain
		/// defaults to Neck then Spine3.
		/// </summary>
		public List<BipedSkeletonDefinition.eBone> lookIKBoneHierarchy;

		/// <summary>
		/// Seconds for the look amount to ramp from 0 to 1 in StartingToLook; at 60 frames per
		/// second a 1 second period adds about 0.0167 per frame. A period of zero makes elapsed /
		/// period infinite for any positive elapsed, so the clamp finishes the phase in one frame.
		/// </summary>
		public float lookActivatePeriod = 1f;
		public Brivatia.EaseTypes lookActivateEase = Brivatia.EaseTypes.EaseOutCubic;

		public float lookBetweenPeriod = 0.5f;
		public Brivatia.EaseTypes lookBetweenEase = Brivatia.EaseTypes.EaseOutSine;

		public float lookDeactivatePeriod = 0.25f;
		public Brivatia.EaseTypes lookDeactivateEase = Brivatia.EaseTypes.EaseOutCubic;

		/// <summary>
		/// Set by SetFromLookTargetPOI from the POI's own flag. While true, the evaluated
		/// properties below read these override values instead of the serialized ones, and it stays
		/// set until changed, for example by a POI without overrides.
		/// </summary>
		public bool overrideLookActivationPeriods { get; set; }
		public float overrideLookActivatePeriod { get; set; }
		public Brivatia.EaseTypes overrideLookActivateEase { get; set; }
		public float overrideLookBetweenPeriod { get; set; }
		public Brivatia.EaseTypes overrideLookBetweenEase { get; set; }
		public float overrideLookDeactivatePeriod { get; set; }
		public Brivatia.EaseTypes overrideLookDeactivateEase { get; set; }

		public float evaluatedLookActivatePeriod { get => overrideLookActivationPeriods ? overrideLookActivatePeriod : lookActivatePeriod; }
		public float evaluatedLookBetweenPeriod { get => overrideLookActivationPeriods ? overrideLookBetweenPeriod : lookBetweenPeriod; }
		public float evaluatedLookDeactivatePeriod { get => overrideLookActivationPeriods ? overrideLookDeactivatePeriod : lookDeactivatePeriod; }
		public Brivatia.EaseTypes evaluatedLookActivateEase { get => overrideLookActivationPeriods ? overrideLookActivateEase : lookActivateEase; }
		public Brivatia.EaseTypes evaluatedLookBetweenEase { get => overrideLookActivationPeriods ? overrideLookBetweenEase : lookBetweenEase; }
		public Brivatia.EaseTypes evaluatedLookDeactivateEase { get => overrideLookActivationPeriods ? overrideLookDeactivateEase : lookDeactivateEase; }
		/// <summary>
		/// Picks the ease for the current phase: between-targets and relaxing have their own, and
		/// every other mode, including Looking and NotLooking, uses the activate ease. The focus
		/// blend and both IK weights read it, so a mode change mid-blend changes the curve applied
		/// to the same progress value.
		/// </summary>
		public Brivatia.EaseTypes currentEvaluatedEase
		{
			get
			{
				switch (lookMode)
				{
					case eLookMode.LookFromOneToAnother: return evaluatedLookBetweenEase;
					case eLookMode.RelaxingLook: return evaluatedLookDeactivateEase;
					default: return evaluatedLookActivateEase;
				}
			}
		}

		[Header("Look - How fast player turns head between look targets")]
		[Min(0f)]
		public float lookTurnHeadRate = 180.0f;
	
		[InspectorNote("When looking at things, the direction the character looks naturally and the direction between the head and the focus can be offset. This angle corrects that offset - use if the character doesn't look up enough or down enough when focusing on things.")]
		[Range(-60f, 60f)]
		public float lookPitchOffsetAngle = 30f; //Offsets pitch - use if the character doesn't look up enough or down enough when focusing on things
	
		[Header("Look - If new target is within this look angle then we will lerp the look towards new target without an idle/rest inbetween")]
		[HideInInspector]
		public float maxAngleAllowedForLookFromOneToAnother = 90.0f;//If new target is within this look angle then we will lerp the look towards new target without an idle/rest inbetween
	
		[InspectorNote("What is the max angle that the character is allowed to turn their head left or right to look at the look target? (In degrees)")]
		[Header("Look Limits")]
		[Range(0, 180)]
		public float maxLookYawAngle = 110f;
		[InspectorNote("What is the max extra yaw angle from max to target allowed before character looks away (In degrees)")]
		[Range(0, 180)]
		public float maxTargetDeltaAngle = 20f; //Max extra yaw angle from max to target allowed before character looks away

		[InspectorNote("What is the max delta angle that code can correct on top of anim head/neck to look at the look target? (In degrees)")]
		[Header("Look Code Correction")]
		public bool enableCodeRotation = true;
		/// <summary>
		/// Caps, in degrees, the head and neck correction UpdateHeadLook adds on top of the
		/// animated pose; headWeight splits it, so 0.5 gives each bone at most 17.5 degrees with
		/// the default 35.
		/// </summary>
		public float maxAngleCorrection = 35f;
		[Range(0f, 1f)]
		public float headWeight = 0.5f;
	
		/// <summary>
		/// Animator float parameters that receive the damped yaw and pitch; if the animator lacks
		/// either one, both look layers are disabled at initialisation.
		/// </summary>
		public string poiYawParamName = "poi_facing_yaw";
		public string poiPitchParamName = "poi_facing_pitch";
		/// <summary>
		/// SmoothDamp time in seconds for the yaw and pitch values sent to the animator.
		/// </summary>
		public float poiParamDampTime = 0.2f;

		/// <summary>
		/// Phase progress in 0..1: rises in StartingToLook and LookFromOneToAnother, falls in
		/// RelaxingLook, and is reset to 0 on entering a between-targets blend.
		/// </summary>
		protected float lookProgress;
		/// <summary>
		/// Raw look strength set by the state machine each frame: 1 while Looking or blending
		/// between targets, equal to lookProgress while starting or relaxing, 0 when not looking.
		/// </summary>
		protected float currentLookAmount;
		/// <summary>
		/// Normalised animator values: yaw is the signed angle divided by 180, so -1..1, and pitch
		/// is asin divided by pi, so -0.5..0.5.
		/// </summary>
		public float currentLookYaw { get; set; }
		public float currentLookPitch { get; set; }

		/// <summary>
		/// SmoothDamped copy of currentLookAmount, with smoothing time and max speed chosen per
		/// mode; it drives the animator layer weights and gates UpdateHeadLook.
		/// </summary>
		protected float smoothedCurrentLookAmount;
		protected float smoothedCurrentLookVelocity;

		/// <summary>
		/// Last applied local head and neck rotations, stepped toward each new correction by at
		/// most 10 degrees per update so the code rotation cannot snap.
		/// </summary>
		protected Quaternion prevHeadDirection;
		protected Quaternion prevNeckDirection;

		/// <summary>
		/// Point actually looked at this frame, blended between the rest object and the clamped
		/// target; the IK solvers and the head correction all aim at it.
		/// </summary>
		protected Vector3 currentLookFocusPosition;
		protected Vector3 lookTargetPosition;
		/// <summary>
		/// Start point of a between-targets blend, captured from currentLookFocusPosition when the
		/// target changes, so the new blend begins where the gaze already was.
		/// </summary>
		protected Vector3 previousLookTargetPosition;

		protected GameObject previousLookTargetObject;
		protected GameObject lookTargetObject;
		/// <summary>
		/// Request slot written by RequestLookAtTarget and cleared by UpdateLookTarget every frame,
		/// so a caller must repeat the request each frame to keep a target.
		/// </summary>
		protected GameObject pendingLookTargetObject;
		protected bool changedLookTargetObjectThisFrame;

		/// <summary>
		/// Replaces any pending request each frame, but only while it lies within maxLookYawAngle
		/// plus maxTargetDeltaAngle of the owner's forward.
		/// </summary>
		public GameObject ForceOverrideLookTargetObject { get; set; }
		
		protected float pendingLookAmount = 1.0f;
		/// <summary>
		/// Caller's cap on look strength. The AimIK and LookAtIK weights use the smaller of this
		/// and currentLookAmount, so a request of 0.5 never lets them pass the eased value of 0.5.
		/// </summary>
		protected float requestedLookAmount = 1.0f;
		
		private float desiredAim;
		
		public Animator owningAnimator;
		
		[Header("Skeleton Definition")]
		public BipedSkeletonRuntimeInstance bipedSkeletonInstance;
		/// <summary>
		/// Point other entities look at. It is set to the head bone at initialisation when that
		/// bone exists; LookCentre falls back to this object's transform.
		/// </summary>
		public Transform MyLookAtMeTransform { get; set; }
		private EntityComponentTimelineUser timelineUser;
		private EntityComponentSimpleMover simpleMover;
		protected Transform sensorTransform;
	

		[Header("Layer name for animation look ats")]
		public string lookAtLayerName = "LookAt Layer";
		/// <summary>
		/// Animator layer indices found by name, with -1 meaning absent. Only indices above 0 are
		/// driven, so the base layer is never weighted here.
		/// </summary>
		private int lookAtLayerIndex; 
		private int lookAtHeadLayerIndex = -1;
		public string lookAtHeadLayerName = "LookAtHead Layer";

		/// <summary>
		/// Look phases. None is never stored; UpdateLookStateMachine uses it to mean no transition
		/// this frame.
		/// </summary>
		enum eLookMode
		{
			None,
			NotLooking,
			StartingToLook,
			Looking,
			RelaxingLook,
			LookFromOneToAnother,
		}

		eLookMode lookMode = eLookMode.NotLooking;
		private float unusedLookModeTimer = 0f;

		/// <summary>
		/// SmoothDamp velocities for currentLookPitch and currentLookYaw, carried between frames.
		/// </summary>
		public float velocityPitch;
		public float velocityYaw;

		/// <summary>
		/// Bones for the direct head/neck correction; UpdateHeadLook does nothing while either is
		/// null.
		/// </summary>
		protected Transform headTransform;
		protected Transform neckTransform;

		private bool lookIkExternallyDisabled;
		/// <summary>
		/// Disabling makes the state machine treat look as disabled, so an active look relaxes down
		/// to NotLooking.
		/// </summary>
		public void SetIKLookEnabled(bool enabled)
		{
			lookIkExternallyDisabled = !enabled;
		}

		/// <summary>
		/// Almost everything below needs both a skeleton instance and an animator; without them
		/// nothing is cached or created.
		/// </summary>
		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);

			owningAnimator = _owner.GetComponentInChildren<Animator>();
			timelineUser = _owner.GetEntityComponent<EntityComponentTimelineUser>();
			simpleMover = _owner.GetEntityComponent<EntityComponentSimpleMover>();

			if (bipedSkeletonInstance && owningAnimator)
			{
				//Cache layer indexes, else turn off look layers
				lookAtLayerIndex = -1;
				// Scans every layer, so if a name repeats the last matching layer wins; names are
				// compared exactly.
				for (int i = 0; i < owningAnimator.layerCount; i++)
				{
					string layerName = owningAnimator.GetLayerName(i);
					if (lookAtLayerName == layerName)
					{
						lookAtLayerIndex = i;
					}
					if (lookAtHeadLayerName == layerName)
					{
						lookAtHeadLayerIndex = i;
					}
				}
				// Both POI parameters must exist, otherwise both look layers are switched off by
				// resetting their indices, so SetFloat is never called with a missing name.
				if (!SomervilleUtils.AnimatorHasParameter(owningAnimator, poiYawParamName) ||
					!SomervilleUtils.AnimatorHasParameter(owningAnimator, poiPitchParamName))
				{
					lookAtLayerIndex = -1;
					lookAtHeadLayerIndex = -1;
				}

				var baseForHead = bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Head);
				if (baseForHead)
				{
					MyLookAtMeTransform = baseForHead.transform;
				}

				if (aimIK && rebuildAimIK && bipedSkeletonInstance.definition.setUpAimIK)
				{
					RebuildAimIK(aimIK, bipedSkeletonInstance, bipedSkeletonInstance.definition.aimBoneChain, bipedSkeletonInstance.definition.aimBoneChainWeights, bipedSkeletonInstance.definition.aimThisBone);
				}

				if (lookAtIK && lookAtIK.enabled)
				{
					// Default LookAtIK spine chain, replaced wholesale when lookIKBoneHierarchy
					// lists any bones; the head bone is passed as the chain's head and Root as its
					// root.
					Transform[] ikBones = new Transform[]{
												bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Neck).transform,
												bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Spine3).transform,
										  };

					if (lookIKBoneHierarchy.Count>0)
					{
						ikBones = new Transform[lookIKBoneHierarchy.Count];
						for (int sel = 0; sel < lookIKBoneHierarchy.Count; sel++)
						{
							ikBones[sel] = bipedSkeletonInstance.GetBone(lookIKBoneHierarchy[sel]).transform;
						}
					}

					lookAtIK.solver.SetChain(ikBones, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Head).transform, null, bipedSkeletonInstance.GetBone(BipedSkeletonDefinition.eBone.Root).transform);
				}

				var theirSensor = bipedSkeletonInstance.GetBone(lookSensorBonePosition, true);
				// Creates the marker and rest objects when none were assigned, parented to this
				// transform so they move with it.
				if (lookActiveTargetObject == null)
				{
					lookActiveTargetObject = new GameObject("LookTarget");
					lookActiveTargetObject.transform.parent = transform;
				}
				if (lookRestPositionObject == null)
				{
					lookRestPositionObject = new GameObject("LookRestTarget");
					lookRestPositionObject.transform.parent = transform;
				}

				// The rest point starts one unit ahead of the sensor bone along the owner's
				// forward; as a child of this transform it then follows the character.
				if (theirSensor)
				{
					sensorTransform = theirSensor.transform;
					lookRestPositionObject.transform.position = theirSensor.transform.position + OwnerPositionTracker.forward;
				}

				// Snaps the target, previous and focus positions to the rest point, so the first
				// frame does not blend from the world origin.
				ResetLookAt();
			}
		}
		/// <summary>
		/// Replaces the AimIK solver's bone array with the listed chain and weights, paired by
		/// index. Returns false when the list lengths differ or a chain bone is missing. With
		/// aimBone None, the last chain bone becomes the aimed transform.
		/// </summary>
		public static bool RebuildAimIK(AimIK aimIK, BipedSkeletonRuntimeInstance instance, List<BipedSkeletonDefinition.eBone> _aimBoneChain, List<float> _aimBoneChainWeights, BipedSkeletonDefinition.eBone aimBone)
		{
			if (_aimBoneChain.Count != _aimBoneChainWeights.Count) { return false; }
			if (aimBone == BipedSkeletonDefinition.eBone.None)
			{
				aimBone = _aimBoneChain[_aimBoneChain.Count - 1];
			}

			aimIK.solver.transform = instance.GetBone(aimBone).transform;
			aimIK.solver.bones = new IKSolver.Bone[_aimBoneChain.Count];
			for (int i = 0; i < _aimBoneChain.Count; i++)
			{
				var gob = instance.GetBone(_aimBoneChain[i]);
				if (gob)
				{
					aimIK.solver.bones[i] = new IKSolver.Bone(gob.transform, _aimBoneChainWeights[i]);
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		public Vector3 LookCentre
		{
			get{ return MyLookAtMeTransform ? MyLookAtMeTransform.position : transform.position; }
		}

		/// <summary>
		/// Does nothing without a rest object.
		/// </summary>
		public void ResetLookAt()
		{
			if (lookRestPositionObject)
			{
				lookTargetPosition = lookRestPositionObject.transform.position;
				previousLookTargetPosition = lookTargetPosition;
				currentLookFocusPosition = lookTargetPosition;
			}
		}	

		/// <summary>
		/// Only records the request; it takes effect on the next UpdateLook, and a later call
		/// before then overwrites an earlier one.
		/// </summary>
		public void RequestLookAtTarget(GameObject targetObject, float amount)
		{
			pendingLookTargetObject = targetObject;
			pendingLookAmount = amount;
		}
		
		/// <summary>
		/// Consumes the pending request into lookTargetObject. Any change of object, including to
		/// or from null, records the previous object and starts the next blend from the current
		/// focus point.
		/// </summary>
		private void UpdateLookTarget()  
		{
			changedLookTargetObjectThisFrame = false;

            // Force override look target has priority
            if (ForceOverrideLookTargetObject)
            {
                var dir = ForceOverrideLookTargetObject.transform.position - OwnerPositionTracker.position;
                // The angle is measured in 3D from the owner's forward, so height offset counts as
                // well as yaw; with the defaults, a target more than 130 degrees off is ignored.
                var angle = Vector3.Angle(OwnerPositionTracker.forward, dir.normalized);
                if (angle <= maxLookYawAngle + maxTargetDeltaAngle)
                {
                    pendingLookTargetObject = ForceOverrideLookTargetObject;
                }
            }

			if (pendingLookTargetObject != lookTargetObject)
			{
				previousLookTargetObject = lookTargetObject;
				changedLookTargetObjectThisFrame = true;
				previousLookTargetPosition = currentLookFocusPosition;
			}

			lookTargetObject = pendingLookTargetObject;

			// requestedLookAmount only updates while there is a target, so it keeps its last value
			// through relaxing. Resetting pendingLookAmount to 1 means a force-override target,
			// which sets no amount, is looked at with full strength.
			if (lookTargetObject)
			{
				requestedLookAmount = pendingLookAmount;
			}
			else
			{
				pendingLookAmount = 1.0f;
			}

			pendingLookTargetObject = null;
		}

		private void UpdateTargetPosition()
		{
			if (lookTargetObject)
			{
				lookTargetPosition = lookTargetObject.transform.position;				
			}
		}
			
		/// <summary>
		/// Advances lookMode once per frame. Each case sets currentLookAmount and smooths it with
		/// its own SmoothDamp time and speed; transitions are collected in nextLookMode and applied
		/// at the end. RelaxingLook always runs down to NotLooking before a new target can restart
		/// the look.
		/// </summary>
		private void UpdateLookStateMachine(float elapsed)
		{
			eLookMode nextLookMode = eLookMode.None;

			// Look counts as disabled while a timeline disables it without allowing POIs, while
			// the mover asks to stop head turning, or after SetIKLookEnabled(false).
			bool lookDisabled = timelineUser && timelineUser.LookingDisabledByTimeline && !timelineUser.POIAllowedDuringTimeline;
			if (!lookDisabled && simpleMover && simpleMover.DisableHeadTurning())
			{
				lookDisabled = true;
			}
			if (lookIkExternallyDisabled)
			{
				lookDisabled = true;
			}
			switch (lookMode)
			{
				case eLookMode.NotLooking:
				{
					if (lookTargetObject != null)
					{
						nextLookMode = eLookMode.StartingToLook;
					}

					// While idle, the previous position tracks the focus, so a later blend starts
					// from the rest gaze.
					previousLookTargetPosition = currentLookFocusPosition;

					currentLookAmount = 0;
					currentLookPitch = 0f;
					currentLookYaw = 0f;
					smoothedCurrentLookAmount = Mathf.SmoothDamp(smoothedCurrentLookAmount, currentLookAmount, ref smoothedCurrentLookVelocity, 0.2f, 15);
				}
				break;
			case eLookMode.StartingToLook:
				{
					// For example, a 1 second period with elapsed 0.25 adds 0.25 per frame and
					// reaches Looking after four frames.
					lookProgress = Mathf.Clamp01(lookProgress + elapsed / evaluatedLookActivatePeriod);
					currentLookAmount = lookProgress;

					if (lookTargetObject == null || lookDisabled)
					{
						nextLookMode = eLookMode.RelaxingLook;
					}
					else if (changedLookTargetObjectThisFrame)
					{
						// A target change during startup restarts progress at 0 for the
						// between-targets blend, which also keeps the completion check below from
						// firing this frame.
						nextLookMode = eLookMode.LookFromOneToAnother;
						lookProgress = 0f;
					}

					if (lookProgress >= 1f)
					{
						nextLookMode = eLookMode.Looking;
					}

					smoothedCurrentLookAmount = Mathf.SmoothDamp(smoothedCurrentLookAmount, currentLookAmount, ref smoothedCurrentLookVelocity, 0.1f, 18);
				}
				break;
			case eLookMode.Looking:
				{
					if (lookTargetObject == null  || lookDisabled)
					{
						nextLookMode = eLookMode.RelaxingLook;
					}
					else if (changedLookTargetObjectThisFrame && previousLookTargetObject)
					{
						if (lookTargetObject != previousLookTargetObject)
						{
							// Swapping directly from one object to another blends across without
							// relaxing first.
							nextLookMode = eLookMode.LookFromOneToAnother;
							lookProgress = 0f;
						}
					}

					currentLookAmount = 1f;
					smoothedCurrentLookAmount = Mathf.SmoothDamp(smoothedCurrentLookAmount, currentLookAmount, ref smoothedCurrentLookVelocity, 0.05f, 15);
				}
				break;
			case eLookMode.LookFromOneToAnother:
				{
					lookProgress = Mathf.Clamp01(lookProgress + elapsed / evaluatedLookBetweenPeriod);

					if (lookTargetObject == null || lookDisabled)
					{
						nextLookMode = eLookMode.RelaxingLook;
						// Pins the target at the current focus, so once the object is gone
						// relaxing pulls back from where the gaze is.
						lookTargetPosition = currentLookFocusPosition;
					}

					if (lookProgress >= 1f)
					{
						nextLookMode = eLookMode.Looking;
					}

					currentLookAmount = 1f;
					smoothedCurrentLookAmount = Mathf.SmoothDamp(smoothedCurrentLookAmount, currentLookAmount, ref smoothedCurrentLookVelocity, 0.05f, 18);
				}
				break;
			case eLookMode.RelaxingLook:
				{
					// With the default 0.25 second period and elapsed 0.0625, progress falls from
					// 1 to 0 in four frames.
					lookProgress = Mathf.Clamp01(lookProgress - elapsed / evaluatedLookDeactivatePeriod);
					if (lookProgress <= 0f)
					{
						nextLookMode = eLookMode.NotLooking;
					}

					currentLookAmount = lookProgress;

					smoothedCurrentLookAmount = Mathf.SmoothDamp(smoothedCurrentLookAmount, currentLookAmount, ref smoothedCurrentLookVelocity, 0.2f, 12);
				}
				break;
			}

			if (nextLookMode != eLookMode.None)
			{				
				lookMode = nextLookMode;
				unusedLookModeTimer = 0f;
			}
			else
			{			
				unusedLookModeTimer += elapsed;
			}
		}

		public virtual void UpdateAimIK(float elapsed)
		{
			if (aimIK)
			{
				// Shares the eased cap with LookAtIK. The weight then moves toward it through
				// Utils.ApproachPerFrame rather than jumping, and the IK position is only updated
				// while the amount is positive, so a relaxed solver keeps its last point.
				float amount = Brivatia.Ease.GetValue(currentEvaluatedEase, Mathf.Min(currentLookAmount, requestedLookAmount));
				float newIKPositionWeight = Utils.ApproachPerFrame(aimIK.solver.GetIKPositionWeight(), amount, elapsed);
				aimIK.solver.SetIKPositionWeight(newIKPositionWeight);

				if (amount > 0f)
				{
					aimIK.solver.SetIKPosition(currentLookFocusPosition);
				}
			}
		}

		public virtual void UpdateHeadLook(float elapsed)
		{
			//Final IK for head look-at ignores rotation - only position. 
			//Rotation can be used with the Head bone, but Head might be too high up in the spine.
			//This gives the head a 'correct' look direction, so the character can look at a target with more lifelife.
			if (enableCodeRotation && headTransform != null && neckTransform != null)
			{
				//Limit to one bone turn per frame, to avoid wide snappy appearence of a two bone correction.
				if (smoothedCurrentLookAmount > 0f)
				{
					// Calculate local rotation offsets
					Vector3 targetDirectionNeck = (currentLookFocusPosition - headTransform.position);
					// Full rotation taking the head's current forward onto the focus direction;
					// the head and neck each receive a share of it below.
					Quaternion fromToRotationNeck = Quaternion.FromToRotation(headTransform.forward, targetDirectionNeck);
					Quaternion correctionHead = Quaternion.Slerp(Quaternion.identity, fromToRotationNeck, headWeight);
					// With headWeight 0.3 and the default 35, the head gets 30 percent of the
					// rotation capped at 10.5 degrees, and the neck 70 percent capped at 24.5
					// degrees.
					correctionHead = Quaternion.RotateTowards(Quaternion.identity, correctionHead, maxAngleCorrection * Mathf.Clamp01(headWeight));

					Quaternion correctionNeck = Quaternion.Slerp(Quaternion.identity, fromToRotationNeck, 1.0f - headWeight);
					correctionNeck = Quaternion.RotateTowards(Quaternion.identity, correctionNeck, maxAngleCorrection * Mathf.Clamp01(1f - headWeight));

					// Apply corrections
					Quaternion rotationNeck = correctionNeck * neckTransform.rotation;
					// Converts to local rotations: the neck relative to its parent, and the head
					// relative to the corrected neck rotation.
					Quaternion neckLocRot = Quaternion.Inverse(neckTransform.parent.rotation) * rotationNeck;
					Quaternion headLocRot = Quaternion.Inverse(rotationNeck) * correctionHead * headTransform.rotation;
				
					prevHeadDirection = Quaternion.RotateTowards(prevHeadDirection, headLocRot, 10.0f);
					prevNeckDirection = Quaternion.RotateTowards(prevNeckDirection, neckLocRot, 10.0f);

					neckTransform.localRotation = prevNeckDirection;
					headTransform.localRotation = prevHeadDirection;
				}
				else
				{
					// When not looking, the stored rotations follow the animated pose, so the next
					// activation starts stepping from it.
					prevNeckDirection = neckTransform.localRotation;
					prevHeadDirection = headTransform.localRotation;
				}
			}
		}

		private void UpdateCurrentLookFocusPosition(float elapsed)
		{
			// Only the between-targets blend uses progress; in every other mode the current target
			// is used in full.
			float progressEased = lookMode == eLookMode.LookFromOneToAnother ? lookProgress : 1.0f;
			float progress = Brivatia.Ease.GetValue(currentEvaluatedEase, progressEased);
			Vector3 rayOrigin;
			Vector3 rayDirection;
			GetLookSensorTransform(false, out rayOrigin, out rayDirection);

			Transform owner = OwnerPositionTracker;
			// Interpolates from the previous to the current target. rayOrigin keeps the sensor's
			// height but takes the owner's horizontal position, so yaw is measured about the
			// owner's vertical axis.
			Vector3 targetLookHeightLevelWorld = Vector3.SlerpUnclamped(previousLookTargetPosition, lookTargetPosition, progress);
			rayOrigin.x = owner.position.x;
			rayOrigin.z = owner.position.z;
			Vector3 rayToTargetWorld = targetLookHeightLevelWorld - rayOrigin;

			// Clamp yaw direction
			Vector3 rayToTargetLocal = owner.InverseTransformDirection(rayToTargetWorld);
			float localYaw = Vector3.SignedAngle(Vector3.forward, new Vector3(rayToTargetLocal.x, 0, rayToTargetLocal.z), Vector3.up); //Local yaw from root forward
			// For example, localYaw 150 with the default limit 110 gives yawDelta 40, and the
			// vector is rotated by -40 degrees back to 110.
			float yawDelta = Mathf.Max(Mathf.Abs(localYaw) - maxLookYawAngle, 0.0f);
			if (yawDelta > 0)
			{
				rayToTargetLocal = Quaternion.AngleAxis(yawDelta * -Mathf.Sign(localYaw), Vector3.up) * rayToTargetLocal;
			}

			rayToTargetWorld = owner.TransformDirection(rayToTargetLocal);
			targetLookHeightLevelWorld = rayOrigin + rayToTargetWorld;

			// If looking at direction is beyond max yaw amount, reset look.
			if (yawDelta > maxTargetDeltaAngle)
			{
				// Written straight into lookMode after this frame's state-machine update, so the
				// relax begins on the next frame.
				lookMode = eLookMode.RelaxingLook;
			}

			// Blend between focusPosition and restingPos
			float currentLookAmountEased = Brivatia.Ease.GetValue(currentEvaluatedEase, currentLookAmount);
			// The gaze is pulled back toward the rest point as the eased look amount falls,
			// reaching it at 0.
			currentLookFocusPosition = Vector3.SlerpUnclamped(lookRestPositionObject.transform.position, targetLookHeightLevelWorld, currentLookAmountEased);
			
			//Calculate pitch and yaw (clamped to human angles, instead of entities body turn limits)
			float pitch = 0f;
			float yaw = 0f;
			if (currentLookAmountEased > 0f)
			{
				rayToTargetWorld = currentLookFocusPosition - rayOrigin;
				rayToTargetLocal = owner.InverseTransformDirection(rayToTargetWorld);
				if (rayToTargetLocal.magnitude > 0f)
				{
					if (rayToTargetLocal.y != 0f)
					{
						// asin of the vertical fraction divided by pi: a target 45 degrees above
						// gives asin(0.707) = pi/4, so 0.25.
						pitch = Mathf.Asin(Mathf.Clamp(rayToTargetLocal.y / rayToTargetLocal.magnitude, -1f, 1f)) / Mathf.PI;
					}
					
					rayToTargetLocal.y = 0f;
					// Signed yaw of the flattened vector divided by 180: 90 degrees to the right
					// gives 0.5.
					yaw = Vector3.SignedAngle(Vector3.forward, rayToTargetLocal, Vector3.up) / 180f;
				}
			}

			// Pitch and yaw stay 0 when not looking, so the damped values ease back to centre.
			currentLookPitch = Mathf.SmoothDamp(currentLookPitch, pitch, ref velocityPitch, poiParamDampTime);
			currentLookYaw = Mathf.SmoothDamp(currentLookYaw, yaw, ref velocityYaw, poiParamDampTime);

			// Visualise look target if not looking at default
			if (lookActiveTargetObject)
			{
				// Multiplying by 180 recovers degrees (0.25 becomes 45); these are clamped to the
				// ranges, and the yaw is turned into world space by adding the owner's heading.
				float angleInDegreesPitch = Utils.NormaliseDegrees180(currentLookPitch * 180f);
				float angleInDegreesYaw = Utils.NormaliseDegrees180(currentLookYaw * 180f);
				float targetPitch = Mathf.Clamp(angleInDegreesPitch, LookPitchRange.x, LookPitchRange.y);
				float targetYaw = Mathf.Clamp(angleInDegreesYaw, LookYawRange.x, LookYawRange.y);
				targetYaw += OwnerPositionTracker.rotation.eulerAngles.y;

				Vector3 look = Quaternion.AngleAxis(targetPitch, Vector3.left) * Vector3.forward;
				look = Quaternion.AngleAxis(targetYaw, Vector3.up) * look;

				// The marker sits one unit from the ray origin along the clamped direction.
				lookActiveTargetObject.transform.position = rayOrigin + look;
			}

			// Set animator params
			if (lookAtLayerIndex > 0)
			{
				// Layer weights use the smoothed look amount while the parameters use the damped
				// yaw and pitch; the head layer is only weighted when its own index is also above
				// 0.
				owningAnimator.SetLayerWeight(lookAtLayerIndex, smoothedCurrentLookAmount);
				if (lookAtHeadLayerIndex > 0)
				{
					owningAnimator.SetLayerWeight(lookAtHeadLayerIndex, smoothedCurrentLookAmount);
				}
				owningAnimator.SetFloat(poiYawParamName, currentLookYaw);
				owningAnimator.SetFloat(poiPitchParamName, currentLookPitch);
			}
		}

		/// <summary>
		/// Unlike AimIK, the LookAtIK weight is set directly each frame. The solver's target object
		/// is moved as well as the IK position, and only while looking and a target is assigned.
		/// </summary>
		private void UpdateLookIKSolver()
		{
			if (lookAtIK && lookAtIK.enabled)
			{
				float amount = Brivatia.Ease.GetValue(currentEvaluatedEase, Mathf.Min(currentLookAmount, requestedLookAmount));
				lookAtIK.solver.SetIKPositionWeight(amount);

				if (currentLookAmount > 0f && lookAtIK.solver.target)
				{
					lookAtIK.solver.target.position = currentLookFocusPosition;
					lookAtIK.solver.SetIKPosition(currentLookFocusPosition);
				}
			}
		}

		public override void OnLateUpdate(float elapsed)
		{
			base.OnLateUpdate(elapsed);
		
			UpdateLook(elapsed);
			
			if (HelperEditorSettings.DebugShowLook)
			{
				// Debug arrows use the pre-IK sensor pose: white is sensor forward, red the
				// previous target, yellow the current target, green the blended focus.
				GetLookSensorTransform(true, out Vector3 cameraPosition, out Vector3 cameraForward);
				DebugManager.DrawArrow(cameraPosition, cameraForward + cameraPosition, Color.white);
				if (currentLookAmount > 0f)
				{
					DebugManager.DrawArrow(cameraPosition, previousLookTargetPosition, Color.red);
					DebugManager.DrawArrow(cameraPosition, lookTargetPosition, Color.yellow);
					DebugManager.DrawArrow(cameraPosition, currentLookFocusPosition, Color.green);
				}
			}
		}

		/// <summary>
		/// Order matters: the target must be resolved before the state machine reads
		/// changedLookTargetObjectThisFrame, and the focus point must be computed before the AimIK,
		/// LookAtIK and head correction steps read it.
		/// </summary>
		public virtual void UpdateLook(float elapsed)
		{
			if (!lookRestPositionObject)
			{
				return;
			}
			UpdateLookTarget();
			UpdateTargetPosition();
			UpdateLookStateMachine(elapsed);
			UpdateCurrentLookFocusPosition(elapsed);
			UpdateAimIK(elapsed);
			UpdateLookIKSolver();
			UpdateHeadLook(elapsed);
		}

		/// <summary>
		/// Defaults to the owner's position and forward, and keeps them if the bone cannot be
		/// found. The post-IK branch takes the bone's world position and forward. The pre-IK branch
		/// picks an axis by lookForwardStyle and turns it only by the bone's yaw, so that forward
		/// stays horizontal.
		/// </summary>
		public void GetLookSensorTransform(bool preIK, out Vector3 position, out Vector3 forward)
		{			
			position = owner.PositionTracker.position;
			forward = owner.PositionTracker.forward;
			if (lookForwardStyle != eLookForwardStyle.UseRootForward || lookSensorBonePosition == BipedSkeletonDefinition.eBone.None)
			{
				if (!preIK)
				{	

					var sensorGo = bipedSkeletonInstance.GetBone(lookSensorBonePosition);
					if (!sensorGo)
					{
						return;
					}

					position = sensorGo.transform.position;
					forward = sensorGo.transform.forward;
				}
				else
				{	//get bone from here in edit so we aren't in post-IK state

					Quaternion rotation = Quaternion.identity;
					if (!bipedSkeletonInstance.GetBonePreIK(lookSensorBonePosition, ref position, ref rotation))
					{
						return;
					}
					
					switch (lookForwardStyle)
					{
						case eLookForwardStyle.UseSensorBoneForward:
						{
							forward = Vector3.forward;
						}
						break;

						case eLookForwardStyle.UseSensorBoneBack:
						{
							forward = Vector3.back;
						}
						break;

						case eLookForwardStyle.UseSensorBoneLeft:
						{
							forward = Vector3.left;
						}
						break;

						case eLookForwardStyle.UseSensorBoneRight:
						{
							forward = Vector3.right;
						}
						break;
					}
					forward = Quaternion.AngleAxis(rotation.eulerAngles.y, Vector3.up) * forward;					
				}
			}
		}
		
		/// <summary>
		/// Requests the POI's object and either copies its timing overrides or clears the override
		/// flag, so the periods from the latest POI call apply to all later phases.
		/// </summary>
		public void SetFromLookTargetPOI(POIBase lookTargetPOI, float lookTargetAmount)
		{	
			RequestLookAtTarget(lookTargetPOI.gameObject, lookTargetAmount);

			if (lookTargetPOI.overrideLookActivationPeriods)
			{
				overrideLookActivationPeriods = true;
				overrideLookActivatePeriod = lookTargetPOI.lookActivatePeriod;
				overrideLookActivateEase = lookTargetPOI.lookActivateEase;
				overrideLookBetweenPeriod = lookTargetPOI.lookBetweenPeriod;
				overrideLookBetweenEase = lookTargetPOI.lookBetweenEase;
				overrideLookDeactivatePeriod = lookTargetPOI.lookDeactivatePeriod;
				overrideLookDeactivateEase = lookTargetPOI.lookDeactivateEase;
			}
			else
			{
				overrideLookActivationPeriods = false;
			}
		}

		/// <summary>
		/// While a look is active, reports mode, target name and look amount as rich text;
		/// otherwise returns false with empty text.
		/// </summary>
		public override bool GetDebug(out string text)
		{
			if (lookMode != eLookMode.NotLooking && lookMode != eLookMode.None)
			{
				text = string.Format("{0}:{1} {2:0.0}", UnityUtils.AddRichTextColourTag(lookMode.ToString(), Color.green), UnityUtils.AddRichTextColourTag(lookTargetObject ? lookTargetObject.name : "-", Color.cyan), currentLookAmount);
				return true;
			}
			text = "";
			return false;
		}


	}

}
