/*
 * Resets the world rotation of optionalParent, or of this object when none is set, to identity
 * every frame.
 */
using UnityEngine;

namespace brivatia {
    public class KeepUpright : MonoBehaviour {
        public Transform optionalParent = null;

        void Update() {
            Transform target = optionalParent ? optionalParent : transform;

            target.rotation = Quaternion.identity;
        }
    }
}
