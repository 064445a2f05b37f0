/*
 * Passes the animator hook's move callback on to the linked character after the base hook runs,
 * and skips it when no character is linked. Animator behaviours also use this hook to find that
 * character.
 */
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/StateDrivenCharacterAnimatorHook")]
    public class StateDrivenCharacterAnimatorHook : AnimatorHook
    {
        public StateDrivenCharacterBase stateDrivenCharacterBase;

        public override void OnAnimatorHookMove()
        {
            base.OnAnimatorHookMove();

            if (stateDrivenCharacterBase) {
                stateDrivenCharacterBase.OnAnimatorHookMove();
            }
        }
    }
}
