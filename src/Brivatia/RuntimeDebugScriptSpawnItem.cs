/*
 * Debug menu action that spawns a SpawnableItem prefab a short way in front of the player through
 * the entity manager.
 */
using Brivatia;
using UnityEngine;

namespace brivatia
{
    public class RuntimeDebugScriptSpawnItem : RuntimeDebugScriptBase
    {
        [Header("Spawn in front of player")]
        public float spawnDistanceInFrontOfPlayer = 0.5f;

        [Header("To spawn at absolute angle")]
        public float overrideYaw = -1f;

        [Header("Item to spawn")]
        public SpawnableItem prefab;

        public override void DoValidate()
        {
            base.DoValidate();

            if (prefab && string.IsNullOrEmpty(shortDescription))
            {
                shortDescription = string.Format("Spawn {0} at player", prefab.name);
            }
        }

        public override void OnSelect()
        {
            EntityPlayer player = AppManagerSomerville.Helper_PlayerEntity;
            if (!player)
                return;

            Vector3 position = player.WorldPosition;
            // overrideYaw of exactly -1 means use the player's rotation; any other value is an
            // absolute yaw in degrees about world up, e.g. 90 faces along +x.
            Quaternion rotation = (overrideYaw == -1f) ? player.WorldRotation : Quaternion.AngleAxis(overrideYaw, Vector3.up);

            // Move it in front of the players position
            if (spawnDistanceInFrontOfPlayer != 0f)
            {
                // The offset follows the PositionTracker's forward, not the spawn rotation, so an
                // override yaw does not change where the item appears.
                position += (player.PositionTracker.forward * spawnDistanceInFrontOfPlayer);
            }

            AppManagerSomerville.singleton.gameStatus.entityManager.SpawnMaster(prefab.gameObject, position, rotation, null, false);
        }
    }
}
