/*
 * Turns right-stick pulls along `pullDirection` into a 0..1 `pulledValue` and passes it to
 * `receiver`. Pulling is paced in strokes: signed input builds up `currentCycle` until it reaches
 * ±cycleDuration, and the curve sample at the stroke fraction scales both the progress and the
 * pose. Releasing the stick, ending contact or, without `canGoBack`, pushing backward resets the
 * stroke.
 */
using UnityEngine;

namespace brivatia 
{
    public class PullRope : BaseInteractible
    { 
        [Header("Values")]

        [SerializeField]
        private Vector2 pullDirection = new Vector2(1f, 0f);

        [SerializeField]
        private float pullingSpeed = 1f;

        [SerializeField]
        private float cycleDuration = .7f;

        [SerializeField]
        private AnimationCurve cycleCurve;

        [SerializeField]
        private BaseReceiver receiver;

        [SerializeField]
        private bool canGoBack = false;

        /// <summary>
        /// Kept across grabs and clamped to 0..1, so the receiver stays where it was left.
        /// </summary>
        protected float pulledValue;

        private float currentCycle;

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            //Reading
            float horizontalInput = 0f, verticalInput = 0f;

            if (GetRightStick(out horizontalInput, out verticalInput))
            {
                //If we have a positive on source 
                var axisInput = pullDirection.x * horizontalInput + pullDirection.y * verticalInput;

                if (!canGoBack && axisInput < 0f) 
                {
                    currentCycle = 0;
                    if(johnDummy != null)
                        johnDummy.SetPose(0);
                    return;
                }
                
                // Input is signed here, so with canGoBack a reverse pull winds the stroke back
                // instead of ending it.
                currentCycle += deltaTime * axisInput;
                currentCycle = Mathf.Clamp(currentCycle, -cycleDuration, cycleDuration);

                // At either bound nothing more is pulled until the stroke is reset.
                if(currentCycle < cycleDuration && currentCycle > -cycleDuration)
                {
                    
                    // With canGoBack the fraction can be negative, so the curve is sampled over
                    // -1..1.
                    var mult = cycleCurve.Evaluate(currentCycle / cycleDuration);
                    // e.g. deltaTime 0.02, full input, speed 1 and mult 0.5 add 0.01.
                    pulledValue += deltaTime * axisInput * pullingSpeed * mult;
                    pulledValue = Mathf.Clamp01(pulledValue);

                    if (johnDummy != null)
                    {
                        // Forward pulls blend toward pose 1; backward pulls blend from pose 2.
                        if (!canGoBack || axisInput > 0f)
                            johnDummy.LerpPose(startPoseID: 0, endPoseID: 1, 1f - mult);
                        else
                            johnDummy.LerpPose(startPoseID: 2, endPoseID: 0, 1f - mult);
                    }

                    if(receiver != null)
                    {
                        receiver.SetValue(pulledValue);
                    }
                }
            }
            else
            {
                currentCycle = 0;
                if(johnDummy != null)
                    johnDummy.SetPose(0);
            }
        }

        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);
            currentCycle = 0;
            if(johnDummy != null)
                johnDummy.SetPose(0);
        }
    }
}
