/*
 * Writes the control value into a named animator float parameter whenever it changes, and treats
 * any positive value as active.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace brivatia
{
    public class AnimationControlDataLinear : AnimationControlData
    {
        [Header("Do we need to feed in the interaction progress as a variable?")]
        public bool setLinearProgressInVariable = true;

        public string linearProgressVariableName = "layer_interaction_progress";

        protected override bool ShouldApplyAnimation(float value)
        {
            return value > 0;
        }

        protected override void OnActiveOrValueUpdated(float value)
        {
            base.OnActiveOrValueUpdated(value);

            // The base call only fills the field, so null here means no animator could be resolved
            // and nothing is written.
            if (animator == null)
                return;

            if (setLinearProgressInVariable)
            {
                animator.SetFloat(linearProgressVariableName, value);
            }
        }
    }
}
