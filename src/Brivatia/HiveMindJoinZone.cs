/*
 * Each frame while enabled, once the game is ready and any zone or progress requirement is met,
 * resolves its target objects into hive mind users and adds them to the chosen group's externally
 * added members. With Autojoin every user is added straight away; with GroupCollection a user is
 * added only when within join range of the player or a current member. The component disables
 * itself once the number of its users in that list equals the number of targets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    // ============================================================================================

    public class HiveMindJoinZone : MonoBehaviour
    {
        //-------------------------------------------------------------------------------------------------

        [Header("Who will join our group (EntitySpawners)")]
        public List<Object>             targets;
        protected List<EntityComponentHiveMindUser> cachedUsers = new List<EntityComponentHiveMindUser>();
        [Header("HiveMind (group) to join")]
        public HiveMindGroupMonitor     group;
        [Header("Does player need to collect?")]
        public HiveMind.eMemberJoinStyle memberJoinStyle = HiveMind.eMemberJoinStyle.Autojoin;
        [Header("Join Requirements")]
        public ZoneBase                 optionalPlayerTriggerZone;
        public GameProgressionMarker    optionalProgressRequired;

        //-------------------------------------------------------------------------------------------------

        private void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            EntityBase player = AppManagerSomerville.Helper_PlayerEntity;
            // If a trigger zone is set, nothing happens while the player is outside it.
            if (optionalPlayerTriggerZone && !optionalPlayerTriggerZone.IsInside(player.WorldPosition))
                return;
            if (optionalProgressRequired && !AppManagerSomerville.singleton.gameStatus.CheckGameProgress(optionalProgressRequired))
                return;

            // Users are resolved again whenever the counts differ, so resolving again is not
            // limited to the first frame.
            if (cachedUsers.Count != targets.Count)
            {
                cachedUsers = ReferencingUtils.ResolveListOfItems<EntityComponentHiveMindUser>(targets);
            }

            int         joined = 0;
            for (int i = 0; i < cachedUsers.Count; i++)
            {
                EntityComponentHiveMindUser user = cachedUsers[i];
                if (user != null)
                {
                    bool canJoin = true;

                    // Under GroupCollection a user joins only when close to the player or an
                    // existing member; any other style adds the user right away.
                    if (memberJoinStyle == HiveMind.eMemberJoinStyle.GroupCollection
                     && !group.IsWithinGroupJoinRange(player, user.OwnerPositionTracker.position))
                    {
                        canJoin = false;
                    }

                    if (canJoin)
                        group.ManuallyChangeMembership(user, true);

                    // This counts users already in the list, including any added on earlier frames
                    // or by other callers, not only those added this frame.
                    if (group.ExternallyAddedMembers.Contains(user))
                        joined++;
                }
            }

            // Compared with targets.Count rather than cachedUsers.Count; for example, 3 targets
            // and 3 listed users disables the component, and Unity then stops calling Update.
            if (joined == targets.Count)
            {
                enabled = false;
            }
        }

        //-------------------------------------------------------------------------------------------------
    }
}
