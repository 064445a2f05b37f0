/*
 * Moves a sliding or rotating part from a character's input and keeps the character's hand IK in
 * step with it. If the slider is idle and under remote control, each OnUpdate reads input
 * directly. Otherwise it runs the reach/use/release state machine, which calls UpdateUserInput to
 * set targetDistance. UpdateAnimation then moves currentDistance toward that target with a
 * smoothed speed and writes it to the optional slider and rotation transforms. currentDistance is
 * a normalised 0..1 value shared by the animation, the IK range test and the transmitter data, and
 * SetFromTransmitterData overwrites it with received values.
 */
namespace brivatia {
	using UnityEngine;
	using System.Collections.Generic;	
	
	//------------------------------------------------------------------------------------------------------------------------	
	[ExecuteInEditMode]
	public class CharacterItemInteractionSlider : CharacterItemInteractionBaseInputDevice {
		[Header("Analogue input means player controls the slider directly")]
		public bool                           allowAnalogueControl = true;
		public Vector3                        sliderDirection = Vector3.up;
		/// <summary>
		/// Local offsets at normalised positions 0 and 1; the local position is sliderDirection
		/// times the interpolated value, so range 0..2 with currentDistance 0.25 puts the part 0.5
		/// units along sliderDirection.
		/// </summary>
		public Vector2                        sliderRange = new Vector2( 0.0f, 2.0f );
		public Vector3                        rotationAxis = Vector3.right;
		/// <summary>
		/// Angles in degrees at normalised positions 0 and 1, applied about rotationAxis through
		/// CalcCurrentAngle.
		/// </summary>
		public Vector2                        rotationRange = new Vector2( 0.0f, 110.0f );

		[Header( "This gives a sense of weight and momentum to the slider" )]
		public float                          sliderMaxSpeed = 1.0f;
		/// <summary>
		/// Used as the SmoothDamp smooth time for the speed, so larger values take longer to reach
		/// sliderMaxSpeed; 0 makes the speed jump straight to its target.
		/// </summary>
		public float                          sliderAccelerationPeriod = 0.5f;

		[Header( "Does this slider continue automatically past a certain point?" )]
		public bool                           useAutoOpenThreshold = true;
		/// <summary>
		/// Normalised position; once currentDistance reaches it, an unheld slider heads for 1
		/// instead of 0 and switches to the Auto speed settings.
		/// </summary>
		public float                          autoOpenThreshold = 0.5f;
		[Header( "Once past the auto open threshold this is the speed we use" )]
		public float                          sliderMaxSpeedAuto = 2.0f;
		public float                          sliderAccelerationPeriodAuto = 0.25f;
		
		/// <summary>
		/// Multiplies the speed each time the slider overshoots its target or hits 0 or 1; a
		/// negative value reverses it, so -0.5 turns a speed of 1.0 into -0.5 and the slider
		/// rebounds at half speed.
		/// </summary>
		[Header( "Should the slider bounce at limits ?" )]
		public float                          bounceScale = -0.5f;

		[Header( "If you want something to move as player operates item set parent here")]
		public Transform                      sliderTransform;

		public bool                           reverseInput = false;

		[Header( "If you want something to rotate as player operates item set parent here")]
		public Transform                      rotationTransform;
		
		[Range(0,1), Header( "Set initial value here")]
		public float                          startValue = 0.0f;
		
		
		[Header( "If this has preset values like a lift floor lever set them here")]
		public bool                           useDiscreteValues = false;
		/// <summary>
		/// With useDiscreteValues set and at least two entries, input steps currentDistance between
		/// these normalised stops instead of sending it to the ends.
		/// </summary>
		public List<float>                    validOutputs;


		[Header( "Should this slider go back to off when no longer used?" )]
		public bool                           resetWhenNotInteracting = false;
		[Header( "Once opened/used do we stay that way" )]
		public bool                           disableOnceOpen = false;
		
		//------------------------------------------------------------------------------
		enum eState {
			None,
			Idle,			
			ReachingForItem,
			UsingItem,
			ReleasingItem,
			Finish
		}

		/// <summary>
		/// Changed only by UpdateState; stateTimer counts seconds spent in the current state and
		/// resets on each transition.
		/// </summary>
		eState				currentState = eState.Idle;
		float				currentSliderSpeed = 0.0f;
		float 				stateTimer = 0.0f;
		float				currentIKWeight = 0.0f;
		/// <summary>
		/// Velocity state that Mathf.SmoothDamp carries between frames for currentSliderSpeed; it
		/// has to persist across calls for the smoothing to work.
		/// </summary>
		float               _sliderVelocity = 0.5f;

		//------------------------------------------------------------------------------
		[Header("IK Pose")]
		public IKPoseBase       pickUpPose;

		[Header("For single handed carrying - you may want to use the other hand - define left handed use here")]
		public IKPoseBase       pickUpPoseLeftHanded;


		public float            timeToReachOut = 0.05f;
		public float            timeToPutDown  = 0.2f;


		//------------------------------------------------------------------------------
		[MinMax(0.0f,1.0f)]
		public Vector2          ikValidInSliderRange = new Vector2( 0.0f, 1.0f );

		/// <summary>
		/// Both are normalised 0..1 positions: targetDistance is where input or the auto-open rule
		/// wants the slider, currentDistance is where UpdateAnimation has moved it so far.
		/// </summary>
		float 					targetDistance = 0.0f;
		float 					currentDistance = 0.0f;
		
		//------------------------------------------------------------------------------
		bool	leftHandedIKPreferred = false;

		//------------------------------------------------------------------------------
		float CalcCurrentAngle( float input )
		{
			// Passes the normalised input, the 0..1 span and rotationRange to Utils.RangeToRange
			// to get the angle in degrees.
			return Utils.RangeToRange( input, 0f, 1f, rotationRange.x, rotationRange.y );
		}

		//------------------------------------------------------------------------------
		public override void DoValidate()
		{
			base.DoValidate();
			
			// Registers whichever of the two poses are set so the IK preview tool can show them.
			var poses = new List<IKPoseBase>();
			IKToolPreviewable.HelperTryAddPose( poses, pickUpPose );
			IKToolPreviewable.HelperTryAddPose( poses, pickUpPoseLeftHanded );
			IKToolPreviewable.MakePreviewable( gameObject, poses.ToArray(), null );

			// Places the transforms at startValue so the editor shows the initial position, using
			// the same formula UpdateAnimation uses at runtime.
			if( sliderTransform ) {
				sliderTransform.localPosition = sliderDirection * (startValue * (sliderRange.y - sliderRange.x) + sliderRange.x);
			}

			if( rotationTransform ) {
				rotationTransform.localRotation = Quaternion.AngleAxis( CalcCurrentAngle( startValue ), rotationAxis );
			}
			
			// If the list of valid slider values represent evenly spaced set from start through to end, apply that here to custom values
			if( useDiscreteValues && validOutputs.Count > 1 && validOutputs[0] == 0f && validOutputs[1] == 0f ) {
				// Runs only when the first two entries are both zero, and then overwrites every
				// entry; for example, four entries become 0, 1/3, 2/3 and 1.
				for( int i = 0; i < validOutputs.Count; i++ ) {
					validOutputs[i] = (float)i / (validOutputs.Count - 1);
				}
			}
		}
	  
		//------------------------------------------------------------------------------
		// Defines which actions in the player state to allow
		public override bool IsActionAllowed( PlayerStatus.ePlayerAction action ) {
			if( !base.IsActionAllowed( action ) ) {
				return false;
			}

			// Blocks these three actions in addition to whatever the base class already blocks.
			if( action == PlayerStatus.ePlayerAction.RunWhenInsideAndOutside ||
				action == PlayerStatus.ePlayerAction.RunWhenOutside ||
				action == PlayerStatus.ePlayerAction.MoveAround ) {
				return false;
			}

			return true;
		}

		//------------------------------------------------------------------------------
		public override bool IsAvailableForUse() {
			// Only an idle, enabled slider can be claimed, so a second client cannot take over
			// partway through an interaction.
			return currentState == eState.Idle && !this.isDisabled;
		}

		//------------------------------------------------------------------------------
		public override bool IsInUse {
			// Counts as in use as soon as a client is assigned, even on the Idle frame before
			// UpdateState moves to ReachingForItem.
			get { return currentState != eState.Idle || currentClient; }
		}

		//------------------------------------------------------------------------------
		EntityComponentIKManagerBiped IKManager()
		{
			if( !currentClient ) {
				return null;
			}
			
			return currentClient.GetEntityComponent<EntityComponentIKManagerBiped>();
		}
 
		//------------------------------------------------------------------------------
		protected void SetPhysicsComponents( bool active ) {
			// Passing false disables the colliders and makes the rigidbodies kinematic, and
			// passing true reverses both; each half applies only when its flag is set.
			if( disableCollidersDuringInteraction ) {
				foreach( var col in colliders ) {
					col.enabled = active;
				}
			}
			
			if( disableRigidBodyDuringInteraction ) {
				foreach( var rb in rigidbodies ) {
					rb.isKinematic = !active;
				}
			}
		}
		
		//------------------------------------------------------------------------------
		public override void OnStart()
		{
			base.OnStart();
			
			// Starts the runtime position at startValue; targetDistance keeps its initial 0.
			currentDistance = startValue;
		}

		//------------------------------------------------------------------------------
		IKPoseBase CurrentPose {
			// Falls back to pickUpPose unless a left-handed pose exists and UpdateState chose
			// left-handed use when the client arrived.
			get { return pickUpPoseLeftHanded && leftHandedIKPreferred ? pickUpPoseLeftHanded : pickUpPose; }
		}
		
		//------------------------------------------------------------------------------
		public override void OnUpdate( float elapsed ){
			// Skips zero or negative time steps so SmoothDamp and the state timer never receive
			// them.
			if( !AppManagerSomerville.IsGameAndMainPlayerReady || elapsed <= 0.0f ) {
				return;
			}
			
			base.OnUpdate( elapsed );
			
			float oldDistance = currentDistance;
			bool target_distance_updated = false;
			
			// An idle slider under remote control takes input directly, without a client and
			// without the reach/use state machine.
			if( IsUnderActiveRemoteControl() && currentState == eState.Idle ) {
				UpdateUserInput( ref target_distance_updated );
			}
			else {
				UpdateState( elapsed, ref target_distance_updated );
			}
			
			// Runs every update after input handling, so the auto-open and release rules can see
			// whether a new target was set this frame.
			UpdateAnimation( elapsed, target_distance_updated );

			// Any movement marks the value for sending, so remote copies can follow it through
			// GetTransmitterData.
			if( oldDistance != currentDistance ) {
				updateSentDataThisFrame = true;
			}
			
			if( entityComponentIKManager && IsIKActive()) {
				var pose = CurrentPose;
				if( pose ) {
					// The hand pose follows the moving part when there is one, otherwise the item
					// itself.
					var mainTransform = sliderTransform ? sliderTransform : transform;
					var rot = mainTransform.rotation;
					var pos = mainTransform.position;
					pose.SetData( entityComponentIKManager.bipedIKManager, pos, rot, currentIKWeight );
				}
			}
		}

		//------------------------------------------------------------------------------
		public override bool IsIKActive()
		{
			// IK applies only inside ikValidInSliderRange; for example, a range of 0..0.5 lets go
			// of the hand once the slider passes halfway.
			return IsInUse && currentDistance >= ikValidInSliderRange.x && currentDistance <= ikValidInSliderRange.y;
		}

	  
		//------------------------------------------------------------------------------
		void UpdateState( float elapsed, ref bool target_distance_updated )
		{
			// The weight is reset on every call; only the reaching, using and releasing cases
			// raise it above zero.
			currentIKWeight = 0.0f;
			eState next = eState.None;
			var pose = CurrentPose;
			switch( currentState ) {
				case eState.Idle: {
					// With resetWhenNotInteracting set, an idle slider that is neither receiving
					// network data nor past the auto-open threshold is sent back to 0.
					if( !isReceivingData && !IsPastAutoOpenThreshold && resetWhenNotInteracting && targetDistance > 0f ) {
						targetDistance = 0f;
						target_distance_updated = true;
						updateSentDataThisFrame = true;
					}
					
					if( currentClient != null ) {
						SetPhysicsComponents( false );
						// The hand choice is made once here, when the client arrives, and is kept
						// until the next client.
						leftHandedIKPreferred = pickUpPoseLeftHanded && interactionController.UseLeftHandedIKPose( transform.position );
						next = eState.ReachingForItem;
					}
					break;
				}
				
				case eState.ReachingForItem: {
					if( pose ) {
						pose.UpdateUserTransform( elapsed, currentClient.PositionTracker, transform );
					}

					// Ramps the weight linearly; with timeToReachOut at 0.05 and 0.025 s elapsed,
					// the weight is 0.5.
					currentIKWeight = Mathf.Clamp( stateTimer / timeToReachOut, 0.0f, 1.0f );
					// Losing input while reaching goes straight to Finish and skips the release
					// blend.
					if( !HasRequiredInputAndAbleToInteract() ) {
						next = eState.Finish;
					}
					else if( stateTimer >= timeToReachOut ) {
						next = eState.UsingItem;
					}
					break;
				}
				
				case eState.UsingItem: {
					if( pose ) {
						pose.UpdateUserTransform( elapsed, currentClient.PositionTracker, transform );
					}

					currentIKWeight = 1.0f;
					
					if( !HasRequiredInputAndAbleToInteract() ) {
						next = eState.ReleasingItem;
					}
					else if( !InteractionUpdateTemporarilyLocked ) {
						UpdateUserInput( ref target_distance_updated );
					}
					break;
				}
				
				case eState.ReleasingItem: {
					// Eases the weight from 1 down to 0 over timeToPutDown along an ease-in-out
					// sine curve.
					float t = Mathf.Min( 1.0f, stateTimer / timeToPutDown );
					t = CurveManager.EvaluateCurve( CurveBase.eType.EaseInOutSine, t );
					currentIKWeight = 1.0f - t;
					if( stateTimer >= timeToPutDown ) {
						next = eState.Finish;
					}
					break;
				}

				case eState.Finish: {
					SetPhysicsComponents( true );
					// Clearing the client here is what returns IsInUse and IsAvailableForUse to
					// their idle results.
					currentClient = null;
					next = eState.Idle;
					break;
				}
			}
			
			// A transition resets the timer so each state measures its own duration; otherwise the
			// frame time is added.
			if( next != eState.None ) {
				currentState = next;
				stateTimer = 0.0f;
			}
			else {
				stateTimer += elapsed;
			}
		}

		//------------------------------------------------------------------------------
		void UpdateUserInput( ref bool target_distance_updated )
		{
			// Caps every target below, so a locked interaction cannot push the slider past this
			// value.
			float	max_value = InteractionLockedMaxValue;
			
			// An explicit target value from the controller takes priority over directional input.
			if( interactionController.HasInteractionTargetValue ) {
				targetDistance = Mathf.Min( interactionController.InteractionTargetValue, max_value );
				target_distance_updated = true;
			}

			else {
				float in_value = 0f;
				// A zero input leaves targetDistance unchanged, so releasing the stick does not
				// reset the slider.
				if( interactionController.GetUserInput( this, ref in_value, sliderDirection, reverseInput ) && in_value != 0f ) {
					targetDistance = Mathf.Min( GetTarget( in_value ), max_value );
					target_distance_updated = true;
				}
			}
		}

		//------------------------------------------------------------------------------
		float GetTarget( float input )
		{
			// Without analogue control, any input sends the slider fully to 1. With it, the sign
			// of the input picks end 0 or end 1, or the next discrete stop when discrete values
			// are in use.
			if( allowAnalogueControl ) {
				if( !useDiscreteValues || validOutputs.Count < 2 ) {
					if( input < 0.0f ) {
						return 0.0f;
					}
					if( input > 0.0f ) {
						return 1.0f;
					}
				}

				else {
					// Returns the first stop above currentDistance, scanning from the start, or
					// the last entry if none is found. With stops 0, 0.5 and 1 and currentDistance
					// 0.5, a positive input gives 1.
					if( input > 0.0f ) {
						int i = 0;
						for( ; i < validOutputs.Count - 1; ++i )
							if( validOutputs[i] > currentDistance ) {
								return validOutputs[i];
							}

						return validOutputs[i];
					}

					// Mirrors the forward scan: returns the first stop below currentDistance
					// scanning from the end, or else the first entry; from 0.5 this gives 0.
					if( input < 0.0f ) {
						int i = validOutputs.Count - 1;
						for( ; i > 0; --i )
							if( validOutputs[i] < currentDistance ) {
								return validOutputs[i];
							}

						return validOutputs[i];
					}
				}
			}
			else {
				return 1.0f;
			}

			// A zero input leaves the target at the slider's current position.
			return currentDistance;
		}

		//------------------------------------------------------------------------------
		public override float GetTransmitterData()
		{
			return currentDistance;
		}
		
		//------------------------------------------------------------------------------
		protected override void SetFromTransmitterData( float data, bool allowBroadcast )
		{
			base.SetFromTransmitterData( data, allowBroadcast );
			
			// Received data snaps both values, so a remote slider jumps to the sent position
			// instead of animating to it.
			currentDistance = data;
			targetDistance = data;
		}
			
		//------------------------------------------------------------------------------
		bool IsPastAutoOpenThreshold => useAutoOpenThreshold && currentDistance >= autoOpenThreshold;

		void UpdateAnimation( float elapsed, bool targetDistanceUpdated )
		{
			// With disableOnceOpen set, crossing the auto-open threshold disables the slider, so
			// IsAvailableForUse stays false afterwards.
			if( !isDisabled && IsPastAutoOpenThreshold && disableOnceOpen ) {
				isDisabled = true;
			}

			// When nothing set a target this frame, auto-open sliders head for 1 past the
			// threshold and for 0 below it; otherwise a slider without required input stops where
			// it is.
			if( !targetDistanceUpdated && !isReceivingData ) {
				if( useAutoOpenThreshold ) {
					targetDistance = IsPastAutoOpenThreshold ? 1 : 0;
				}
				else if( !HasRequiredInputAndAbleToInteract() ) {
					targetDistance = currentDistance;
				}
			}
			
			float magnitude = sliderRange.y - sliderRange.x;
			
			float target_speed = 0.0f;
			// Only the direction of travel comes from the target; the speed is the fixed maximum,
			// switching to the Auto values once past the threshold.
			if( targetDistance > currentDistance ) {
				target_speed = IsPastAutoOpenThreshold ? sliderMaxSpeedAuto : sliderMaxSpeed;
			}
			else if( targetDistance < currentDistance ) {
				target_speed = IsPastAutoOpenThreshold ? -sliderMaxSpeedAuto : -sliderMaxSpeed;
			}

			float acceleration = IsPastAutoOpenThreshold ? sliderAccelerationPeriodAuto : sliderAccelerationPeriod;
			// Smooths the speed toward target_speed over the acceleration period to give a sense
			// of momentum; a zero period sets the speed directly.
			if( acceleration != 0f ) {
				currentSliderSpeed = Mathf.SmoothDamp( currentSliderSpeed, target_speed, ref _sliderVelocity, acceleration );
			}
			else {
				currentSliderSpeed = target_speed;
			}
			
			float prev_distance = currentDistance;

			// currentSliderSpeed is in normalised units per second; sliderRange scales the
			// position into local space only when the transform is placed.
			currentDistance += currentSliderSpeed * elapsed;
			bool bounced = false;
			// Crossing the target in either direction snaps to it and bounces. For example, moving
			// from 0.9 toward 1 at speed 2 with 0.1 s elapsed reaches 1.1, which snaps to 1 and,
			// with bounceScale at -0.5, sets the speed to -1.
			if( prev_distance < targetDistance && currentDistance > targetDistance
				|| prev_distance > targetDistance && currentDistance < targetDistance ) {
				currentDistance = targetDistance;
				bounced = true;
			}
			else if( currentDistance < 0f || currentDistance > 1f ) {
				currentDistance = Mathf.Clamp( currentDistance, 0f, 1f );
				bounced = true;
			}
				
			if( bounced ) {
				currentSliderSpeed *= bounceScale;
			}
				
			if( sliderTransform ) {
				sliderTransform.localPosition = sliderDirection * (currentDistance * magnitude + sliderRange.x);
			}

			if( rotationTransform ) {
				rotationTransform.localRotation = Quaternion.AngleAxis( CalcCurrentAngle( currentDistance ), rotationAxis );
			}
		}

		//------------------------------------------------------------------------------
		public override void GetIdealInteractionLocation( out Vector3 position, out Quaternion rotation ) {
			// The pose decides where the character root should stand; without a pose, the base
			// class supplies the location.
			if( CurrentPose ) {
				CurrentPose.GetIdealCharacterRoot( transform.position, transform.rotation, out position, out rotation );
			}
			else {
				base.GetIdealInteractionLocation( out position, out rotation );
			}
		}
	}
}
