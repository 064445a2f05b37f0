using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// While this state updates, it hands movement control of the entity to the animator.
    /// </summary>
    public class AnimatorHasControlAnimBehaviour : StateMachineBehaviour
    {
        private EntityBase entityInstance;
        private EntityComponentSimpleMover simpleMoverComponent;

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (entityInstance == null)
            {
                // Expects the animator to sit one level below the entity object; a null result
                // would fail on the next lookup.
                entityInstance = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(animator.transform.parent.gameObject, false);
            }

            if (simpleMoverComponent == null)
            {
                simpleMoverComponent = entityInstance.GetEntityComponent<EntityComponentSimpleMover>();
            }

            if (simpleMoverComponent != null)
            {
                //we want to consider the animator's influence over the character on state update when the anim speed should be non-zero
                simpleMoverComponent.animatorInControl = true;
            }
        }
    }
}
