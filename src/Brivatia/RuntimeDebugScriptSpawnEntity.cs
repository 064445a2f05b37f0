/*
 * Debug menu action that either teleports an existing entity with the prefab's asset tag to the
 * player or spawns a new one there. OnMenuOpen looks the entity up and caches it. Both the live
 * ShortDescription label and OnSelect then reflect the world as it was when the menu opened.
 */
using UnityEngine;

namespace brivatia
{
    public class RuntimeDebugScriptSpawnEntity : RuntimeDebugScriptBase
    {
        [Header("Should we teleport any existing entity")]
        public bool teleportIfAlreadyExists = true;

        [Header("Item to spawn/teleport")]
        public EntityBase prefab;


        EntityBase existingEntity;


        public override void DoValidate()
        {
            base.DoValidate();

            if (prefab && string.IsNullOrEmpty(shortDescription))
            {
                shortDescription = string.Format("Spawn{0} {1} at player", teleportIfAlreadyExists ? "/teleport" : "", prefab.name);
            }
        }

        /// <summary>
        /// This label is computed on each read and replaces the stored shortDescription; prefab
        /// must be assigned when no existing entity is used.
        /// </summary>
        public override string ShortDescription
        {
            get
            {
                if (teleportIfAlreadyExists && existingEntity)
                {
                    return string.Format("Teleport {0} to player", existingEntity.name);
                }
                else
                {
                    return string.Format("Spawn {0} at player", prefab.name);
                }
            }
        }

        public override void OnMenuOpen()
        {
            // Requires prefab to be set; a null result means the next select spawns instead of
            // teleporting.
            existingEntity = AppManagerSomerville.Helper_FindEntity(prefab.assetTagID);
        }

        public override void OnSelect()
        {
            EntityPlayer player = AppManagerSomerville.Helper_PlayerEntity;
            if (!player)
                return;

            Vector3 position = player.WorldPosition;
            Quaternion rotation = player.WorldRotation;

            if (teleportIfAlreadyExists && existingEntity)
            {
                existingEntity.OnTeleport(position, rotation, true, false);
            }
            else
            {
                AppManagerSomerville.Helper_SpawnEntity(prefab, position, rotation);
            }

        }
    }
}
