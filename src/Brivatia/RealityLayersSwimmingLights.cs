/*
 * A SpawnerLoadout subclass that holds settings for a rim light and a bloom light, a list of
 * reality pods, a flicker speed and reload-point options, plus private runtime fields. Its only
 * logic is LightSettings.GetIntensity, which turns a distance and a flicker sample into a light
 * intensity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class RealityLayersSwimmingLights : SpawnerLoadout
    {
        [System.Serializable]
        public class LightSettings
        {
            public float nearDistance = 10;
            public float farDistance = 100;
            public float intensityWhileFarAway;
            public float intensityWhileNearby;
            [Range(0, 1)] public float flickerAmplitudeWhileFarAway;
            [Range(0, 1)] public float flickerAmplitudeWhileNearby;
            public AnimationCurve distanceCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

            float normalisedDistance;
            /// <summary>
            /// Maps distance onto 0 to 1 between nearDistance and farDistance, reshapes that with
            /// the curve, then blends both intensity and flicker amplitude between their near and
            /// far values. Example: near 10, far 100 and distance 55 give 0.5. With a linear curve,
            /// intensities of 8 near and 2 far give 5. Flicker amplitudes of 0 and 0.4 give 0.2, so
            /// a sample of 0.5 scales the result by 0.9, giving 4.5. Distances outside the range
            /// clamp to the near or far end.
            /// </summary>
            public float GetIntensity(float distance, float unscaledFlickerAmplitude)
            {
                normalisedDistance = Mathf.Clamp01((distance - nearDistance) / (farDistance - nearDistance));
                normalisedDistance = distanceCurve.Evaluate(normalisedDistance);
                return Mathf.Lerp(intensityWhileNearby, intensityWhileFarAway, normalisedDistance) * (1 - unscaledFlickerAmplitude * Mathf.Lerp(flickerAmplitudeWhileNearby, flickerAmplitudeWhileFarAway, normalisedDistance));
            }
        }

        [Header("RIM LIGHT")]
        public Light rimLight;
        public Transform rimLightPivot;
        public LightSettings rimLightSettings;

        [Header("BLOOM LIGHT")]
        public Light bloomLight;
        public LightSettings bloomLightSettings;

        [Header("REALITY POD POSITIONS")]
        public List<RealityLayersRealityPod> realityPods;
        RealityLayersRealityPod currentPod;

        [Header("FLICKER")]
        public float flickerSpeed = 2;

        [Header("CHECKPOINTS")]
        public List<ReloadPointOption> OptionalReloadPoints = new List<ReloadPointOption>();
        [Serializable]
        public class ReloadPointOption
        {
            /// <summary>
            /// Pairs a reload point with a pod; nothing in this class reads these pairs.
            /// </summary>
            public GameProgressionReloadPoint ifStartingFromThisPoint;
            public RealityLayersRealityPod skipThisPodAndAllPreviousPods;
        }

        Transform playerTransform;
        int realityPodIndex;
        float podDistance;
        Vector3 directionToPod;
        float unscaledLightFlickerValue;
        bool allPodsHaveBeenDestroyed;
    }
}
