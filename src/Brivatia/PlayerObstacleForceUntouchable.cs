/*
 * Marker component that, when its flag is set, copies itself in Start onto each GameObject in its
 * hierarchy that has a Collider and does not already carry it.
 */
using UnityEngine;

namespace brivatia
{
    public class PlayerObstacleForceUntouchable : MonoBehaviour
    {
        public bool propagateComponentToChildCollidersOnStart = false;

        public void Start()
        {
            if(propagateComponentToChildCollidersOnStart)
            {
                var childColliders = GetComponentsInChildren<Collider>();

                foreach(Collider childCollider in childColliders)
                {
                    // Adding in base/parent collider as well so we're not accidentally duplicating
                    if(!childCollider.gameObject.GetComponent<PlayerObstacleForceUntouchable>())
                    {
                        // Added copies keep the default false flag, so they do not propagate
                        // again.
                        childCollider.gameObject.AddComponent<PlayerObstacleForceUntouchable>();
                    }
                }
            }
        }
    }
}
