/*
 * Gives the point that others stare at when they look at this object: the optional transform if
 * one is set, otherwise this object's own transform.
 */
using UnityEngine;

namespace brivatia
{
    // ============================================================================================

    public class LookAtTarget : MonoBehaviour
    {
        //-------------------------------------------------------------------------------------------------

        [Header("When others look at an object with this component - this is where they will stare at")]
        public Transform                optionalTargetToLookAt;

        //-------------------------------------------------------------------------------------------------

        public Transform GetLookTarget()
        {
            // With no transform set, the object itself is the look point, so this never returns
            // null.
            if (optionalTargetToLookAt == null)
            {
                return transform;
            }
            return optionalTargetToLookAt;
        }

        //-------------------------------------------------------------------------------------------------
    }
}
