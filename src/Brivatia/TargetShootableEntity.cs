/*
 * A shootable target that, after the usual destroyed handling, asks the entity manager to destroy
 * its owner entity unless canDestroyEntity is off.
 */
using UnityEngine;

namespace brivatia
{
    public class TargetShootableEntity : TargetShootable
    {
        public bool canDestroyEntity = true;

        public EntityBase owner;

        public override void OnDestroyed(TargetDamager damager) {

            base.OnDestroyed(damager);

            if (canDestroyEntity)
            {
                AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(owner);
            }
        }
    }
}
