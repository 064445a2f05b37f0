/*
 * After spawn, points the first active AttachToEntityBone in the item at the configured entity,
 * which may be any Unity object. Nothing happens when no such bone is found.
 */
using UnityEngine;
using UnityEngine.AI;
using brivatia;

namespace brivatia
{
    public class SpawnerLoadoutAttachToEntity : SpawnerLoadout
    {
        [Header("Who to attach the object to")]
        [SerializeField] private Object entity;

        public override void OnSpawned(SpawnableItem owner)
        {
            var attachToBone = owner.GetComponentInChildren<AttachToEntityBone>();
            if (attachToBone)
            {
                attachToBone._entity = entity;
            }
        }
    }
}
