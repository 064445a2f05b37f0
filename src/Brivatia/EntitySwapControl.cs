using System.Collections.Generic;
using UnityEngine;

namespace brivatia {
    /// <summary>
    /// Debug tool that swaps which spawner's entity is in the world, carrying the old entity's
    /// position over to the new one.
    /// </summary>
    public class EntitySwapControl : MonoBehaviour {
        public bool isActive = true;

        public List<EntitySpawner> spawners;
        public List<KeyCode> slotsHotKey;
        public KeyCode useHotKey = KeyCode.Space;
        public int defaultSpawnerLimit = 2;

        int currentIndex;

        void Update() {
            if (!isActive) {
                return;
            }

            if (Input.GetKeyDown(useHotKey)) {
                int newIndex = currentIndex + 1;

                // Cycling stops at whichever is smaller, the spawner count or the limit; with
                // limit 2 it only alternates between slots 0 and 1.
                if (newIndex >= spawners.Count || newIndex >= defaultSpawnerLimit) {
                    newIndex = 0;
                }

                DoAction(newIndex);
            }

            for (int slot = 0; slot < slotsHotKey.Count; slot++) {
                // Slot keys can pick any index below the key count, past the cycle limit, so each
                // key needs a matching spawner.
                if (Input.GetKeyDown(slotsHotKey[slot])) {
                    DoAction(slot);
                }
            }
        }

        void DoAction(int newIndex) {
            // move previous object to now then delete it
            Vector3 pos = Vector3.zero;
            Quaternion rot = Quaternion.identity;
            bool relocate = false;

            EntitySpawner currentItem = spawners[currentIndex];

            if (currentItem) {
                EntityBase ent = currentItem.DebugGetLastEntitySpawnedOrShared(true);

                if (ent == null) {
                    // If the current spawner has no entity, it looks for an existing entity of the
                    // current type to replace.
                    ent = AppManagerSomerville.singleton.gameStatus.entityManager.FindFirstEntity(currentItem.entityToSpawn);
                }

                if (ent) {
                    pos = ent.WorldPosition;
                    rot = ent.WorldRotation;
                    AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(ent);
                    relocate = true;
                }
            }

            // switch to new and move and spawn if we are going to
            currentIndex = newIndex;
            currentItem = spawners[currentIndex];

            if (currentItem) {
                if (relocate) {
                    // Moves the spawner itself, so later spawns from it also start at this spot.
                    currentItem.transform.position = pos;
                    // rotation doesn't matter as set by rigidbody
                }

                currentItem.OnTrySpawn();
            }
        }
    }
}
