/*
 * Holds a follow target and a minimum distance set through its public methods, and caches the
 * owner's child EntityComponentSimpleMover at initialisation. Each update only calls
 * DebugManager.PostDeprecatedScriptDialog with this component's type.
 */
using UnityEngine;

namespace brivatia
{
    public class EntityComponentTargetFollower : EntityComponent
    {
        /// <summary>
        /// Stays at 1.0 until SetFollowDistance changes it.
        /// </summary>
        private float minDistance = 1.0f;
        private Transform target;

        private EntityComponentSimpleMover entityComponentSimpleMover;

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            entityComponentSimpleMover = owner.GetComponentInChildren<EntityComponentSimpleMover>();
        }

        public override void OnUpdate(float elapsed)
        {
            DebugManager.PostDeprecatedScriptDialog(GetType());
        }

        public void SetFollowTarget(Transform newTarget)
        {
            target = newTarget;
        }

        public void SetFollowDistance(float minDistance)
        {
            // The parameter has the field's name, so "this" is needed to assign the field.
            this.minDistance = minDistance;
        }

        /// <summary>
        /// Stopping clears the target to null; the stored distance is kept.
        /// </summary>
        public void Stop()
        {
            target = null;
        }
    }
}
