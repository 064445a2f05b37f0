/*
 * Enables the listed GameObjects only while the saved furthest checkpoint lies between two reload
 * points, inclusive, and disables them otherwise. Update runs the check each frame, but only once
 * the app manager, game definition, progression master and platform manager all exist.
 * DoesProgressMatch then asks the progression master to compare each bound with the saved
 * checkpoint name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class FurthestProgressDrivenEnabler : MonoBehaviour
    {
        [Header("Only when progress is between (or matches)")]
        public GameProgressionReloadPoint startInclusive;
        public GameProgressionReloadPoint endInclusive;

        [Header("then these objects will be enabled ...")]
        public List<GameObject> enable;


        public bool DoesProgressMatch()
        {
            PlatformSaveManager saveManager = AppManagerSomerville.singleton.platformManager.GetSaveManager();
            // A missing save manager or missing save data makes the test false, so every listed
            // object is disabled.
            GameSaveDataAndSettings gameSaveData = saveManager ? saveManager.GetSaveData() : null;

            if (gameSaveData != null)
            {
                GameProgressionDefinitionMaster gameProgressionDefinitionMaster = AppManagerSomerville.singleton.masterGameDefinition.gameProgressionDefinitionMaster;

                int beforeCheckpoint = gameProgressionDefinitionMaster.CompareReloadPointsPositions(startInclusive, gameSaveData.furthestCheckpointName);
                int afterCheckpoint = gameProgressionDefinitionMaster.CompareReloadPointsPositions(endInclusive, gameSaveData.furthestCheckpointName);

                // The checkpoint matches when the comparison gives at most zero against the start
                // and at least zero against the end. What the sign means is decided by
                // CompareReloadPointsPositions.
                return (beforeCheckpoint <= 0 && afterCheckpoint >= 0);
            }
            else
            {
                return false;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (!AppManagerSomerville.singleton || !AppManagerSomerville.singleton.masterGameDefinition || !AppManagerSomerville.singleton.masterGameDefinition.gameProgressionDefinitionMaster || !AppManagerSomerville.singleton.platformManager)
                return;

            bool matches = DoesProgressMatch();

            for (int i = 0; i < enable.Count; i++)
            {
                Utils.EnsureActive(enable[i], matches);
            }

        }
    }
}
