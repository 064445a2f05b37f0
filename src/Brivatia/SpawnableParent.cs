/*
 * Spawns and resets a group of spawnable items along with itself. Each override first runs the
 * base behaviour on this object, then forwards the same call to every non-null item in the
 * serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class SpawnableParent : SpawnableItem
    {
        [SerializeField]
        List<SpawnableItem> items;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);

            foreach(var item in items)
            {
                if (item)
                    item.OnSpawned(hidden);
            }
        }

        public override void ResetToSpawnedState()
        {
            base.ResetToSpawnedState();

            foreach (var item in items)
            {
                if (item)
                    item.ResetToSpawnedState();
            }
        }
    }
}
