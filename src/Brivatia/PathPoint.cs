using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Plain sampled path data; the yaw applies to the stretch from this point up to the next one.
    /// </summary>
    public class PathPoint
    {
        public UnityEngine.Vector3 centre;
        public float yaw; //Face this way if between this and next...
        public float width;
        public int myNodeIndex_deprecated;
        public float splineTime;
    }
}
