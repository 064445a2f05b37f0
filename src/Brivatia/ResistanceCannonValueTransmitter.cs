using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Sends the driver value to scene receivers, and optionally to a transmitter, every frame.
    /// </summary>
    public class ResistanceCannonValueTransmitter : ResistanceCannonDriverBase
    {
        [Header("Receivers")]
        public Object[] receivers;
        private SceneCommunicatorReceiver[] _receivers;

        [AddButton(AddTo.Self)] public SceneCommunicatorTransmitter optionalRetransmitter;

        /// <summary>
        /// Drive routine: Get the current driver value using the base and apply that driver value to SceneCommunicatorReceivers
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (receivers!=null && receivers.Length>0)
            {
                var numReceivers = receivers.Length;
                // Receivers are resolved only once, on first use, and then cached. Changing the
                // receivers array at runtime, including its length, is not picked up afterwards.
                if (_receivers == null)
                {
                    _receivers = new SceneCommunicatorReceiver[numReceivers];
                    for (int i = 0; i < numReceivers; i++)
                    {
                        _receivers[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<SceneCommunicatorReceiver>(receivers[i]);
                    }    
                }

                for (int i = 0; i < numReceivers; i++)
                {
                    // A reference that failed to resolve leaves a null entry here, which is skipped.
                    if (_receivers[i] != null)
                    {
                        _receivers[i].OnReceive(currentDriverValue);
                    }
                }
            }

            if (optionalRetransmitter)
            {
                optionalRetransmitter.OnTransmit(currentDriverValue);
            }
        }

        public override void OnValidate()
        {
            base.OnValidate();
        }
    }
}
