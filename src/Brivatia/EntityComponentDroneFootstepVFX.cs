/*
 * Plays footstep particles under a drone. Each LateUpdate, while the game is ready and not paused,
 * a short downward raycast finds the ground and its surface material. The effect for that material
 * is then placed at the hit point, optionally tinted with a mud colour, and kept playing. Effect
 * instances are created once per source prefab and cached for reuse, and losing the ground or
 * changing material stops the current instance. OnDetection reads the fields that
 * UpdateFeetRaycasts fills, so the raycast must run first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EntityComponentDroneFootstepVFX : MonoBehaviour
    {
        /// <summary>
        /// Only one set exists; both switches in OnDetection branch on it to pick the material's
        /// effect group and then the effect.
        /// </summary>
        public enum EffectSet
        {
            Drone,
        }

        [Header("Effect Selection")]
        public EffectSet fxSet;
        [Tooltip("Which layers should be used when raycasting for footstep collisions.")]
        public LayerMask layersToCheck;

        [Header("Detection Config")]
        [Tooltip("How far below the feet does the ground need to be to be registered as an impact")]
        public float raycastDistance = 0.2f;

        /// <summary>
        /// Keyed by the instance ID of the effect prefab, so each distinct prefab is instantiated
        /// under this transform at most once and reused afterwards.
        /// </summary>
        Dictionary<int, ParticleSystem> particleSystemInstances = new Dictionary<int, ParticleSystem>();

        [Header("Positioning")]
        [Tooltip("Local space offset to where effects are spawned")]
        public Vector3 positionOffset = Vector3.zero;

        // Current state for the spawning.
        bool isOnGround = false;
        Collider groundCollider;
        Vector3 impactPosition;
        Vector3 surfaceNormal;

        // Current material at the feet position
        SurfaceMaterialAsset surfaceMaterial;
        /// <summary>
        /// surfaceMaterial is the last material detected and is kept when the ray misses or the
        /// query fails; currentSurfaceMaterial trails it so that a change is noticed exactly once.
        /// </summary>
        SurfaceMaterialAsset currentSurfaceMaterial;

        /// <summary>
        /// Kept between frames, so when no mud material matches, the previous tint is applied
        /// again.
        /// </summary>
        Color colorToSet;

        ParticleSystem footstepParticleSystemInstance;

        void UpdateFeetRaycasts()
        {
            RaycastHit hitInfo;
            Ray rightFootRay = new Ray(transform.position, Vector3.down);

            if (Physics.Raycast(rightFootRay, out hitInfo, raycastDistance, layersToCheck.value))
            {
                isOnGround = true;
                groundCollider = hitInfo.collider;
                impactPosition = hitInfo.point;
                surfaceNormal = hitInfo.normal;

                SurfaceMaterialAsset surfaceMaterialDetected;
                // If the hit collider yields no material, the previously detected one stays in
                // place.
                if (SurfaceMaterialManager.QuerySurfaceMaterial(hitInfo.collider, out surfaceMaterialDetected))
                {
                    surfaceMaterial = surfaceMaterialDetected;
                }
            }
            else
            {
                isOnGround = false;
                if (footstepParticleSystemInstance)
                {
                    footstepParticleSystemInstance.Stop();
                }
            }

            // If current detected surface changed, clear current instance
            if (currentSurfaceMaterial != surfaceMaterial)
            {
                // Stopping here lets the next OnDetection start playback again, possibly on a
                // different cached instance for the new material.
                currentSurfaceMaterial = surfaceMaterial;

                if (footstepParticleSystemInstance)
                {
                    footstepParticleSystemInstance.Stop();
                }
            }
        }

        public void LateUpdate()
        {
            // Nothing runs while the game is not ready, is paused or is shutting down, so
            // instances keep whatever play state they already had.
            if (!AppManagerSomerville.IsGameReadyAndNotPausedOrShuttingDown)
            {
                return;
            }

            UpdateFeetRaycasts();

            OnDetection();
        }

        void OnDetection()
        {
            if (surfaceMaterial && isOnGround)
            {
                ParticleSystem footstepEffect = null;
                SurfaceMaterialAsset.FootstepParticleSystemGroup footstepParticleSystemGroup = null;

                switch (fxSet)
                { 
                    case EffectSet.Drone:
                        footstepParticleSystemGroup = footstepParticleSystemGroup = surfaceMaterial.droneFootstepEffects;
                        break;
                }

                switch (fxSet)
                {
                    case EffectSet.Drone:
                        footstepEffect = footstepParticleSystemGroup.runningFootstepEffect;
                        break;
                }

                // usually new mats won't have an idle logic, so if brand new material, apply default
                if (footstepEffect == null)
                {
                    // currentSurfaceMaterial equals surfaceMaterial at this point, because
                    // UpdateFeetRaycasts has just synced them.
                    footstepEffect = currentSurfaceMaterial.defaultFootstepEffect;
                }

                if (footstepEffect)
                {
                    // Cleared so that the null check below can tell a freshly created instance
                    // apart from one that must be fetched from the cache.
                    footstepParticleSystemInstance = null;

                    // Look up cache for instance
                    if (!particleSystemInstances.ContainsKey(footstepEffect.GetInstanceID()))
                    {
                        footstepParticleSystemInstance = Instantiate(footstepEffect, transform);

                        // Cache it
                        particleSystemInstances.Add(footstepEffect.GetInstanceID(), footstepParticleSystemInstance);
                    }

                    if (footstepParticleSystemInstance == null)
                    {
                        particleSystemInstances.TryGetValue(footstepEffect.GetInstanceID(), out footstepParticleSystemInstance);
                    }


                    if (footstepParticleSystemInstance)
                    {
                        // The offset is given in local space and turned into a world direction, so
                        // it follows the drone's rotation. The rotation aims the effect along the
                        // drone's forward, with its up along the surface normal.
                        footstepParticleSystemInstance.transform.position = impactPosition + transform.TransformDirection(positionOffset);
                        footstepParticleSystemInstance.transform.rotation = Quaternion.LookRotation(transform.forward, surfaceNormal);

                        // Try alter color by materials 
                        if (currentSurfaceMaterial.canPaintCharacter && currentSurfaceMaterial.mudMaterialsConnected.Length > 0)
                        {
                            for (int i = 0; i < currentSurfaceMaterial.mudMaterialsConnected.Length; i++)
                            {
                                var surfaceMaterial = groundCollider != null ? groundCollider.GetComponent<SurfaceMaterialTag>() : null;
                                if (surfaceMaterial && surfaceMaterial.materialRead == currentSurfaceMaterial.mudMaterialsConnected[i])
                                {
                                    colorToSet = currentSurfaceMaterial.mudColorsToPaint[i];
                                    break;
                                }
                            }

                            var main = footstepParticleSystemInstance.main;
                            main.startColor = colorToSet;

                            // GetComponentsInChildren includes the root system itself, so the root
                            // gets the tint again along with every child emitter.
                            foreach (var subPS in footstepParticleSystemInstance.GetComponentsInChildren<ParticleSystem>())
                            {
                                var subMain = subPS.main;
                                subMain.startColor = colorToSet;
                            }
                        }

                        // Play is called only when the effect is stopped, so a running effect is
                        // not restarted every frame.
                        if (!footstepParticleSystemInstance.isPlaying)
                        {
                            footstepParticleSystemInstance.Play();
                        }

                    }
                }
            }
        }
    }
}
