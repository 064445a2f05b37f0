using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// A waypoint of SimpleMoverWayPoints: the mover takes its position, rotation and scale from
    /// this transform and scales its speed by speedScale here.
    /// </summary>
    public class WayPointHelper : MonoBehaviour
    {
        [Header("Change speed when we get here?")]
        public float speedScale = 1f;

        public Vector3 Centre
        {
            get { return transform.position; }
        }

        public Quaternion Rotation
        {
            get { return transform.rotation; }
        }

        public Vector3 Scale
        {
            get { return transform.localScale; }
        }
    }
}
