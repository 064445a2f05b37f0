/*
 * Makes each entity start interacting with the existing scene item at the same index by giving its
 * AI navigation behaviours one command. It then tracks each entity through None, CommandGiven and
 * Complete. References are resolved again on every frame, and the component disables itself once
 * every entity has counted as complete.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EquipSceneItems : MonoBehaviour
    {
        public List<Object> entitiesToGiveItemsTo;
        public List<Object> itemsToUse;

        private List<CharacterItemInteractionBase> items;
        private List<EntityBase> users;

        enum eStage
        {
            None = 0,
            CommandGiven,
            Complete,
        }

        /// <summary>
        /// One stage per entity, sized in Start from entitiesToGiveItemsTo.
        /// </summary>
        eStage[] stages;

        void Start()
        {
            this.stages = new eStage[this.entitiesToGiveItemsTo.Count];
        }

        // Update is called once per frame
        public void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            // Resolved again on every frame, so objects that appear later are picked up.
            this.users = ReferencingUtils.ResolveListOfItems<EntityBase>(this.entitiesToGiveItemsTo);
            this.items = ReferencingUtils.ResolveListOfItems<CharacterItemInteractionBase>(this.itemsToUse);

            int doneCount = 0;
            for (int i = 0; i < this.users.Count; i++)
            {
                // An entity with no resolved user or item is skipped. It never reaches Complete,
                // so the component stays enabled.
                if (this.users[i] == null)
                    continue;
                if (items.Count <= i || items[i] == null)
                    continue;

                var item = items[i];

                var state = stages[i];

                switch (state)
                {
                    case eStage.None:
                        var ai = users[i].GetEntityComponent<EntityComponentAINavigationInteractionBehaviours>();
                        if (!ai)
                            continue;
                        // Given only once per entity, since the stage moves to CommandGiven
                        // straight after.
                        ai.SetInteractionRequired(EntityAICommandInteraction.eMode.StartInteracting, item);
                        stages[i] = eStage.CommandGiven;
                        break;
                    case eStage.CommandGiven:
                        var characterItemInteraction = users[i].GetEntityComponent<EntityComponentInteractionController>();
                        if (!characterItemInteraction || !characterItemInteraction.IsItemInUseByCharacter(item))
                            continue;
                        stages[i] = eStage.Complete;
                        break;
                    case eStage.Complete:
                        // Complete is counted on the frame after it is reached. If an entity
                        // becomes Complete on frame N, the component can disable itself on frame
                        // N+1 at the earliest.
                        ++doneCount;
                        break;
                    default:
                        break;
                }
            }

            // we waiting for all npc's to spawn all their items - wait for them to equip the item
            if (doneCount == this.entitiesToGiveItemsTo.Count)
            {
                // Happens only when the number counted as complete equals the whole entity list.
                this.enabled = false;
            }
        }
    }
}
