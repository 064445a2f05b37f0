using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Periodically sends out a scaled sine wave, with values between 0 and 1
    /// </summary>
    public class SineWaveTransmitter : SceneCommunicatorTransmitter
    {
        private const float HALF = 0.5f;

        [SerializeField] [HideInInspector]
        private float _startOffset = Mathf.PI;

        [SerializeField][HideInInspector]
        private float _tauF = Mathf.PI * 2f;

        private void Update() => 
            OnTransmit(Solve(Time.time));

        /// <summary>
        /// The phase offset of pi starts the wave at 0.5 moving downward; the output cycles between
        /// 0 and 1 once per second.
        /// </summary>
        private float Solve (float t) => 
            HALF * Mathf.Sin(_tauF * t + _startOffset) + HALF;
    }
}
