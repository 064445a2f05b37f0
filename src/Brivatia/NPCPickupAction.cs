/*
 * Hands a configured pivot to the interacting entity's aim-item component to pick up, then ends
 * the interaction on its first update.
 */
using brivatia;
using UnityEngine;

namespace brivatia
{
    public class NPCPickupAction : NPCInteraction
    {
        [SerializeField]
        private Transform itemPivot;

        private EntityComponentAimItem aimItemComponent;

        public override void StartInteraction(EntityBase entity)
        {
            base.StartInteraction(entity);
            aimItemComponent = entity.GetEntityComponent<EntityComponentAimItem>();
            if (aimItemComponent)
                aimItemComponent.PickupItem(itemPivot);
        }

        public override void UpdateInteraction(float deltaTime)
        {
            // Ending on the first update makes the pickup a one-frame action.
            EndInteraction();
        }
    }
}
