/*
 * Debug menu action that spawns prefab through the entity manager at the player's position. It
 * faces world forward unless ignorePlayerRotation is off, in which case it takes the player's
 * rotation.
 */
using UnityEngine;

namespace brivatia
{
    public class RuntimeDebugScriptInstantiatePrefab : RuntimeDebugScriptBase
    {
        [Header("Prefab to instantiate at player")]
        public GameObject prefab;
        public bool ignorePlayerRotation = true;

        public override void DoValidate()
        {
            base.DoValidate();

            // A default description is filled in only when none has been written.
            if (prefab && string.IsNullOrEmpty(shortDescription))
            {
                shortDescription = string.Format("Instantiate {0} at player", prefab.name);
            }
        }

        public override void OnSelect()
        {
            EntityPlayer player = AppManagerSomerville.Helper_PlayerEntity;
            if (!player)
                return;

            Vector3 position = player.WorldPosition;
            Quaternion rotation = ignorePlayerRotation ? Quaternion.identity : player.WorldRotation;
            
            AppManagerSomerville.singleton.gameStatus.entityManager.SpawnMaster(prefab, position, rotation, null, false);
        }
    }
}
