/*
 * Overrides tuning values on a spawned APC's brain and floating mover. A field left at -1 keeps
 * the component's own value and any value above -1 replaces it. Each component is changed only if
 * the owner has it.
 */
using UnityEngine;
using brivatia;

namespace brivatia
{
    public class SpawnerLoadoutAPC : SpawnerLoadout
    {
        [Header("Set this above -1 to override beam data")]
        public float beamRadius = -1;
        public float beamFullSizePeriod = -1;

        [Header("Set these above -1 to override APC movement")]
        public float acceleration = -1;
        public float brakingAccelerationMultiplier = -1;
        public float maxSpeed = -1;
        public float slowSpeedAtDistance = -1;
        public float stopWhenInRange = -1;

        public override void OnSpawned(SpawnableItem owner)
        {
            var apc = GetEntityComponent<EntityComponentAIAPCBrain>(owner);
            if (apc)
            {
                // The test is strictly greater than -1, so 0 or -0.5 also override; only -1 and
                // lower are ignored.
                if (beamRadius > -1)
                {
                    apc.beamRadius = beamRadius;
                }
                if (beamFullSizePeriod > -1)
                {
                    apc.beamFullSizePeriod = beamFullSizePeriod;
                }
            }


            // The mover is looked up on its own, so mover overrides still apply when there is no
            // brain.
            var floatingMover = GetEntityComponent<EntityComponentFloatingMover>(owner);
            if (floatingMover)
            {
                if (acceleration > -1)
                {
                    floatingMover.acceleration = acceleration;
                }
                if (brakingAccelerationMultiplier > -1)
                {
                    floatingMover.brakingAccelerationMultiplier = brakingAccelerationMultiplier;
                }
                if (maxSpeed > -1)
                {
                    floatingMover.maxSpeed = maxSpeed;
                }
                if (slowSpeedAtDistance > -1)
                {
                    floatingMover.slowSpeedAtDistance = slowSpeedAtDistance;
                }
                if (stopWhenInRange > -1)
                {
                    floatingMover.stopWhenInRange = stopWhenInRange;
                }

            }
        }
    }
}
