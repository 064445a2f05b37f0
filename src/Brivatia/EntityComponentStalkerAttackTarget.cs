/*
 * Base for anything a stalker can attack: OnStartAttack records the attacking brain and marks an
 * attack as in progress, and StartAttackAnimation is a hook for subclasses.
 */
using UnityEngine;

namespace brivatia
{
    public class EntityComponentStalkerAttackTarget : EntityComponent
    {
        public bool IsAttackInProgress { get; protected set; }
        
        protected EntityComponentAIStalkerBrain myAttacker;
        
        public virtual void OnStartAttack(EntityComponentAIStalkerBrain _attacker) {
            myAttacker = _attacker;
            IsAttackInProgress = true;
        }

        public virtual void StartAttackAnimation() {
            
        }
    }
}
