/*
 * Turns a beam into a spherical wind zone at the point where the beam's forward ray ends, and
 * publishes that zone both to shaders and to gameplay queries. Each enabled instance joins a
 * shared static list. Update raycasts along the forward axis up to the generator's maximum
 * distance. It puts the zone centre at the hit point, or at the ray's end on a miss, sizes the
 * radius from the beam's cone, and writes global shader vectors. GetActiveBeamWindZoneInfo then
 * uses the centres and radii cached by the last Update to pick the zone nearest a point.
 */
using System;
using System.Collections.Generic;
using Brivatia;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using Random = Unity.Mathematics.Random;

namespace Brivatia
{
    [ExecuteAlways]
    [RequireComponent(typeof(BeamMeshGenerator))]
    public class BeamWindZone : MonoBehaviour
    {
        public float windStrengthFactor = 1.0f;
        public float windFrequencyFactor = 1.0f;
        public float windZoneRadiusOffset = 0f;
        public float beamWindZoneSpeed;
        /// <summary>
        /// Exponent applied to the normalised distance in GetActiveBeamWindZoneInfo. At 1 the
        /// falloff is linear; below 1 the factor rises toward 1 sooner, so wind fades faster near
        /// the centre. For example, a point at a quarter of the radius with hardness 0.5 gets
        /// factor 0.5.
        /// </summary>
        [Range(0,1)]
        public float zoneHardness;
        
        [Header("Wind bending")]
        public float windBendingStrength;
        public float windBendingFrequency = 1f;
        public float windBendingSpeed;
        public float windBendingRadiusOffset = 0f;

        /// <summary>
        /// Shared by every instance; OnEnable adds and OnDisable removes, so only enabled zones can
        /// be found by queries.
        /// </summary>
        [NonSerialized]
        private static readonly List<BeamWindZone> activeBeamWindZones = new();

        private BeamMeshGenerator beamGenerator;
        Vector3 windZonePosition;
        float windZoneRadius;
        float windBendingZoneRadius;

        public struct QueryInfo
        {
            public float strength;
            public float frequency;
            public float speed;
            public float distanceToCentre;
            public float radius;
            public float distanceFactor;
        }
        
        /// <summary>
        /// Only the single nearest centre is considered. If the point lies outside that zone's
        /// radius the method returns false, even when a farther zone would contain it. Inside the
        /// zone, speed and strength fade from their full values at the centre to zero at the edge.
        /// Example: radius 4, distance 2, hardness 1 gives factor 0.5 and half of
        /// windStrengthFactor.
        /// </summary>
        public static bool GetActiveBeamWindZoneInfo(float3 position, out QueryInfo queryInfo)
        {
            queryInfo = default;
            
            BeamWindZone closest = null;
            float closestDistanceSq = float.MaxValue;

            for (var i = 0; i < activeBeamWindZones.Count; i++)
            {
                var beamWindZone = activeBeamWindZones[i];
                var distanceSq = math.distancesq(beamWindZone.windZonePosition, position);
                
                if (distanceSq < closestDistanceSq)
                {
                    closest = beamWindZone; 
                    closestDistanceSq = distanceSq;
                }
            }

            if (closest)
            {
                var distance = math.sqrt(closestDistanceSq);
                // Uses <=, so a point exactly on the edge still counts and gets distanceFactor 1,
                // which makes strength and speed zero.
                if (distance <= closest.windZoneRadius)
                {
                    var distanceFactor = math.unlerp(0f, closest.windZoneRadius, distance);
                    distanceFactor = math.pow(distanceFactor, closest.zoneHardness);
                    queryInfo.distanceToCentre = distance;
                    queryInfo.distanceFactor = distanceFactor;
                    queryInfo.frequency = closest.windFrequencyFactor;
                    queryInfo.speed = math.lerp(closest.beamWindZoneSpeed, 0f, distanceFactor);
                    queryInfo.strength = math.lerp(closest.windStrengthFactor, 0f, distanceFactor);
                    return true;
                }
            }

            return false;
        }

        private BeamMeshGenerator BeamGenerator
        {
            get
            {
                if (beamGenerator == null)
                {
                    beamGenerator = GetComponent<BeamMeshGenerator>();
                }

                return beamGenerator;
            }
        }

        private void OnEnable()
        {
            activeBeamWindZones.Add(this);
        }

        void Update()
        {
            // The ray is bounded by the generator's maxBeamDistance and filtered by its layer mask
            // cast to int.
            if (Physics.Raycast(transform.position, transform.forward, out var hit, BeamGenerator.maxBeamDistance, (int)BeamGenerator.layerMask))
            {
                windZonePosition = hit.point;
                // Cone cross-section radius at the hit: tan(half angle) times distance, plus the
                // offset. For example, a 30° beam hitting at 10 units gives tan 15° ≈ 0.268, so
                // about 2.68 plus windZoneRadiusOffset.
                windZoneRadius = Mathf.Tan(math.radians(BeamGenerator.angle * 0.5f)) * hit.distance + windZoneRadiusOffset;
                windBendingZoneRadius = Mathf.Tan(math.radians(BeamGenerator.angle * 0.5f)) * hit.distance + windBendingRadiusOffset;
            }
            else
            {
                // On a miss the zone sits at the full beam length and is sized for that distance.
                windZonePosition = transform.position + transform.forward * BeamGenerator.maxBeamDistance;
                windZoneRadius = Mathf.Tan(math.radians(BeamGenerator.angle * 0.5f)) * BeamGenerator.maxBeamDistance + windZoneRadiusOffset;
                windBendingZoneRadius = Mathf.Tan(math.radians(BeamGenerator.angle * 0.5f)) * BeamGenerator.maxBeamDistance + windBendingRadiusOffset;
            }
            
            // Every active zone writes the same global names, so with several zones the shaders
            // see whichever one updated last in the frame.
            Shader.SetGlobalVector("_GLOBAL_BeamWindDirection", transform.forward);
            Shader.SetGlobalVector("_GLOBAL_BeamWindZone", new float4(windZonePosition, windZoneRadius));
            // Packed as strength, frequency, speed, hardness in x, y, z, w.
            Shader.SetGlobalVector("_GLOBAL_BeamWindZoneProperties", new float4(windStrengthFactor, windFrequencyFactor, beamWindZoneSpeed, zoneHardness));
            // Component order differs from the zone properties: frequency and strength are
            // swapped, and w holds the bending radius.
            Shader.SetGlobalVector("_GLOBAL_BeamWindBendingProperties", new float4(windBendingFrequency, windBendingStrength, windBendingSpeed, windBendingZoneRadius));
        }

        void OnDisable()
        {
            // Only the zone vector is zeroed, giving radius 0. The other globals keep their last
            // values.
            Shader.SetGlobalVector("_GLOBAL_BeamWindZone", new float4(0, 0, 0, 0));
            activeBeamWindZones.Remove(this);
        }

        /// <summary>
        /// Yellow shows the wind zone radius and green shows the bending radius, both around the
        /// cached centre.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(windZonePosition, windZoneRadius);
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(windZonePosition, windBendingZoneRadius);
        }
    }
}
