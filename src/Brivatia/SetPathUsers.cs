/*
 * Changes a path's access flags and user list each time this component is enabled. Each tri-state
 * setting either leaves its flag alone or forces it one way. The listed user tags are then added
 * to the path and removed from it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class SetPathUsers : MonoBehaviour
    {
        [SerializeField]
        private PathBase path = null;

        /// <summary>
        /// A three-way choice, so a flag can be left untouched instead of being forced to true or
        /// false.
        /// </summary>
        public enum trool
        {
            LeaveAsIs,
            SetToTrue,
            SetToFalse
        }

        [Space, SerializeField]
        private trool playerCanUsePath;

        [SerializeField]
        private trool anyNPCCanUsePath;

        [Space, SerializeField]
        private AssetTagID[] addUsers;

        [SerializeField]
        private AssetTagID[] removeUsers;

        void OnEnable()
        {
            switch (playerCanUsePath)
            {
                case trool.SetToTrue:
                    path.playerCanUsePath = true;
                    break;
                // Turning player access off also makes the player follower leave this path if it
                // is currently on it.
                case trool.SetToFalse:
                    path.playerCanUsePath = false;
                    var eFollow = AppManagerSomerville.Helper_PlayerPathFollower;
                    if (eFollow.GetCurrentPath() == path)
                    {
                        eFollow.ExitCurrentPath();
                    }

                    break;
            }

            switch (anyNPCCanUsePath)
            {
                case trool.SetToTrue:
                    path.anyNPCCanUsePath = true;
                    break;
                case trool.SetToFalse:
                    path.anyNPCCanUsePath = false;
                    break;
            }

            // Tags already present are skipped, so adding never duplicates an entry. Removal runs
            // afterwards, so removal wins for a tag listed in both arrays.
            foreach (var item in addUsers)
            {
                if (!path.users.Contains(item))
                {
                    path.users.Add(item);
                }
            }

            foreach (var item in removeUsers)
            {
                if (path.users.Contains(item))
                {
                    path.users.Remove(item);
                }
            }
        }
    }
}
