/*
 * Tracks the HiveMind owners that register with it. Each frame it makes the highest Priority owner
 * that wants to be active the main one, stopping the previous one before starting the new one. No
 * owner counts as wanted while the game is not ready, while the main player has died, or while the
 * external disable tally is non-zero. It also keeps the ordered member list that changes through
 * OnMembershipChange, plus a separate list that join zones fill through ManuallyChangeMembership.
 * Index lookups, swaps and a join range test all work against the ordered member list.
 * GetMasterGroup hands out the instance held in the game status.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    // ============================================================================================

    public class HiveMindGroupMonitor : MonoBehaviour
    {
        //-------------------------------------------------------------------------------------------------
        public static HiveMindGroupMonitor      GetMasterGroup()
        {
            // Returns null until the game and main player are ready, so callers must handle that
            // case.
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return null;
            return AppManagerSomerville.singleton.gameStatus.hiveMindGroupMonitor;
        }

        public float                    CurrentSpreadFactor     { get; set; } = 0.5f;
        public Vector3                  PlayerTargetPosition    { get; set; }
        public EntityBase               leadEntityForSnaking    { get; set; }
        /// <summary>
        /// Any value other than zero makes every owner count as unwanted, so the current main owner
        /// is stopped on the next Update.
        /// </summary>
        public int                      ExternallyDisableAllHiveMindsTally { get; set; } = 0;

        //-------------------------------------------------------------------------------------------------

        private List<HiveMind>          owners = new List<HiveMind>();
        /// <summary>
        /// Members are addressed by position in this list: TryGetEntity, FindFirstMemberMatching
        /// and SwapMembers all take or return indexes into it.
        /// </summary>
        [Header("Note this is only exposed to UI so we can see who is a member when game running in editor - do not fill in")]
        public List<EntityComponentHiveMindUser> CurrentMembers;
        [Header("If we use a Snake style group we need a snake follower component")]
        public SnakeFollower            snakeFollower = null;
        /// <summary>
        /// Kept apart from CurrentMembers; adding a user here does not change CurrentMembers.
        /// </summary>
        public List<EntityComponentHiveMindUser> ExternallyAddedMembers { get; set; } = new List<EntityComponentHiveMindUser>();
        //-------------------------------------------------------------------------------------------------

        public void RegisterHiveMind(HiveMind owner)
        {
            // Duplicates are ignored and nothing removes owners here, so an index into owners
            // keeps pointing at the same owner; mainHiveMindIndex depends on that.
            if (!owners.Contains(owner))
                owners.Add(owner);
        }

        //-------------------------------------------------------------------------------------------------

        int         mainHiveMindIndex = -1;

        /// <summary>
        /// Checks the game-wide conditions first, so a dead main player makes every owner unwanted
        /// whatever its own state.
        /// </summary>
        private bool HiveMindWantedActive(int index)
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady
             || AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.HasMainPlayerDied())
                return false;

            HiveMind hiveMind = owners[index];

            // The implicit bool conversion of a Unity object treats a destroyed owner as false, so
            // a destroyed owner is never chosen.
            return ExternallyDisableAllHiveMindsTally == 0 && hiveMind && hiveMind.WantedActive;
        }

        //-------------------------------------------------------------------------------------------------

        private void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            // The current main owner is stopped as soon as it stops wanting control, even if no
            // other owner takes over this frame.
            if (mainHiveMindIndex != -1 && !HiveMindWantedActive(mainHiveMindIndex))
            {
                OnStopHiveMind(mainHiveMindIndex);
            }

            // Uses a strict less-than, so ties go to the lowest index; for example, priorities [2,
            // 5, 5] with all three wanted pick index 1.
            int         highestPriorityIndex = -1;
            for (int index = 0; index < owners.Count; index++)
            {
                if (HiveMindWantedActive(index))
                {
                    if (highestPriorityIndex == -1
                     || owners[highestPriorityIndex].Priority < owners[index].Priority)
                        highestPriorityIndex = index;
                }
            }

            // If no owner is wanted, nothing more happens; any previous main owner was already
            // stopped above.
            if (highestPriorityIndex != -1)
            {
                // When the chosen owner is already the main one, it is not restarted, so
                // OnStartControl runs once per takeover.
                if (highestPriorityIndex != mainHiveMindIndex)
                {
                    // The old owner is stopped before the new one starts, so the two never hold
                    // control at the same time.
                    if (mainHiveMindIndex != -1)
                    {
                        OnStopHiveMind(mainHiveMindIndex);
                    }

                    OnStartHiveMind(highestPriorityIndex);
                }
            }
        }

        //-------------------------------------------------------------------------------------------------

        private void OnStartHiveMind(int index)
        {
            // The index is stored before OnStartControl runs, so the new owner is already recorded
            // as main while it starts.
            mainHiveMindIndex = index;

            owners[index].OnStartControl();
        }

        //-------------------------------------------------------------------------------------------------

        private void OnStopHiveMind(int index)
        {
            // Stopping clears the camera override and resets the main index before the owner's own
            // stop logic, then releases the player's NPC target and hand holding if the player
            // character exists.
            AppManagerSomerville.singleton.gameSettings.OverrideCurrentCameraEntity = null;
            mainHiveMindIndex = -1;
            owners[index].OnStopControl();

            if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase)
            {
                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.ClearNPCTarget();

                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.ikManager.ClearHandHolding();
                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.ReleaseHandHoldingPartnerLock();
            }
        }

        //-------------------------------------------------------------------------------------------------

        public void OnMembershipChange(HiveMind hivemind, EntityComponentHiveMindUser entity, bool join)
        {
            // The Contains checks mean OnJoin and OnLeave fire only on a real change, never for a
            // repeated join or leave.
            if (join)
            {
                if (!CurrentMembers.Contains(entity))
                {
                    CurrentMembers.Add(entity);
                    entity.OnJoin(hivemind);
                }
            }
            else
            {
                if (CurrentMembers.Contains(entity))
                {
                    CurrentMembers.Remove(entity);
                    entity.OnLeave(hivemind);
                }
            }

            // Runs whether or not the list changed; its body is currently empty.
            OnMembershipUpdated();
        }

        //-------------------------------------------------------------------------------------------------

        public void OnMembershipUpdated()
        {
           
        }

        //-------------------------------------------------------------------------------------------------

        public EntityBase TryGetEntity(int groupIndex)
        {
            // -1 stands for the player. Out-of-range indexes and destroyed members give null.
            if (groupIndex == -1)
                return AppManagerSomerville.Helper_PlayerEntity;

            if (groupIndex >= 0 && groupIndex < CurrentMembers.Count)
            {
                EntityComponentHiveMindUser member = CurrentMembers[groupIndex];
                if (member)
                    return member.GetOwner();
            }

            return null;
        }

        //-------------------------------------------------------------------------------------------------

        public int FindFirstMemberMatching(AssetTagID tag)
        {
            // Returns the first matching index, or -1 when none matches; that -1 is the value
            // TryGetEntity maps to the player.
            for (int i = 0; i < CurrentMembers.Count; i++)
            {
                EntityBase entity = CurrentMembers[i].GetOwner();
                if (entity && entity.assetTagID == tag)
                    return i;
            }
            return -1;
        }

        //-------------------------------------------------------------------------------------------------

        public void SwapMembers(int indexA, int indexB)
        {
            // Swapping an index with itself does nothing; both indexes must be within the list or
            // the indexer throws.
            if (indexA != indexB)
            {
                EntityComponentHiveMindUser copy = CurrentMembers[indexA];

                CurrentMembers[indexA] = CurrentMembers[indexB];
                CurrentMembers[indexB] = copy;
            }
        }

        //-------------------------------------------------------------------------------------------------

        public void ManuallyChangeMembership(EntityComponentHiveMindUser user, bool add)
        {
            // Both branches check Contains first, so a user is never listed twice and removing an
            // absent user does nothing.
            if (add)
            {
                if (!ExternallyAddedMembers.Contains(user))
                {
                    ExternallyAddedMembers.Add(user);
                }
            }
            else
            {
                if (ExternallyAddedMembers.Contains(user))
                    ExternallyAddedMembers.Remove(user);
            }
        }

        //-------------------------------------------------------------------------------------------------

        public bool IsWithinGroupJoinRange(EntityBase player, Vector3 position)
        {
            // Distances are compared squared to avoid a square root; for example, an offset of
            // (0.6, 0, 0.8) has a squared length of 1.0, which is within range.
            const float MaxJoinRange = 1f;
            const float MaxJoinRangeSquared = MaxJoinRange * MaxJoinRange;

            // The player is tested first; a null player skips straight to the members.
            if (player)
            {
                Vector3 offset = player.WorldPosition - position;
                float sqrMagnitude = offset.sqrMagnitude;
                if (sqrMagnitude <= MaxJoinRangeSquared)
                    return true;
            }

            // Being close to any current member is enough, so whoever is already in the group
            // extends where new entities can join.
            for (int i = 0; i < CurrentMembers.Count; i++)
            {
                Vector3 offset = CurrentMembers[i].OwnerPositionTracker.position - position;
                float sqrMagnitude = offset.sqrMagnitude;
                if (sqrMagnitude <= MaxJoinRangeSquared)
                    return true;
            }

            return false;
        }
        //-------------------------------------------------------------------------------------------------
    }
}
