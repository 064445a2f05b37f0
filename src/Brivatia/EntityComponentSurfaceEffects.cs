/*
 * Plays particle effects where a foot or hand touches a surface, choosing them from the touched
 * surface's material asset. OnOwnerInitialised subscribes to footstep events, to hand events for
 * the Human set only, and to foot-down events of StalkerLeg2 children. OnOwnerDestroyed removes
 * those subscriptions. Feet go through HandleFootstep and hands through a similar path: each picks
 * the walk or run effect, falls back to the surface default, reuses one child instance per source
 * effect, moves it to the contact and plays it. Footstep effects can also take a mud colour
 * matched from the ground collider's tag.
 */
using System.Collections.Generic;
using Brivatia;
using UnityEngine;

namespace brivatia
{
    public class EntityComponentSurfaceEffects : EntityComponent
    {
        public enum EffectSet
        {
            Human,
            Dog,
            Stalker
        }

        [Header("Effect Selection")]
        public EffectSet effectSet;
        
        [Header("Positioning")]
        [Tooltip("Local space offset to where effects are spawned")]
        public Vector3 positionOffset = Vector3.zero;

        private EntityComponentFootstepDetector m_entityComponentFootstepDetector;
        private EntityComponentHandDetector m_entityComponentHandDetector;
        private EntityComponentMasterPlayerController m_masterPlayerController;
        /// <summary>
        /// Keyed by the source effect's instance ID, so surfaces that share an effect share one
        /// instance parented to this transform. Later contacts move and replay that same instance
        /// rather than spawning new ones.
        /// </summary>
        private Dictionary<int, ParticleSystem> particleSystemInstances = new Dictionary<int, ParticleSystem>();
        private StalkerLeg2[] m_stalkerLegs;
        /// <summary>
        /// Keeps the last matched mud colour between steps; before any match it is the default
        /// Color.
        /// </summary>
        private Color colorToSet;

        /// <summary>
        /// None is left when there is no master controller; it matches no case below, so the
        /// surface default effect is used.
        /// </summary>
        enum EffectSpeedMode
        {
            None,
            Walk,
            Run
        }

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            m_entityComponentFootstepDetector = _owner.GetEntityComponent<EntityComponentFootstepDetector>();
            // Only the Human set looks up a hand detector, so other sets never get hand effects.
            if (effectSet == EffectSet.Human)
            {
                m_entityComponentHandDetector = _owner.GetEntityComponent<EntityComponentHandDetector>();
            }

            if (m_entityComponentFootstepDetector)
            {
                m_entityComponentFootstepDetector.footstepDetectedEvent += OnFootstepDetectedEvent;
            }

            if (m_entityComponentHandDetector)
            {
                m_entityComponentHandDetector.handDetectedEvent += OnHandDetectedEvent;
            }

            // Every StalkerLeg2 under the owner reports through OnStalkerFootDownEvent into the
            // same footstep path.
            m_stalkerLegs = _owner.GetComponentsInChildren<StalkerLeg2>();
            if (m_stalkerLegs != null && m_stalkerLegs.Length > 0)
            {
                foreach (StalkerLeg2 leg in m_stalkerLegs)
                {
                    leg.footDownEvent += OnStalkerFootDownEvent;
                }
            }

            // May be null, in which case human effects fall back to each surface's default.
            m_masterPlayerController = _owner.GetEntityComponent<EntityComponentMasterPlayerController>();
        }

        /// <summary>
        /// Mirrors the subscriptions in OnOwnerInitialised, so the detectors and legs stop calling
        /// back into this component.
        /// </summary>
        public override void OnOwnerDestroyed()
        {
            if (m_stalkerLegs != null && m_stalkerLegs.Length > 0)
            {
                foreach (StalkerLeg2 leg in m_stalkerLegs)
                {
                    leg.footDownEvent -= OnStalkerFootDownEvent;
                }
            }

            if (m_entityComponentFootstepDetector)
            {
                m_entityComponentFootstepDetector.footstepDetectedEvent -= OnFootstepDetectedEvent;
            }

            if (m_entityComponentHandDetector)
            {
                m_entityComponentHandDetector.handDetectedEvent -= OnHandDetectedEvent;
            }

            base.OnOwnerDestroyed();
        }

        private EffectSpeedMode GetSpeedModeFromMasterPlayerController(EntityComponentMasterPlayerController masterPlayerController)
        {
            // Any speed intent other than eWalk, including ones added later, maps to Run.
            switch (masterPlayerController.stateDrivenCharacter.speedMode)
            {
                case StateDrivenCharacterBase.eSpeedIntend.eWalk:
                    return EffectSpeedMode.Walk;
                default:
                    return EffectSpeedMode.Run;
            }
        }

        private void HandleFootstep(Vector3 impactPosition, Vector3 surfaceNormal, SurfaceMaterialAsset surfaceMaterial, Collider groundCol)
        {
            if (HelperEditorSettings.DebugShowFootstepEffects)
            {
                DebugManager.DrawLine(
                        impactPosition,
                        impactPosition + surfaceNormal * 0.1f,
                        ColourLibrary.Grey.Titanium,
                        3f,
                        true,
                        false
                    );
            }

            //Only show footstep effects if the grounded surface is recognised as a surface material
            SurfaceMaterialAsset surfaceEffectDefinition = surfaceMaterial;
            if (surfaceEffectDefinition)
            {
                //Which particles does this surface want to use to show the fooststep effect?
                ParticleSystem particleSystemToUse = null;

                // Human and Dog pick their own sets; any other value uses the Stalker set.
                var footEffects = effectSet == EffectSet.Human ? surfaceEffectDefinition.humanFootstepEffects :
                    effectSet == EffectSet.Dog ? surfaceEffectDefinition.dogFootstepEffects :
                    surfaceEffectDefinition.stalkerFootstepEffects;

                EffectSpeedMode speedMode = EffectSpeedMode.None;

                if (m_masterPlayerController)
                {
                    speedMode = GetSpeedModeFromMasterPlayerController(m_masterPlayerController);
                }
            
                // for dog and stalker only run effect
                if (effectSet == EffectSet.Dog || effectSet == EffectSet.Stalker)
                {
                    // Dog and Stalker always use the running effect, whatever the controller
                    // reports.
                    speedMode = EffectSpeedMode.Run;
                }

                switch (speedMode)
                {
                    case EffectSpeedMode.Walk:
                        particleSystemToUse = footEffects.walkingFootstepEffect;
                        break;
                    case EffectSpeedMode.Run:
                        particleSystemToUse = footEffects.runningFootstepEffect;
                        break;
                }

                //If no particle effect defined for this surface - use the default
                if (particleSystemToUse == null)
                {
                    particleSystemToUse = surfaceEffectDefinition.defaultFootstepEffect;
                }

                //Only spawn particle effects if there is a particleSystem to use
                if (particleSystemToUse)
                {
                    ParticleSystem instance = null;

                    // The first use of an effect instantiates it here; after that the instance is
                    // found by TryGetValue below.
                    if (!particleSystemInstances.ContainsKey(particleSystemToUse.GetInstanceID()))
                    {
                        instance = Instantiate(particleSystemToUse, transform);
                        particleSystemInstances.Add(particleSystemToUse.GetInstanceID(), instance);
                    }

                    //try to find instance
                    if (!instance)
                    {
                        particleSystemInstances.TryGetValue(particleSystemToUse.GetInstanceID(), out instance);
                    }
                    
                    if (instance)
                    {
                        //Spawn the effect at the position of impact
                        instance.transform.position = impactPosition + transform.TransformDirection(positionOffset);
                        //If impacting a vertical surface, set rotation to the normal
                        instance.transform.rotation = Quaternion.LookRotation(transform.forward, surfaceNormal);

                        // mudMaterialsConnected and mudColorsToPaint are read by the same index,
                        // so the colour array must be at least as long.
                        if (surfaceEffectDefinition.canPaintCharacter && surfaceEffectDefinition.mudMaterialsConnected.Length > 0)
                        {
                            // A null ground collider, or one without a tag, skips tinting.
                            SurfaceMaterialTag surfaceTag = groundCol ? groundCol.GetComponent<SurfaceMaterialTag>() : null;
                            if (surfaceTag)
                            {
                                for (int i = 0; i < surfaceEffectDefinition.mudMaterialsConnected.Length; i++)
                                {
                                    // The first matching entry wins.
                                    if (surfaceTag.materialRead == surfaceEffectDefinition.mudMaterialsConnected[i])
                                    {
                                        colorToSet = surfaceEffectDefinition.mudColorsToPaint[i];
                                        break;
                                    }
                                }

                                // Assigning through the module value still changes the particle
                                // system itself.
                                var main = instance.main;
                                main.startColor = colorToSet;

                                // The children search includes the root system, so every emitter
                                // in the effect gets the colour.
                                foreach (ParticleSystem sub_instance in instance.GetComponentsInChildren<ParticleSystem>())
                                {
                                    var sub_main = sub_instance.main;
                                    sub_main.startColor = colorToSet;
                                }
                            }
                        }

                        instance.Play(true);
                    }
                }
            }
        }
        
        /// <summary>
        /// Follows the same selection and instance reuse as HandleFootstep, but uses only the Dog
        /// or human effect sets and never tints.
        /// </summary>
        void OnHandDetectedEvent(int handIndex, EntityComponentHandDetector.HandInfo handInfo)
        {
            //Only show footstep effects if the grounded surface is recognised as a surface material
            SurfaceMaterialAsset surfaceEffectDefinition = handInfo.surfaceMaterial;
            if (surfaceEffectDefinition)
            {
                //Which particles does this surface want to use to show the fooststep effect?
                ParticleSystem particleSystemToUse = null;

                var footEffects = effectSet == EffectSet.Dog ? surfaceEffectDefinition.dogFootstepEffects :
                    surfaceEffectDefinition.humanFootstepEffects;

                EffectSpeedMode speedMode = EffectSpeedMode.None;

                if (m_masterPlayerController)
                {
                    speedMode = GetSpeedModeFromMasterPlayerController(m_masterPlayerController);
                }
            
                // for dog only run effect
                if (effectSet == EffectSet.Dog)
                {
                    speedMode = EffectSpeedMode.Run;
                }

                switch (speedMode)
                {
                    case EffectSpeedMode.Walk:
                        particleSystemToUse = footEffects.walkingFootstepEffect;
                        break;
                    case EffectSpeedMode.Run:
                        particleSystemToUse = footEffects.runningFootstepEffect;
                        break;
                }

                //If no particle effect defined for this surface - use the default
                if (particleSystemToUse == null)
                {
                    particleSystemToUse = surfaceEffectDefinition.defaultFootstepEffect;
                }

                //Only spawn particle effects if there is a particleSystem to use
                if (particleSystemToUse)
                {
                    ParticleSystem instance = null;

                    if (!particleSystemInstances.ContainsKey(particleSystemToUse.GetInstanceID()))
                    {
                        instance = Instantiate(particleSystemToUse, transform);
                        particleSystemInstances.Add(particleSystemToUse.GetInstanceID(), instance);
                    }

                    //try to find instance
                    if (!instance)
                    {
                        particleSystemInstances.TryGetValue(particleSystemToUse.GetInstanceID(), out instance);
                    }

                    if (instance)
                    {
                        //Spawn the effect at the position of impact
                        instance.transform.position = handInfo.impactPosition + transform.TransformDirection(positionOffset);
                        instance.transform.rotation = Quaternion.LookRotation(transform.forward, handInfo.surfaceNormal);
                        instance.Play(true);
                    }
                }
            }
        }

        /// <summary>
        /// Adapts footstep detector data to the shared footstep path.
        /// </summary>
        void OnFootstepDetectedEvent(int footIndex, EntityComponentFootstepDetector.FootInfo footInfo)
        {
            HandleFootstep(footInfo.impactPosition, footInfo.surfaceNormal, footInfo.surfaceMaterial, footInfo.groundCollider);
        }

        /// <summary>
        /// Adapts stalker leg data to the shared footstep path.
        /// </summary>
        void OnStalkerFootDownEvent(StalkerFootInfo stalkerFootInfo)
        {
            HandleFootstep(stalkerFootInfo.position, stalkerFootInfo.normal, stalkerFootInfo.surfaceMaterial, stalkerFootInfo.groundCollider);
        }
    }
}
