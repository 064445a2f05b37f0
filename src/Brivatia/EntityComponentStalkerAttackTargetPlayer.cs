/*
 * Player version of a stalker attack target: when the stalker's attack animation starts, it fires
 * the death trigger on the player character's animator.
 */
using UnityEngine;

namespace brivatia
{
    public class EntityComponentStalkerAttackTargetPlayer : EntityComponentStalkerAttackTarget
    {
        public StateDrivenCharacterBase stateDrivenCharacterBase;
        public string deathAnimationTrigger = "trigger_death";

        public override void OnStartAttack(EntityComponentAIStalkerBrain _attacker)
        {
            base.OnStartAttack(_attacker);
        }

        public override void StartAttackAnimation() {
            base.StartAttackAnimation();
            
            stateDrivenCharacterBase.ikManager.owningAnimator.SetTrigger(deathAnimationTrigger);
        }
    }
}
