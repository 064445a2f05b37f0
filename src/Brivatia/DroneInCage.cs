/*
 * Drives a caged drone that reacts to the player's distance and charge power until one of two
 * outcomes ends the interaction. Once the player is ready it caches the player's tracker and
 * charge component, then, while the player is within distance.max, shakes the drone about its
 * start position. The shake fades as a calm timer builds while the player holds any power. If the
 * player comes closer than distance.min before the drone is calmed, it is launched away and
 * droneSpawner is set not active; otherwise filling the cage interaction to 1 triggers goToFriend.
 */
using UnityEngine;

namespace brivatia
{
    public class DroneInCage : MonoBehaviour
    {
        [SerializeField]
        private global::MinMax distance;
        [SerializeField]
        private float timeToCalm = 3;
        [Space]
        [SerializeField]
        private float shakeValue = 0.3f;
        [SerializeField]
        private float escapeForce = 10;
        [Space]
        [SerializeField]
        private Rigidbody rb;
        [Space]
        [SerializeField]
        private CharacterItemInteraction01 cageInteraction;
        [SerializeField]
        private AIControlBox goToFriend;
        [SerializeField]
        private Object droneSpawner;

        private float calmTimer;
        private State state;
        private EntityComponentChargePower chargePower;

        enum State
        {
            Neutral,
            Escaped,
            Calmed
        }

        private Vector3 origin;
        private Transform player;
        private Transform my;
        /// <summary>
        /// Once set, Update stops touching the drone, so its position is no longer overwritten and
        /// physics can carry an escaped drone.
        /// </summary>
        private bool interactionOver;

        void Start()
        {
            my = transform;
            origin = my.position;
        }

        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                if (player == null)
                {
                    player = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
                    chargePower = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentChargePower>();
                }
                if (!interactionOver)
                {
                    DoDistanceInteraction();
                    if (cageInteraction.Get01Value() >= 1)
                    {
                        goToFriend.Trigger();
                        interactionOver = true;
                    }
                }
            }
        }

        void DoDistanceInteraction()
        {
            var distanceBetweenPlayerAndDrone = (player.position - my.position).magnitude;
            if (distanceBetweenPlayerAndDrone < distance.max)
            {
                if (chargePower.currentPower == EntityComponentChargePower.Power.None)
                {
                    calmTimer -= Time.deltaTime;
                    if (calmTimer < 0)
                    {
                        // The timer floors at 0 but has no upper cap, and state returns to Neutral
                        // only here, so a Calmed drone stays Calmed while the timer drains.
                        calmTimer = 0;
                        state = State.Neutral;
                    }
                }
                else
                {
                    calmTimer += Time.deltaTime;
                    if (calmTimer > timeToCalm)
                    {
                        state = State.Calmed;
                    }
                }

                // Shake scale runs from 1 with no calm down to 0: with timeToCalm 3 and calmTimer
                // 1.5, t is 0.5 and each axis offset is up to 0.15 for shakeValue 0.3. Offsets are
                // only positive, since Random.value is 0 to 1.
                var t = 1 - Mathf.Clamp01(calmTimer / timeToCalm);
                my.position = origin + new Vector3(Random.value * shakeValue * t, 0, Random.value * shakeValue * t);

                if (distanceBetweenPlayerAndDrone < distance.min)
                {
                    if (state != State.Calmed)
                    {
                        rb.isKinematic = false;
                        // The push vector is not normalised, so the impulse grows with the
                        // distance between drone and player.
                        rb.AddForce((my.position - player.position) * escapeForce, ForceMode.Impulse);
                        ReferencingUtils.TrySetActive(droneSpawner, ReferencingUtils.eGameObjectAction.SetNotActive);
                        state = State.Escaped;
                        interactionOver = true;
                    }
                }
            }
        }

        void OnDrawGizmosSelected()
        {
            DebugManager.DrawCircle(Vector3.up, transform.position, distance.min, 60, Color.white);
            DebugManager.DrawCircle(Vector3.up, transform.position, distance.max, 60, Color.white);
        }
    }
}
