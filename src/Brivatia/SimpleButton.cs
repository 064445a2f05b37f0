/*
 * A grabbable button that ramps a value from 0 toward 1 at speed per second and sends it to a
 * receiver. Grabbing starts the ramp only from 0. The end update carries it on, then resets it to
 * 0 and sends 0 once it reaches 1. With a speed of 2, one cycle takes about half a second.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core.Easing;

namespace brivatia
{
    public class SimpleButton : BaseInteractible
    {
		[SerializeField] private BaseReceiver receiver;
		[SerializeField] Renderer visual;
		[SerializeField] Material matOff;
		[SerializeField] Material matOn;
		[SerializeField] private float speed = 2f;

		float currentValue;

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            // A grab only starts a new cycle from rest, so holding the grab does not add speed to
            // a ramp that is already running.
            if(currentValue == 0)
            {
                Activate(deltaTime);
            }
		}

		protected override void OnEndUpdate(float deltaTime)
        {
            if(currentValue!=0)
            {
                currentValue += speed * deltaTime;
                receiver.SetValue(currentValue);

                if (currentValue >= 1)
                {
                    currentValue = 0;
                    // Reaching 1 resets the value to 0 and shows matOn. The receiver therefore
                    // sees a rise followed by a drop to 0.
                    visual.material = matOn;

                    receiver.SetValue(currentValue);
                }
            }
        }

		public void Activate(float deltaTime)
		{
			visual.material = matOff;

			currentValue += speed * deltaTime;
			receiver.SetValue(currentValue);
		}
	}
}
