/*
 * Runs a patrol for one entity, driven by where the player stands. Once the game and player are
 * ready, it resolves the owner and gathers the child EntityPatrolPoint components. Each frame it
 * finds the first point whose zone contains the player, calls the stop and start hooks when that
 * point changes, and updates the active point. Points steer the owner through
 * DirectOwnerToLocation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EntityPatrolBase : MonoBehaviour
    {
        [Header("Which entity is doing the patrolling?")]
        public Object owner;

        public EntityBase Owner { get; protected set; }

        private int activePatrolIndex = -1;
        private int lastActivePatrolIndex = -1;

        bool currentlyActive = false;
        List<EntityPatrolPoint> patrolPoints;

        /// <summary>
        /// Retried every frame until the owner reference resolves; each success re-collects the
        /// patrol points and resets both indices.
        /// </summary>
        private bool TryInitialise()
        {
            Owner = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(owner);
            if (!Owner)
                return false;

            patrolPoints = new List<EntityPatrolPoint>();
            patrolPoints.AddRange(GetComponentsInChildren<EntityPatrolPoint>());

            activePatrolIndex = -1;
            lastActivePatrolIndex = -1;

            return true;
        }
        /// <summary>
        /// Clearing the flag makes the next Update re-run TryInitialise after the component is
        /// enabled again.
        /// </summary>
        private void OnDisable()
        {
            if (currentlyActive)
            {
                currentlyActive = false;
            }
        }

        private void Update()
        {
            float elapsed = Time.deltaTime;

            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            if (!currentlyActive)
            {
                if (!TryInitialise())
                    return;

                currentlyActive = true;
            }

            EntityBase playerEntity = AppManagerSomerville.Helper_PlayerEntity;
            int newIndex = FindActivePatrolPoint(playerEntity.WorldPosition);
            if (newIndex != activePatrolIndex)
            {
                OnNewPatrolIndex(newIndex);
            }

            if (newIndex != -1)
            {
                patrolPoints[activePatrolIndex].OnActiveUpdate(elapsed, this);

                lastActivePatrolIndex = newIndex;
            }
            else
            {
                // With the player outside every zone, activePatrolIndex still holds the last
                // point, because OnNewPatrolIndex only overwrites it for a valid index. That point
                // keeps updating only if its style is ActivateOnZoneEnter.
                if (lastActivePatrolIndex != -1 && patrolPoints[activePatrolIndex].ShouldUpdate(inZone: false))
                {
                    patrolPoints[activePatrolIndex].OnActiveUpdate(elapsed, this);
                }
            }
        }

        /// <summary>
        /// The first match in child order wins, so overlapping zones resolve to the earlier point;
        /// points with no zone are skipped.
        /// </summary>
        private int FindActivePatrolPoint(Vector3 position)
        {
            for (int i = 0; i < patrolPoints.Count; ++i)
            {
                EntityPatrolPoint patrolPoint = patrolPoints[i];
                if (patrolPoint && patrolPoint.activeWhenInZone)
                {
                    if (patrolPoint.activeWhenInZone.IsInside(position))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private void OnNewPatrolIndex(int bestIndex)
        {
            if (activePatrolIndex != -1)
            {
                patrolPoints[activePatrolIndex].OnStopPatrolHere(this);
            }
            if (bestIndex != -1)
            {
                activePatrolIndex = bestIndex;

                patrolPoints[activePatrolIndex].OnStartPatrolHere(this);
            }
        }

        /// <summary>
        /// Sets the transform as the owner's follow target on every call, and does nothing if the
        /// owner has no navigation behaviours component.
        /// </summary>
        public void DirectOwnerToLocation(Transform target_transform)
        {
            EntityComponentAINavigationInteractionBehaviours behaviours = Owner.GetEntityComponent<EntityComponentAINavigationInteractionBehaviours>();
            if (behaviours)
            {
                behaviours.SetFollowTarget(target_transform.gameObject, true);
                behaviours.DebugSetByPatrolPoint = true;
            }
        }
    }
}
