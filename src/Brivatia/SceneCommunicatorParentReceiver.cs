/*
 * Animation driver that fans its clamped animation value out to a fixed array of receivers, and
 * reports its inherited startValue through IHave01Control.
 */
using UnityEngine;

namespace brivatia
{
    public class SceneCommunicatorParentReceiver : AnimationDriverBase, IHave01Control
    {
        public SceneCommunicatorReceiver[] receivers = new SceneCommunicatorReceiver[0];

        /// <summary>
        /// Update the visuals of the animation. This will feed the controls towards the
        /// normalized time given.
        /// </summary>
        /// <param name="forced">Were we force sycned, or just updating normally.</param>
        protected override void UpdateVisuals(bool forced = false)
        {
            // Clamped to 0..1, so an AnimationValue of 1.3 reaches every receiver as 1. Forced
            // updates use ForceValue and normal ones use OnReceive; null slots are skipped.
            float run = Mathf.Clamp01(AnimationValue);
            int count = receivers.Length;
            if(forced)
            {
                for(int i = 0; i < count; i++)
                {
                    if(receivers[i]) receivers[i].ForceValue(run);
                }
            }
            else
            {
                for(int i = 0; i < count; i++)
                {
                    if(receivers[i]) receivers[i].OnReceive(run);
                }
            }
        }

        public bool Contains(SceneCommunicatorReceiver receiver)
        {
            // Linear search by reference over the receivers array.
            int poolSize = receivers.Length;
            for(int i = 0; i < poolSize; i++)
            {
                if(receivers[i] == receiver)
                {
                    return true;
                }
            }
            return false;
        }
	#region IHave01Control implementation
		public string Get01FieldDisplayName()
		{
			return "Start Value";
		}

		public string Get01FieldSerialName()
		{
			// Names the same startValue field that Get01Value returns.
			return "startValue";
		}

        public Color Get01OutlineColour()
		{
			return Color.grey;
		}

		public float Get01Value()
		{
			return startValue;
		}
	#endregion
    }
}
