/*
 * Extends the forward-and-turn test so that root motion from a spawned animator drives the
 * movement. Once the animator instance exists, OnUpdate attaches a hook component to it and sets
 * its update mode from updateDuringFixed. Entities without a character controller advance in
 * OnDeltaUpdate by the animator's deltaPosition. Those with one are moved in OnAnimatorHookMove,
 * which the hook calls, by root motion plus optional gravity through CharacterController.Move.
 * Both paths keep the base class's state timing and 180-degree turn.
 */
namespace brivatia
{
	using DG.Tweening;
	using UnityEngine;
	
	/*
	 *			Simple test hook that I use to test methods of animating
	 *			
	 *		       (you'll need EntityComponentFixedUpdateTesterAnimatorHook)
	 */
	public class EntityComponentFixedUpdateTesterAnimator : EntityComponentFixedUpdateTester
	{
		EntityAnimated entityAnimated = null;
		EntityComponentFixedUpdateTesterAnimatorHook hook = null;
		public bool m_InterpolateFixed = false;
		private Vector3 m_PrevFixedPos = Vector3.zero;
		private bool m_LastUpdateFixed = false;
		private bool m_LastUpdateRender = false;

		public bool enableCollision = true;
		public bool applyGravity = true;

		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);
			entityAnimated = owner as EntityAnimated;

			m_PrevFixedPos = OwnerPositionTracker.position;
            // Looked up in the parents once here; OnUpdate then copies enableCollision into it
            // every frame when it was found.
            characterCollisionControl = GetComponentInParent<brivatia.CharacterCollision>();

        }

		brivatia.CharacterCollision characterCollisionControl;

		public override void OnUpdate(float elapsed)
		{
            if (characterCollisionControl != null)
            {
                characterCollisionControl.enableCollision = enableCollision;
            }

            // The hook is added only while hook is unset and the animator instance exists, so no
            // root-motion callbacks reach this component before then.
            if (hook == null && entityAnimated.SpawnedAnimatorInstance)
			{
				hook = entityAnimated.SpawnedAnimatorInstance.gameObject.AddComponent<EntityComponentFixedUpdateTesterAnimatorHook>();
				hook.fixedUpdateTester = this;
				entityAnimated.SpawnedAnimatorInstance.updateMode = updateDuringFixed ? AnimatorUpdateMode.Fixed : AnimatorUpdateMode.Normal;
			}

			base.OnUpdate(elapsed);
		}

		protected override void OnDeltaUpdate(float elapsed)
		{

			// base.OnDeltaUpdate is not called, so the base class's forwardSpeed movement is
			// replaced here by animator root motion.
			if (hasStarted 
				&& !characterController) // character controller uses different root behaviour  
			{
				if (updateDuringFixed && characterController != null && m_LastUpdateRender)
				{
					OwnerPositionTracker.position = m_PrevFixedPos;
					m_LastUpdateRender = false;
				}
				m_LastUpdateFixed = true;

				bool newRotDone = false;
				eState newState = eState.None;

				switch (currentState)
				{
					case eState.RunForward:
					{
						// On the switching step the current position is passed back unchanged and
						// the root-motion move below is skipped, so the turn starts from exactly
						// where the entity stands.
						if (stateTimer >= runForwardPeriod)
						{
							// maintin the current rot at the time so we don't get any offsets from the 
							// previous methods (i.e checks for for which max diff controller can travel) 
							MovePosition(OwnerPositionTracker.position); 
							startRotation = OwnerPositionTracker.rotation;
							newState = eState.Turn180;
							newRotDone = true;
						}
					}
					break;

					case eState.Turn180:
					{
						float lerpVal = stateTimer / run180Period;
						if (lerpVal >= 1.0f)
						{
							lerpVal = 1.0f;
							newState = eState.RunForward;
						}

						Quaternion newRot = Quaternion.AngleAxis(lerpVal * 180.0f, Vector3.up);
						MoveRotation(newRot * startRotation);
					}
					break;
				}

				if (newState != eState.None)
				{
					currentState = newState;
					stateTimer = 0;
				}
				else
				{
					stateTimer += elapsed;
				}

				if (!newRotDone)
				{
					// characterControllers are handled differently 
					MovePosition(entityAnimated.SpawnedAnimatorInstance.deltaPosition + OwnerPositionTracker.position);
				}
				UpdateDebugTrail();
			}
			
		}

		public void OnAnimatorHookMove()
		{
			if (hasStarted 
				&& characterController) // character controller uses different root behaviour  
			{
				
				eState newState = eState.None;
				Vector3 requestedMovement = entityAnimated.SpawnedAnimatorInstance.deltaPosition; // base character root is handled by animation

				switch (currentState)
				{
					case eState.RunForward:
					{
						if (stateTimer >= runForwardPeriod)
						{
							startRotation = OwnerPositionTracker.rotation;
							newState = eState.Turn180;
						}
					}
					break;

					case eState.Turn180:
					{
						float lerpVal = stateTimer / run180Period;
						if (lerpVal >= 1.0f)
						{
							lerpVal = 1.0f;
							newState = eState.RunForward;
						}

						Quaternion newRot = Quaternion.AngleAxis(lerpVal * 180.0f, Vector3.up);
						MoveRotation(newRot * startRotation);
					}
					break;
				}

				if (newState != eState.None)
				{
					currentState = newState;
					stateTimer = 0;
				}
				else
				{
					// No elapsed is passed in, so the step follows the animator's update mode:
					// fixedDeltaTime when updating during fixed steps, deltaTime otherwise.
					stateTimer += updateDuringFixed ? Time.fixedDeltaTime : Time.deltaTime;
				}


				float time = updateDuringFixed ? Time.fixedDeltaTime : Time.deltaTime;
				if (applyGravity)
				{
					// Gravity is added as a displacement for one step, not as accumulated
					// velocity: with gravity at -9.81 and a 0.02 step, the entity drops about
					// 0.196 per call.
					requestedMovement += Physics.gravity * time;
				}

				characterController.Move(requestedMovement);

			}
			// Runs on every hook call, including before the start delay ends and for entities
			// without a character controller.
			UpdateDebugTrail();
		}
	}
}
