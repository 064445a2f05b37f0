/*
 * Drives five wind RTPCs on this object's registered audio object from whichever beam wind zone is
 * active at the object's position. Start registers the audio object. LateUpdate queries the zone
 * at the current position every frame and pushes its distance to centre, distance factor,
 * strength, speed and frequency. OnDestroy unregisters the audio object.
 */
namespace brivatia
{
    using Unity.Mathematics;
    using UnityEngine;

    using Brivatia;

    public class BeamWindZoneAudioParameters : MonoBehaviour
    {
        #region Serialisation

        [Header("Distance")]
        public AK.Wwise.RTPC distanceToCentreRtpc;
        public AK.Wwise.RTPC distanceFactorRtpc;

        [Header("Wind Properties")]
        public AK.Wwise.RTPC windStrengthRtpc;
        public AK.Wwise.RTPC windSpeedRtpc;
        public AK.Wwise.RTPC windFrequencyRtpc;

        #endregion

        #region Unity Methods
        private AudioObject audioObject;

        private void Start()
        {
            audioObject = AudioObjectManager.Register(gameObject);
        }

        private void OnDestroy()
        {
            // The null check covers destruction before Start has registered anything, and clearing
            // the field stops LateUpdate from using the unregistered object.
            if (audioObject != null)
            {
                AudioObjectManager.Unregister(audioObject.gameObject);
                audioObject = null;
            }
        }

        private void LateUpdate()
        {
            // When no active zone covers the position, nothing is written, so the RTPCs keep the
            // last values they were given rather than resetting.
            if (audioObject != null && BeamWindZone.GetActiveBeamWindZoneInfo(transform.position, out var queryInfo))
            {
                SetRTPC.SetValueWithParameters(queryInfo.distanceToCentre, distanceToCentreRtpc, false, audioObject);
                SetRTPC.SetValueWithParameters(queryInfo.distanceFactor, distanceFactorRtpc, false, audioObject);
                SetRTPC.SetValueWithParameters(queryInfo.strength, windStrengthRtpc, false, audioObject);
                SetRTPC.SetValueWithParameters(queryInfo.speed, windSpeedRtpc, false, audioObject);
                SetRTPC.SetValueWithParameters(queryInfo.frequency, windFrequencyRtpc, false, audioObject);
            }
        }

        #endregion
    }
}
