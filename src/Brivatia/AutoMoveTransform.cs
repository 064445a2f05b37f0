/*
 * Moves a transform through an ordered list of destinations. It counts a destination as reached
 * only when both position and rotation match, then steps on to the next. Each destination may
 * carry an AutoMoveTransformKeyPose that sets a wait before leaving it and new speeds. After the
 * last destination, doWhenOver decides whether to stop, disable or loop. OnEnable restarts the
 * route from the first destination.
 */
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Basic AI move to transform
	/// </summary>
	public class AutoMoveTransform : MonoBehaviour
	{
		[SerializeField] private Transform mover;
		[SerializeField][Space] private float movementSpeed = 1f;
		[SerializeField] private float angularVelocity = 60;

		[SerializeField][Space] private Transform[] destinations;
		[SerializeField] private OnEnd doWhenOver = OnEnd.DisableObject;

		private int currentIndex;
		private float timer;
		private float delay;
		
		private void OnEnable()
		{
			currentIndex = 0;
			timer = 0f;
			delay = 0f;
		}

		private void Update()
		{
			// Once past the end with DoNothing, the script idles here for good.
			if (currentIndex >= destinations.Length)
			{
				return;
			}
			
			// Sanity checks
			if (destinations == null || destinations.Length == 0)
			{
				gameObject.SetActive(false); // invalid setup
				return;
			}

			var dT = Time.deltaTime;
			timer += dT;
			// delay was read on arrival at the previous destination, so the mover waits there that
			// long before heading on.
			if (timer < delay)
				return;
			
			// get active destination
			var activeDest = destinations[currentIndex];
			// A missing destination stalls the route on this index every frame.
			if (activeDest == null)
			{
				return;
			}
			
			// check for arriving at destination
			mover.position = Vector3.MoveTowards(mover.position, activeDest.position, movementSpeed * dT);
			mover.rotation = Quaternion.RotateTowards(mover.rotation, activeDest.rotation, angularVelocity * dT);
			
			if (mover.position == activeDest.position && mover.rotation == activeDest.rotation)
			{
				// Arrival advances to the next index and restarts the wait timer.
				currentIndex++;
				timer = 0f;
				if (currentIndex >= destinations.Length)
				{
					switch (doWhenOver)
					{
						case OnEnd.DoNothing: break;
						case OnEnd.DisableObject:
							gameObject.SetActive(false);
							break;
						case OnEnd.DisableScript:
							enabled = false;
							break;
						case OnEnd.Loop:
							// Loop heads back from the last destination to the first without
							// reading its key pose, so the last delay and speeds carry over.
							currentIndex = 0;
							break;
						case OnEnd.ResetAndLoop:
							
							// ResetAndLoop snaps onto destination 0, so the next frame counts as
							// arriving there and heads for index 1.
							currentIndex = 0;
							mover.position = destinations[0].position;
							mover.rotation = destinations[0].rotation;
							break;
					
					}
				}
				else
				{
					// what is the next key pose
					var nextPose = destinations[currentIndex].GetComponent<AutoMoveTransformKeyPose>();
					// This is the key pose of the destination now headed for. Without one, the
					// previous delay and speeds stay in force.
					if (nextPose)
					{
						delay = nextPose.delay;

						// Zero or negative values keep the current speed.
						if (nextPose.setNewSpeed > 0f)
						{
							movementSpeed = nextPose.setNewSpeed;
						}
						if (nextPose.setNewAngularVelocity > 0f)
						{
							angularVelocity = nextPose.setNewAngularVelocity;
						}
					}
				}
					
			}
		}

		public enum OnEnd
		{
			DoNothing = 0,
			DisableObject = 1,
			DisableScript = 2,
			Loop = 3,
			ResetAndLoop = 4
		}
	}
}
