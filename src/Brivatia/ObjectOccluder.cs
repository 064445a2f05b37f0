/*
 * Each frame, once the game and main player are ready, tests whether the player's position is
 * inside this object's `ShapeCollection`. It then shows or hides the listed GameObjects and every
 * entity found for the listed tags. `onTargetInside` chooses what being inside means, and being
 * outside does the opposite. An optional area test limits which items are changed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEditor;

namespace brivatia
{
    [RequireComponent(typeof(ShapeCollection))]
    public class ObjectOccluder : MonoBehaviour
    {
        public enum eAction
        {
            Hide,
            Show
        }

        [Header("Who is the trigger")]
        public AssetTagID triggerTarget;
        /// <summary>
        /// Cached in `Start`; `Update` does nothing while it is null.
        /// </summary>
        ShapeCollection triggerShapeCollection;

        [Header("Game Entities to show or hide")]
        public List<AssetTagID> showHideTargets;

        [Header("Objects to show or hide")]
        public List<GameObject> showHideObjects;

        [Header("Optionally you can test if objects are within this space and only")]
        public bool testItemsAreWithinArea;

        [Header("Extra optionally you can supply a different shape collection to test objects are in")]
        public ShapeCollection optionalTestItemCollection;

        [Header("What we do when target is inside triggerTarget")]
        public eAction onTargetInside = eAction.Show;

        // Start is called before the first frame update
        void Start()
        {
            triggerShapeCollection = GetComponent<ShapeCollection>();
        }

        // Update is called once per frame
        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady && (triggerShapeCollection != null))
            {
                Vector3 pos = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().WorldPosition;

                bool isInside = triggerShapeCollection.IsInside(pos, false);
                bool wanted;
                if (isInside)
                {
                    // Example: with `onTargetInside` set to Hide, a player inside gives `wanted`
                    // false and a player outside gives true.
                    wanted = (onTargetInside == eAction.Show);
                }
                else
                {
                    wanted = (onTargetInside == eAction.Hide);
                }

                SetItemsWanted(wanted);
            }
        }

        /// <summary>
        /// The optional collection takes precedence over the trigger collection when both exist.
        /// </summary>
        bool IsPositionOfItemValid(Vector3 position)
        {
            if(testItemsAreWithinArea)
            {
                if (optionalTestItemCollection)
                {
                    return optionalTestItemCollection.IsInside(position, false);
                }
                return triggerShapeCollection.IsInside(position, false);
            }
            return true;
        }

        void SetItemsWanted(bool wanted_on)
        {
            foreach (GameObject obj in showHideObjects)
            {
                // The cheap `activeSelf` comparison short-circuits the area test and avoids
                // redundant `SetActive` calls.
                if (obj.activeSelf != wanted_on
                    && IsPositionOfItemValid(obj.transform.position))
                {
                    obj.SetActive(wanted_on);
                }
            }

            foreach (AssetTagID id in showHideTargets)
            {
                // Entities are looked up by tag every frame, and `SetHidden` is applied without
                // first checking their current state.
                List<EntityBase> found = AppManagerSomerville.singleton.gameStatus.entityManager.FindEntities(id);
                foreach(EntityBase ent in found)
                {
                    if (IsPositionOfItemValid(ent.WorldPosition))
                    {
                        ent.SetHidden(!wanted_on);
                    }
                }
            }
        }
    }
}
