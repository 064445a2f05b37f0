/*
 * Animator state behaviour that, when its state exits, reaches the character through the
 * animator's hook component and passes itself and the state info to the sediment climber.
 * leaveModeOnExit is set per animator state and travels with this object.
 */
using UnityEngine;

namespace brivatia
{
    public class SedimentClimberAnimationState : StateMachineBehaviour
    {
        public EntityComponentSedimentClimber.Mode leaveModeOnExit;

        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            var hook = animator.GetComponent<StateDrivenCharacterAnimatorHook>();
            if (hook && hook.stateDrivenCharacterBase && hook.stateDrivenCharacterBase.sedimentClimber) {
                hook.stateDrivenCharacterBase.sedimentClimber.OnAnimationStateExit(this, stateInfo);
            }
        }
    }
}
