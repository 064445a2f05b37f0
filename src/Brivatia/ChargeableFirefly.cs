/*
 * Moves a firefly between its start position and the player using a two-state machine. In Vibing
 * it drifts home, dragging lightZone with it, until the player enters homeZone; it then turns the
 * light on and switches to Chilling. In Chilling it trails the player at playerOffset with the
 * light centred on the player. It returns to Vibing only when the player is running while outside
 * homeZone.
 */
using UnityEngine;

namespace brivatia
{
    public class ChargeableFirefly : MonoBehaviour
    {
        [SerializeField]
        private ZoneBase homeZone;

        [SerializeField]
        private float speed = 3f;

        [SerializeField]
        private Vector3 playerOffset;

        [SerializeField]
        private GameObject lightZone;

        private Vector3 homePos;
        private Transform player;
        private StateDrivenCharacterBase characterController;
        /// <summary>
        /// Defaults to Vibing, the first enum value, so the firefly starts by heading home.
        /// </summary>
        private State currentState;
        void Start()
        {
            // Home is wherever the object stands at Start.
            homePos = transform.position;
        }

        void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            // The player transform and character controller are cached once, on the first ready
            // frame.
            if (!player)
            {
                player = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
                characterController = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            }
            
            switch (currentState)
            {
                case State.Vibing:
                    if (homeZone.IsInside(player.position))
                    {
                        lightZone.SetActive(true);
                        currentState = State.Chilling;
                    }
                    else
                    {
                        transform.position = Vector3.MoveTowards(transform.position, homePos, speed * Time.deltaTime);
                        lightZone.transform.position = transform.position;
                    }
                    break;

                case State.Chilling:
                    // Walking out of the zone keeps the firefly following; only running breaks it
                    // away.
                    if (characterController.speedMode == StateDrivenCharacterBase.eSpeedIntend.eRun && !homeZone.IsInside(player.position))
                    {
                        lightZone.SetActive(false);
                        currentState = State.Vibing;
                    }
                    else
                    {
                        transform.position = Vector3.MoveTowards(transform.position, player.position+playerOffset, speed * Time.deltaTime);
                        lightZone.transform.position = player.position;
                    }
                    break;                
            }
        }

        private enum State
        {
            Vibing,
            Chilling,
        }
    }
}
