/*
 * While the player stands inside a zone, switches a vision on and off for random lengths of time
 * by sending 1 or 0 to receivers. While on, a red burst from the player's charge power freezes it,
 * and a blue charge after that melts it, after which nothing changes until the player leaves the
 * zone, which forces it back to Off. The player's transform and charge component are looked up
 * once the game is ready.
 */
using UnityEngine;
using UnityEngine.Events;

namespace brivatia
{
    public class RealityLayersFlickeringVision : MonoBehaviour
    {
        /// <summary>
        /// Used only until the first SetState call draws a random limit.
        /// </summary>
        private float timeLimit = 2;

        [SerializeField] private ZoneBase  zone;
        [SpaceAttribute]
        [SerializeField] private MinMax    timeOff;
        [SerializeField] private MinMax    timeOn;
        [SpaceAttribute]
        [SerializeField] private SceneCommunicatorReceiver[] offToOnReceivers;
        [SerializeField] private SceneCommunicatorReceiver[] freezeReceivers;
        [SerializeField] private SceneCommunicatorReceiver[] meltReceivers;

        private Transform player;
        private EntityComponentChargePower chargePower;

        /// <summary>
        /// Starts as Off, the enum's first value.
        /// </summary>
        private State state;
        private float timer;

        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // Looked up once, on the first ready frame.
                if(player == null)
                {
                    player      = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
                    chargePower = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentChargePower>();
                }

                if (zone.IsInside(player.position))
                {
                    switch (state)
                    {
                        case State.Off:
                            // The timer only advances while inside the zone, so time spent outside
                            // does not count toward the limit.
                            if (timer > timeLimit) SetState(State.On);
                            break;

                        case State.On:
                            // Red burst is checked before the timer, so it freezes the vision even
                            // on the frame its time runs out.
                            if      (chargePower.CurrentState == EntityComponentChargePower.State.RedBurst) SetState(State.Frozen);
                            else if (timer            > timeLimit)                                          SetState(State.Off);
                            break;

                        case State.Frozen:
                            if (chargePower.CurrentState == EntityComponentChargePower.State.BlueCharge) SetState(State.Melted);
                            break;

                        case State.Melted:
                            break;
                    }

                    // Added after the switch, so a state entered this frame starts its timer at
                    // one frame's delta.
                    timer += Time.deltaTime;
                }

                else SetState(State.Off);
            }
        }

        private void SetState(State newState)
        {
            // Repeated calls for the same state do nothing, so being outside every frame neither
            // resends 0 nor draws a new limit.
            if (state == newState) return;

            switch (newState)
            {
                case State.Off:
                    // Leaving Frozen or Melted for Off sends 0 only to the on/off receivers;
                    // freeze and melt receivers get no reset value.
                    UpdateReceivers(offToOnReceivers, 0);
                    timeLimit = timeOff.Random();
                    break;

                case State.On:
                    UpdateReceivers(offToOnReceivers, 1);
                    timeLimit = timeOn.Random();
                    break;

                case State.Frozen:
                    UpdateReceivers(freezeReceivers, 1);
                    break;

                case State.Melted:
                    UpdateReceivers(meltReceivers, 1);
                    break;
            }

            state = newState;
            timer = 0;
        }

        /// <summary>
        /// Sends the same value to every receiver in the array, in order.
        /// </summary>
        private void UpdateReceivers(SceneCommunicatorReceiver[] receivers, float value)
        {
            int count = receivers.Length;

            for (int i = 0; i < count; i++)
            {
                receivers[i].OnReceive(value);
            }
        }

        private enum State { Off, On, Frozen, Melted }
    }
}
