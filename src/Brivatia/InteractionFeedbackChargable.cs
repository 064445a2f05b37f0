/*
 * Chooses a feedback mode for one chargeable interaction item each frame and drives configured
 * objects and particles from it. Update resolves the item, picks a user with GetBestUser and gets
 * that user's charge power. It then raises the mode through Approach, Engage and the charge state
 * the item last recorded, each later step overwriting the earlier one. When flagged as the main
 * approach controller, it reports nearness and engagement back to the charge power, and OnDisable
 * clears those reports. Visuals toggle as in the other feedback classes, with a per-entry lock so
 * a particle system is started once per mode.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

namespace brivatia
{
    public class InteractionFeedbackChargable : InteractionFeedbackBase
    {
        public enum eMode { None, Approach, Engage, ChargeBlue, ChargeRedBurst, ChargePurple, RedChargingUp, RedFullyCharged }

        [System.Serializable]
        public class VisualsSetup
        {
            public List<eMode> activeModes;
            [FormerlySerializedAs("gameObject")]
            public GameObject enable;
            public GameObject disable;
            public ParticleSystem playParticles;
            /// <summary>
            /// Set after each visuals pass and cleared when the mode changes, so Play is called at
            /// most once per mode while the entry stays wanted.
            /// </summary>
            [HideInInspector]
            public bool lockedParticle;
        }

        /// <summary>
        /// Distance last measured by UpdateCurrentApproachData; meaningful only while
        /// CurrentApproachDistanceValid is set.
        /// </summary>
        protected float CurrentApproachDistance { get; set; }

        [Header("Add ChargeLight To Override Delay")]
        public ChargeLight chargeLightDelayOverride;
        
        /// <summary>
        /// Seconds a charge must have been in use before charge modes show; the conduit delay of
        /// the user's charge power is added on top.
        /// </summary>
        public float delay;
        
        [Header("InteractionItem or InteractionItem Spawner etc")]
        public Object interactionItem;

        /// <summary>
        /// Distance within which Approach shows; zero or less turns approach tracking off.
        /// </summary>
        public float approachRadius = 8f;
        /// <summary>
        /// Bone the distance is measured from; Root or None uses the entity's world position
        /// instead.
        /// </summary>
        public BipedSkeletonDefinition.eBone distanceFromBone = BipedSkeletonDefinition.eBone.RightForeArm;
        
        [Header("Enable this for main feedback close to the interaction")]
        public bool mainInteractionApproachController;
        
        [Header("Add object if scipt only should be playing when object is enabled")]
        public GameObject objNeedToBeActive;
        
        [NonReorderable]
        public List<VisualsSetup> visuals;
        
        eMode previousMode;
        
        /// <summary>
        /// Cleared at the start of each Update and set only when the user is inside approachRadius.
        /// </summary>
        bool CurrentApproachDistanceValid = false;

        CharacterItemInteractionBase _interactionItem;

        [HideInInspector]
        public eMode current_mode;

                
        void TryResolveInteractionItem()
        {
            _interactionItem = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(
                interactionItem, false);
        }

        /// <summary>
        /// Returns the main player unless a hive mind member with an active charge stands strictly
        /// closer to this object, in which case the nearest such member's owner is chosen; ties
        /// keep the player. An entity currently using the interaction item overrides both.
        /// </summary>
        EntityBase GetBestUser()
        {
            EntityBase bestEntity = AppManagerSomerville.Helper_PlayerEntity;

            if (bestEntity == null) return null;

            HiveMindGroupMonitor monitor = HiveMindGroupMonitor.GetMasterGroup();

            if (monitor != null)
            {
                Vector3 targetPosition = this.transform.position;

                // Calc distance
                float closestDistanceSquared = (bestEntity.WorldPosition - this.transform.position).sqrMagnitude;
                
                // find all entities inside radius
                for (int i = 0; i < monitor.CurrentMembers.Count; ++i)
                {
                    EntityComponentHiveMindUser member = monitor.CurrentMembers[i];
                    
                    // should only check against members who are close to this interaction object
                    
                    if (member && member.NavigationInteractionBehaviour.interactionController.GetActiveCharge() != EntityComponentChargePower.Power.None)
                    {

                        float distanceSquared = (member.OwnerPositionTracker.position - targetPosition).sqrMagnitude;
                        
                        if (distanceSquared < closestDistanceSquared)
                        {
                            closestDistanceSquared = distanceSquared;
                            bestEntity = member.GetOwner();
                        }
                    }
                }
            }

            // Example: with the player 5 units away and a charged member 3 units away, the member
            // is picked, but if a third entity is using the item, that entity is returned instead.
            if (_interactionItem != null)
            {
                EntityBase activeUser = _interactionItem.GetCurrentClient();
                // if there is an active engager intecting with interaction item it wins
                if (activeUser != null && activeUser != bestEntity)
                {
                    return activeUser;
                }
            }

            return bestEntity;
        }

        /// <summary>
        /// Both outputs are null for a null entity, and the charge power is null when the entity
        /// has no interaction controller.
        /// </summary>
        public void GetInteractionControllerAndChargePowerInUse(EntityBase entity, out EntityComponentInteractionController controller, out EntityComponentChargePower chargePower)
        {
            if (entity == null)
            {
                controller = null;
                chargePower = null;
                
                return;
            }
            
            controller = entity.cached_EntityComponentInteractionController;
            chargePower = controller ? controller.GetEntityComponentChargePowerInUse() : null;
            
        }

        /// <summary>
        /// Sums the override delay (or the delay field) and any conduit delay for this item, the
        /// same total Update builds inline.
        /// </summary>
        float CalcFullDelay(EntityComponentChargePower chargePower)
        {
            float extraDelay = delay;
            if (chargeLightDelayOverride != null)
            {
                extraDelay = chargeLightDelayOverride.optionalDelayBeforeCharging;
            }

            if (chargePower)
            {
                extraDelay += chargePower.GetAnyExtraConduitDelay(_interactionItem);
            }

            return extraDelay;
        }

        void Update()
        {
            CurrentApproachDistanceValid = false;

            current_mode = eMode.None;

            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // handle the visuals
                float nearbyEffect = 0f;

                if (_interactionItem == null && interactionItem != null)
                {
                    TryResolveInteractionItem();
                }

                // The user may be a hive mind member rather than the player, so everything below
                // reads that user's components.
                EntityBase activeUser = GetBestUser();

                EntityComponentInteractionController controller;
                EntityComponentChargePower chargePower;
                GetInteractionControllerAndChargePowerInUse(activeUser, out controller, out chargePower);

                // Without a charge power the mode stays None and no nearby activity is reported.
                if (chargePower)
                {
                    if (chargeLightDelayOverride != null)
                    {
                        delay = chargeLightDelayOverride.optionalDelayBeforeCharging;
                    }
                    

                    bool isActiveUserVisible = activeUser.IsVisible();
            
                    if (isActiveUserVisible)
                    {
                        // nearbyEffect stays 0 when the user is outside approachRadius, so
                        // Approach shows only inside it.
                        UpdateCurrentApproachData(activeUser, ref nearbyEffect);
                        
                        // Approach needs to be first so can be overwritten
                        if (nearbyEffect > 0f)
                        {
                            current_mode = eMode.Approach;
                        }


                        if (_interactionItem != null)
                        {
                            // Example: delay 0.2 and a conduit delay of 0.3 give 0.5 seconds
                            // before any charge mode can replace Engage or Approach.
                            float fullDelay = delay + chargePower.GetAnyExtraConduitDelay(_interactionItem);
                            
                            if (controller.IsItemInUseAndChargable(_interactionItem))
                            {
                                current_mode = eMode.Engage;
                            }

                            EntityComponentChargePower.State chargePowerUsed = _interactionItem.LastChargePowerUsed;
                            float useTime = _interactionItem.TimeSinceChargePowerStartedUsing;
                            bool charge_isInProgress = _interactionItem.ChargeIsInProgress;
                            // Every charge mode except RedBurst also needs the charge to still be
                            // in progress; otherwise the earlier Approach or Engage mode remains.
                            if (useTime >= fullDelay)
                            {
                                switch (chargePowerUsed)
                                {
                                    case EntityComponentChargePower.State.BlueCharge:
                                        if (charge_isInProgress)
                                            current_mode = eMode.ChargeBlue;
                                        break;

                                    case EntityComponentChargePower.State.RedChargePoweringUp:
                                        if (charge_isInProgress)
                                            current_mode = eMode.RedChargingUp;
                                        break;

                                    case EntityComponentChargePower.State.RedFullyCharged:
                                        if (charge_isInProgress)
                                            current_mode = eMode.RedFullyCharged;
                                        break;

                                    case EntityComponentChargePower.State.RedBurst:
                                        // The burst shows only in a window after the delay; with
                                        // fullDelay 0.5 and burst_Duration 0.5 it shows while
                                        // useTime is from 0.5 up to, but not including, 1.0.
                                        if (useTime < fullDelay + chargePower.burst_Duration)
                                        {
                                            current_mode = eMode.ChargeRedBurst;
                                        }
                                        break;

                                    case EntityComponentChargePower.State.PurpleCharge:
                                        if (charge_isInProgress)
                                            current_mode = eMode.ChargePurple;
                                        break;
                                }
                            }
                        }
                    }

                    // When several feedbacks set this flag for one charge power, the last to
                    // update each frame wins, since each writes the same values.
                    if (chargePower && mainInteractionApproachController && CurrentApproachDistanceValid)
                    {
                        // Engage is set only when _interactionItem was resolved, so it is non-null
                        // here; full activity of 1 is reported only while the player itself
                        // engages.
                        if (current_mode == eMode.Engage && _interactionItem.IsInUseByPlayer)
                        {
                            chargePower.SetCurrentNearbyActivity(1f);
                            chargePower.isEngagingItem = true;
                        }
                        else
                        {
                            chargePower.SetCurrentNearbyActivity(nearbyEffect);
                            chargePower.isEngagingItem = false;
                        }
                    }
                }

                // Clearing the locks lets each entry's particles be started again for the new
                // mode.
                if (previousMode != current_mode)
                {
                    previousMode = current_mode;

                    // reset locked particle flags
                    for (int i = 0; i < visuals.Count; ++i)
                    {
                        VisualsSetup visual = visuals[i];
                        visual.lockedParticle = false;
                    }
                }
            }

            // When the gating object is inactive, every entry is forced off and unlocked, so its
            // particles play again once the object becomes active.
            if (objNeedToBeActive)
            {
                // assumes interaction doesnt exists instantly, hence the item spawner object for fabricated metal
                for (int i = 0; i < visuals.Count; ++i)
                {
                    VisualsSetup visual = visuals[i];

                    if (objNeedToBeActive.activeInHierarchy)
                    {
                        bool isWanted = visual.activeModes.Contains(current_mode);
                        
                        Utils.EnsureActive(visual.enable, isWanted);
                        Utils.EnsureActive(visual.disable, !isWanted);

                        UpdateParticleSystem(visual.playParticles, isWanted, visual.lockedParticle);

                        // Locking after the first pass means a wanted system that stops by itself
                        // is not restarted until the mode changes.
                        visual.lockedParticle = true;
                    } else
                    {
                        Utils.EnsureActive(visual.enable, false);
                        Utils.EnsureActive(visual.disable, true);

                        UpdateParticleSystem(visual.playParticles, false, visual.lockedParticle);

                        visual.lockedParticle = false;
                    }
                }
            }
            else
            {
                // Visuals are updated even while the game is not ready, showing the None
                // configuration.
                for (int i = 0; i < visuals.Count; ++i)
                {
                    VisualsSetup visual = visuals[i];

                    bool isWanted = visual.activeModes.Contains(current_mode);

                    Utils.EnsureActive(visual.enable, isWanted);
                    Utils.EnsureActive(visual.disable, !isWanted);

                    UpdateParticleSystem(visual.playParticles, isWanted, visual.lockedParticle);

                    visual.lockedParticle = true;
                }
            }
        }
        
        /// <summary>
        /// Resets the nearby activity and engagement flag this component may have pushed, so they
        /// do not persist after it is disabled.
        /// </summary>
        public void OnDisable()
        {
            if (AppManagerSomerville.DoesPlayerExistAndNotShuttingDown)
            {
                if (_interactionItem == null && interactionItem != null)
                {
                    TryResolveInteractionItem();
                }

                EntityBase activeUser = GetBestUser();
                
                if (activeUser)
                {
                    EntityComponentInteractionController controller;
                    EntityComponentChargePower chargePower;
                    GetInteractionControllerAndChargePowerInUse(activeUser, out controller, out chargePower);
                
                    if (mainInteractionApproachController && chargePower)
                    {
                        chargePower.SetCurrentNearbyActivity(0f);
                        chargePower.isEngagingItem = false;
                    }
                }
            }
        }

        /// <summary>
        /// Stops a playing system whenever it is not wanted, and starts it only when it is wanted
        /// and not yet locked for this mode.
        /// </summary>
        public void UpdateParticleSystem(ParticleSystem particleSystem, bool isWanted, bool lockParticle)
        {
            if (particleSystem)
            {
                if (!isWanted && particleSystem.isPlaying)
                {
                    particleSystem.Stop();
                }
                else 
                {
                    if (isWanted && !lockParticle)
                    {
                        lockParticle = true;
                        
                        particleSystem.Play();
                    }
                }
            }
        }

        /// <summary>
        /// Outside the radius nearbyEffect keeps the value passed in, which Update sets to 0.
        /// </summary>
        public virtual void UpdateCurrentApproachData(EntityBase entity, ref float nearbyEffect)
        {
            if (approachRadius > 0f)
            {
                if (entity != null && entity.IsVisible())
                {
                    Vector3 bonePosition = entity.WorldPosition;
                    
                    if (distanceFromBone != BipedSkeletonDefinition.eBone.Root && distanceFromBone != BipedSkeletonDefinition.eBone.None)
                    {
                        GameObject bone = entity.cached_EntityComponentIKManager.bipedSkeletonInstance.GetBone(distanceFromBone);
                        
                        if (bone != null)
                        {
                            bonePosition = bone.transform.position;
                        }
                    }
                    
                    // more close = stronger
                    CurrentApproachDistance = (bonePosition - this.transform.position).magnitude;
            
                    if (CurrentApproachDistance < approachRadius)
                    {
                        // Example: radius 8 and distance 2 give 1 - 2/8 = 0.75; a distance of 8 or
                        // more leaves the effect and the valid flag unset.
                        nearbyEffect = 1f - CurrentApproachDistance / approachRadius;
                        CurrentApproachDistanceValid = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the last measured distance and whether it fell within the radius on the latest
        /// Update.
        /// </summary>
        public bool GetApproachData(out float distance)
        {
	        distance = CurrentApproachDistance;

	        return CurrentApproachDistanceValid;
        }
    }
}
