/*
 * Each frame, once the app manager and its game status exist (and the game is ready, if
 * spawnWhenGameIsReady is set), spawns one entity every spawnDelay seconds through the entity
 * manager until totalToSpawn have succeeded, then deactivates its own GameObject.
 */
using brivatia;
using UnityEngine;

namespace brivatia
{
    public class Deprecated_SpawnerBase : MonoBehaviour
    {
        [Header("Select the prefab directly or choose the ID of the entity you wish to spawn")]
        public SpawnableItem prefabToSpawn;
        public AssetTagID assetToSpawn;

        [Header("Only spawn this when game is ready/level loaded.")]
        public bool spawnWhenGameIsReady;

        [Header("Optional Parameters")]
        public AssetTagID overrideEntityAssetID;
        public bool spawnHidden;

        public int totalToSpawn = 1;
        public float spawnDelay;
        public bool useRandomOffset;
        public Vector3 randomOffset = Vector3.zero;

        private int totalSpawned;
        private float timer;

        private void Update()
        {
            if (!AppManagerSomerville.IsInUse) return;
            if (!AppManagerSomerville.singleton.gameStatus) return;

            if (spawnWhenGameIsReady)
            {
                if (!AppManagerSomerville.IsGameReady) return;
            }

            // totalSpawned only rises when a spawn succeeds, so failed attempts are retried on
            // later frames. Deactivating the GameObject stops Update from running again.
            if (totalSpawned >= totalToSpawn)
            {
                gameObject.SetActive(false);
                return;
            }

            float dt = Time.deltaTime;
            timer += dt;

            if (timer >= spawnDelay)
            {
                OnTrySpawn();
                // Subtracting keeps any leftover time instead of resetting to zero. With
                // spawnDelay 0, one spawn is attempted every frame.
                timer -= spawnDelay;
            }
        }

        public virtual SpawnableItem OnTrySpawn()
        {
            var em = AppManagerSomerville.singleton.gameStatus.entityManager;

            Vector3 pos = transform.position;
            if (useRandomOffset)
            {
                // Random.Range(0, x) minus x/2 centres the offset on the spawner. For example, x =
                // 4 gives a shift between -2 and 2.
                pos.x += Random.Range(0, randomOffset.x) - (randomOffset.x * 0.5f);
                pos.y += Random.Range(0, randomOffset.y) - (randomOffset.y * 0.5f);
                pos.z += Random.Range(0, randomOffset.z) - (randomOffset.z * 0.5f);
            }

            Quaternion rot = transform.rotation;
            // A set prefab reference takes priority over assetToSpawn.
            SpawnableItem item = (prefabToSpawn) ? em.SpawnHelper(prefabToSpawn, pos, rot, null, spawnHidden, overrideEntityAssetID) : em.SpawnHelper(assetToSpawn, pos, rot, null, spawnHidden, overrideEntityAssetID);

            if (item)
            {
                totalSpawned++;
            }

            return item;
        }
    }
}
