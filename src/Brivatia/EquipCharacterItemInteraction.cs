/*
 * Runs one pass over paired lists, where entity i goes with prefab i, once the game and the main
 * player are ready. The spawn action creates each prefab for its entity, then polls each frame
 * until every entity is using its item before disabling itself. The other actions make each entity
 * drop its current item, optionally disabling or destroying it, and disable the component at once.
 * Nothing happens until the two lists have the same length and every entity reference resolves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace brivatia
{
    public class EquipCharacterItemInteraction : MonoBehaviour
    {
        /// <summary>
        /// Any action other than SpawnAndEquipItems takes the drop path. With None, items are
        /// dropped but neither disabled nor destroyed.
        /// </summary>
        public enum eAction
        {
            None = 0,
            SpawnAndEquipItems,
            MakeEntitiesDropEquippedItems,
            MakeEntitiesDropEquippedItemAndDisableItems,
            MakeEntitiesDropEquippedItemAndDestroyItems,
        }

        public eAction action = eAction.SpawnAndEquipItems;

        /// <summary>
        /// Scene references resolved to EntityBase on each attempt by
        /// ReferencingUtils.ResolveListOfItems.
        /// </summary>
        public List<Object> entitiesToGiveItemsTo;
        public List<CharacterItemInteractionBase> prefabsToGiveOut;

        /// <summary>
        /// Filled in user order, so itemsCreated[i] belongs to users[i]. It is created in Start,
        /// which runs before the first Update.
        /// </summary>
        private List<CharacterItemInteractionBase> itemsCreated;
        private List<EntityBase> users;

        private bool isWaitingForEquip = false;

        void Start()
        {
            this.itemsCreated = new List<CharacterItemInteractionBase>(this.prefabsToGiveOut.Count);
        }

        // Update is called once per frame
        public void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            if (!this.isWaitingForEquip)
            {

                // If the counts differ, this returns on every frame and never acts.
                if (this.prefabsToGiveOut.Count == this.entitiesToGiveItemsTo.Count)
                {
                    this.users = ReferencingUtils.ResolveListOfItems<EntityBase>(this.entitiesToGiveItemsTo);
                    // A reference that fails to resolve makes it retry on the next frame.
                    if (this.users.Count != this.entitiesToGiveItemsTo.Count)
                        return;
                    for (int i = 0; i < this.users.Count; i++)
                    {
                        if (this.users[i] == null)
                            return;
                    }
                }
                else
                {
                    return;
                }

                if (this.action == eAction.SpawnAndEquipItems)
                {
                    SpawnAndEquipItems();
                }
                else
                {
                    this.DropItems();
                }
            }
            else
            {// we have asked all npc's to spawn all their items - wait for them to equip the item
                // The pass is complete only when every user has its own spawned item in use, and
                // it stops at the first user that does not yet. Users already equipped have their
                // intent cleared, which can repeat on each frame until all are done.
                bool isComplete = true;
                for (int i = 0; i < users.Count; i++)
                {
                    var characterItemInteraction = users[i].GetEntityComponent<EntityComponentInteractionController>();
                    var item = itemsCreated[i];
                    if (characterItemInteraction.IsItemInUseByCharacter(item))
                    {
                        // we can clear our given out intent in case
                        characterItemInteraction.SetIntent(null);
                    }
                    else
                    {
                        isComplete = false;
                        break;
                    }
                }
                if (isComplete)
                {
                    this.isWaitingForEquip = false;
                    this.enabled = false;
                }
            }
        }

        void SpawnAndEquipItems()
        {
            for (int i = 0; i < this.users.Count; i++)
            {
                var characterItemInteraction = users[i].GetEntityComponent<EntityComponentInteractionController>();
                // The item returned by SpawnAndOperate is stored at the same index as its user.
                itemsCreated.Add(SomervilleUtils.SpawnAndOperate(characterItemInteraction, this.prefabsToGiveOut[i]));
            }

            this.isWaitingForEquip = true;
        }

        void DropItems()
        {
            for (int i = 0; i < this.users.Count; i++)
            {
                var characterItemInteraction = users[i].GetEntityComponent<EntityComponentInteractionController>();
                if (characterItemInteraction)
                {
                    // Uses the intended interaction if there is one, otherwise the first current
                    // interaction. Entities with neither, or without an interaction controller,
                    // are skipped.
                    var item = characterItemInteraction.IntendedInteraction;
                    if(item == null)
                    {
                        var allItems = characterItemInteraction.GetAllCurrentInteractions();
                        item = allItems.Count > 0 ? allItems[0] : null;
                    }
                    if(item)
                    {
                        characterItemInteraction.StopIntent(item);
                        characterItemInteraction.ForceStopInteracting(item);
                        switch (this.action)
                        {
                            // leave item spawned in 
                            case eAction.MakeEntitiesDropEquippedItemAndDisableItems:
                                item.IsDisabled = true;
                                break;
                            case eAction.MakeEntitiesDropEquippedItemAndDestroyItems:
                                // The inventory item is removed only if the entity has an
                                // inventory, the item is linked to one, and the entity owns it.
                                // The spawned object is destroyed in every case.
                                if (characterItemInteraction.HasInventory && item.linkToInventoryItem && characterItemInteraction.Inventory.IsItemOwned(item.linkToInventoryItem))
                                {// remove person from owning item
                                    characterItemInteraction.Inventory.TryRemoveItem(item.linkToInventoryItem.itemID);
                                }

                                // destroy the spawned item
                                AppManagerSomerville.DestroyGameObject(item.gameObject);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            // Disabled after a single pass, whatever the outcome for each entity.
            this.enabled = false;
        }
    }
}
