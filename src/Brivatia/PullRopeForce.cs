/*
 * Flick-driven pull: a sharp change of right-stick input along `pullDirection` adds a one-time
 * impulse to `currentForce`. OnEndUpdate shrinks that force over time, reverses it once if the
 * next step would leave 0..1, and subtracts it from `pulledValue`, which goes to `receiver`.
 * `pushed` allows one impulse per press, and releasing the stick clears it. A positive force
 * lowers `pulledValue`.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia 
{
    public class PullRopeForce : BaseInteractible
    { 
        [SerializeField]
        private Vector2 pullDirection = new Vector2(1f, 0f);

        [SerializeField]
        private float speed = 2f;

        [SerializeField]
        private float maxSpeed = 10f;

        [SerializeField]
        private float diminishSpeed = 5f;

        [SerializeField]
        private float momentumDelay = .5f;

        [SerializeField]
        private BaseReceiver receiver;

        private Vector2 inputDirection;
        private float bufferedForce;
        private float currentForce;
        private float momentum;
        private float momentumTime;
        private bool pushed;
        private float pulledValue;
        private bool bounced;

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            //reading
            float horizontalInput = 0f, verticalInput = 0f;

            if (GetRightStick(out horizontalInput, out verticalInput))
            {
                //If we have a positive on source
                var axisInput = pullDirection.x * horizontalInput + pullDirection.y * verticalInput;

                //Getting abrupt change
                if (Time.time > momentumTime + momentumDelay)
                {
                    momentum = axisInput;
                    momentumTime = Time.time;
                }
                
                // The size of the change since the sample, with the sign of the current input;
                // e.g. a sample of 0.2, then input 1.0 within the window, gives 0.8 * speed 2 =
                // 1.6.
                var shouldSoak = Mathf.Abs(axisInput - momentum) * Mathf.Sign(axisInput);
                bufferedForce = shouldSoak * speed;

                if (johnDummy != null)
                {
                    if (axisInput > 0f) johnDummy.LerpPose(startPoseID: 0, endPoseID: 2, axisInput);
                    else johnDummy.LerpPose(startPoseID: 0, endPoseID: 1, -axisInput);
                }

                // A single impulse per press; the press frame itself adds nothing because the
                // sample equals the input then.
                if (!pushed && Mathf.Abs(bufferedForce) > 0.001f)
                {
                    currentForce += bufferedForce;
                    pushed = true;
                }
            }
            else
            {
                if (johnDummy != null)
                    johnDummy.SetPose(0);
                momentumTime = 0;
                pushed = false;
                bounced = false;
            }
        }

        protected override void OnEndUpdate(float deltaTime)
        {
            if(currentForce != 0)
            {
                // Decays toward zero by magnitude and stops at zero rather than changing sign.
                currentForce = Mathf.Max(Mathf.Abs(currentForce) - diminishSpeed * deltaTime, 0f) * Mathf.Sign(currentForce);
                currentForce = Mathf.Clamp(currentForce, -maxSpeed, maxSpeed);
            }

            // Small leftovers snap to zero, which also allows another bounce.
            if (Mathf.Abs(currentForce) < 0.001f)
            {
                currentForce = 0;
                bounced = false;
            }

            if (!bounced)
            {
                // Reverses at most once until the force dies out or the stick is released, so the
                // value does not jitter between the ends.
                if (pulledValue - (currentForce * deltaTime) > 1f || pulledValue - (currentForce * deltaTime) < 0f)
                {
                    currentForce *= -1f;
                    bounced = true;
                }
            }

            pulledValue -= currentForce * deltaTime;
            // The clamp holds the value at the end when a bounce is already used up.
            pulledValue = Mathf.Clamp01(pulledValue);

            if (receiver != null)
                receiver.SetValue(pulledValue);
        }
    }
}
