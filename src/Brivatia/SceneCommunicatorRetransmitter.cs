/*
 * Remaps received values from inputRange to outputRange and forwards them to every receiver
 * registered under outputID, skipping itself. OnReceive forwards only when the remapped value
 * differs from the last one sent. ForceValue always forwards through the receivers' ForceValue and
 * records what it sent.
 */
using UnityEngine;

namespace brivatia
{
    public class SceneCommunicatorRetransmitter : SceneCommunicatorReceiver
    {
        public MinMax inputRange = new MinMax(0, 1);

        [Header("Who we send our data to")]
        public string outputID;

        public MinMax outputRange = new MinMax(0, 1);

        /// <summary>
        /// Starts at 0, so a first remapped value of exactly 0 is not forwarded by OnReceive.
        /// </summary>
        float lastValueSent;
        
        public override bool OnReceive(float data)
        {
            
            // remap min/max of received data to output data
            data = outputRange.Lerp(inputRange.InverseLerp(data));
            
            // Returns true whenever the value changed and was forwarded, whether or not any
            // receiver accepted it. A repeated value returns false without contacting anyone.
            if (data != lastValueSent)
            {
                var receivers = SceneCommunicatorManager.Find(outputID);
                foreach (var receiver in receivers)
                {
                    if (receiver != this)
                        receiver.OnReceive(data);
                }

                lastValueSent = data;

                return true;
            }

            return false;
        }

        public override void ForceValue(float data)
        {
            data = outputRange.Lerp(inputRange.InverseLerp(data));
            var receivers = SceneCommunicatorManager.Find(outputID);
            foreach (var receiver in receivers)
            {
                if (receiver != this)
                    receiver.ForceValue(data);
            }
            // Keeping this in step means a later OnReceive with the same remapped value is treated
            // as unchanged.
            lastValueSent = data;
        }
    }
}
