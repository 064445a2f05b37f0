/*
 * Switches between two visual groups by solidity, so that only one of the solid-only and
 * non-solid-only objects is active. Size is ignored here and is used by the scaled subclass.
 */
using UnityEngine;

namespace brivatia
{
    public class SedimentCoatVisualBase : EntityComponent
    {
        public GameObject   visualsSolidOnly;
        public GameObject   visualsNonSolidOnly;

        public virtual void SetDetails(bool isSolid, float size)
        {
            Utils.EnsureActive(visualsSolidOnly, isSolid);
            Utils.EnsureActive(visualsNonSolidOnly, !isSolid);
        }


    }
}
