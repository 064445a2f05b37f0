/*
 * Keeps the catalogue of item definitions and one inventory per character, keyed by the character
 * tag's name. GetInventory creates and stores an empty inventory the first time a name is asked
 * for, so later calls with any tag of the same name share it. Definitions and default setups are
 * found by linear search, returning null when nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class GameItemManager : MonoBehaviour
    {
        private Dictionary<string, GameItemInventory> inventoryDictionary = new Dictionary<string, GameItemInventory>();

        public Dictionary<string, GameItemInventory> GetInventoryDictionary()
        {
            return inventoryDictionary;
        }


        [Header("Set this to dump out all inventory contents ...")]
        public bool showDebug;

        public List<GameItemDefinition> itemCatalogue;

        [Header("Which of the above items give the player special powers")]
        public GameItemDefinition primaryPowerItem;
        public GameItemDefinition secondaryPowerItem;
        public GameItemDefinition comboPowerItem;

        [Header("Here you can specify the default inventory a character will get when they spawn")]
        public List<InventorySetup> defaultInventorysPerCharacter;

        public InventorySetup TryGetDefaultInventorySetup(AssetTagID id)
        {
            for (int i = 0; i < defaultInventorysPerCharacter.Count; i++)
            {
                // The first setup whose character matches wins; with duplicates later entries are
                // never reached.
                if (defaultInventorysPerCharacter[i].onlyForCharacter == id)
                {
                    return defaultInventorysPerCharacter[i];
                }
            }
            return null;
        }

        public GameItemInventory GetInventory(AssetTagID id)
        {
            GameItemInventory gii = null;
            // A null tag yields null and nothing is stored.
            if (id != null)
            {
                if (inventoryDictionary.ContainsKey(id.name))
                {
                    gii = inventoryDictionary[id.name];
                }
                else
                {
                    // Created inventories start empty; default items are not added here.
                    gii = new GameItemInventory();
                    gii.DebugOwnerName = id.name;
                    inventoryDictionary.Add(id.name, gii);
                }
            }
            return gii;
        }

        public GameItemDefinition FindItemDefinition(string id)
        {
            int count = itemCatalogue.Count;
            for (int i = 0; i < count; i++)
            {
                GameItemDefinition gid = itemCatalogue[i];
                // Exact, case-sensitive match on each definition's cached name-based ID.
                if (gid.itemID.Equals(id))
                {
                    return gid;
                }
            }
            return null;
        }
    }
}
