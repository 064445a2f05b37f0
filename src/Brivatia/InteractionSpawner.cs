/*
 * Spawns a prefab, then rewrites the ids of SceneCommunicator transmitters and receivers inside
 * it, including inactive ones. Each id goes through the first matching search/replace pair, or
 * else becomes the spawner's own transmitterId or receiverId when that is non-empty. Nested
 * InteractionSpawners take those ids where theirs are blank. The first active interaction can be
 * started disabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class InteractionSpawner : PrefabSpawner
    {
        [Header("If you want this interaction not usable at the start then set this - then use an LGL command later to enable")]
        public bool spawnWithInteractionDisabled;


        [Header("If we spawn other InteractionSpawner then also set their transmitter/receivers (when blank) too!")]
        public bool alsoSetInteractionSpawnerIds = true;

        [Header("Do you want to replace any transmitters/receivers with new Ids?")]
        public List<IdReplacement> searchAndReplaceIds;

        [Space] [Header("Below are deprecated options for overriding id's")]
        public string transmitterId;
        public string receiverId;

        [System.Serializable]
        public class IdReplacement
        {
            public string search;
            public string replace;
        }

        protected override void DoValidate()
        {
            base.DoValidate();

            // The object is named after the transmitter id, or after the receiver id when the
            // transmitter id is empty.
            Utils.TryUpdateNameWithId(gameObject, string.IsNullOrEmpty(transmitterId) ? receiverId : transmitterId, "id");
        }

        public override GameObject OnTrySpawn()
        {
            var spawnedObject = base.OnTrySpawn();

            if (spawnedObject)
            {
                foreach (var item in spawnedObject.GetComponentsInChildren<SceneCommunicatorTransmitter>(true))
                {
                    DoSearchAndReplace(spawnedObject, ref item.id, transmitterId);
                }

                foreach (var item in spawnedObject.GetComponentsInChildren<SceneCommunicatorReceiver>(true))
                {
                    DoSearchAndReplace(spawnedObject, ref item.id, receiverId);
                }

                if (alsoSetInteractionSpawnerIds)
                {
                    foreach (var item in spawnedObject.GetComponentsInChildren<InteractionSpawner>(true))
                    {
                        // Only blank ids are filled, so a nested spawner keeps its own settings.
                        if (string.IsNullOrEmpty(item.transmitterId))
                            item.transmitterId = transmitterId;

                        if (string.IsNullOrEmpty(item.receiverId))
                            item.receiverId = receiverId;
                    }
                }

                if (spawnWithInteractionDisabled)
                {
                    // Only the first active CharacterItemInteractionBase found is disabled.
                    var interactionBase = spawnedObject.GetComponentInChildren<CharacterItemInteractionBase>();
                    if (interactionBase)
                        interactionBase.IsDisabled = true;
                }
            }

            return spawnedObject;
        }


        /// <summary>
        /// Returns whether the id changed, and the pair list takes priority over the fallback.
        /// Example: with the pair search "a", replace "b", id "a" becomes "b". Id "c" becomes
        /// optionalReplace "t" when one is given, or stays "c" when it is empty.
        /// </summary>
        bool DoSearchAndReplace(GameObject item, ref string id, string optionalReplace)
        {
            bool replaced = false;

            for (int i = 0; i < searchAndReplaceIds.Count; i++)
            {
                if (searchAndReplaceIds[i].search.Equals(id))
                {
                    id = searchAndReplaceIds[i].replace;
                    replaced = true;
                    break;
                }
            }

            if (replaced == false && string.IsNullOrEmpty(optionalReplace) == false)
            {
                id = optionalReplace;
                replaced = true;
            }
            return replaced;
        }
    }
}
