/*
 * Marks an object as placeable: a goal checks its style against the allowed types, then sets
 * goalInUse and reparents OwningTransform, which falls back to this object's own transform.
 */
using UnityEngine;

namespace brivatia
{
    public class PlacementGoalUser : MonoBehaviour
    {
        public string style;

        public PlacementGoal goalInUse { get; set; }

        public Transform attachmentPoint;
        public Transform owningTransform;

        public Transform OwningTransform
        {
            get
            {
                if (owningTransform == null)
                {
                    return transform;
                }

                return owningTransform;
            }
        }
    }
}
