/*
 * Moves a sediment-armor object through a fall-then-sink sequence and carries the player with it.
 * Once the game and main player are ready, it caches the player entity, its position tracker and
 * its sediment coat component, and hides the armor. In Fall, the armor turns and moves toward
 * fallRot and fallPos; after reaching both, it raycasts down to set a new fallPos and switches to
 * Sink. In Sink, the player is pinned to the armor until it arrives; then the armor is hidden, the
 * player unhidden, and the state returns to WaitForSolidify.
 */
using UnityEngine;

#pragma warning disable 1591

namespace brivatia
{
    public class SedimentArmorPrototype : MonoBehaviour
    {
        [SerializeField] private GameObject sedimentArmor;
        [SerializeField] private float angularVelocity = 100;
        [SerializeField] private float sinkVelocity = 5;
        [SerializeField] private ZoneBase redLightZone;
        [SerializeField] private Transform[] fallPoints;

        private State currentState = State.WaitForSolidify;
        private EntityBase playerEntity;
        private Transform player;
        private EntityComponentSedimentCoat sedimentCoat;
        private Quaternion fallRot;
        private Vector3 fallPos;
        private bool initialised;

        private void Initialise ()
        {
            sedimentArmor.SetActive (false);
            playerEntity = AppManagerSomerville.Helper_PlayerEntity;
            player = playerEntity.PositionTracker;
            sedimentCoat = playerEntity.GetEntityComponent<EntityComponentSedimentCoat> ();
            initialised = true;
        }

        private void Update ()
        {
            // Posts the deprecation dialog every frame, even before the readiness check.
            DebugManager.PostDeprecatedScriptDialog (GetType ());

            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            if (!initialised)
                Initialise ();

            switch (currentState)
            {
                case State.Fall:
                    sedimentArmor.transform.rotation = Quaternion.RotateTowards (sedimentArmor.transform.rotation, fallRot, angularVelocity * Time.deltaTime);
                    sedimentArmor.transform.position = Vector3.MoveTowards (sedimentArmor.transform.position, fallPos, sinkVelocity * Time.deltaTime);

                    // Exact equality works because RotateTowards and MoveTowards land exactly on
                    // the target once the remaining distance is within one step.
                    if (sedimentArmor.transform.rotation == fallRot && sedimentArmor.transform.position == fallPos)
                    {
                        // If nothing is hit within 100 units, fallPos stays at the armor's current
                        // position and Sink finishes on its first frame.
                        if (Physics.Raycast (sedimentArmor.transform.position, Vector3.down, out RaycastHit hit, 100))
                        {
                            fallPos = hit.point;
                            Debug.Log (hit.collider);
                        }

                        currentState = State.Sink;
                    }

                    break;
                case State.Sink:
                    player.position = sedimentArmor.transform.position = Vector3.MoveTowards (sedimentArmor.transform.position, fallPos, sinkVelocity * Time.deltaTime);

                    if (sedimentArmor.transform.position == fallPos)
                    {
                        player.position = sedimentArmor.transform.position;
                        sedimentArmor.SetActive (false);
                        playerEntity.SetHidden (false);
                        currentState = State.WaitForSolidify;
                    }

                    break;
            }
        }

        private enum State
        {
            WaitForSolidify,
            Fall,
            Sink
        }
    }
}
