/*
 * Spins a transform about an axis at up to spin degrees per second. That rate is scaled by a speed
 * factor between 0 and 1, which ramps up or down as an optional object is switched on or off.
 */
using UnityEngine;

namespace brivatia
{
    public class SimpleAnimator : MonoBehaviour
    {
        [Header( "Who to animate" )]
        public Transform optionalTarget;

        [Header( "Optional on/off logic - we are on when this item in active" )]
        public GameObject onlyOnWhenActive;

        [Header( "To give a build up/down set these to above zero - must use on/off logic for deceleration to work" )]
        public float accelerationRate;

        public float decelerationRate;

        public Vector3 axis = Vector3.up;
        public float spin = 90f;

        private float currentSpeed;

        private void Update()
        {
            if ( optionalTarget == null )
            {
                optionalTarget = this.transform;
            }

            float elapsed = Time.deltaTime;

            //honour active item
            bool modeOn = onlyOnWhenActive ? onlyOnWhenActive.activeSelf : true;

            //update builds
            if ( accelerationRate == 0f && modeOn )
            {
                // A rate of zero means no ramp: full speed at once here, and an immediate stop in
                // the branch below.
                currentSpeed = 1f;
            }
            else if ( decelerationRate == 0f && !modeOn )
            {
                currentSpeed = 0f;
            }
            else
            {
                // Otherwise the factor ramps at the given rate per second; e.g., an
                // accelerationRate of 0.5 takes 2 seconds to go from rest to full spin.
                currentSpeed = Utils.ApproachPerFrame( currentSpeed, modeOn ? 1 : 0, modeOn ? accelerationRate * elapsed : decelerationRate * elapsed );
            }

            // Multiplying on the left turns the target about axis in its parent's space.
            float adjustedSpin = currentSpeed * spin;
            //update animation
            optionalTarget.localRotation = Quaternion.AngleAxis( adjustedSpin * Time.deltaTime, axis ) * optionalTarget.localRotation;
        }

        //reset when we change stuff
        private void OnDisable()
        {
            // Re-enabling starts the ramp from rest again.
            currentSpeed = 0f;
        }
    }
}
