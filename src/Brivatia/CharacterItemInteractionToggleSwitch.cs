/*
 * Runs a two-position switch that a character operates using one IK pose. Each OnUpdate advances a
 * state machine: a client moves it from Idle through reaching and using, where currentDistance
 * animates toward nextTarget. It then passes through releasing to Finish, which restores physics
 * and frees the client. Release flips nextTarget, so successive uses alternate between 0 and 1.
 * currentDistance is the normalised value sent as transmitter data and drawn onto the optional
 * slider and rotation transforms by UpdateAnimation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
 

namespace brivatia
{
	//------------------------------------------------------------------------------	
	[ExecuteInEditMode]
	public class CharacterItemInteractionToggleSwitch : CharacterItemInteractionBase {
		[SerializeField, ConditionalHide( "sliderTransform", ConditionalHideAttribute.Comparer.IsNotNull )]
		private Vector3				sliderDirection = Vector3.up;
		[SerializeField, ConditionalHide( "sliderTransform", ConditionalHideAttribute.Comparer.IsNotNull )]
		public Vector2				sliderRange = new Vector2( 0.0f, 2.0f );
		/// <summary>
		/// The string must match the rotationTranform field name exactly, spelling included, so
		/// renaming that field needs the same change here.
		/// </summary>
		[SerializeField, ConditionalHide( "rotationTranform", ConditionalHideAttribute.Comparer.IsNotNull )]
		private Vector3				rotationAxis = Vector3.up;
		[SerializeField, ConditionalHide( "rotationTranform", ConditionalHideAttribute.Comparer.IsNotNull )]
		public Vector2				rotationRange = new Vector2( 0.0f, 45.0f );
		/// <summary>
		/// Normalised distance per second; multiplied by elapsed, it is the step passed to
		/// Utils.ApproachPerFrame.
		/// </summary>
		public float				animationRate = 4.0f;
		
		[Header( "Any translational animation?")]
		public			Transform	sliderTransform;
		
		[Header( "Any rotational animation?")]
		public			Transform	rotationTranform;
		
		/// <summary>
		/// Normalised start position, applied in the editor by DoValidate and at runtime by
		/// OnStart.
		/// </summary>
		[Range(0,1)]
		public float				startValue = 0.0f;
		

		//------------------------------------------------------------------------------
		enum eState {
			None,
			Idle,			
			ReachingForItem,
			UsingItem,
			ReleasingItem,
			Finish
		}

		eState				currentState = eState.Idle;
		float 				stateTimer = 0.0f;
		float				currentIKWeight = 0.0f;


		//------------------------------------------------------------------------------
		[Header("IK Pose")]
		public IKPoseBase       operatePose;

		public float            timeToReachOut = 0.05f;
		public float            timeToUse = 0.4f;
		public float            timeToPutDown = 0.05f;

		[Header("Any colliders/rigidbodies need turning off when we pick item up?")]
		public	bool			disableCollidersDuringInteraction = true;
		public	bool			disableRigidBodyDuringInteraction = true;

		[Header("Once used do we stay that way")]
		public bool             disableOnceOpen;

		//------------------------------------------------------------------------------
		float	targetDistance = 0.0f;
		/// <summary>
		/// The end the next use drives toward; it flips between 0 and 1 on each release and is
		/// reset from received transmitter data.
		/// </summary>
		float	nextTarget = 1.0f;
		float	currentDistance = 0.0f;
		
		//------------------------------------------------------------------------------
		Transform MainAnimTransform => sliderTransform ? sliderTransform : rotationTranform;
		
		//------------------------------------------------------------------------------
		public override void DoValidate()
		{
			base.DoValidate();
			// Lets the IK tool preview operatePose against the animated part, then shows
			// startValue on the transforms.
			IKToolPreviewable.MakePreviewable( gameObject, operatePose, MainAnimTransform );

			currentDistance = startValue;
			UpdateAnimation();
		}

		//------------------------------------------------------------------------------
		// Defines which actions in the player state to allow
		public override bool IsActionAllowed( PlayerStatus.ePlayerAction action )
		{
			// These three actions are refused without consulting the base class.
			if( action == PlayerStatus.ePlayerAction.RunWhenInsideAndOutside ||
				action == PlayerStatus.ePlayerAction.RunWhenOutside ||
				action == PlayerStatus.ePlayerAction.MoveAround ) {
				return false;
			}

			return true;
		}

		//------------------------------------------------------------------------------
		public override bool IsAvailableForUse() {
			return currentState == eState.Idle && !this.isDisabled;
		}

		//------------------------------------------------------------------------------
		public override bool IsInUse {
			// A newly assigned client counts as in use even before the state leaves Idle.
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
			// Passing false disables colliders and makes rigidbodies kinematic, each only when its
			// flag is set; passing true undoes it.
			if( disableCollidersDuringInteraction ) {
				foreach( Collider col in colliders ) {
					col.enabled = active;
				}
			}
			
			if( disableRigidBodyDuringInteraction ) {
				foreach( Rigidbody rb in rigidbodies ) {
					rb.isKinematic = !active;
				}
			}
		}
		
		//------------------------------------------------------------------------------
		public override void OnStart()
		{
			base.OnStart();
			
			currentDistance = startValue;
		}

		//------------------------------------------------------------------------------
		public override void OnUpdate( float elapsed ){
			// Zero or negative time steps are ignored.
			if( !AppManagerSomerville.IsGameAndMainPlayerReady || elapsed <= 0.0f ) {
				return;
			}
			
			base.OnUpdate( elapsed );
			
			UpdateState( elapsed );

			if( entityComponentIKManager && IsIKActive()) {
				if( operatePose ) {
					// MainAnimTransform is null when neither transform is set, so the item's own
					// transform is the fallback.
					var mainTransform = MainAnimTransform ? MainAnimTransform : transform;
					var rot = mainTransform.rotation;
					var pos = mainTransform.position;
					// The pose is applied at full weight whenever IsIKActive is true, which here
					// is the same as IsInUse.
					operatePose.SetData( entityComponentIKManager.bipedIKManager, pos, rot, 1.0f );
				}
			}
		}

		//------------------------------------------------------------------------------
		public override bool IsIKActive()
		{
			return IsInUse;
		}

	  
		//------------------------------------------------------------------------------
		void UpdateState( float elapsed )
		{
			currentIKWeight = 0.0f;
			eState next = eState.None;
			switch( currentState )
			{
			case eState.Idle:
				if( currentClient != null ) {
					SetPhysicsComponents( false );
					next = eState.ReachingForItem;
				}
				break;
				
			case eState.ReachingForItem:
			{
				// The pose keeps tracking the client's position each frame while reaching and
				// while using.
				operatePose.UpdateUserTransform( elapsed, currentClient.PositionTracker, transform );
				
				currentIKWeight = Mathf.Clamp( stateTimer / timeToReachOut, 0.0f, 1.0f );
				if( stateTimer >= timeToReachOut ) {
					next = eState.UsingItem;
				}
				break;
			}
			
			case eState.UsingItem:
			{
				// The move happens before targetDistance is updated below, so the first UsingItem
				// frame moves toward the previous target, and travel toward nextTarget starts on
				// the following frame.
				if( currentDistance != targetDistance ) {
					currentDistance = Utils.ApproachPerFrame( currentDistance, targetDistance, animationRate * elapsed );
					updateSentDataThisFrame = true;
				}
				
				operatePose.UpdateUserTransform( elapsed, currentClient.PositionTracker, transform );
				
				currentIKWeight = 1.0f;

				targetDistance = nextTarget;
				
				// Release needs both timeToUse elapsed and input gone, so even a quick press stays
				// in UsingItem for at least timeToUse. The switch then snaps to its end and
				// nextTarget flips, for example from 1 to 0, for the next use.
				if( stateTimer >= timeToUse && !HasRequiredInputAndAbleToInteract() ) {
					if( currentDistance != targetDistance ) {
						currentDistance = targetDistance;
						updateSentDataThisFrame = true;
					}

					nextTarget = nextTarget == 0.0f ? 1.0f : 0.0f;
					next = eState.ReleasingItem;
				}
				break;
			}
			
			case eState.ReleasingItem:
			{
				float t = Mathf.Min( 1.0f, stateTimer / timeToPutDown );
				t = CurveManager.EvaluateCurve( CurveBase.eType.EaseInOutSine, t );
				// The hand stays at full weight until timeToPutDown has passed.
				currentIKWeight = 1.0f;
				if( stateTimer >= timeToPutDown ) {
					next = eState.Finish;
				}
				break;
			}
			case eState.Finish:
			{
				SetPhysicsComponents( true );
				// Clearing the client lets IsInUse return false now that the state goes back to
				// Idle.
				currentClient = null;
				next = eState.Idle;
				break;
			}
			}
			
			if( next != eState.None ) {
				currentState = next;
				stateTimer = 0.0f;
			}
			else {
				stateTimer += elapsed;
			}
			
			// The transforms are refreshed on every update, whatever the state.
			UpdateAnimation();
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
			
			// Received values snap into place without animation.
			currentDistance = data;
			targetDistance = data;
			// Each received value also sets nextTarget to the end it is farther from, keeping the
			// toggle direction in step with the sender.
			nextTarget = data < 0.5f ? 1.0f : 0.0f;
		}


		//------------------------------------------------------------------------------
		void UpdateAnimation() {
			// The mapping is linear; for example, rotationRange 0..45 with currentDistance 0.5
			// gives 22.5 degrees, and sliderRange 0..2 gives 1 unit along sliderDirection.
			if( sliderTransform ) {
				float magnitude = sliderRange.y - sliderRange.x;
				sliderTransform.localPosition = sliderDirection * (currentDistance * magnitude + sliderRange.x);
			}

			if( rotationTranform ) {
				float magnitude = rotationRange.y - rotationRange.x;
				rotationTranform.localRotation = Quaternion.AngleAxis( currentDistance * magnitude + rotationRange.x, rotationAxis );
			}
		}

		//------------------------------------------------------------------------------
		public override void GetIdealInteractionLocation( out Vector3 position, out Quaternion rotation ) {
			// With operatePose set, the pose places the character root; otherwise the base class
			// does.
			if( operatePose ) {
				operatePose.GetIdealCharacterRoot( transform.position, transform.rotation, out position, out rotation );
			}
			else {
				base.GetIdealInteractionLocation( out position, out rotation );
			}
		}

	}
}
