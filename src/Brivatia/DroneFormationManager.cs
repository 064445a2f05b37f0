using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Lays out formation slots for the drones of an AIGroupControlCleanerDrones group. The group
    /// tells it each frame how many drones are in formation (SetMembers) and which layout it wants
    /// (RequestMode); each drone then asks for the slot of its formation index
    /// (GetActiveTargetPosition). Slots are placed around the group's monitored target (the
    /// player), on the side given by followBehindWorldAngle.
    /// </summary>
    /// <remarks>
    /// A prefab of this is held by the game settings; each group that has none instantiates its own
    /// copy, so the mode and member count belong to that one group.
    /// </remarks>
    public class DroneFormationManager : MonoBehaviour
    {
        public enum eMode
        {
            None,
            CuriouslyFollowingBehindPlayer,
            HuddleTogetherLocalChat,
            ReactingToPlayerChargingArm,
            MovingBackAfterReactingToPlayerChargingArm,
            DisperseAsPlayerApproached,
            InConversation
        }

        /// <summary>
        /// World yaw, in degrees, of the direction from the player to the formation. The group
        /// also uses it to tell when the player walks into the drones.
        /// </summary>
        [Header("World yaw (degrees) of the side of the player the drones keep to")]
        public float followBehindWorldAngle = 50.0f;

        [Header("Following - distance from the player, and the gap between drones along the arc")]
        public float followDistance = 3.5f;
        public float spacing = 1.0f;

        [Header("Huddle - how far from the player the group gathers, and how tightly")]
        public float huddleDistance = 5.0f;
        public float huddleRadius = 0.75f;

        [Header("Reacting to the player charging their arm - how close the drones come")]
        public float reactDistance = 1.75f;

        [Header("Dispersing - how far to each side of the player's path the drones move")]
        public float disperseSideDistance = 3.0f;

        [Header("Conversation - distance of the arc from which the drones face the player")]
        public float conversationDistance = 2.5f;

        private eMode currentMode = eMode.None;
        private AIGroupControlCleanerDrones requester;
        private int memberCount;

        /// <summary>
        /// Selects the layout; asking again for the current one changes nothing.
        /// </summary>
        public void RequestMode(AIGroupControlCleanerDrones group, eMode mode)
        {
            requester = group;
            currentMode = mode;
        }

        /// <summary>
        /// How many drones share the formation; slots are spread for this many.
        /// </summary>
        public void SetMembers(int count)
        {
            memberCount = Mathf.Max(0, count);
        }

        public string GetCurrentModeName()
        {
            return currentMode.ToString();
        }

        /// <summary>
        /// The world position of formation slot index in the current layout. Returns false, with
        /// the formation centre (or our own position when there is none), when no layout is
        /// selected or there is nothing to follow.
        /// </summary>
        public bool GetActiveTargetPosition(int index, out Vector3 position)
        {
            Vector3 centre;
            if (!GetCentre(out centre))
            {
                position = transform.position;
                return false;
            }

            // A drone asking before the count was updated still gets a slot of its own.
            int count = Mathf.Max(memberCount, index + 1);
            Quaternion yaw = Quaternion.AngleAxis(followBehindWorldAngle, Vector3.up);
            Vector3 away = yaw * Vector3.forward;
            Vector3 side = yaw * Vector3.right;

            switch (currentMode)
            {
                case eMode.CuriouslyFollowingBehindPlayer:
                case eMode.MovingBackAfterReactingToPlayerChargingArm:
                    position = centre + ArcOffset(index, count, followDistance);
                    return true;

                case eMode.ReactingToPlayerChargingArm:
                    position = centre + ArcOffset(index, count, reactDistance);
                    return true;

                case eMode.InConversation:
                    position = centre + ArcOffset(index, count, conversationDistance);
                    return true;

                case eMode.HuddleTogetherLocalChat:
                {
                    // An even ring around a point beyond the follow distance; a lone drone sits
                    // on that point.
                    float radius = count > 1 ? huddleRadius : 0.0f;
                    float angle = followBehindWorldAngle + index * 360.0f / count;
                    position = centre + away * huddleDistance + Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * radius;
                    return true;
                }

                case eMode.DisperseAsPlayerApproached:
                {
                    // Even slots go to the right of the player's line of approach, odd ones to the
                    // left, each pair one spacing further out than the last.
                    float sideSign = (index & 1) == 0 ? 1.0f : -1.0f;
                    float sideDistance = disperseSideDistance + (index / 2) * spacing;
                    position = centre + away * followDistance + side * (sideSign * sideDistance);
                    return true;
                }

                default:
                    position = centre;
                    return false;
            }
        }

        /// <summary>
        /// Offset of slot index on an arc of the given radius, centred on the follow-behind
        /// direction, with neighbours spacing apart along the arc.
        /// </summary>
        private Vector3 ArcOffset(int index, int count, float distance)
        {
            float stepDegrees = distance > 0.0f ? (spacing / distance) * Mathf.Rad2Deg : 0.0f;
            float angle = followBehindWorldAngle + (index - (count - 1) * 0.5f) * stepDegrees;
            return Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * distance;
        }

        /// <summary>
        /// The point the formation is built around: the requesting group's monitored target,
        /// else the player.
        /// </summary>
        private bool GetCentre(out Vector3 centre)
        {
            if (requester && requester.GetMonitoredTargetPosition(out centre))
            {
                return true;
            }

            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                centre = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
                return true;
            }

            centre = Vector3.zero;
            return false;
        }
    }
}
