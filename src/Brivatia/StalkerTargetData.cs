/*
 * Holds a stalker's look targets, with matching per-target time ranges and selection events, and
 * resolves entries by index, returning null for any index out of range.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
   
    public class StalkerTargetData : MonoBehaviour
    {
        public enum eMode
        {
            None,
            LookAtTargetsInOrder,
            LookAtTargetsRandomly
        }

        public eMode mode = eMode.LookAtTargetsRandomly;

        /// <summary>
        /// Entries may be references, direct objects or asset tag ids; GetLookTarget resolves each
        /// one to a Transform.
        /// </summary>
        public List<UnityEngine.Object> lookTargets;
        public List<Vector2> timeRangesAtLookTargets;
        
        [NonReorderable]
        public List<EventData> eventsOnTargetSelected;
        
        public int TotalTargets => lookTargets.Count;
        
        public Transform GetLookTarget(int index) {
            if (index >= 0 && index < lookTargets.Count)
            {
                return ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(lookTargets[index], false);
            }
            return null;
        }

        public EventData GetEventOnTargetSelected(int index)
        {
            if (index >= 0 && index < eventsOnTargetSelected.Count)
            {
                return eventsOnTargetSelected[index];
            }
            return null;
        }
    }
}
