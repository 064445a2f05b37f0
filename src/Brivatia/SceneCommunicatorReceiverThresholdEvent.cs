/*
 * Fires UnityEvents only when the received value crosses threshold, tracking which side the
 * previous value was on; it always reports delivery.
 */
using UnityEngine;
using UnityEngine.Events;

namespace brivatia
{
    /// <summary>
    /// Use UnityEvents to accomplish... things
    /// </summary>
    public class SceneCommunicatorReceiverThresholdEvent : SceneCommunicatorReceiver
    {
        [Header("Threshold Events")]
        [SerializeField] private float threshold = 1.0f;
        [SerializeField] private UnityEvent onReceiveWentAboveThreshold;
        [SerializeField] private UnityEvent onReceiveWentBelowThreshold;

        bool wasAboveThreshold;

        public override bool OnReceive(float data)
        {
            // wasAboveThreshold starts false, so an opening value below threshold fires nothing.
            // With threshold 1, the values 0.5, 1, 1, 0.9 fire above once, then below once.
            if(data >= threshold && !wasAboveThreshold)
            {
                onReceiveWentAboveThreshold.Invoke();
            }
            else if(data < threshold && wasAboveThreshold)
            {
                onReceiveWentBelowThreshold.Invoke();
            }
            wasAboveThreshold = data >= threshold;
            return true;
        }
    }
}
