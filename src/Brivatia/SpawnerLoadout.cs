/*
 * Base for components that adjust a spawned item. OnPreSpawned and OnSpawned are empty hooks that
 * subclasses override. GetEntityComponent reads from the EntityBase on the owner's own object and
 * returns null when there is none.
 */
using brivatia;
using UnityEngine;

namespace brivatia
{
    public class SpawnerLoadout : MonoBehaviour
    {
        public T GetEntityComponent<T>(SpawnableItem owner) where T : EntityComponent
        {
            var ourEntity = owner.GetComponent<EntityBase>();
            if (ourEntity)
                return ourEntity.GetEntityComponent<T>();

            return null;
        }

        public virtual void OnPreSpawned(SpawnableItem owner) { }
        public virtual void OnSpawned(SpawnableItem owner) { }
    }
}
