/*
 * Runs the same forward-then-turn loop as its base class, but through the rigidbody. The turn uses
 * rigidbody.MoveRotation, and after the start delay each step adds a push along the owner's
 * forward with AddForce in forceMode. Nothing happens without a rigidbody. base.OnDeltaUpdate is
 * never called, so the base class's direct movement doesn't run.
 */
namespace brivatia
{
	using UnityEngine;

	public class EntityComponentFixedUpdateTesterRigidBodyPusher : EntityComponentFixedUpdateTester
	{
		[Header("Force required is calculated from current forward speed")]
		public Vector2 speedRange = new Vector2(0.0f, 4.0f);
		public Vector2 forceRange = new Vector2(20.0f, 0.0f);
		public ForceMode forceMode;

		protected override void OnDeltaUpdate(float elapsed)
		{
			if (rigidbody == null) 
				return;

			if (hasStarted)
			{
				eState newState = eState.None;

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
						rigidbody.MoveRotation(newRot * startRotation);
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


				// The force comes from Utils.RangeToRange, given the absolute world-z velocity,
				// speedRange and forceRange; the defaults pair speed 0 with force 20 and speed 4
				// with force 0.
				float forceToUse = Utils.RangeToRange(Mathf.Abs(rigidbody.velocity.z), speedRange.x, speedRange.y, forceRange.x, forceRange.y);
				
				Vector3 forceVec = OwnerPositionTracker.forward * forceToUse;
				// we could do this every fixed but this kind feels like a natural push force test 
				rigidbody.AddForce(forceVec, forceMode); 
			}
			UpdateDebugTrail();
		}
		public void OnAnimatorHookMove()
		{
		}
	}
}
