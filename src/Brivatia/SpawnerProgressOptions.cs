/*
 * Holds the conditions and settings for one spawn point. IsValidSpawnPoint checks the reload point
 * first, then the required progress, then the forbidden progress, and finally rejects options that
 * set none of the three. The spawn location, player entity and inventory fields are not read by
 * this class.
 */
using UnityEngine;

namespace brivatia
{
    public class SpawnerProgressOptions : MonoBehaviour
    {
        [UnityEngine.HeaderAttribute("Spawn Conditions")]
        [UnityEngine.TooltipAttribute("What progress should be set if any")]
        public GameProgressionMarker progress;

        [UnityEngine.TooltipAttribute("Optionally check some progress hasn't been made too")]
        public GameProgressionMarker progressNotSet;

        [UnityEngine.TooltipAttribute("If we want to set a Reload Point when spawning here")]
        public GameProgressionReloadPoint reloadPoint;
        public bool useForLaterReloadPoints;

        [UnityEngine.HeaderAttribute("Spawn State")]
        public bool preventSpawning;

        [UnityEngine.TooltipAttribute("Where to spawn if conditions have been met")]
        public Transform spawnLocation;

        [UnityEngine.HeaderAttribute("Only for the main player")]
        [UnityEngine.TooltipAttribute("If we want to override the spawned entity")]
        public AssetTagID playerEntity;

        [UnityEngine.HeaderAttribute("Optional Inventory At This Point")]
        [UnityEngine.TooltipAttribute("If we want to override the inventory")]
        public InventorySetup inventorySetup;

        /// <summary>
        /// This spawn option is an editor only option
        /// </summary>
        public bool IsEditorOnlySpawnOption
        {
            get
            {
                // With no reload point and no progress markers, the option counts as editor only
                // and can never be a valid spawn point.
                return reloadPoint == null && progress == null && progressNotSet == null;
            }
        }

        /// <summary>
        /// Is this a valid spawn point?
        /// </summary>
        /// <returns>True if valid</returns>
        public bool IsValidSpawnPoint()
        {
            if(ReloadPointValid())
            {
                // A null marker passes this check; otherwise the marker must already be set in the
                // game status.
                if (progress == null || AppManagerSomerville.singleton.gameStatus.CheckGameProgress(progress))
                {
                    if (progressNotSet == null || !AppManagerSomerville.singleton.gameStatus.CheckGameProgress(progressNotSet))
                    {
                        return !IsEditorOnlySpawnOption;
                    }
                }
            }

            return false;
        }

        private bool ReloadPointValid()
        {
            if (reloadPoint == null)
            {
                // No reload point means this condition never blocks spawning.
                return true;
            }
            else if(useForLaterReloadPoints)
            {
                // With useForLaterReloadPoints, being past this reload point, as IsPastReloadPoint
                // reports, also qualifies; otherwise the active reload point's name must equal
                // this point's developerName exactly.
                return AppManagerSomerville.singleton.IsPastReloadPoint(reloadPoint);
            }
            else
            {
                return AppManagerSomerville.singleton.GetActiveReloadPointName() == reloadPoint.developerName;
            }
        }

        // Reset is called when the user hits the Reset button in the Inspector's
        // context menu or when adding the component the first time.
        void Reset()
        {
            // Defaults the spawn location to this object's own transform when the component is
            // added or reset.
            spawnLocation = transform;
        }
    }
}
