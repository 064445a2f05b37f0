/*
 * Resolves a mixed inspector list of references into group-control users and gives derived
 * controllers an update hook. Each frame Update passes the frame time to OnUpdate, which first
 * syncs membership and then calls UpdateLogic. GetMyIndex reports a user's position in the
 * resolved list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Events;
using DG.Tweening;
using DG.Tweening.Core;
using Unity.Mathematics;

namespace brivatia
{
    public class AIGroupControlBase : MonoBehaviour
    {
        [Header("Add all members here - e.g. spawners/entities")]
        public List<UnityEngine.Object> members;
        protected List<EntityComponentAIGroupControlUser> currentMembers = new List<EntityComponentAIGroupControlUser>();
        
        void UpdateMembership(float elapsed)
        {
            // The resolution pass is skipped once the counts match. An entry that never resolves
            // keeps the counts unequal, so every member is resolved again each frame.
            if (members!= null && members.Count == currentMembers.Count)
                return;

            // This pass only adds users. It never removes a user whose reference has gone away.
            for ( int i = 0; i < members.Count; i++)
            {
                var entity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(members[i]);
                if (entity)
                {
                    var userComponent = entity.GetEntityComponent<EntityComponentAIGroupControlUser>();
                    if (userComponent && !currentMembers.Contains(userComponent))
                    {
                        OnMembershipChange(userComponent,true);
                    }

                }

            }
        }
        
        /// <summary>
        /// The Contains checks make joining and leaving idempotent, so repeated resolution passes
        /// add no duplicates.
        /// </summary>
        protected virtual void OnMembershipChange(EntityComponentAIGroupControlUser entity,bool join)
        {
            if (join)
            {
                if (!currentMembers.Contains(entity))
                {
                    currentMembers.Add(entity);
                }
            }
            else
            {
                if (currentMembers.Contains(entity))
                {
                    currentMembers.Remove(entity);
                }
            }
        }
        
        void Start()
        {
            OnStart();
        }

        void Update()
        {
            OnUpdate(UnityEngine.Time.deltaTime);
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnUpdate(float elapsed)
        {
            UpdateMembership(elapsed);
            UpdateLogic(elapsed);
        }

        protected virtual void UpdateLogic(float elapsed)
        {
            
        }

        /// <summary>
        /// The index follows join order: the second of three users gets 1 and 3, and a non-member
        /// gets false with both set to 0.
        /// </summary>
        public bool GetMyIndex(EntityComponentAIGroupControlUser user, out int myIndex, out int total)
        {
            if (currentMembers.Contains(user))
            {
                myIndex = currentMembers.IndexOf(user);
                total = currentMembers.Count;
                return true;
            }

            myIndex = 0;
            total = 0;
            return false;
        }
        
    }
}
