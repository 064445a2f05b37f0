/*
 * Holds the final target, the sub-target and the final yaw, each paired with a validity flag.
 */
using UnityEngine;

namespace brivatia
{
    public class EntityNavigationData 
    {
        public bool finalTargetValid;
        public Vector3 finalTargetPosition;

        public bool subTargetValid;
        public Vector3 subTargetPosition;

        public bool finalTargetYawValid;
        public float finalTargetYaw;

        /// <summary>
        /// Only the flags are cleared; the stored positions and yaw keep their old values.
        /// </summary>
        public void Clear()
        {
            finalTargetValid = false;
            subTargetValid = false;
            finalTargetYawValid = false;
        }
    }
}
