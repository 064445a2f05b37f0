/*
 * Gives a spawned drag-around interaction the interaction areas stored on this loadout.
 */
using UnityEngine;
using brivatia;

namespace brivatia
{
    public class SpawnerLoadoutInteractionDragAround : SpawnerLoadout
    {
        public CharacterItemInteractionDragAround.InteractionArea.List interactionAreas = new CharacterItemInteractionDragAround.InteractionArea.List();


        /// <summary>
        /// Runs when the component is added or reset in the editor. It seeds the areas from the
        /// sibling PrefabSpawner's prefab so editing starts from that prefab's values.
        /// </summary>
        private void Reset()
        {
            var parent = GetComponent<PrefabSpawner>();
            if (parent)
            {
                var p = parent.prefabToSpawn;
                if (p)
                {
                    var asset = p.GetComponent<CharacterItemInteractionDragAround>();
                    if (asset)
                    {
                        interactionAreas = asset.interactionAreas;
                    }
                }
            }
        }

        public override void OnSpawned(SpawnableItem owner)
        {
            base.OnSpawned(owner);

            // Only the owner's root object is searched, and nothing changes if the component is
            // not there.
            CharacterItemInteractionDragAround i = owner.GetComponent<CharacterItemInteractionDragAround>();
            if (i)
                i.interactionAreas = this.interactionAreas;
        }
    }
}
