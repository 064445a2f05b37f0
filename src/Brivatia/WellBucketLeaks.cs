/*
 * Simulates a leaky well bucket each frame. While the bucket is in the water zone, a timer is
 * reset; after it leaves, water particles keep playing for a set duration. Dipping the bucket in
 * the sediment zone fills it fully. Outside that zone, while sediment remains, Update spaces
 * puddle drops by time. TryDropNewPuddle then filters them by zone and by distance, and
 * DropPuddleHere places each puddle on the ground and drains the bucket.
 */
using UnityEngine;
using DG.Tweening;
using Brivatia;
using Unity.Mathematics;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace brivatia
{
    public class WellBucketLeaks: MonoBehaviour
    {
        [Header("Drone targets - up to 2 groups of drones can share the work of cleaning")]
        public AIGroupControlCleanerDrones AIGroupForDrones;
        public AIGroupControlCleanerDrones AIGroupForDronesGroup2;

        [Header("Bucket")]
        public Transform bucketTransform;

        [Header("Filling the bucket")]
        public ZoneBase fillWithWaterInThisZone;
        public ZoneBase fillWithSedimentInThisZone;
        public ParticleSystem particlesWhileLeakingWater;
        public ParticleSystem particlesWhileDrippingSediment;

        [Header("Draining the bucket")]
        [Range(0, 1)]
        public float eachLeakReducesSedimentByThisMuch = 0.17f;
        public float waterParticlesContinueForDuration = 4.0f;

        [Header("Creating puddles")]
        public ZoneBase leakWhileInThisZone;
        public LayerMask groundLayerMask;
        public float minimumDistanceTwixtSpawnedPuddles = 1.0f;
        public float minimumTimeTwixtSpawnedPuddles = 1.0f;
        public int aiCleanerTargetCount = 4;

        /// <summary>
        /// Stays between 0 and 1: it is set to 1 in the sediment zone and lowered in clamped steps
        /// by each puddle.
        /// </summary>
        float currentSedimentInBucket = 0;
        Vector3 bucketPositionWhenLastDroppedPuddle;
        /// <summary>
        /// -1 means no puddle has been dropped yet, which lets the first drop skip the time check;
        /// DropPuddleHere resets it to 0, after which it counts up.
        /// </summary>
        float timeSincePuddleDropped = -1;
        float timeSinceBucketLeftWellWater = 0;

        void Update()
        {
            float dt = Time.deltaTime;

            bool emitWaterParticles = false;

            // fill with water?
            if (fillWithWaterInThisZone.IsInside(bucketTransform.position))
            {
                // Sediment filling, puddles and drip particles are only handled outside the water
                // zone.
                timeSinceBucketLeftWellWater = 0;
            }
            else // not in well water
            {
                timeSinceBucketLeftWellWater += Time.deltaTime;

                // Example: with the default 4 s, water particles play for the first 4 s after the
                // bucket leaves the water; after that, the flag stays false and
                // UpdateWaterParticles stops them.
                if (timeSinceBucketLeftWellWater < waterParticlesContinueForDuration)
                {
                    emitWaterParticles = true;
                }

                // is there sediment?
                bool inSediment = false;
                // The sediment zone is optional; with none assigned, sediment stays 0, so no
                // puddles form.
                if (fillWithSedimentInThisZone)
                {
                    if (fillWithSedimentInThisZone.IsInside(bucketTransform.position))
                    {
                        inSediment = true;

                        currentSedimentInBucket = 1;
                    }
                }

                // create new puddles?
                if (!inSediment && currentSedimentInBucket > 0)
                {
                    // The timer only advances after a first drop, and only on frames when the
                    // bucket holds sediment outside the sediment zone.
                    if (timeSincePuddleDropped != -1)
                    {
                        timeSincePuddleDropped += dt;
                    }

                    // Example: with a 1 s minimum, once the timer reaches 1 s every frame retries
                    // until the zone and distance checks allow a drop, and the timer keeps growing
                    // meanwhile.
                    if (timeSincePuddleDropped == -1 || timeSincePuddleDropped >= minimumTimeTwixtSpawnedPuddles)
                    {
                        TryDropNewPuddle();
                    }
                }

                // puddles also have particle effects
                PuddleParticles(inSediment);
            }

            UpdateWaterParticles(emitWaterParticles);
        }

        void UpdateWaterParticles(bool shouldEmitWaterParticles)
        {
            if (shouldEmitWaterParticles)
            {
                if (!particlesWhileLeakingWater.isPlaying)
                {
                    particlesWhileLeakingWater.Play();
                }
            }
            else if (particlesWhileLeakingWater.isPlaying)
            {
                particlesWhileLeakingWater.Stop();
            }
        }

        void PuddleParticles(bool inSediment)
        {
            if (!inSediment && currentSedimentInBucket > 0)
            {
                if (!particlesWhileDrippingSediment.isPlaying)
                {
                    particlesWhileDrippingSediment.Play();
                }
            }
            else if (particlesWhileDrippingSediment.isPlaying)
            {
                particlesWhileDrippingSediment.Stop();
            }
        }

        void TryDropNewPuddle()
        {
            Vector3 dropPosition = bucketTransform.position;

            // If the bucket is over a "leakWhileInThisZone' insist that new puddles only drop here
            // If the bucket is NOT in that zone, wait for a better time to create a puddle
            if (leakWhileInThisZone)
            {
                if (!leakWhileInThisZone.IsInside(dropPosition))
                {
                    return;
                }
            }

            // If the bucket is too close to the previous puddle, wait for a better time to create a puddle
            bool finallyYoureClearEnough = true;

            // Squared lengths avoid a square root: the default 1 gives 1, so a bucket 0.8 away
            // (0.64 squared) is too close. Before any drop the stored position is the zero vector,
            // so the first drop also needs that distance from the world origin.
            float maxMinDist = minimumDistanceTwixtSpawnedPuddles * minimumDistanceTwixtSpawnedPuddles;
            Vector3 diff = dropPosition - bucketPositionWhenLastDroppedPuddle;

            if (diff.sqrMagnitude < maxMinDist)
            {
                finallyYoureClearEnough = false;
            }

            if (finallyYoureClearEnough)
            {
                DropPuddleHere(dropPosition);
            }
        }

        void DropPuddleHere(Vector3 position)
        {
            Vector3 hitPoint = position;

            RaycastHit hit;
            // Casts 2 units straight down against groundLayerMask; on a miss, the puddle is placed
            // at the bucket position itself.
            if (Physics.Raycast(position, Vector3.down, out hit, 2f, groundLayerMask.value))
            {
                hitPoint = hit.point;
            }

            EnvironmentalSedimentSystem.AddSedimentToPuddle(hitPoint, 0.5f, eachLeakReducesSedimentByThisMuch);

            if (eachLeakReducesSedimentByThisMuch > 0)
            {
                // Example: a full bucket at 1 with 0.17 per leak goes 0.83, 0.66, 0.49, 0.32,
                // 0.15, then clamps to 0, so it makes six puddles. With an amount of 0 it never
                // drains.
                currentSedimentInBucket = Mathf.Clamp01(currentSedimentInBucket - eachLeakReducesSedimentByThisMuch);
            }

            // Time counters
            timeSincePuddleDropped = 0;
            // Stores the bucket position rather than the ground hit, so spacing is measured
            // between bucket positions.
            bucketPositionWhenLastDroppedPuddle = position;
        }
    }
}
