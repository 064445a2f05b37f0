/*
 * When the item spawns, makes sure localItem is active through Utils.EnsureActive.
 */
using UnityEngine;
using brivatia;

namespace brivatia
{
    public class SpawnerLoadoutEnabler : SpawnerLoadout
    {
        [Header("What we enable?")]
        public GameObject localItem;

        public override void OnSpawned(SpawnableItem owner)
        {
            Utils.EnsureActive(localItem, true);
        }
    }
}
