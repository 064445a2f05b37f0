/*
 * Sets the Speed of every target to the received value remapped from inputRange to outputRange;
 * for example, 0.25 with ranges 0..1 and 0..2 gives 0.5. Each target must implement ISpeed or the
 * cast throws.
 */
using UnityEngine;

namespace brivatia
{
    public class SpeedControlReceiver : SceneCommunicatorReceiver
    {
        public MinMax inputRange = new MinMax(0, 1);
        public MinMax outputRange = new MinMax(0, 1);
        [Space]
        [Implements(typeof(ISpeed))]
        public Component[] targets;

        public override bool OnReceive(float data)
        {
            var targetsCount = targets.Length;
            for (int i = 0; i < targetsCount; i++)
            {
                ((ISpeed) targets[i]).Speed = data.Remap(inputRange.min, inputRange.max, outputRange.min, outputRange.max);
            }
            return true;
        }
    }
}
