using UnityEngine;

namespace brivatia {
    // This is called something that incorporates activator as we are likely going to expose quite a few of these
    // varieties to designers.
    public class PrototypeActivatorForDestroyingObjects : SceneCommunicatorReceiver {
        [Header("When to enable the activator")]
        [MinMax(0f, 1f)]
        public Vector2 activationRange = new Vector2(1, 1);

        public GameObject[] otherObjectsToDestroy = { };
        public object[] testList = { };
        public Component[] componentsToDestroy = { };
        public bool DestroyThisObject = false;

        /// <summary>
        /// Returns true only when destruction ran. Inactive components, edit mode and out-of-range
        /// values return false.
        /// </summary>
        public override bool OnReceive(float data) {
            if(!isActiveAndEnabled) { return false; }
            if(!Application.isPlaying) { return false; }

            // Both ends are inclusive, so the default range of (1, 1) fires only on a value of
            // exactly 1.
            if(data >= activationRange.x && data <= activationRange.y) {
                // Destroy the other gameobjects, but only if they aren't null.
                // You can't destroy an object that isn't set
                if(otherObjectsToDestroy.Length > 0) {
                    foreach(GameObject g in otherObjectsToDestroy) {
                        if(g != null) {
                            SomervilleUtils.EnsureLegalDestroy(g);
                        }
                    }
                }

                if(componentsToDestroy.Length > 0) {
                    foreach(Component c in componentsToDestroy) {
                        if(c != null) {
                            SomervilleUtils.EnsureLegalDestroy(c);
                        }
                    }
                }

                // Self-destruction goes last so the lists above are processed first.
                if(DestroyThisObject) {
                    SomervilleUtils.EnsureLegalDestroy(gameObject);
                }

                return true;
            }

            return false;
        }
    }
}
