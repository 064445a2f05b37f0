/*
 * Each frame, once the game is ready and a puddle query volume is set, sends either the normalised
 * fill or the normalised frozen amount of its current result to the base transmitter and to each
 * receiver.
 */
using UnityEngine;

namespace Brivatia
{
    public class SedimentPuddleQueryTransmitter : SceneCommunicatorTransmitter
    {
        public enum QueryProperty
        {
            FillAmount,
            FrozenAmount
        }

        [AddButton(AddTo.Self)]
        public SedimentPuddleQueryVolume queryVolume;
        public QueryProperty propertyToTransmit;
        public SceneCommunicatorReceiver[] receivers = new SceneCommunicatorReceiver[0];

        void Update()
        {
            if (!AppManagerSomerville.IsGameReady || !queryVolume)
            {
                return;
            }

            // Read every frame with no completion check, so the latest value is sent again each
            // frame.
            var qr = queryVolume.result;

            var result = 0f;
            switch (propertyToTransmit)
            {
                case QueryProperty.FillAmount:
                    result = qr.normalisedFillAmount;
                    break;
                case QueryProperty.FrozenAmount:
                    result = qr.normalisedFrozenAmount;
                    break;
                // Any other enum value falls back to the fill amount.
                default:
                    result = qr.normalisedFillAmount;
                    break;
            }

            OnTransmit(result);

            for (int i = 0, c = receivers.Length; i < c; i++)
            {
                receivers[i].OnReceive(result);
            }
        }
    }
}
