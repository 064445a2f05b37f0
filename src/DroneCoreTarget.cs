/*
 * Plays a hit particle effect on every frame, once the game and player are ready, in which the
 * referenced drone core lies inside the zone. The core's Transform is resolved lazily from the
 * named reference and cached; until it resolves, the frame does nothing.
 */
using UnityEngine;

namespace brivatia
{
    public class DroneCoreTarget : MonoBehaviour
    {
        [SerializeField] ZoneBase zone;
        [SerializeField] ParticleSystem hitFeedback;
        [SerializeField] NamedReference droneCoreRef;
        Transform droneCore;
        Rigidbody droneCoreRigidBody;

        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // A destroyed core also tests false here, so it is looked up again.
                if (!droneCore)
                {
                    droneCore = droneCoreRef.GetComponentOnInstance<Transform>();
                    if (!droneCore)
                        return;
                    droneCoreRigidBody = droneCore.GetComponent<Rigidbody>();
                }
                if (zone.IsInside(droneCore.position))
                {
                    hitFeedback.Play();
                }
            }
        }

        void OnValidate()
        {
            // A zone that is already set is kept.
            if (!zone) //If zone isnt set yet, find it
            {
                zone = GetComponentInChildren<ZoneBase>();
            }
        }
    }
}
