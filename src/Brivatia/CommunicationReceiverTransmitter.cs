/*
 * Turns a matching command from a nearby source into a smoothly animated 0–1 value that is passed
 * to the attached SceneCommunicatorTransmitter every frame. SendCommand only sets targetValue once
 * the command, distance and facing checks pass. Update then eases currentValue toward that target
 * and, in the auto-deactivate style, sets the target back to 0 once 1 is reached.
 */
using UnityEngine;

namespace brivatia
{
    [RequireComponent(typeof(SceneCommunicatorTransmitter))]
    public class CommunicationReceiverTransmitter : CommunicationReceiver
    {
        [SerializeField] private PROTO_CommunicationManager.Command expecting = PROTO_CommunicationManager.Command.Activate;
        [Space]
        [SerializeField] private SceneCommunicatorTransmitter transmitter;
        [SerializeField] private float activationSpeed = 1f;
        [Space]
        [SerializeField] private Style style;

        private enum Style
        {
            ActivateOnly,
            Toggle,
            ActivateThenAutoDeactivate
        }
        private float currentValue;
        private float targetValue;

        public override void SendCommand(PROTO_CommunicationManager.Command command, Transform source)
        {
            if (command != expecting)
                return;

            Vector3 delta = transform.position - source.position;
            // Squared lengths avoid a square root: with listeningRadius 3 the source must be
            // closer than 9 in squared distance.
            if (delta.sqrMagnitude < listeningRadius*listeningRadius)
            {
                if (Vector3.Dot(delta, source.forward) > 0) // if the receiver is within the cone of the transmitter
                {
                    switch (style)
                    {
                        case Style.ActivateOnly:
                        case Style.ActivateThenAutoDeactivate:
                            targetValue = 1f;
                            return;
                        case Style.Toggle: // toggle between 0 and 1
                            // Maps 0 to 1 and 1 to 0; targetValue only ever holds those two
                            // values, so a toggle during a fade reverses the fade.
                            targetValue = -targetValue + 1;
                            return;
                    }
                }
            }
        }

        void Update()
        {
            // Moves at most activationSpeed per second, so with speed 1 a full 0 to 1 fade takes
            // one second.
            currentValue = Mathf.MoveTowards(currentValue, targetValue, activationSpeed * Time.deltaTime);
            // Extra check to prevent it from deactivating before it gets a chance to activate properly
            if (style == Style.ActivateThenAutoDeactivate && currentValue == targetValue && targetValue == 1f)
            {
                targetValue = 0f;
            }
            transmitter.OnTransmit(currentValue);
        }

        private void OnValidate()
        {
            if (!transmitter)
            {
                transmitter = GetComponent<SceneCommunicatorTransmitter>();
            }
        }
    }
}
