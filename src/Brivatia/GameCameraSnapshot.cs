/*
 * Holds a field of view value on a GameObject, with no behaviour.
 */
using UnityEngine;

namespace brivatia {
    public class GameCameraSnapshot : MonoBehaviour {
        public float fieldOfView;

        public GameCameraSnapshot() {
        }
    }
}
