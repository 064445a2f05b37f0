/*
 * Turns a received value into light intensity, range and colour. The input is clamped to
 * inputRange and turned into a 0..1 position within it, and that position drives both MinMax lerps
 * and the gradient.
 */
using UnityEngine;

namespace brivatia
{
    public class LightDataReceiver : SceneCommunicatorReceiver
    {
        [Space]
        [SerializeField] private MinMax inputRange = new MinMax(0, 1);
        [Space]
        [SerializeField] private MinMax intensity = new MinMax(0, 1);
        [SerializeField] private MinMax range = new MinMax(0, 10);

        [Space]
        [SerializeField] Light light;
        [SerializeField] Gradient colour;

        public override bool OnReceive(float data)
        {
            data = inputRange.Clamp(data);
            float lerpValue = inputRange.InverseLerp(data);

            light.intensity = intensity.Lerp(lerpValue);
            light.range = range.Lerp(lerpValue);
            light.color = colour.Evaluate(lerpValue);

            return true;
        }
    }
}
