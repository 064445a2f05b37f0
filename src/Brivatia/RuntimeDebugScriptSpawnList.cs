/*
 * Debug menu action that spawns the prefabs in turn at the player, one per select, optionally
 * destroying the current player first.
 */
using System;
using UnityEngine;

namespace brivatia
{
    public class RuntimeDebugScriptSpawnList : RuntimeDebugScriptBase
    {
        public int startIndex = 0;
        public SpawnableItem[] prefabs;

        [Header("If these are player characters then ...")]
        public bool killPlayerBeforeSpawning = false;


        [NonSerialized]
        int currentIndex = -1;


        public override void OnSelect()
        {
            // -1 marks a list not yet started; NonSerialized keeps it out of saved data, so
            // selection begins at startIndex.
            if (currentIndex == -1)
            {
                currentIndex = startIndex;
            }
            // An out-of-range startIndex falls back to 0; e.g. three prefabs and startIndex 1
            // spawn 1, 2, 0, 1 on successive selects.
            if (currentIndex >= prefabs.Length)
            {
                currentIndex = 0;
            }

            if (killPlayerBeforeSpawning)
            {
                AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(AppManagerSomerville.Helper_PlayerEntity);
            }

            Vector3 position = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
            Quaternion rotation = AppManagerSomerville.Helper_PlayerEntity.WorldRotation;
            AppManagerSomerville.Helper_SpawnMaster(prefabs[currentIndex], position, rotation);

            currentIndex++;
            if (currentIndex >= prefabs.Length)
            {
                currentIndex = 0;
            }
        }

    }
}
