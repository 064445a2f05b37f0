using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// This spawner is used to spawn the player
    /// </summary>
    public class PlayerMasterSpawner : EntitySpawner
    {
        /// <summary>
        /// new spawn is the player
        /// </summary>
        protected override void OnSpawned(EntityBase newEntity, SpawnerProgressOptions spawnerProgressOptions)
        {
            // The asset ID is recorded before the base handling runs, so code called from the base
            // already sees the new main player.
            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.mainPlayersAssetID = newEntity.assetTagID;

            base.OnSpawned(newEntity, spawnerProgressOptions);
        }
    }
}
