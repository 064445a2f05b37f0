/*
 * A looping NPC interaction that starts the item's NPC carrying for the entity when it begins and
 * stops it for that same entity when it ends. It does nothing per frame.
 */
using UnityEngine;

namespace brivatia
{
    public class NPCCarryTogetherAction : NPCInteraction
    {
        [SerializeField]
        private CharacterItemInteractionCarryTogether itemToCarry;

        public override void StartInteraction(EntityBase entity)
        {
            base.StartInteraction(entity);
            
            itemToCarry.NPCStartCarrying(entity);
        }

        public override void UpdateInteraction(float deltaTime)
        {
        }

        public override void EndInteraction()
        {
            base.EndInteraction();
            
            itemToCarry.NPCStopCarrying(interactingEntity);
        }

        public override bool IsLoopingBehaviour()
        {
            return true;
        }
    }
}
