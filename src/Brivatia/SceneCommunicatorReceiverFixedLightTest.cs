/*
 * Turns a ChargeLight's GameObject on or off from received scene data, but only within a short
 * window after the player presses ContextActionA. OnUpdate opens a one-second window on the press
 * frame and closes it once that time has passed, counting with Time.deltaTime; OnReceive applies
 * data only while the window is open.
 */
using UnityEngine;

namespace brivatia
{
    public class SceneCommunicatorReceiverFixedLightTest : SceneCommunicatorReceiver
    {
        [SerializeField] private ChargeLight chargeLight;
        [SerializeField] private bool startsOn = true;
        private float cushionTimer = 1;

        private float elapsedCushionTime;

        private bool on = true;
        private bool pressingButton;

        private void Start()
        {
            on = startsOn;
            chargeLight.gameObject.SetActive(on);
        }

        public override void OnUpdate(float elapsed)
        {
            float data = 0;

            if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                    InputControllerSomerville.eControlType.ContextActionA, out data,
                    InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly))
            {
                // A new press restarts the window, even if one is already open.
                elapsedCushionTime = 0;
                pressingButton = true;
            }
            else if (elapsedCushionTime >= cushionTimer)
            {
                elapsedCushionTime = 0;
                pressingButton = false;
            }

            if (pressingButton)
            {
                elapsedCushionTime += Time.deltaTime;
            }
        }

        public override bool OnReceive(float data)
        {
            if (pressingButton)
            {
                // Only exactly 1 or 0 changes the state; any other value reapplies the current
                // one.
                if (data == 1)
                {
                    on = true;
                }
                else if (data == 0)
                {
                    on = false;
                }

                chargeLight.gameObject.SetActive(on);
            }

            return true;
        }
    }
}
