/*
 * Drives its owner through a timed test loop: after a start delay it moves along its forward at
 * forwardSpeed for runForwardPeriod seconds, then yaws 180 degrees over run180Period seconds while
 * still moving, and repeats. OnUpdate holds back the base update until the delay has passed, and
 * OnDeltaUpdate runs the state machine, whose currentState, stateTimer and startRotation
 * subclasses reuse.
 */
namespace brivatia
{
	using UnityEngine;
	
	public class EntityComponentFixedUpdateTester : EntityComponentFixedUpdateBase
	{
		public float _delayStart = 2;
		public float forwardSpeed = 2;
		public float yawSpeed = 90;
		public float runForwardPeriod = 2;
		public float run180Period = 2;

		public enum eState
		{ 
			None, RunForward, Turn180
		}

		protected eState currentState = eState.RunForward;
		protected bool hasStarted = false;
		private float timer = 0;
		protected float stateTimer = 0;
		protected Quaternion startRotation;

		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);
		}

		public override void OnUpdate(float elapsed)
		{
			if (!hasStarted)
			{
				timer += elapsed;
				// Until timer reaches _delayStart (2 seconds by default), base.OnUpdate is skipped
				// entirely.
				if (timer >= _delayStart)
					hasStarted = true;
				else
					return;
			}

			base.OnUpdate(elapsed);
		}

		protected override void OnDeltaUpdate(float elapsed)
		{
			Vector3 requestedMovement = Vector3.zero;
			if (hasStarted)
			{
				eState newState = eState.None;

				switch (currentState)
				{
					case eState.RunForward:
					{
						requestedMovement = OwnerPositionTracker.forward * forwardSpeed * elapsed;

						if (stateTimer >= runForwardPeriod)
						{
							startRotation = OwnerPositionTracker.rotation;
							newState = eState.Turn180;
						}
					}
					break;

					case eState.Turn180:
					{
						requestedMovement = OwnerPositionTracker.forward * forwardSpeed * elapsed;

						// With run180Period 2 and stateTimer 1, lerpVal is 0.5 and the yaw is 90
						// degrees; clamping to 1 on the last step lands exactly on 180.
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
					// The step that switches state resets the timer instead of adding elapsed, so
					// each phase is timed from zero.
					stateTimer = 0;
				}
				else
				{
					stateTimer += elapsed;
				}

				MovePosition(requestedMovement + OwnerPositionTracker.position);
			}

			base.OnDeltaUpdate(elapsed);
		}
	}
}
