/*
 * Each frame, picks a random direction inside a square cross-section of the linked
 * BeamMeshGenerator's beam, optionally rejecting directions near the centre, and raycasts along it
 * from this object. On a hit, the particle system is moved to the hit point and optionally played;
 * with useSurfaceTag, a second effect is moved there too when the hit surface matches one of three
 * named materials.
 */
using System;
using System.Runtime.CompilerServices;

using UnityEngine;

using Unity.Burst;
using Unity.Mathematics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

using brivatia;

namespace Brivatia
{
    [ExecuteAlways]
    public class BeamParticleSpawner : MonoBehaviour
    {
        [Range(1f, 179f)]
        public float angle = 30.0f;
        public LayerMask layerMask;
        public ParticleSystem particleSystem;
        /// <summary>
        /// Maximum redraws per frame when a sample falls inside the inner mask; if every draw lands
        /// there, nothing is spawned that frame.
        /// </summary>
        public int rejectionSamples = 10;
        public bool playManually;
        public bool overrideAngle;

        public bool useInnerAngleMask;
        /// <summary>
        /// Half-width of the excluded central square as a fraction of the full half-width; 0
        /// excludes nothing.
        /// </summary>
        [Range(0,1)] public float innerAngleFactor;

        public bool useSurfaceTag;
        
        public ParticleSystem mudSurfaceVFX;

        public BeamMeshGenerator beamMeshGenerator;

        private void Update()
        {
            // Half-width of the sampling square at maxBeamDistance along local +Z; since tan is
            // sin over cos, this matches the side angle of the generator's mesh. Example: angle 30
            // and distance 10 give about 2.68.
            float edge = math.tan(math.radians(((overrideAngle ? angle : beamMeshGenerator.angle) * 0.5f)))*beamMeshGenerator.maxBeamDistance;

            float2 coords = new float2(UnityEngine.Random.Range(-edge, edge), UnityEngine.Random.Range(-edge, edge));

            if(useInnerAngleMask) {

                 // Example: factor 0.5 excludes the central quarter of the area, so with 10
                 // redraws all 11 draws land there with probability 0.25^11.
                 for (int i = 0; i < rejectionSamples; i++)
                {
                    // If the particle lies within our inner angle mask, try again
                    if (Mathf.Abs(coords.x) < edge*innerAngleFactor && Mathf.Abs(coords.y) < edge*innerAngleFactor)
                    {
                        coords = new float2(UnityEngine.Random.Range(-edge, edge), UnityEngine.Random.Range(-edge, edge));
                    }
                    else
                    {
                        break;
                    }
                }
                // We have our final position, but unlucky collision, discard.
                if (Mathf.Abs(coords.x) < edge*innerAngleFactor && Mathf.Abs(coords.y) < edge*innerAngleFactor)
                {
                    return;
                }
            }         

            // The sample is converted to world space, and the ray runs from this object's position
            // through it.
            Vector3 p = transform.TransformPoint(new float3(coords, beamMeshGenerator.maxBeamDistance));

            if (Physics.Raycast(new Ray(transform.position, p - transform.position), out RaycastHit hit, beamMeshGenerator.maxBeamDistance, layerMask))
            {
                if (particleSystem != null)
                {
                    particleSystem.transform.position = hit.point;
                    if (playManually)
                    {
                        particleSystem.Play();
                    }
                }

                if(useSurfaceTag)
                {
                     // Only colliders carrying a SurfaceMaterialTag are checked, matched by the
                     // name of its surface material asset.
                     if (hit.collider && hit.collider.TryGetComponent<SurfaceMaterialTag>(out var tag))
                     {
                         if (tag.surfaceMaterialAsset.name == "MudWet_SurfaceMaterial_Festival" || 
                             tag.surfaceMaterialAsset.name == "MudWet_SurfaceMaterial" ||
                             tag.surfaceMaterialAsset.name == "MudDry_SurfaceMaterial")
                         {
                             mudSurfaceVFX.transform.position = hit.point;
                             if (playManually)
                             {
                                mudSurfaceVFX.Play();
                             }
                         }
                     }
                 }
            }
        }

        /// <summary>
        /// Draws cyan lines to the sampling square's corners and, with the mask on, red lines to
        /// the inner square's corners.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            float edge = Mathf.Tan(Mathf.Deg2Rad * ((overrideAngle? angle : beamMeshGenerator.angle) * 0.5f)) * beamMeshGenerator.maxBeamDistance;

            //full
            Gizmos.color = Color.cyan;

            Gizmos.DrawLine(transform.position, transform.TransformPoint(new Vector3(-edge, -edge, beamMeshGenerator.maxBeamDistance)));
            Gizmos.DrawLine(transform.position, transform.TransformPoint(new Vector3(-edge, edge, beamMeshGenerator.maxBeamDistance)));
            Gizmos.DrawLine(transform.position, transform.TransformPoint(new Vector3(edge, -edge, beamMeshGenerator.maxBeamDistance)));
            Gizmos.DrawLine(transform.position, transform.TransformPoint(new Vector3(edge, edge, beamMeshGenerator.maxBeamDistance)));
            
            //inner mask
            if(useInnerAngleMask) {
                Gizmos.color = Color.red;

                float edgeMask = edge*innerAngleFactor;
                
                Gizmos.DrawLine(transform.position, transform.TransformPoint(new Vector3(-edgeMask, -edgeMask, beamMeshGenerator.maxBeamDistance)));
                Gizmos.DrawLine(transform.position, transform.TransformPoint(new Vector3(-edgeMask, edgeMask, beamMeshGenerator.maxBeamDistance)));
                Gizmos.DrawLine(transform.position, transform.TransformPoint(new Vector3(edgeMask, -edgeMask, beamMeshGenerator.maxBeamDistance)));
                Gizmos.DrawLine(transform.position, transform.TransformPoint(new Vector3(edgeMask, edgeMask, beamMeshGenerator.maxBeamDistance)));
            }
        }
    }
}
