using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Keeps records of the items spawned by each spawner
    /// </summary>
    public class SpawnDatabase : MonoBehaviour
    {
        /// <summary>
        /// Stores spawn related data for instances
        /// </summary>
        [System.Serializable]
        public class SpawnRecord
        {
            /// <summary>
            /// Reference to the spawner object
            /// </summary>
            public BaseSpawner spawner;

            /// <summary>
            /// List of game objects spawned by this spawner
            /// </summary>
            public List<GameObject> spawnedItems;
        }

        /// <summary>
        /// All records of spawn related data
        /// </summary>
        public List<SpawnRecord> records = new List<SpawnRecord>();

        /// <summary>
        /// Reference to the instance of this class
        /// </summary>
        public static SpawnDatabase _Instance;

        /// <summary>
        /// Used to count the amount of a given class spawned
        /// </summary>
        public Dictionary<string, int> spawnTotalDictionary = new Dictionary<string, int>();

        private void Awake()
        {
            // The most recently awakened database becomes the shared instance.
            _Instance = this;
        }

        /// <summary>
        /// Get reference to the instance of this class
        /// </summary>
        public static SpawnDatabase Instance
        { 
            get 
            {
                return _Instance;
            } 
        }

        /// <summary>
        /// Fins the spawn record for a given spawner
        /// </summary>
        /// <param name="spawner">The spawner to find the record for</param>
        /// <returns></returns>
        private SpawnRecord FindRecord(BaseSpawner spawner)
        {
            for (int i = 0; i < records.Count; i++)
            {
                if (records[i].spawner == spawner)
                {
                    return records[i];
                }
            }

            return null;
        }
        /// <summary>
        /// Stat used for stories, records the total number of a spawn having spawned by type
        /// </summary>
        /// <param name="className">The spawn type</param>
        /// <returns></returns>
        public int OnClassSpawned(string className)
        {
            // Counts start at 1 on the first spawn of a class name. The returned value is the
            // count that includes this spawn.
            if (spawnTotalDictionary.ContainsKey(className))
            {
                spawnTotalDictionary[className]++;
            }
            else
            {
                spawnTotalDictionary.Add(className, 1);
            }

            return spawnTotalDictionary[className];
        }

        /// <summary>
        /// Get the total number of a class having spawned
        /// </summary>
        /// <param name="className">The spawn/class name</param>
        /// <returns></returns>
        public int TotalOfClassSpawned(string className)
        {
            // Unknown class names read as 0.
            if (spawnTotalDictionary.ContainsKey(className))
            {
                return spawnTotalDictionary[className];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Called whenever a spawner is about to finish spawning something, this lets the spawner's loadouts prepare the item
        /// </summary>
        /// <param name="spawner">The spawner reference</param>
        /// <param name="itemSpawned">The item spawned</param>
        public static void OnItemPreSpawned(BaseSpawner spawner, GameObject itemSpawned)
        {
            // Pre-spawn is skipped entirely when there is no database in the scene, so loadouts
            // get no OnPreSpawned call then.
            if (Instance == null || spawner == null)
                return;

            SpawnableItem spawnableItem = itemSpawned.GetComponent<SpawnableItem>();
            if (spawnableItem)
            {
                var loadouts = spawner.GetComponents<SpawnerLoadout>();

                // Gift spawner reference to item spawned :D
                foreach (var l in loadouts)
                {
                    l.OnPreSpawned(spawnableItem);
                }
            }
        }

        /// <summary>
        /// Called whenever a spawner has spawned something in the world, this function handles record keeping
        /// </summary>
        /// <param name="spawner">The spawner reference</param>
        /// <param name="itemSpawned">The item spawned</param>
        public static void OnItemSpawned(BaseSpawner spawner, GameObject itemSpawned)
        {
            // Without a database instance, loadouts are not run and nothing is recorded.
            if (Instance == null || spawner == null)
                return;

            // This appends a note to the spawner object on every spawn, so repeated spawns keep
            // adding lines.
            HelperEditorSettings.UpdateObjectComments(spawner.gameObject, $"I spawned {itemSpawned.name}", HelperEditorSettings.eCommentMode.Append);

            SpawnableItem spawnableItem = itemSpawned.GetComponent<SpawnableItem>();

            if (spawnableItem)
            {
                // Every loadout on the spawner object runs, in the order GetComponents returns
                // them.
                var loadouts = spawner.GetComponents<SpawnerLoadout>();
                
                // Gift spawner reference to item spawned :D
                foreach (var l in loadouts)
                {
                    l.OnSpawned(spawnableItem);
                }
            }

            // Get exisiting record or create new one if required...
            var record = Instance.FindRecord(spawner);

            if (record == null)
            {
                record = new SpawnDatabase.SpawnRecord();
                Instance.records.Add(record);
            }

            // Generate or update a record of the spawn, indexed by the spawner
            record.spawner = spawner;
            // Each spawn replaces the list, so a record holds only the latest item from that
            // spawner, and GetSpawnedItems returns at most one object.
            record.spawnedItems = new List<GameObject> { itemSpawned };

            // Purge old or unloaded spawners
            Instance.Purge();
        }

        /// <summary>
        /// Get rid of old references to spawners that are no longer around
        /// </summary>
        private void Purge()
        {
            // The index only advances when nothing was removed, because RemoveAt shifts the next
            // record into slot i.
            for (int i = 0; i < records.Count;)
            {
                // Unity's overloaded null check also treats destroyed or unloaded spawners as
                // null, so their records are dropped here.
                if (records[i].spawner == null)
                {
                    records.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Retrieve a component reference to a gameobject spawn with one of these
        /// </summary>
        /// <typeparam name="T">Component type</typeparam>
        /// <param name="gameObject">The 'spawner' object</param>
        /// <param name="ignoreError">If set to true error checking is avoided</param>
        /// <returns></returns>
        public static T FindLastSpawnedItem<T>(GameObject gameObject, bool ignoreError = false) where T: Component
        {
            if( Instance )
            {
                for(int i = 0; i < Instance.records.Count; i++)
                {
                    // Destroyed spawners are skipped, and a record with an empty list is passed
                    // over in favour of any later match.
                    if (Instance.records[i].spawner && Instance.records[i].spawner.gameObject == gameObject && Instance.records[i].spawnedItems.Count > 0)
                    {
                        // This takes the last entry, which is the most recent spawn.
                        GameObject spawnedItem = Instance.records[i].spawnedItems[Instance.records[i].spawnedItems.Count - 1];

                        if (spawnedItem)
                        {
                            // Returns null if the item lacks a T component. It does not go on to
                            // search later records.
                            return spawnedItem.GetComponent<T>();
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves all items spawned
        /// </summary>
        /// <param name="spawner">The 'spawner' that spawned the items</param>
        /// <returns>List of all objects spawned by the spawner</returns>
        public static GameObject[] GetSpawnedItems(GameObject spawner)
        {
            if (Instance)
            {
                for (int i = 0; i < Instance.records.Count; i++)
                {
                    if (Instance.records[i].spawner && Instance.records[i].spawner.gameObject == spawner)
                    {
                        return Instance.records[i].spawnedItems.ToArray();
                    }
                }
            }

            // Null, not an empty array, when the database is missing or the object has no record.
            return null;
        }
    }
}
