/*
 * Drives per-frame environment reactions for an entity. It turns an in-fluid effect on or off from
 * the swimmer's normalised depth. It measures how deep the character stands in a semi-solid
 * surface and plays that surface's wading particles. It also fades wetness and mud values onto the
 * character's skinned materials. OnUpdate runs these steps in a fixed order, and the cached
 * ray-mesh intersector is disposed when the owner is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Unity.Mathematics;
using Brivatia;

namespace brivatia
{
	public class EntityComponentEnvironmentEffects : EntityComponent
	{
		[Header("Define when water effect will trigger - Note depth is measured from top of character")]
		public float minDepth = -1.6f;
		public float maxDepth = 0.1f;

		[Header("References")]
		public EntityComponentFluidSwimmer fluidSwimmer;
		public EnvironmentEffectInFluid environmentEffectInFluid;
		[HideInInspector] public bool inRain;
		public BipedSkeletonRuntimeInstance skeletonRuntimeInstance;

		[Header("Wading Effects")]
		[Tooltip("Define the depth from which wading through semi-solid effects will trigger. Depth is measured from feet up")]
		[Range(0, 1)]
		public float wadingMinDepth = 0.1f;

		[Tooltip("Layers that should be treated as walkable for the purpose of wading effect detection")]
		public LayerMask wadingCollisionLayerMask = -1;

		[Header("Character Model Substances")]
		[Tooltip("The height of the entity to apply the substance visuals to. Used to normalise shader parameters.")]
		[Min(0.01f)]
		public float entityHeight = 1.8f;
		[Min(0)]
		[Tooltip("The amount of time it takes for wetness to dry out when the character is out of a wet area")]
		public float wetnessDryOutTime = 20f;
		[Min(0)]
		[Tooltip("The amount of time it takes for mud to flake off when the character is not in a muddy place")]
		public float mudCleanOffTime = 20f;

		/// <summary>
		/// Holds one spawned particle system per wading-effect prefab, keyed by the prefab's
		/// instance ID, so returning to a surface reuses its instance instead of instantiating
		/// again.
		/// </summary>
		private Dictionary<int, ParticleSystem> wadingParticleSystemInstances = new Dictionary<int, ParticleSystem>();
		private RayMeshResultComparer rayMeshResultComparer = new RayMeshResultComparer();

		/// <summary>
		/// Orders visual-mesh hits by ascending distance, so after sorting element 0 is the hit
		/// nearest the ray origin.
		/// </summary>
		private class RayMeshResultComparer : IComparer<RaycastHit>
		{
			public int Compare(RaycastHit x, RaycastHit y)
			{
				if (x.distance == y.distance)
				{
					return 0;
				}
				else if (x.distance < y.distance)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}
		}

		/// <summary>
		/// Distance between the walkable collider hit and the nearest visual-mesh hit along the
		/// downward ray; set to 0 when no wading surface is found.
		/// </summary>
		public float depthOfCurrentSemiSolid
		{
			get;
			private set;
		}

		private float rainAmount;
		private RayMeshIntersector rayMeshIntersector;
		private ParticleSystem wadingParticlesCurrentInstance;
		private EntityComponentMasterPlayerController masterPlayerController;
		private EntityComponentSedimentCoat sedimentCoat;
		private SkinnedMeshRenderer[] meshRenderers = new SkinnedMeshRenderer[0];
		private float smoothedWetness;
		private float smoothedMuddiness;

		private static readonly int legsTorsoWetnessThresholdId = Shader.PropertyToID("STANDARDSURFACE_JOHN_LEGSTORSOWETNESSTHRESHOLD");
		private static readonly int rightArmWetnessThresholdId = Shader.PropertyToID("STANDARDSURFACE_JOHN_RARMWETNESSTHRESHOLD");
		private static readonly int leftArmWetnessThresholdId = Shader.PropertyToID("STANDARDSURFACE_JOHN_LARMWETNESSTHRESHOLD");
		private static readonly int RainWetnessThresholdId = Shader.PropertyToID("STANDARDSURFACE_JOHN_RAINWETNESSTHRESHOLD");

		private static readonly int legsTorsoMudThresholdId = Shader.PropertyToID("STANDARDSURFACE_JOHN_LEGSTORSOMUDTHRESHOLD");
		private static readonly int rightArmMudThresholdId = Shader.PropertyToID("STANDARDSURFACE_JOHN_RARMMUDTHRESHOLD");
		private static readonly int leftArmMudThresholdId = Shader.PropertyToID("STANDARDSURFACE_JOHN_LARMMUDTHRESHOLD");
		
		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);
			skeletonRuntimeInstance = _owner.GetEntityComponent<EntityComponentIKManagerBase>()?.bipedSkeletonInstance;
			masterPlayerController = _owner.GetEntityComponent<EntityComponentMasterPlayerController>();
			sedimentCoat = _owner.GetEntityComponent<EntityComponentSedimentCoat>();
			if (_owner is EntityAnimated)
			{
				// Only animated owners fill this array; the shader setters index it every update,
				// so other owners keep it empty.
				meshRenderers = (_owner as EntityAnimated).SpawnedAnimatorInstance.GetComponentsInChildren<SkinnedMeshRenderer>();
			}
		}

		public override void OnOwnerDestroyed()
		{
			// Null-conditional because no wading surface may ever have been found, so no
			// intersector was built.
			rayMeshIntersector?.Dispose();
			base.OnOwnerDestroyed();
		}

		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);
			// Order matters: DoWadingEffects sets depthOfCurrentSemiSolid, which UpdateMudAmount
			// reads, and both smoothed values are computed before they are pushed to the
			// materials.
			UpdateFluidEffect();
			DoWadingEffects(elapsed);
			UpdateWetnessAmount(elapsed);
			UpdateMudAmount(elapsed);
			SetMaterialWetness(smoothedWetness);
			SetMaterialMuddiness(smoothedMuddiness);
		}

		public override void OnDebugUpdate(float elapsed)
		{
			base.OnDebugUpdate(elapsed);
			OnUpdate(elapsed);
		}

		private void UpdateFluidEffect()
		{
			if (environmentEffectInFluid && fluidSwimmer)
			{
				var isValid = fluidSwimmer.IsFluidSurfaceValid(out float surfaceHeight, out float normalisedDepth);
				bool shouldBeInFluid = false;
				if (isValid)
				{
					// Example: a normalised depth of -0.5 lies within the default -1.6..0.1 and
					// turns the effect on; 0.3 lies above maxDepth and turns it off.
					shouldBeInFluid = normalisedDepth >= minDepth && normalisedDepth <= maxDepth;
				}

				// Standing in sediment overrides the fluid test, so the in-fluid effect is
				// suppressed there even at a valid depth.
				if (sedimentCoat && sedimentCoat.IsInSediment)
				{
					shouldBeInFluid = false;
				}

				environmentEffectInFluid.SetData(shouldBeInFluid, surfaceHeight);
			}
		}

		private void DoWadingEffects(float elapsed)
		{
			// The ray starts entityHeight above the tracked position, or at the head bone when a
			// skeleton is present. It reaches down at most entityHeight, so it only finds ground
			// within the character's height.
			Vector3 rayPosition = OwnerPositionTracker.position + Vector3.up * entityHeight;
			if (skeletonRuntimeInstance)
			{
				rayPosition = skeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.Head, false).transform.position;
			}
			Ray wadingSemiSolidRay = new Ray(rayPosition, -transform.up);
			if (Physics.Raycast(wadingSemiSolidRay, out RaycastHit semiSolidSurfaceDetails, entityHeight, wadingCollisionLayerMask.value))
			{
				MeshFilter visualMeshFilter = null;
				// Wading needs three things: a surface material for the hit collider, a
				// leg-movement effect on that material, and a visual mesh for the collider.
				if (SurfaceMaterialManager.QuerySurfaceMaterial(semiSolidSurfaceDetails.collider, out SurfaceMaterialAsset materialAsset) && materialAsset.wadingEffects.legMovementEffect != null &&
					SurfaceMaterialManager.QueryVisualMesh(semiSolidSurfaceDetails.collider, ref visualMeshFilter))
				{
					var visualMesh = visualMeshFilter.mesh;
					if (visualMesh)
					{
						// The intersector is rebuilt only when the visual mesh differs from the
						// one it was made for, so standing on the same surface reuses it across
						// frames; the old one is disposed first.
						if (rayMeshIntersector?.mesh != visualMesh || rayMeshIntersector == null)
						{
							rayMeshIntersector?.Dispose();
							rayMeshIntersector = new RayMeshIntersector(visualMesh);
						}
					}
					if (visualMesh == null && rayMeshIntersector != null)
					{
						rayMeshIntersector.Dispose();
						rayMeshIntersector = null;
					}
				}
				else
				{
					// The surface has no wading effect or no visual mesh, so the state is reset as
					// if nothing had been hit.
					rayMeshIntersector?.Dispose();
					rayMeshIntersector = null;
					wadingParticlesCurrentInstance?.Stop();
					depthOfCurrentSemiSolid = 0;
				}

				if (rayMeshIntersector != null)
				{
					// The mesh's transform is passed so the world-space ray can be tested against
					// the mesh; the hit point is later converted back to world space with
					// TransformPoint.
					rayMeshIntersector.IntersectRayWorld(wadingSemiSolidRay.origin, wadingSemiSolidRay.direction, visualMeshFilter.transform);
					if (rayMeshIntersector.hasAnyHits)
					{
						SortUtils.InsertionSort(rayMeshIntersector.results, rayMeshResultComparer);
						var visualMeshHit = rayMeshIntersector.results[0];
						// Example: a collider hit at 1.7 and a nearest visual-mesh hit at 1.4 give
						// a depth of 0.3. That is above the default wadingMinDepth of 0.1, so
						// particles play; a depth of 0.05 stops them.
						var raydepth = semiSolidSurfaceDetails.distance - visualMeshHit.distance;
						depthOfCurrentSemiSolid = raydepth;
						var worldHitPoint = visualMeshFilter.transform.TransformPoint(visualMeshHit.point);
						if (raydepth > wadingMinDepth)
						{
							var materialVfx = materialAsset.wadingEffects.legMovementEffect;
							if (!wadingParticleSystemInstances.TryGetValue(materialVfx.GetInstanceID(), out ParticleSystem wadingParticles))
							{
								wadingParticles = Instantiate(materialVfx, transform);
								wadingParticleSystemInstances.Add(materialVfx.GetInstanceID(), wadingParticles);
							}
							if (!wadingParticlesCurrentInstance)
							{
								wadingParticlesCurrentInstance = wadingParticles;
							}
							// Moving onto a surface with a different effect stops the old system
							// and switches to the new one.
							if (wadingParticles.GetInstanceID() != wadingParticlesCurrentInstance.GetInstanceID())
							{
								wadingParticlesCurrentInstance.Stop();
								wadingParticlesCurrentInstance = wadingParticles;
							}

							if (wadingParticlesCurrentInstance.isStopped)
							{
								wadingParticlesCurrentInstance.Play(true);
							}
							wadingParticlesCurrentInstance.transform.position = worldHitPoint;
							// cross1 lies in the surface plane, perpendicular to the character's
							// forward, and cross2 is forward projected onto that plane. The
							// particles therefore face the walking direction, with their up along
							// the surface normal.
							Vector3 cross1 = Vector3.Normalize(Vector3.Cross(semiSolidSurfaceDetails.normal, transform.forward));
							Vector3 cross2 = Vector3.Normalize(Vector3.Cross(cross1, semiSolidSurfaceDetails.normal));
							wadingParticlesCurrentInstance.transform.rotation = Quaternion.LookRotation(cross2, semiSolidSurfaceDetails.normal);
						}
						else
						{
							wadingParticlesCurrentInstance?.Stop();
						}
					}
					else
					{
						wadingParticlesCurrentInstance?.Stop();
					}
				}
			}
			else
			{
				rayMeshIntersector?.Dispose();
				rayMeshIntersector = null;
				wadingParticlesCurrentInstance?.Stop();
				depthOfCurrentSemiSolid = 0;
			}
		}

		private void SetMaterialWetness(float wetnessAmount)
		{
			for (int i = 0; i < meshRenderers.Length; i++)
			{
				// Accessing .material gives each renderer its own material instance, so these
				// values affect only this character; one value drives the legs-torso threshold and
				// both arm thresholds.
				meshRenderers[i].material.SetFloat(legsTorsoWetnessThresholdId, wetnessAmount);
				meshRenderers[i].material.SetFloat(rightArmWetnessThresholdId, wetnessAmount);
				meshRenderers[i].material.SetFloat(leftArmWetnessThresholdId, wetnessAmount);
			}
		}

		private void SetMaterialMuddiness(float muddynessAmount)
		{
			for (int i = 0; i < meshRenderers.Length; i++)
			{
				meshRenderers[i].material.SetFloat(legsTorsoMudThresholdId, muddynessAmount);
				meshRenderers[i].material.SetFloat(rightArmMudThresholdId, muddynessAmount);
				meshRenderers[i].material.SetFloat(leftArmMudThresholdId, muddynessAmount);
			}
		}

		private void UpdateWetnessAmount(float elapsed)
		{
			float wetAmount = 0;
			// Swimming counts as fully wet; otherwise wetness is the share of entityHeight below
			// the fluid surface.
			if (fluidSwimmer && fluidSwimmer.IsSwimming)  // in actual water
			{
				wetAmount = 1;
			}
			else if (fluidSwimmer)
			{
				bool isFluidSurfaceValid = fluidSwimmer.IsFluidSurfaceValid(out float surfaceHeight, out float _);
				if (isFluidSurfaceValid)
				{
					// Example: a surface 0.9 above the tracked position with entityHeight 1.8
					// gives 0.5; a surface below the position gives a negative value that clamps
					// to 0.
					wetAmount = Mathf.Clamp01((surfaceHeight - OwnerPositionTracker.position.y) / entityHeight);
				}
			}
			// The rate passed is elapsed / wetnessDryOutTime, for example 0.02 / 20 = 0.001 per
			// frame; a dry-out time of 0 passes 1 instead of dividing by zero.
			smoothedWetness = Utils.ApproachPerFrame(smoothedWetness, wetAmount, 1, wetnessDryOutTime > 0 ? elapsed / wetnessDryOutTime : 1);
		}

		private void UpdateMudAmount(float elapsed)
		{
			// Example: a semi-solid depth of 0.3 with entityHeight 1.8 gives about 0.17.
			float muddyAmount = Mathf.Clamp01(depthOfCurrentSemiSolid / entityHeight);
			// While the character's speed intent is idle the rate is 0; otherwise it is elapsed /
			// mudCleanOffTime, or 1 when that time is 0. This step needs masterPlayerController to
			// have been found in OnOwnerInitialised.
			float time = masterPlayerController.stateDrivenCharacter.speedMode == StateDrivenCharacterBase.eSpeedIntend.eIdle ? 0 : mudCleanOffTime > 0 ? elapsed / mudCleanOffTime : 1;
			smoothedMuddiness = Utils.ApproachPerFrame(smoothedMuddiness, muddyAmount, 1, time);
		}
	}
}
