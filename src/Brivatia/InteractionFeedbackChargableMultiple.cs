/*
 * Drives feedback for a group of interaction items, using whichever item in the list is currently
 * in use. Update finds that item and picks the nearest charged user with GetBestUser. It derives
 * an approach, engage or charge-colour mode from that user's distance to this object and the
 * controller's active charge, then reports nearness to the user's charge power. Finally it toggles
 * each visual's enable and disable objects. Unlike the single-item feedback, it has no delay,
 * particles or gating object.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

namespace brivatia
{
    public class InteractionFeedbackChargableMultiple : InteractionFeedbackBase
    {
        public enum eMode { None, Approach, Engage, ChargeBlue, ChargeRed, ChargePurple }

        [System.Serializable]
        public class VisualsSetup
        {
            /// <summary>
            /// Modes in which the enable object is on and the disable object is off.
            /// </summary>
            public List<eMode> activeModes;
            [FormerlySerializedAs("gameObject")]
            public GameObject enable;
            public GameObject disable;
        }

        public List<CharacterItemInteractionBase> interactionItems;

        /// <summary>
        /// Compared, squared, against the distance from this object, not from the chosen item.
        /// </summary>
        public float approachRadius = 8f;

        public List<VisualsSetup> visuals;

        /// <summary>
        /// Returns the main player unless a hive mind member with an active charge is strictly
        /// closer to the given position; the nearest such member's owner wins.
        /// </summary>
        EntityBase GetBestUser(Vector3 targetPosition)
        {
            EntityBase bestEntity = AppManagerSomerville.Helper_PlayerEntity;

            // Calc distance
            float closestDistanceSquared = (bestEntity.WorldPosition - targetPosition).sqrMagnitude;
            
            // find all entities inside radius
            HiveMindGroupMonitor monitor = HiveMindGroupMonitor.GetMasterGroup();

            if (monitor)
            {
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

            return bestEntity;
        }

        /// <summary>
        /// Returns the first item in list order that is in use, or null when none is, in which case
        /// Update leaves the mode at None.
        /// </summary>
        private CharacterItemInteractionBase FindBestInteraction()
        {
            if (interactionItems.Count > 0)
            {
                for (int i = 0; i < interactionItems.Count; ++i)
                {
                    CharacterItemInteractionBase item = interactionItems[i];
                    if (item && item.IsInUse)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        void Update()
        {
            eMode current_mode = eMode.None;

            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                CharacterItemInteractionBase bestInteraction = FindBestInteraction();
                if (bestInteraction)
                {
                    EntityBase activeUser = GetBestUser(bestInteraction.transform.position);

                    bool isActiveUserVisible = activeUser.IsVisible();

                    Vector3 entityPosition = activeUser.WorldPosition;
                    EntityComponentChargePower chargePower = activeUser.GetEntityComponent<EntityComponentChargePower>();

                    // more close = stronger
                    float distanceSqrd = (entityPosition - this.transform.position).sqrMagnitude;

                    float nearbyEffect = 0f;

                    // Comparing squared values skips the square root for users outside the radius.
                    if (isActiveUserVisible && distanceSqrd < approachRadius * approachRadius)
                    {
                        // Example: radius 8 and a squared distance of 16 give 1 - 4/8 = 0.5.
                        nearbyEffect = 1f - Mathf.Sqrt(distanceSqrd) / approachRadius;

                        current_mode = eMode.Approach;

                        EntityComponentInteractionController controller = activeUser.cached_EntityComponentInteractionController;

                        // Engage requires this user to be the one using the item; an active charge
                        // then replaces it with the matching colour, while no charge keeps Engage.
                        if (controller && bestInteraction && controller.IsItemInUseByCharacter(bestInteraction))
                        {
                            current_mode = eMode.Engage;

                            switch (controller.GetActiveCharge())
                            {
                                case EntityComponentChargePower.Power.Blue:
                                    current_mode = eMode.ChargeBlue;
                                    break;
                                case EntityComponentChargePower.Power.Red:
                                    current_mode = eMode.ChargeRed;
                                    break;
                                case EntityComponentChargePower.Power.Purple:
                                    current_mode = eMode.ChargePurple;
                                    break;
                            }
                        }
                    }

                    // Reported on every frame an item is in use, so leaving the radius or becoming
                    // invisible sends 0.
                    if (chargePower)
                    {
                        chargePower.SetCurrentNearbyActivity(nearbyEffect);
                    }
                }
            }

            // Runs even when nothing is in use or the game is not ready, so the visuals then show
            // the None configuration.
            for (int i = 0; i < visuals.Count; ++i)
            {
                VisualsSetup visual = visuals[i];
                bool isWanted = visual.activeModes.Contains(current_mode);


                Utils.EnsureActive(visual.enable, isWanted);
                Utils.EnsureActive(visual.disable, !isWanted);
            }
        }
    }
}
