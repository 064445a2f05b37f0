/*
 * Resolves a list of objects set in the inspector into interaction components, matched row by row
 * with a list of special conditions. It reports the first condition whose item is in use by a
 * given interaction controller, and says whether the zone applies at a position. The cached list
 * starts empty, so EnsureInitialised has to run before CachedInteractions or
 * FirstInteractionConditionValid give results.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    // ============================================================================================

    public class HiveMindInteractionZone : MonoBehaviour
    {
        //-------------------------------------------------------------------------------------------------

        public void EnsureInitialised()
        {
            // Re-resolves only when the counts differ. If a resolve comes back short, the counts
            // stay unequal, so each later call resolves again and posts the error again.
            if (cachedInteractions.Count != interactions.Count)
            {
                cachedInteractions = ReferencingUtils.ResolveListOfItems<CharacterItemInteractionBase>(interactions);

                // Several interactions are spawners that despawn or destroy themselves when interacted with
                // ...so we check that we have the right number which will catch if one was interacted with while not in the zone
                // ...as this would invalidate this controller
                if (cachedInteractions.Count < interactions.Count)
                {
                    DebugManager.PostError(string.Format("HiveMindInteractionZone {0} has missing interactions - did interaction spawners get deleted?", name));
                }
            }
        }

        public List<CharacterItemInteractionBase>   CachedInteractions { get { return cachedInteractions; } }

        //-------------------------------------------------------------------------------------------------

        [Header("Items to control")]
        public List<Object>                 interactions;
        [Header("Any items with special conditions?")]
        public List<HiveMind.eInteractionConditions> interactionConditions;       // this must have the same number of rows as interactions, even if zeros
        protected List<CharacterItemInteractionBase> cachedInteractions = new List<CharacterItemInteractionBase>();
        [Header("Does player need to be in zone too?")]
        public ZoneBase                     optionalZone;

        //-------------------------------------------------------------------------------------------------

        public HiveMind.eInteractionConditions    FirstInteractionConditionValid(EntityComponentInteractionController interactionController)
        {
            // Taking the smaller count keeps both lists in range; for example, 3 conditions and 2
            // cached interactions check only the first 2 rows.
            int count = Mathf.Min(interactionConditions.Count, cachedInteractions.Count);
            for (int i = 0; i < count; i++)
            {
                // Rows set to None are skipped, and list order decides which condition wins when
                // several items are in use.
                if (interactionConditions[i] != HiveMind.eInteractionConditions.None
                 && interactionController.IsItemInUseByCharacter(CachedInteractions[i]))
                    return interactionConditions[i];                 
            }

            // None also comes back when nothing has been cached yet.
            return HiveMind.eInteractionConditions.None;
        }

        //-------------------------------------------------------------------------------------------------

        public bool     IsActive(Vector3 position)
        {
            // Needs this component enabled. With no zone set, any position passes; with a zone,
            // the zone must be active and contain the position.
            return enabled 
                && (optionalZone == null
                || (optionalZone.isActiveAndEnabled
                && optionalZone.IsInside(position)));
        }

        //-------------------------------------------------------------------------------------------------


    }
}
