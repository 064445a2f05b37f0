using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Used to spawn a prefab directly into the scene, they are not restored and can't save/load any data.
    /// </summary>
    public class PrefabSpawner : BaseSpawner
    {
        /// <summary>
        /// The spawnable item is the prefab asset itself, not a spawned instance.
        /// </summary>
        public override SpawnableItem TryGetAsSpawnableItem { get => prefabToSpawn; }

        public override bool ContainsScaling
        {
            get
            {
                // Any deviation from unit world scale, including from scaled parents, counts as
                // scaling.
                return transform.lossyScale != Vector3.one;
            }
        }

        public override Vector3 SpawnScale { get => transform.lossyScale; }
        /// <summary>
        /// The prefab to spawn
        /// </summary>
        [UnityEngine.Space]
        public SpawnableItem prefabToSpawn;
    }
}
