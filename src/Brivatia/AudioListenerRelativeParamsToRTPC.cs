/*
 * Each frame works out where the registered emitter sits relative to a chosen listener and writes
 * height, azimuth, elevation and cone angle to four RTPCs on that emitter. The listener is the
 * configured asset if it can be found, otherwise the listener assigned to the emitter. The frame
 * is skipped when neither exists.
 */
using AK.Wwise;
using Brivatia;
using UnityEngine;

namespace brivatia
{
    public class AudioListenerRelativeParamsToRTPC : MonoBehaviour
    {
        [Header("Reference")]
        [Tooltip("Choose the listener to use as a reference for the parameters")]
        [AudioListenerSelection(leaveDefaultAsNull = false)]
        public AudioListenerAsset listener;
        [Separator(order = 0)]
        [Header("Azimuth", order = 1)]
        [Tooltip("Azimuth is the angle between the listener's direction and the direction from the listener to the emitter, projected on to the horizontal plane.")]
        public RTPC azimuthRtpc;

        [Header("Elevation")]
        [Tooltip("Elevation is the angle of the height difference between the listener and the emitter (think how far across the sky the sun is).")]
        public RTPC elevationRtpc;

        [Header("Cone Angle")]
        [Tooltip("Cone angle is the angle between the listener's direction and the direction from the listener to the emitter.")]
        public RTPC coneAngleRtpc;

        [Header("Height")]
        [Tooltip("Height is the difference in the postiion y coordinate between the listener and the emitter.")]
        public RTPC heightRtpc;

        AudioObject? audioObject;

        void Start()
        {
            audioObject = AudioObjectManager.Register(gameObject);
        }

        void OnDestroy()
        {
            AudioObjectManager.Unregister(gameObject);
            audioObject = null;
        }

        public struct Params
        {
            public float heightMetres;
            public float azimuthDegrees;
            public float elevationDegrees; // the elevation is which height in the sky a sound is heard, relative to the listener.
            public float coneAngle;
        }

        public bool CalculateParameters(out Params paramObj)
        {
            paramObj = default;

            // Falls back to the emitter's own listener lookup when the configured listener is not
            // found.
            Brivatia.AudioListenerManager.FindListener(listener, out var audioListener);
            if (audioListener == null)
            {
                Brivatia.AudioListenerManager.FindListenerForEmitter(audioObject!.handleId, ref audioListener);
            }

            if (audioListener == null) {
                return false;
            }

            var listenerUp = audioListener.transform.up;
            var listenerFwd = audioListener.transform.forward;
            var listenerPosition = audioListener.transform.position;

            var vectorToEmitter = audioObject!.position - listenerPosition;
            // Rotates the offset into the listener's own frame, where +z is forward, +x is right
            // and +y is the listener's up.
            var vec = Quaternion.Inverse(Quaternion.LookRotation(listenerFwd, listenerUp)) * vectorToEmitter;
            var vectorToEmitterNormalized = vec.normalized;
            var vecXZ = new Vector2(vec.x, vec.z);
            var vecXZNormalized = vecXZ.normalized;
            var elevationVector = new Vector2(vecXZ.magnitude, vec.y).normalized;

            // Height is measured along the listener's up axis, so it equals the world y difference
            // only while the listener is upright.
            paramObj.heightMetres = vec.y;
            // Azimuth is 0 straight ahead, positive to the right and up to ±180 behind. Example:
            // an emitter 1 m right and 1 m ahead gives local (1, 0, 1), so azimuth 45, elevation
            // 0, cone angle 45 and height 0.
            paramObj.azimuthDegrees = Mathf.Atan2(vecXZNormalized.x, vecXZNormalized.y) * Mathf.Rad2Deg;
            // Elevation runs from -90 to 90. Straight above, the horizontal length is 0 and
            // elevation is 90, while azimuth falls to atan2(0, 0), which is 0.
            paramObj.elevationDegrees = Mathf.Atan2(elevationVector.y, elevationVector.x) * Mathf.Rad2Deg;
            // Cone angle runs from 0 to 180 off forward, whichever side the emitter is on.
            paramObj.coneAngle = Vector3.Angle(Vector3.forward, vectorToEmitterNormalized);
            return true;
        }

        void Update()
        {
            // Leaves the RTPCs at their last values when no listener is found.
            if (!CalculateParameters(out var paramObj))
            {
                return;
            }

            SetRTPC.SetValueWithParameters(paramObj.heightMetres, heightRtpc, false, audioObject);
            SetRTPC.SetValueWithParameters(paramObj.azimuthDegrees, azimuthRtpc, false, audioObject);
            SetRTPC.SetValueWithParameters(paramObj.elevationDegrees, elevationRtpc, false, audioObject);
            SetRTPC.SetValueWithParameters(paramObj.coneAngle, coneAngleRtpc, false, audioObject);
        }
    }
}
