/*
 * Each frame, copies the target's world position onto this object, but only on axes whose follow
 * flag is set, and adds a per-axis offset. Unflagged axes keep their current value. Start caches
 * the transform, so Update relies on Start having run first.
 */
using UnityEngine;

namespace brivatia
{
    public class FollowObject : MonoBehaviour
    {
        [SerializeField]
        private Transform target;

        [SerializeField]
        private bool followX;

        [SerializeField, ConditionalHide("followX")]
        private float offsetX;

        [SerializeField]
        private bool followY;

        [SerializeField, ConditionalHide("followY")]
        private float offsetY;

        [SerializeField]
        private bool followZ;

        [SerializeField, ConditionalHide("followZ")]
        private float offsetZ;

        Transform my;

        // Start is called before the first frame update
        void Start()
        {
            my = this.transform;
        }

        // Update is called once per frame
        void Update()
        {
            // While the target stays null, an error dialog is posted every frame and the position
            // is left unchanged.
            if (target == null)
            {
                DebugManager.PostErrorDialog("FollowObject null", $"FollowObject {this.name} has null transform", "ok", true);
                return;
            }

            // Starting from the current position keeps unfollowed axes where they are. For
            // example, with only followY set, offsetY 2 and the target at (5,1,3), this object
            // moves from (0,0,0) to (0,3,0).
            var position = my.position;
            if (followX)
            {
                position.x = target.position.x + offsetX;
            }
            if (followY)
            {
                position.y = target.position.y + offsetY;
            }
            if (followZ)
            {
                position.z = target.position.z + offsetZ;
            }
            my.position = position;
        }
    }

}
