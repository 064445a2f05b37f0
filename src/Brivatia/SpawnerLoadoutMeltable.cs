/*
 * When an item spawns with an EntityAnimated, gives it a meltable component, copies both materials
 * into it and then applies them. Other items are left unchanged.
 */
using AK.Wwise;
using UnityEngine;

namespace brivatia
{
    public class SpawnerLoadoutMeltable : SpawnerLoadout
    {
        public Material sedimentMat = default(Material);
        public Material dissolvedMat = default(Material);

        public override void OnSpawned(SpawnableItem owner)
        {
            var entity = owner.GetComponent<EntityAnimated>();
            if (entity)
            {
                var emOwner = entity.AddNewEntityComponent<EntityComponentMeltable>();
                emOwner.sedimentMat = sedimentMat;
                emOwner.dissolvedMat = dissolvedMat;
                emOwner.SetMaterial();
            }
        }

    }

}
