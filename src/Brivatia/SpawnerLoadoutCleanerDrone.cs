/*
 * Copies every cleaner-drone setting onto the owner's cleaner brain when the item spawns. Nothing
 * is applied when the owner has no such brain.
 */
using UnityEngine;
using brivatia;

namespace brivatia
{
    public class SpawnerLoadoutCleanerDrone : SpawnerLoadout
    {
        [Header("Set this above 0 to limit how far the drone can see cleaning targets")]
        public float hasLimitedSearchRange = 0;

        [Header("Can this Drone still clean targets nearby targets if we come across them whilst following the player?")]
        public bool allowCleaningWhenFollowingPlayer;

        [Header("Can this Drone still go and scan nearby POI if we come across them whilst following the player?")]
        public bool allowVisitPOIWhenFollowingPlayer;

        [Header("Should this Drone follow the player when they have nothing left to do?")]
        public bool allowFollowPlayerWhenIdle;

        [Header("Set this to make the drone return to spawn point when no cleaning to be done")]
        public bool returnToSpawnPointOnIdle = true;

        [Header("Is this drone only allowed to clean targets in a specific area?")]
        public ZoneBase cleaningZone;

        /// <summary>
        /// Range only limits input in the inspector; values set from code are passed on unchanged.
        /// </summary>
        [Header("If you want to give this Drone a slight size variance set it here")]
        [Range(0.5f, 1.5f)]
        public float defaultSizeScale = 1;

        [Header("Set how big drone is by settng how much sediment they start with")]
        [Range(0f, 1f)]
        public float initialSedimentConsumed;

        public override void OnSpawned(SpawnableItem owner)
        {
            var brain = GetEntityComponent<EntityComponentAICleanerDroneBrain>(owner);
            if (brain)
            {
                // There are no sentinel values here: each field overwrites the brain's value, even
                // when left at its default.
                brain.hasLimitedSearchRange = hasLimitedSearchRange;
                brain.returnToRestPositionOnIdle = returnToSpawnPointOnIdle;
                // The rest position is this loadout's own world position at spawn time, not the
                // spawned drone's position.
                brain.RestPosition = base.transform.position;
                brain.cleaningZone = cleaningZone;
                brain.DefaultSizeScale = defaultSizeScale;
                brain.SedimentConsumed = initialSedimentConsumed;
                brain.allowCleaningWhenFollowingPlayer = allowCleaningWhenFollowingPlayer;
                brain.allowVisitPOIWhenFollowingPlayer = allowVisitPOIWhenFollowingPlayer;
                brain.allowFollowPlayerWhenIdle = allowFollowPlayerWhenIdle;
            }
        }
    }
}
