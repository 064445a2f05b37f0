/*
 * Acts as an on/off signal: it sends 1 when enabled, again every frame if everyFrame is set, and 0
 * when disabled. Each send goes to the base OnTransmit hook and then, when the execution mode
 * allows, to receivers resolved on the first allowed send.
 */
using UnityEngine;

namespace brivatia
{
    public class DigitalTransmitter : SceneCommunicatorTransmitter
    {
        public AppManagerSomerville.eExecuteMode mode = AppManagerSomerville.eExecuteMode.WaitTillPlayerCreated;
        /// <summary>
        /// When false, receivers see only the 1 sent on enable, so the signal holds until disable
        /// sends 0.
        /// </summary>
        public bool everyFrame;
        public Object[] receivers;
        SceneCommunicatorReceiver[] _receivers;

        void OnEnable()
        {
            Transmit(1f);
        }

        void Update()
        {
            if (everyFrame)
            {
                Transmit(1f);
            }
        }

        void OnDisable()
        {
            Transmit(0f);
        }

        void Transmit(float value)
        {
            OnTransmit(value);
            if (receivers != null && receivers.Length > 0 && AppManagerSomerville.CanExecute(mode))
            {
                int available = receivers.Length;
                // Receivers are resolved once and cached. Entries that do not resolve then are
                // skipped in the loop below.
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
                    if (_receivers[i])
                    {
                        _receivers[i].OnReceive(value);
                    }
                }
            }
        }
    }
}
