/*
 * Holds one owner's items as a list of ID strings, duplicates allowed, and derives from it a
 * per-ID count and the set of restricted player actions. Every add or remove goes through
 * OnItemsUpdated, which rebuilds both from scratch by looking each ID up in the game item
 * manager's catalogue and then notifies any subscriber. Count and permission queries read these
 * derived values, so they reflect the last update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class GameItemInventory
    {
        public string DebugOwnerName { get; set; } = "owner_not_set_yet"; // this will be the entity's name, it helps with debug

        private List<string> itemsOwned = new List<string>();
        private List<PlayerStatus.ePlayerAction> restrictions = new List<PlayerStatus.ePlayerAction>();
        private Dictionary<string, int> itemCount = new Dictionary<string, int>();

        /// <summary>
        /// Both this and GetItemsOwned return the internal list itself, not a copy; edits made
        /// through it skip the rebuild in OnItemsUpdated.
        /// </summary>
        public List<string> DebugGetItems()
        {
            return itemsOwned;
        }

        public List<string> GetItemsOwned()
        {
            return itemsOwned;
        }

        // you can set some default items for when a character is spawned

        public void OnReset(List<GameItemDefinition> initialItems)
        {
            // Clearing and rebuilding before adding means the subscriber sees one removal notice
            // with an empty ID, then one addition per initial item.
            itemsOwned.Clear();
            OnItemsUpdated(false, "");
            if (initialItems != null)
            {
                for (int i = 0; i < initialItems.Count; i++)
                {
                    GameItemDefinition gid = initialItems[i];
                    if (gid)
                    {
                        AddItem(gid.itemID);
                    }
                }
            }
        }

        public void AddItem(string id, bool onlyAddIfNotAlreadyPresent = false)
        {
            // By default duplicates are stored; for example adding key twice gives CountItems(key)
            // of 2.
            if (onlyAddIfNotAlreadyPresent && itemsOwned.Contains(id))
                return;

            itemsOwned.Add(id);
            OnItemsUpdated(true, id);
        }

        public bool TryRemoveItem(string id)
        {
            if (itemsOwned.Contains(id))
            {
                // List.Remove drops only the first matching entry, so one of two copies stays.
                itemsOwned.Remove(id);
                OnItemsUpdated(false, id);
                return true;
            }
            return false;
        }

        public int CountItems(string id)
        {
            if (itemCount.ContainsKey(id))
            {
                return itemCount[id];
            }
            return 0;
        }

        public bool IsItemOwned(GameItemDefinition gameItemDefinition)
        {
            // Throws if the definition passed is null.
            return itemsOwned.Contains(gameItemDefinition.itemID);
        }

        public delegate void OnInventoryUpdate(bool itemAdded, string itemId);
        public OnInventoryUpdate onInventoryUpdateDelegate;

        public bool AttemptTransfer(string itemId, GameItemInventory fromInventory)
        {
            // Succeeds at once if this inventory already holds the item, without touching the
            // source.
            if (CountItems(itemId) > 0)
            {
                return true;
            }
            // A null source creates the item from nothing; otherwise the item moves only if the
            // source held it.
            if (fromInventory == null || fromInventory.TryRemoveItem(itemId))
            {
                AddItem(itemId);
                return true;
            }
            return false;
        }




        public bool IsActionAllowed(PlayerStatus.ePlayerAction action)
        {
            if (restrictions.Contains(action))
            {
                return false;
            }
            return true;
        }

        public virtual void OnItemsUpdated(bool itemAdded, string id)
        {
            List<PlayerStatus.ePlayerAction> restrictedActions = new List<PlayerStatus.ePlayerAction>();

            // Counts and restrictions are rebuilt from the whole list every time, so cost grows
            // with the number of items held.
            itemCount.Clear();

            GameItemManager gim = AppManagerSomerville.singleton.gameItemManager;
            int count = itemsOwned.Count;
            for (int i = 0; i < count; i++)
            {
                string itemId = itemsOwned[i];
                if (!itemCount.ContainsKey(itemId))
                {
                    itemCount.Add(itemId, 1);
                }
                else
                {
                    itemCount[itemId] = itemCount[itemId] + 1;
                }

                // IDs missing from the catalogue still count but add no restrictions.
                GameItemDefinition gid = gim.FindItemDefinition(itemId);
                if (gid)
                {
                    for (int j = 0; j < gid.restrictedActions.Count; j++)
                    {
                        PlayerStatus.ePlayerAction action = gid.restrictedActions[j];
                        if (!restrictedActions.Contains(action))
                        {
                            restrictedActions.Add(action);
                        }
                    }
                }
            }
            // Replaced with a fresh list rather than edited in place.
            restrictions = restrictedActions;

            // need to inform the Abilities when they can or cannot work each frame.
            // I see there being three options ... 
            //   1 The new GameItem is responsible for telling them, but this sounds potentially problematic / tricky at a glance
            //   2 We pass this on to the player status, so it has the latest avilibiities available ...   
            //   3 Have a delegate system with a manager keeping track of objects that need updating
            if (onInventoryUpdateDelegate != null)
            {
                onInventoryUpdateDelegate(itemAdded, id);
            }

            AppManagerSomerville.RequestRefreshSceneWhenInEditor = true;
        }
    }
}
