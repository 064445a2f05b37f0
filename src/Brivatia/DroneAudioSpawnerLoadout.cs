/*
 * Copies this loadout's occlusion-testing flag onto the first drone audio component found on or
 * under a spawned item, before the item finishes spawning; items without one are left untouched.
 */
namespace brivatia
{
    using Unity.Mathematics;
    using UnityEngine;

    using Brivatia;

    public class DroneAudioSpawnerLoadout : SpawnerLoadout
    {
        [Header("Occlusion")]
        public bool doOcclusionTesting = true;

        public override void OnPreSpawned(SpawnableItem owner)
        {
            base.OnPreSpawned(owner);

            var entityComponentDroneAudio = owner.GetComponentInChildren<EntityComponentDroneAudio>();
            if (entityComponentDroneAudio)
            {
                entityComponentDroneAudio.doOcclusionTesting = doOcclusionTesting;
            }
        }
    }
}
