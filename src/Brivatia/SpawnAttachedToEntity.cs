using UnityEngine;
namespace brivatia
{
    /// <summary>
    /// Connect a spawned item to and entity making the entity carry it, ideal for displacements - works like deployable doors
    /// </summary>
    [AddComponentMenu("brivatia/Spawning/Spawn Attached To Entity")]
    public class SpawnAttachedToEntity : SpawnerLoadout
    {
        public override void OnSpawned(SpawnableItem owner)
        {
            var aem = this.GetEntityComponent<EntityComponentAttachEntity>(owner);

            if (aem)
            {
                // Attach asap after entity init
                aem.spawnAttached = true;
            }
        }
    }
}
