/*
 * Drives a Unity Animator from an entity's movement and behaviour state. Other components call the
 * setters, which only store values in fields; OnUpdate then writes those values to the animator
 * each tick, and skips any id-based parameter whose id stayed -1. EnsureInitialised must run
 * first. It runs from OnOwnerComponentsInitialised, or on demand from AnimatorIsOnChildGameObject,
 * and it locates the animator and resolves parameter ids and layer indices once. Each update also
 * blends three named layers toward public target weights, eases a crouch amount inside a crouch
 * zone, and fires triggers when the owner enters or leaves stairs and squeeze zones. Ladder,
 * action-context and turn-on-spot calls write to the animator at once rather than waiting for
 * OnUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class EntityComponentAnimatorControl : EntityComponent
	{	
		[Header("Specify where the Animator can be found - directly or via a search")]
		public GameObject findAnimatorComponentHere;
		public Animator 	animator;

		[Header("The main locomotion states should be tagged so we can detect when animator has finished doing bespoke animations - such as a ladder climb - and gravity can be restored etc")]
		public string	locoStatesTag = "loco";
		public string   animTag_TurnOnSpot = "TurnOnSpot";

		/// <summary>
		/// Each id stays -1 until DoAnimatorChecks confirms that the animator has the parameter,
		/// and OnUpdate writes only ids that are not -1.
		/// </summary>
		private int 	  targetSpeedMSParameterId = -1;
		private int		  currentSpeedMSParameterId = -1;

		private int       intendTurnOnSpotParameterId = -1;

		private int 	  interactionSpeedParameterId = -1;
		private int 	  intendIdleParameterId = -1;
		private int 	  yawRemainingParameterId = -1;
		private int 	  turnOnSpotRemainingParameterId = -1;
		private int 	  _turnOnSpotEndTurnParamterId = -1;
		private int 	  turnSpeedParameterId = -1;
		private int		  entityCarriedParameterId = -1;
		private int		  intendRunParameterId = -1;
		private int 	  animateToAStopId = -1;

		/// <summary>
		/// Layer weights actually applied; UpdateControlledLayers moves them toward the matching
		/// public targets below.
		/// </summary>
		private float sniffingLayerCurrent 	= 0;
		private float excitedLayerCurrent 	= 0;
		private float scaredLayerCurrent 	= 0;

		public float SniffingLayerTarget { get; set; } = 0;
		public float ExcitedLayerTarget  { get; set; } = 0;
		public float ScaredLayerTarget  { get; set; } = 0;
		

		[Header("Are there any layers we should control blending in/out?")]
		public float controlledLayerBlendPeriod = 0.5f;

		[Header("Supported actions")]
		public bool useSpeedParameter = true;

		public bool useTurnSpeedParameter = false;

		/// <summary>
		/// Gates only whether the target speed id is resolved; when off, the id stays -1 and target
		/// speed is never written.
		/// </summary>
		public bool useTargetSpeedMSParameter = false;

		/// <summary>
		/// Gates both resolving and writing the interaction speed parameter.
		/// </summary>
		public bool useLadder = false;
		[Header("New speed in m/s parameter for better anim control")]
		public string targetSpeedMSParameter = "target_speed_ms";

		public bool setIntendIdleState = false;
		
		public string currentSpeedMSParameter = "current_speed_ms";

		[Header("Parameter for turning - yaw rate")]
		public float turnSpeedLerpPeriod = 0.5f;
		public string turnSpeedParameter = "yaw_intent";
		public string yawRemainingParameter = "yaw_remaining";

		public string turnOnSpotParameter = "intend_turn_on_spot";
		public string intendTurnOnSpotParameter = "intend_turn_on_spot";
			  
		[Space]
		[Header("Ladder climbing up or down")]
		public string interactionSpeedParameter = "interaction_speed";
		
		public string       intendIdleParameter = "intend_idle";
		public string       turnOnSpotRemainingParameter = "turn_on_spot_remaining";
		/// <summary>
		/// Format string for the turn-on-spot trigger name: {0} receives the angle (90 or 180) and
		/// {1} the side text chosen in OnTriggerAnimateTurnOnSpot.
		/// </summary>
		public string       _turnOnSpotTriggerYawSideParameterPattern = "trigger_{0}_{1}";
		public string       _turnOnSpotEndTurnParamter = "end_turn";
		public string 		entityCarriedParameter = "carrying_entity";
		public string		intendRunParameter = "intend_run";
		public string		animateToAStopParameter = "animate_to_a_stop";
		public string		crouchParameter = "crouch_amount";
		public bool			useCrouch = false;
		public string	    sitParameter = "sit";
		public bool			useSit = false;
		[Space]
		public string   currentGroundPitchParameter = "";
		private int	    currentGroundPitchParameterId = -1;

		public string varActionContextUp = "action_context_up";

		[Space]
		public string ladderTriggerStart = "trigger_start_ladder";
		public string ladderTriggerEnd_top = "trigger_end_ladder_top";
		public string ladderTriggerEnd_bottom = "trigger_end_ladder_bottom";

		[Header("If we use a MotionRecorder set it here")]
		public MotionRecorder forwardMotion;

		[Header("Does we use a Sniffing layer? - Bento")]
		public string sniffingLayerName = "Sniffing Layer";
		/// <summary>
		/// Animator.GetLayerIndex returns -1 when no layer has this name, and
		/// UpdateControlledLayers then leaves that layer alone.
		/// </summary>
		private int sniffingLayerIndex = -1;

		[Header("Does we use an Excited layer? - Bento")]
		public string excitedLayerName = "Excited Layer";
		private int excitedLayerIndex = -1;
		
		[Header("Does we use an Scared layer? - Bento")]
		public string scaredLayerName = "Scared Layer";
		private int scaredLayerIndex = -1;

		[Space]
		[Header("Zone based state triggers (Bento) ")]
		public string stairsTrigger = "";
		public string squeezeThroughTrigger = "";
		public string coreLocoTrigger = "";
		
		private EntityComponentSimpleMover 	simpleMover = null;

		/// <summary>
		/// Edge flags, so a zone's trigger fires once on entry and coreLocoTrigger fires once on
		/// exit, rather than on every update.
		/// </summary>
		private bool inStairsZone = false;
		private bool inSqueezeThroughZone = false;

		// driven vars
		private float currentSpeedMS = 0;
		/// <summary>
		/// Set through the public setters and pushed to the animator in OnUpdate.
		/// </summary>
		private float targetSpeedMS = 0;
		private float turnSpeed = 0;
		private float currentGroundPitch = 0;
		private float smoothedCurrentGroundPitch = 0;
		private float currentGroundPitchVelocity = 0;
		private float currentTurnSpeed = 0;
		private float turnVelocity = 0;
		private float interactionSpeed = 0;
		private bool intendTurnOnSpot = false;
		private float turnOnSpotRemaining = 0.0f;
		private bool turnOnSpotInProgress = false;
		private bool intendIdle = true;
		private bool intendRun = false;
		private bool animateToAStop = false;
		private float yawRemaining = 0.0f;
		private bool entityCarried = false;

		/// <summary>
		/// False when the owner has no EntityComponentSimpleMover.
		/// </summary>
		private bool UseYawRemainingParameter
		{
			get
			{
				return simpleMover && simpleMover.characterSettings.setYawRemaining;
			}
		}

		override public void OnOwnerComponentsInitialised()
		{
			base.OnOwnerComponentsInitialised();
			EnsureInitialised();
		}
		
		private bool initialised = false;
		private float crouch_amount = 0.0f;

		/// <summary>
		/// Runs once, guarded by initialised. If an animator is still missing after the search, an
		/// error dialog is posted.
		/// </summary>
		private void  EnsureInitialised()
		{
			if(initialised)
				return;

			simpleMover = owner.GetEntityComponent<EntityComponentSimpleMover>();

			if(animator == null)
			{
				GameObject animatorHome = gameObject;

				if(findAnimatorComponentHere)
					animatorHome = findAnimatorComponentHere;

				animator = animatorHome.GetComponentInChildren<Animator>();

				if(animator == null)
				{
					DebugManager.PostErrorDialog("Animator not found", owner.name + " has no animator!", "ok", true);
				}
			}
			
			DoAnimatorChecks();
			initialised = true;
		}
		
		/// <summary>
		/// A null or empty name counts as an optional parameter and returns false with no error. A
		/// name that the animator lacks is appended to errors with comma separation, so two missing
		/// names a and b give "a,b" and totalErrors 2.
		/// </summary>
		bool CheckParameterOk(string parameterName, ref string errors, ref int totalErrors)
		{
			if(string.IsNullOrEmpty(parameterName))
				return false;

			if(SomervilleUtils.AnimatorHasParameter(animator, parameterName))
			{
				return true;
			}

			errors += string.Format("{0}{1}", totalErrors > 0 ? "," : "", parameterName);
			++totalErrors;
			return false;
		}

		bool intendSit = false;

		void DoAnimatorChecks()
		{
			string errors = "";
			int 	totalErrors = 0;

			if(useTargetSpeedMSParameter && CheckParameterOk(targetSpeedMSParameter, ref errors, ref totalErrors))
			{
				targetSpeedMSParameterId = Animator.StringToHash(targetSpeedMSParameter);
			}

			if(CheckParameterOk(currentSpeedMSParameter, ref errors, ref totalErrors))
			{
				currentSpeedMSParameterId = Animator.StringToHash(currentSpeedMSParameter);
			}

			if(CheckParameterOk(currentGroundPitchParameter, ref errors, ref totalErrors))
			{
				currentGroundPitchParameterId = Animator.StringToHash(currentGroundPitchParameter);
			}

			if(CheckParameterOk(intendIdleParameter, ref errors, ref totalErrors))
			{
				intendIdleParameterId = Animator.StringToHash(intendIdleParameter);
			}

			if(CheckParameterOk(intendTurnOnSpotParameter, ref errors, ref totalErrors))
			{
				intendTurnOnSpotParameterId = Animator.StringToHash(intendTurnOnSpotParameter);
			}

			if(CheckParameterOk(turnOnSpotRemainingParameter, ref errors, ref totalErrors))
			{
				turnOnSpotRemainingParameterId = Animator.StringToHash(turnOnSpotRemainingParameter);
			}

			if(CheckParameterOk(intendRunParameter, ref errors, ref totalErrors))
			{
				intendRunParameterId = Animator.StringToHash(intendRunParameter);
			}

			if(CheckParameterOk(animateToAStopParameter, ref errors, ref totalErrors))
			{
				animateToAStopId = Animator.StringToHash(animateToAStopParameter);
			}

			if(CheckParameterOk(entityCarriedParameter, ref errors, ref totalErrors))
			{
				entityCarriedParameterId = Animator.StringToHash(entityCarriedParameter);
			}

			if(CheckParameterOk(_turnOnSpotEndTurnParamter, ref errors, ref totalErrors))
			{
				_turnOnSpotEndTurnParamterId = Animator.StringToHash(_turnOnSpotEndTurnParamter);
			}

			if(useLadder)
			{
				if(CheckParameterOk(interactionSpeedParameter, ref errors, ref totalErrors))
				{
					interactionSpeedParameterId = Animator.StringToHash(interactionSpeedParameter);
				}
			}

			if(useTurnSpeedParameter)
			{
				if(CheckParameterOk(turnSpeedParameter, ref errors, ref totalErrors))
				{
					turnSpeedParameterId = Animator.StringToHash(turnSpeedParameter);
				}
			}

			// This id is hashed whether or not the parameter exists, so OnUpdate gates the write
			// on UseYawRemainingParameter instead of on the id.
			yawRemainingParameterId = Animator.StringToHash(yawRemainingParameter);

			if(UseYawRemainingParameter)
			{
				CheckParameterOk(yawRemainingParameter, ref errors, ref totalErrors);
			}

			// Layer indices are resolved here so the per-frame layer blending needs no name
			// lookups.
			sniffingLayerIndex = animator.GetLayerIndex(sniffingLayerName);
			excitedLayerIndex = animator.GetLayerIndex(excitedLayerName);
			scaredLayerIndex  = animator.GetLayerIndex(scaredLayerName);
		}

		override public void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			UpdateControlledLayers(elapsed);

  			// The velocity is read before the recorder's own update runs this tick, and it
  			// replaces any value given through SetCurrentSpeedMS.
  			if(forwardMotion)
			{
				// ideally we want actual velocity - at the moment this is just forward velocity but that's OK for now
				float trueSpeed = forwardMotion.GetVelocity().magnitude;
				forwardMotion.OnUpdate(elapsed);
				currentSpeedMS = trueSpeed;
			}

			if(currentSpeedMSParameterId != -1)
				animator.SetFloat(currentSpeedMSParameterId, currentSpeedMS);

			if(currentGroundPitchParameterId != -1)
			{
				// The velocity field carries SmoothDamp state between frames, and the 0.1 second
				// smoothing time keeps ground pitch changes from snapping.
				smoothedCurrentGroundPitch = Mathf.SmoothDamp(smoothedCurrentGroundPitch, currentGroundPitch, ref currentGroundPitchVelocity, 0.1f);
				animator.SetFloat(currentGroundPitchParameter, smoothedCurrentGroundPitch);
			}

			if(animator)
			{
				if(targetSpeedMSParameterId != -1)
				{
					animator.SetFloat(targetSpeedMSParameterId, targetSpeedMS);
				}

				if(turnSpeedParameterId != -1)
				{
					// Dividing by 360 scales the target, so a turnSpeed of 90 gives a target of
					// 0.25 before smoothing.
					currentTurnSpeed = Mathf.SmoothDamp(currentTurnSpeed, turnSpeed / 360.0f, ref turnVelocity, turnSpeedLerpPeriod);
					animator.SetFloat(turnSpeedParameterId, currentTurnSpeed);
				}

				if(useLadder && interactionSpeedParameterId != -1)
				{
					animator.SetFloat(interactionSpeedParameterId, interactionSpeed);
				}

				if(intendIdleParameterId != -1)
				{
					animator.SetBool(intendIdleParameterId, intendIdle);
				}

				if(intendTurnOnSpotParameterId != -1)
				{
					animator.SetBool(intendTurnOnSpotParameterId, intendTurnOnSpot);
				}

				if(_turnOnSpotEndTurnParamterId != -1)
				{
					// end_turn is true whenever no turn on the spot is in progress.
					animator.SetBool(_turnOnSpotEndTurnParamterId, !turnOnSpotInProgress);
				}

				if(turnOnSpotRemainingParameterId != -1)
				{
					animator.SetFloat(turnOnSpotRemainingParameterId, turnOnSpotRemaining);
				}

				if(UseYawRemainingParameter)
				{
					if(yawRemainingParameterId != -1)
					{
						animator.SetFloat(yawRemainingParameterId, yawRemaining);
					}
				}

				if(intendRunParameterId != -1)
				{
					animator.SetBool(intendRunParameterId, intendRun);
				}

				if(animateToAStopId != -1)
				{
					animator.SetBool(animateToAStopId, animateToAStop);
				}

				if(entityCarriedParameterId != -1)
				{
					animator.SetBool(entityCarriedParameterId, entityCarried);
				}

				if(useCrouch)
				{
					float crouch_target = 0;

					// The target is 0.8 inside the crouch-only zone and 0 elsewhere. The step of
					// 0.05 is per update and not scaled by elapsed, so going from 0 to 0.8 takes
					// 16 updates.
					if(ShapeManager.IsInside("crouch_only_zone", OwnerPositionTracker.position))  {
						crouch_target = 0.8f;
					}

					crouch_amount = Mathf.MoveTowards(crouch_amount, crouch_target, 0.05f);

					animator.SetFloat(crouchParameter, crouch_amount);
				}

				if(useSit)
				{
					animator.SetBool(sitParameter, intendSit);
				}

				UpdateZoneStates();
			}
		}

		/// <summary>
		/// Sets any animator parameter by name, using a cached map of parameter types, and returns
		/// quietly for names the animator lacks. The float value feeds Float and Int parameters,
		/// and Int truncates so 2.7 becomes 2. The bool value feeds Bool and chooses set or reset
		/// for Trigger. Any known name arms animTriggered for FinishedReactionAnim.
		/// </summary>
		public void SetAnimParam( string paramName, float paramFloatValue, bool paramBoolValue )
		{
			if(animator == null)
				return;

		    Dictionary<string, AnimatorControllerParameterType> parameters = SomervilleUtils.GetCachedAnimatorDetails(animator);
				
			if(!parameters.ContainsKey(paramName))
				return;

			var paramType = parameters[paramName];

			animTriggered = true;

		    switch(paramType)
			{
				case AnimatorControllerParameterType.Bool:
		            animator.SetBool(paramName, paramBoolValue);
		            break;
		        case AnimatorControllerParameterType.Float:
		            animator.SetFloat(paramName, paramFloatValue);
		            break;
		        case AnimatorControllerParameterType.Int:
		            animator.SetInteger(paramName, (int)paramFloatValue);
		            break;
		        case AnimatorControllerParameterType.Trigger:
		        	if(paramBoolValue)
		            	animator.SetTrigger(paramName);
					else
						animator.ResetTrigger(paramName);
		            break;
		    }
		}

		/// <summary>
		/// These setters only store values; the animator sees them at the next OnUpdate.
		/// </summary>
		public void SetCurrentSpeedMS(float _speed)
		{
			currentSpeedMS = _speed;
		}

		public void SetCurrentGroundPitch(float _pitch)
		{
			currentGroundPitch = _pitch;
		}

		public void SetTargetSpeedMS(float _speed)
		{
			targetSpeedMS = _speed;
		}

		public void SetTurnSpeed(float _turnSpeed)
		{
			turnSpeed = _turnSpeed;
		}

		public void SetYawRemaining(float _yawRemaining)
		{
			yawRemaining = _yawRemaining;
		}
		public void SetIntendIdle(bool _intendIdle)
		{
			intendIdle = _intendIdle;
		}

		public void SetIntendRun(bool _intendRun)
		{
			intendRun = _intendRun;
		}

		public void SetIntendSit(bool _intendSit)
		{
			intendSit = _intendSit;
		}
		
		public void SetInteractionSpeed(float _speed)
		{
			interactionSpeed = _speed;
		}

		/// <summary>
		/// Unlike the setters above, this writes the bool to the animator at once.
		/// </summary>
		public void SetActionContextUp(bool up)
		{
			SomervilleUtils.AnimatorSetBool(animator, varActionContextUp, up);
		}

		/// <summary>
		/// The turn-on-spot flag, the remaining amount and the in-progress state are stored
		/// together; OnUpdate derives end_turn from inProgress.
		/// </summary>
		public void SetTurnOnSpot(bool _turnOnSpotWanted, float _turnOnSpotRemaining, bool inProgress)
		{
			intendTurnOnSpot = _turnOnSpotWanted;
			turnOnSpotRemaining = _turnOnSpotRemaining;
			turnOnSpotInProgress = inProgress;
		}

		public void SetAnimateToAStop(bool _animateToAStop)
		{
			animateToAStop = _animateToAStop;
		}

		public void SetCarryingEntity(bool _carried)
		{
			entityCarried = _carried;
		}

		/// <summary>
		/// Both end triggers are reset first, so a pending end trigger from an earlier climb is
		/// cleared before the climb direction is set and the start trigger fires.
		/// </summary>
		public void SetLadderStart(bool up)
		{
			SomervilleUtils.AnimatorResetTrigger(animator, ladderTriggerEnd_top, false);
			SomervilleUtils.AnimatorResetTrigger(animator, ladderTriggerEnd_bottom, false);
			SomervilleUtils.AnimatorSetBool(animator, varActionContextUp, up);
			SomervilleUtils.AnimatorSetTrigger(animator, ladderTriggerStart, true);
		}

		public void SetLadderEnd(bool atTheTop)
		{
			SomervilleUtils.AnimatorSetTrigger(animator, atTheTop ? ladderTriggerEnd_top : ladderTriggerEnd_bottom, true);
		}

		/// <summary>
		/// Checks only the current state of layer 0 against the tag.
		/// </summary>
		public bool IsAnimatorBackOnMainLoco()
		{
			return Utils.CheckAnimatorTag(animator, 0, locoStatesTag);
		}

		public bool IsAnimatorOnTurnOnSpotState()
		{
			return Utils.CheckAnimatorTag(animator, 0, animTag_TurnOnSpot);
		}

		bool animTriggered = false;

		/// <summary>
		/// Returns true when no SetAnimParam call is pending. Otherwise it returns true only once
		/// the layer 0 state is not loco-tagged and a transition is under way, and it clears the
		/// pending flag at that point.
		/// </summary>
		public bool FinishedReactionAnim()
		{
			if(animTriggered) {
				bool doneAnim = (!animator.GetCurrentAnimatorStateInfo(0).IsTag(locoStatesTag) && animator.IsInTransition(0));

				if(doneAnim) {
					animTriggered = false;
				}
				
				return doneAnim;
			}

			return true;
		}

		public void UpdateZoneStates()
		{

			ShapePrimitive foundShape = null;

			// On entering the stairs zone, the trigger is reset and then set, once. On leaving,
			// coreLocoTrigger fires once to return to core locomotion.
			if(stairsTrigger != "" && ShapeManager.IsInside("stairs_zone", OwnerPositionTracker.position, out foundShape))  {
				if(!inStairsZone) {
					SomervilleUtils.AnimatorResetTrigger(animator, stairsTrigger, false);
					SomervilleUtils.AnimatorSetTrigger(animator, stairsTrigger, true);
					inStairsZone = true;
				}
			} else if(inStairsZone) {
				SomervilleUtils.AnimatorResetTrigger(animator, coreLocoTrigger, false);
				SomervilleUtils.AnimatorSetTrigger(animator, coreLocoTrigger, true);
				inStairsZone = false;
			}

			// Same entry and exit pattern as the stairs zone, for the squeeze zone.
			if(squeezeThroughTrigger != "" && ShapeManager.IsInside("bento_squeeze", OwnerPositionTracker.position, out foundShape))  {
				if(!inSqueezeThroughZone) {
					SomervilleUtils.AnimatorResetTrigger(animator, squeezeThroughTrigger, false);
					SomervilleUtils.AnimatorSetTrigger(animator, squeezeThroughTrigger, true);
				}
				inSqueezeThroughZone = true;
			} else if(inSqueezeThroughZone) {
				SomervilleUtils.AnimatorResetTrigger(animator, coreLocoTrigger, false);
				SomervilleUtils.AnimatorSetTrigger(animator, coreLocoTrigger, true);
				inSqueezeThroughZone = false;
			}
		}

		/// <summary>
		/// Initialises on demand. True only when an animator exists and sits on a different
		/// GameObject from the owner's position tracker.
		/// </summary>
		public bool AnimatorIsOnChildGameObject
		{
			get 
			{
				EnsureInitialised();
				if(owner == null)
					return false;
				
				return animator && owner.PositionTracker.gameObject != animator.gameObject;
			}
		}

		private void UpdateControlledLayers(float elapsed)
		{
			if(sniffingLayerIndex != -1)
			{
				if(controlledLayerBlendPeriod > 0)
				{
					// The step is elapsed/controlledLayerBlendPeriod, so 0.02 seconds with a 0.5
					// period gives a step of 0.04.
					sniffingLayerCurrent = Utils.ApproachPerFrame(sniffingLayerCurrent, SniffingLayerTarget, elapsed/controlledLayerBlendPeriod);
				}
				else
				{
					sniffingLayerCurrent = SniffingLayerTarget;
				}

				animator.SetLayerWeight(sniffingLayerIndex, sniffingLayerCurrent);
			}

			if(excitedLayerIndex != -1)
			{
				if(controlledLayerBlendPeriod > 0)
				{
					excitedLayerCurrent = Utils.ApproachPerFrame(excitedLayerCurrent, ExcitedLayerTarget, elapsed/controlledLayerBlendPeriod);
				}
				else
				{
					excitedLayerCurrent = ExcitedLayerTarget;
				}
				animator.SetLayerWeight(excitedLayerIndex, excitedLayerCurrent);
			}

			if(scaredLayerIndex != -1)
			{
				if(controlledLayerBlendPeriod > 0)
				{
					scaredLayerCurrent = Utils.ApproachPerFrame(scaredLayerCurrent, ScaredLayerTarget, elapsed/controlledLayerBlendPeriod);
				}
				else
				{
					scaredLayerCurrent = ScaredLayerTarget;
				}
				animator.SetLayerWeight(scaredLayerIndex, scaredLayerCurrent);
			}
		}

		/// <summary>
		/// Picks 180 when the magnitude exceeds 92 and 90 otherwise, and picks the side from the
		/// sign. For example, -120 gives 180 with leftSide false, which becomes "trigger_180_lt"
		/// under the default pattern.
		/// </summary>
		public void OnTriggerAnimateTurnOnSpot(float turnRequired)
		{
			float turnAngle = 90;
			bool leftSide = true;

			if(Mathf.Abs(turnRequired) > 92)
				turnAngle = 180;

			if(turnRequired < 0)
				leftSide = false;

			string yawParameter =  string.Format(_turnOnSpotTriggerYawSideParameterPattern, turnAngle, leftSide ? "rt" : "lt");
			animator.SetTrigger(yawParameter);
			// end_turn is cleared at once by name, so it reads false until OnUpdate next writes it
			// from turnOnSpotInProgress.
			animator.SetBool(_turnOnSpotEndTurnParamter, false);
		}
    }
}
