/*
 * Holds serialized settings and no logic. The defaults are a 0.75 slowdown factor, at most 4
 * footsteps, 2 distance and 4 time between spawns, and a 0.25 drain.
 */
using UnityEngine;

namespace brivatia
{
    public class SedimentFootstepsData:MonoBehaviour
    {
        public SedimentFootstepInstance footstepPrefab;
        [Header("Does the player gets slowed down when they have sediment on them?")]
        public float applySpeedSlowdownWhenCoatedInSediment = 0.75f;

        public int maxFootstepsAtOnce = 4;
        public float minimumDistanceTwixtSpawnedFootsteps = 2;
        public float minimumTimeTwixtSpawnedFootsteps = 4;

        [Header("Should the character lose sediment as footprints are produced?")]
        public float footStepsDrainAmount = 0.25f;
    }
}
