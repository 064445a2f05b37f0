/*
 * Holds per-performance animation settings: the trigger to fire, its length, and flags for look IK
 * and exact placement.
 */
using UnityEngine;

namespace brivatia
{
    public class BespokeAnimationData : MonoBehaviour
    {
        public EntityAICommandSetDogCommand.eBespokePerformance performance;

        public bool disableLookIK;
        public string trigger = "trigger_bark_at_door";
        public float length = 4.7f;
        public bool requiresExactLocation = true;
    }
}
