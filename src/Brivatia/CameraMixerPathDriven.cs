/*
 * Feeds CameraMixer's slider from the player's last path time while the player follows or joins
 * the monitored path, raising the mixer's priority to 101 then and dropping it to 0 otherwise.
 */
using Cinemachine;
using UnityEngine;


namespace brivatia
{
    public class CameraMixerPathDriven : CameraMixer
    {

        [Header("This is the path ")]
        // eg "2DMove_Manual_001_cmmix_path"
        public PathBase pathToMonitor;

        int deactivatePriority;
        int activatePriority = 101;

        public override void OnUpdate(float elapsed)
        {
            int desiredPriority = (deactivatePriority);

            var follower = AppManagerSomerville.Helper_PlayerPathFollower;
            if (follower && follower.IsFollowingOrJoiningPath(pathToMonitor))
            {
                mixMaster = follower.GetLastPathTime();
                desiredPriority = (activatePriority);
            }

            // Priority is only written when it differs from the desired value.
            if (mixer && mixer.Priority != desiredPriority)
                mixer.Priority = (desiredPriority);

            // Runs after mixMaster is set, so this frame's weights use this frame's path time.
            base.OnUpdate(elapsed);
        }
    }
}
