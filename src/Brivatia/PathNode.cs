/*
 * Marks one point of a path. Its preferred position is the stored floor position once one is set,
 * otherwise the transform's position.
 */
using brivatia.HinterlandMsg;
using UnityEngine;

namespace brivatia
{
    public class PathNode : MonoBehaviour
    {
        public bool floorPositionSet { get; set; }
        public bool straightSection;

        [Header("DEPRECATED - Note node width is not supported - use path bendTowardPathDistance instead")]
        public float width;

        private PathBase owner;
        private UnityEngine.Vector3 floorPosition { get; set; }

        public UnityEngine.Vector3 preferedPosition
        {
            get
            {
                // Until floorPositionSet is true, the node follows its transform.
                return floorPositionSet ? floorPosition : transform.position;
            }
        }

        public void Initialise(PathBase _owner)
        {
            owner = _owner;
        }
    }
}
