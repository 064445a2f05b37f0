using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Moves this transform toward the target at most maxSpeed units per second, so a faster target
    /// leaves it trailing behind.
    /// </summary>
    public class CameraTargetFollower : MonoBehaviour
    {
        [Header("Object we follow")]
        public Transform target;

        [Header("How close to follow")]
        public float maxSpeed;

        /// <summary>
        /// Starts at the origin rather than the current position, so on the first frames the
        /// follower travels in from there.
        /// </summary>
        Vector3 position;

        // Update is called once per frame
        void Update()
        {
            if (target == null)
            {
                // Reports the error every frame while the target is missing.
                DebugManager.PostError(string.Format("CameraTargetFollower {0} has no one to follow.", name), true);
                return;
            }

            float delta_time = Time.deltaTime;

            // Interpolate towards our goal - this helps remove the reliance on beter sorted script execution order
            position = Vector3.MoveTowards(position, target.position, maxSpeed * delta_time);

            transform.position = position;
        }
    }
}
