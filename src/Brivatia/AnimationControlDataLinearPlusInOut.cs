/*
 * Adds optional start and exit triggers to the linear controller, fired when the active state
 * flips. After the base update writes the float, OnUpdate keeps its own layer-active flag and
 * sends a trigger only on the frame the flag changes.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace brivatia
{
    public class AnimationControlDataLinearPlusInOut : AnimationControlDataLinear
    {

        [Header("Does this use an into state?")]
        public bool sendTriggerOnStart;

        [Header("Does this use an out state?")]
        public bool sendTriggerOnExit;

        public string startTrigger = "trigger_interaction_";
        public string exitTrigger = "trigger_interaction_exit";

        /// <summary>
        /// base.OnUpdate has already refreshed lastActive by the time the transition is checked, so
        /// this separate flag is needed to detect the change.
        /// </summary>
        bool currentLayerActive = false;
        
        protected override bool ShouldApplyAnimation(float value)
        {
            return value > 0;
        }

        public override void OnUpdate(float elapsed, float value)
        {
            base.OnUpdate(elapsed, value);

            // While the animator is unresolved or no time has elapsed, the flag is left unchanged,
            // so the transition is handled on the next frame that passes the check.
            if (animator && elapsed > 0)
            {
                bool isActive = this.ShouldApplyAnimation(value);
                if (currentLayerActive != isActive)
                {
                    currentLayerActive = isActive;
                    if (sendTriggerOnStart && isActive)
                    {
                        if (sendTriggerOnExit)
                        {
                            // Clears an exit trigger that has not yet been consumed, so it cannot
                            // fire after entry.
                            animator.ResetTrigger(exitTrigger);
                        }

                        animator.SetTrigger(startTrigger);
                    }
                    else if (sendTriggerOnExit && !isActive)
                    {
                        animator.SetTrigger(exitTrigger);
                    }
                }
            }
        }
    }
}
