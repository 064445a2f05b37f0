/*
 * On each frame, shows one object and hides the other depending on whether the current player's
 * inventory owns inventoryItem. A game that is not ready, or a missing inventory, counts as not
 * owned.
 */
using UnityEngine;

namespace brivatia
{
    public class TestInventory : MonoBehaviour
    {
        public GameItemDefinition inventoryItem;

        public GameObject activateOnItemOwned;
        public GameObject activateOnItemNotOwned;

        // Start is called before the first frame update
        void Start()
        {
        }

        bool IsItemOwned()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return false;

            var inventory = AppManager.CurrentPlayerCharactersInventory;
            if (inventory == null)
                return false;

            return inventory.IsItemOwned(inventoryItem);
        }

        // Update is called once per frame
        public void Update()
        {
            bool isOwned = IsItemOwned();
            activateOnItemOwned.EnsureActive(isOwned);
            activateOnItemNotOwned.EnsureActive(!isOwned);
        }
    }
}
