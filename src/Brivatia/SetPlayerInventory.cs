/*
 * Applies inventory changes to the current player once the game and main player are ready: an
 * optional setup replaces the inventory, then items are given and removed. Afterwards the
 * component destroys itself or, if told to stay, waits until it is enabled again to repeat.
 */
using UnityEngine;

namespace brivatia
{
    public class SetPlayerInventory : MonoBehaviour
    {
        [Header("Use an Existing Setup")]
        [SerializeField]
        private InventorySetup setup;
        [Header("Give Individual items to Player")]
        [SerializeField]
        private GameItemDefinition[] toGive;
        [Header("Remove Individual items from Player")]
        [SerializeField]
        private GameItemDefinition[] toRemove;
        [Space]
        [SerializeField]
        private bool destroyWhenDone = true;

        private bool done;

        void Update()
        {
            if (!done && AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                GameItemInventory inventory = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.inventory;
                if (inventory != null)
                {
                    if (setup)
                    {
                        // Resetting first makes the inventory match the setup list before the
                        // individual additions.
                        inventory.OnReset(null);
                        foreach (var w in setup.items)
                        {
                            inventory.AddItem(w.itemID);
                        }
                    }

                    foreach (var item in toGive)
                    {
                        inventory.AddItem(item.itemID);
                    }

                    // Removals run last, so they also apply to items just added above.
                    foreach (var item in toRemove)
                    {
                        inventory.TryRemoveItem(item.itemID);
                    }
                }

                // Reached even if the inventory was null, so the component still finishes without
                // applying anything.
                if (destroyWhenDone)
                {
                    SomervilleUtils.EnsureLegalDestroy(this);
                }
                else
                {
                    done = true;
                }

            }
        }

        private void OnEnable()
        {
            done = false;
        }
    }
}
