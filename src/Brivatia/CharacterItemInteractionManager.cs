/*
 * Keeps the registered character item interactions in a singleton and finds, among the active
 * ones, the nearest interaction linked to a given inventory item id.
 */
using UnityEngine;

namespace brivatia
{
    public class CharacterItemInteractionManager : RegisteredObjectManagerSingleton<CharacterItemInteractionBase>
    {
        #region STATIC CONFIGURATION

        static public CharacterItemInteractionManager characterItemInteractionManagerInstance = null;

        #endregion STATIC CONFIGURATION


        #region PUBLIC METHODS ---------------------



        public override void OnStart()
        {
            base.OnStart();

            // Stored in a static so the static lookup can reach it; until OnStart runs it is null
            // and the lookup returns null.
            characterItemInteractionManagerInstance = (object)instance as CharacterItemInteractionManager;

            
        }


        static public CharacterItemInteractionBase FindClosestInventoryConnectedInteraction(Vector3 centre, string inventoryId)
        {
            if (!characterItemInteractionManagerInstance)
                return null;
            return characterItemInteractionManagerInstance._FindClosestInventoryConnectedInteraction(centre, inventoryId);
        }

        /// <summary>
        /// Linear scan on squared distances: the first match is taken outright and a later one
        /// replaces it only when strictly nearer, so ties keep the earlier entry. Returns null when
        /// nothing matches.
        /// </summary>
        private CharacterItemInteractionBase _FindClosestInventoryConnectedInteraction(Vector3 centre, string inventoryId)
        {
            int foundIndex = -1;
            float nearestSqrDistance = 0;

            for (int index = 0; index < ActiveItems.Count; ++index)
            {
                CharacterItemInteractionBase item = ActiveItems[index];
                if (item && item.linkToInventoryItem && item.linkToInventoryItem.itemID == inventoryId)
                {
                    float sqrDistance = (item.OurPosition - centre).sqrMagnitude;
                    if (foundIndex == -1 || nearestSqrDistance > sqrDistance)
                    {
                        foundIndex = index;
                        nearestSqrDistance = sqrDistance;
                    }
                }
            }

            if (foundIndex == -1)
                return null;

            return ActiveItems[foundIndex];
        }

        #endregion

    }
}
