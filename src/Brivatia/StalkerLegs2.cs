/*
 * Coordinates all child legs of one body. Each frame it reads the body's smoothed velocity,
 * chooses distance or rhythm mode, blends a leg cycle for the current speed and advances the
 * shared cycleRaw counter that times rhythm steps. It then collects one ray per leg from SetupStep
 * and schedules them as a single batched raycast job. LateUpdate waits for that job and hands each
 * leg the hit at its own index. The native buffers are sized to the legs found at Start and
 * released in OnDestroy.
 */
using System.Linq;
using brivatia;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace Brivatia
{
    [DefaultExecutionOrder(110)]
    [RequireComponent(typeof(SmoothVelocity))]
    public class StalkerLegs2 : MonoBehaviour
    {
        public LayerMask raycastMask;
        public StalkerLegCycle[] cycles;
        public StalkerLegCycle currentCycle;
        public float maxStrideLength = 1f;
        public float legSize = 1f;

        public bool fixMode;
        public float currentCycleIndex;

        public StalkerLegMode mode { get; private set; }
        
        public float hipMovementMultiplier = 1f;

        public float lastCycleRaw { get; private set; }
        public float cycleRaw { get; private set; }

        public float speed { get; private set; }
        public float maxDistanceStepSpeed { get; private set; }
        public float speedNormalised { get; private set; }
        public Vector3 direction { get; private set; }
        public float cycleDistance { get; private set; }

        public float distanceMoved { get; private set; }
        private Stalker3 stalker;
        private SmoothVelocity smoothVelocity;
        private float scale;

        private StalkerLeg2[] legs;

        private JobHandle raycastHandle;
        private NativeArray<RaycastCommand> raycastCommands;
        private NativeArray<RaycastHit> raycastResults;

        void Start()
        {
            stalker = GetComponentInParent<Stalker3>();
            // Sorting by speed is what lets LegCycleForSpeed scan for the bracketing pair.
            cycles = cycles.ToList().OrderBy((c) => c.speed).ToArray();
            mode = StalkerLegMode.Distance;
            lastCycleRaw = 0;
            cycleRaw = 0;
            speed = 0;
            speedNormalised = 0;
            direction = Vector3.forward;
            cycleDistance = 1;
            smoothVelocity = GetComponent<SmoothVelocity>();
            distanceMoved = 0;
            legs = GetComponentsInChildren<StalkerLeg2>();
            // Buffers are sized once, so legs added after Start are not raycast.
            raycastCommands = new NativeArray<RaycastCommand>(legs.Length, Allocator.Persistent);
            raycastResults = new NativeArray<RaycastHit>(legs.Length, Allocator.Persistent);
        }

        void Update()
        {
            if (stalker && stalker.freeze) return;
            
            // A zero frame time skips the whole update, including the raycasts.
            if (Time.deltaTime == 0) return;

            scale = transform.lossyScale.x;
            // Rhythm takes over above half the second-slowest cycle's speed, scaled by legSize and
            // body scale; at least two cycles are needed.
            maxDistanceStepSpeed = cycles[1].speed * legSize * scale / 2;

            speed = smoothVelocity.speed;
            direction = smoothVelocity.direction;
            distanceMoved += smoothVelocity.distance;

            if (!fixMode)
            {
                // fixMode keeps whichever mode is current.
                mode = speed < maxDistanceStepSpeed ? StalkerLegMode.Distance : StalkerLegMode.Rhythm;
            }

            currentCycle = LegCycleForSpeed(speed);
            lastCycleRaw = cycleRaw;
            cycleDistance = speed * currentCycle.cycleDuration;
            if (cycleDistance > 0)
            {
                // The counter moves one whole unit per cycle's worth of distance. Example: speed 2
                // and cycleDuration 0.5 give a cycleDistance of 1, so moving 0.1 adds 0.1.
                cycleRaw += smoothVelocity.distance / cycleDistance;
            }
            if (stalker && stalker.freeze) return;
            
            for (int i = 0; i < legs.Length; i++)
            {
                raycastCommands[i] = legs[i].SetupStep();
            }

            // Each leg's result lands at the same index as its command, which DoStep relies on.
            raycastHandle = RaycastCommand.ScheduleBatch(raycastCommands, raycastResults, 1);
            JobHandle.ScheduleBatchedJobs();
        }

        void LateUpdate()
        {
            // The job is completed even when frozen, so it never overlaps the next schedule.
            raycastHandle.Complete();

            if (stalker && stalker.freeze) return;
            
            for (int i = 0; i < legs.Length; i++)
            {
                legs[i].DoStep(raycastResults[i]);
            }
        }
        
        void OnDestroy()
        {
            raycastCommands.Dispose();
            raycastResults.Dispose();
        }

        /// <summary>
        /// Blends the two sorted cycles that bracket the speed. Example: cycle speeds 1 and 3 with
        /// legSize * scale of 1 at speed 2 give t = 0.5. Outside the range both indices are clamped
        /// to the same end cycle.
        /// </summary>
        public StalkerLegCycle LegCycleForSpeed(float speed)
        {
            // A single cycle is returned as stored, without the hip multiplier and without
            // updating currentCycleIndex.
            if (cycles.Length == 1) return cycles[0];
            int lower = 0;
            int upper = 0;
            for (int i = 0; i < cycles.Length; i++)
            {
                if (cycles[i].speed * legSize * scale < speed)
                {
                    lower = i;
                    upper = i;
                    continue;
                }
                else
                {
                    upper = i;
                    break;
                }
            }
            var cycleCompactLower = cycles[lower];
            var cycleCompactUpper = cycles[upper];
            float t = math.saturate(math.unlerp(cycleCompactLower.speed * legSize * scale, cycleCompactUpper.speed * legSize * scale, speed));
            // Exposes a fractional position between the two bracketing cycles.
            currentCycleIndex = math.lerp(lower, upper, t);
            return new StalkerLegCycle
            {
                speed = math.lerp(cycleCompactLower.speed, cycleCompactUpper.speed, t),
                cycleDuration = math.lerp(cycleCompactLower.cycleDuration, cycleCompactUpper.cycleDuration, t),
                liftPeriod = math.lerp(cycleCompactLower.liftPeriod, cycleCompactUpper.liftPeriod, t),
                offsetLeft = math.lerp(cycleCompactLower.offsetLeft, cycleCompactUpper.offsetLeft, t),
                offsetFront = math.lerp(cycleCompactLower.offsetFront, cycleCompactUpper.offsetFront, t),
                hipOffsetScale = math.lerp(cycleCompactLower.hipOffsetScale, cycleCompactUpper.hipOffsetScale, t) * hipMovementMultiplier,
                hipOffsetY = math.lerp(cycleCompactLower.hipOffsetY, cycleCompactUpper.hipOffsetY, t),
                shrinkAmount = math.lerp(cycleCompactLower.shrinkAmount, cycleCompactUpper.shrinkAmount, t)
            };
        }
    }
}
