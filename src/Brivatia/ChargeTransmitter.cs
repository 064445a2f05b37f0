/*
 * Each frame sends a value from a charge light to the base OnTransmit hook and to a list of
 * receivers. When the light holds the configured charge, its power value is sent unchanged; for
 * any other charge, one minus that value is sent. Receivers are resolved on the first send the
 * execution mode allows and reused after that.
 */
using UnityEngine;

namespace brivatia
{
    public class ChargeTransmitter : SceneCommunicatorTransmitter
    {
        public AppManagerSomerville.eExecuteMode mode = AppManagerSomerville.eExecuteMode.WaitTillPlayerCreated;
        [SpaceAttribute, SerializeField] ChargeLight chargeLight;
        [SerializeField] EntityComponentChargePower.Power transmitCharge;
        [SpaceAttribute] public Object[] receivers;
        SceneCommunicatorReceiver[] _receivers;

        void Update()
        {
            // For example, a power value of 0.3 sends 0.3 when the charge matches and 0.7
            // otherwise.
            if (chargeLight.currentCharge == transmitCharge)
            {
                Transmit(chargeLight.CurrentPowerValue());
            }
            else
            {
                Transmit(1.0f - chargeLight.CurrentPowerValue());
            }
        }
        void Transmit(float value)
        {
            // OnTransmit runs on every send, before and regardless of the execution mode check
            // that gates the receivers.
            OnTransmit(value);
            if (receivers != null && receivers.Length > 0 && AppManagerSomerville.CanExecute(mode))
            {
                int available = receivers.Length;
                // The resolved array is built once. Entries that cannot resolve at that moment
                // stay null.
                if (_receivers == null)
                {
                    _receivers = new SceneCommunicatorReceiver[available];
                    for (int i = 0; i < available; i++)
                    {
                        _receivers[i] = receivers[i].ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<SceneCommunicatorReceiver>();
                    }
                }

                for (int i = 0; i < available; i++)
                {
                    // A receiver that did not resolve leaves a null entry, which is skipped.
                    if (_receivers[i])
                    {
                        _receivers[i].OnReceive(value);
                    }
                }
            }
        }
    }
}
