using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Randomly blends in an idle variant by driving a float parameter from 0 to 1 and back on a
    /// timer.
    /// </summary>
    public class AnimVariationStateMachineBehaviour : StateMachineBehaviour
    {
        public Vector2 defaultMinMaxTimeInState = new Vector2(2f, 4f);
        public Vector2 variationMinMaxTimeInState = new Vector2(2f, 4f);

        [Range(0.05f, 5f)]
        public float blendPeriod = 0.2f;

        public string animVariationBlendParamName = "variation_blend";

        private float timer = 0;
        private float animVariation = 0;
        private bool usingVariant = false;
        private float randomTimePeriod;

        //if there is a wade depth, ignore use the variants (only use default while wading)
        public bool ignoreIfCrouching = false;
        public bool ignoreIfWading = false;
        public bool ignoreIfNotInjured = false;

        //it is called when a transition starts and the state machine starts to evaluate this state
        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            timer = 0;
            usingVariant = false;
            // Each entry starts in the default animation for a random 2–4 s period by default.
            randomTimePeriod = Random.Range(defaultMinMaxTimeInState[0], defaultMinMaxTimeInState[1]);
        }

        //called just before leaving a state
        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            timer = 0;
            animVariation = 0;
            usingVariant = false;
        }

        //called right after Animator.OnAnimatorMove().
        //Raised when State Machine
        //    has at least one transition active
        //    on transitions, this gets called on both "from" and "to" states
        //also raised when State Machine
        //    has no active transition, defaults to the active state
        override public void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            timer += Time.deltaTime;

            animVariation = 0; //blend value

            if (usingVariant)
            {
                //set random time period (beginning of each loop)
                if (timer > randomTimePeriod + blendPeriod)
                {
                    animVariation = 0;
                    timer = 0;
                    usingVariant = false;
                    randomTimePeriod = Random.Range(defaultMinMaxTimeInState[0], defaultMinMaxTimeInState[1]);
                }
                //blend up period effectively in the beginning
                else if (timer <= randomTimePeriod)
                {
                    // Blend-up begins only after one blendPeriod; e.g. blendPeriod 0.2 gives 0
                    // until 0.2 s and 1 from 0.4 s.
                    animVariation = Mathf.Clamp01((timer - blendPeriod) / blendPeriod);
                }
                //blend down period effectively at the end of period
                else if (timer > randomTimePeriod)
                {
                    // Blends down over blendPeriod after the variant period; e.g. 0.1 s past it
                    // with blendPeriod 0.2 gives 0.5.
                    animVariation = 1f - Mathf.Clamp01((timer - randomTimePeriod) / blendPeriod);
                }
            }
            //loop has passed
            else
            {
                // Any enabled condition blocks switching to the variant; the timer keeps running,
                // so the switch happens as soon as the blocks clear.
                bool useDefault = (ignoreIfWading && animator.GetFloat("fluid_wade_depth") > 1.2f);
                bool useDefaultInjured = (ignoreIfNotInjured && animator.GetFloat("emo_injured") < 0.7f);
                bool useDefaultCrouching = (ignoreIfCrouching && animator.GetFloat("crouch_amount") > 0.6f);

                if (!useDefault && !useDefaultInjured && !useDefaultCrouching && timer >= randomTimePeriod)
                {
                    usingVariant = true;
                    timer = 0;
                    randomTimePeriod = Random.Range(variationMinMaxTimeInState[0], variationMinMaxTimeInState[1]);
                }
            }

            animator.SetFloat(animVariationBlendParamName, animVariation);
        }

        //alt method
        private float GetBlendValue(ref float currentTime, ref bool usingVariant, float blendPeriod, float activePeriod)
        {
            var blendNow = 0f;

            //set random time period (beginning of each loop)
            if (currentTime > activePeriod + blendPeriod)
            {
                blendNow = 0;
                currentTime = 0;
                usingVariant = false;
                randomTimePeriod = Random.Range(defaultMinMaxTimeInState[0], defaultMinMaxTimeInState[1]);
            }
            //blend up period effectively in the beginning
            else if (currentTime <= activePeriod)
            {
                blendNow = Mathf.Clamp01((currentTime - blendPeriod) / blendPeriod);
            }
            //blend down period effectively at the end of period
            else if (currentTime > activePeriod)
            {
                blendNow = 1f - Mathf.Clamp01((currentTime - activePeriod) / blendPeriod);
            }
            return blendNow;
        }
    }
}
