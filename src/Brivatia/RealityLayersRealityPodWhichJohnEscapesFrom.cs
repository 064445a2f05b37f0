/*
 * Runs a pod's breakdown and explosion from one progress value between 0 and 1. Before
 * destruction, each frame either advances that value on a countdown or leaves it to whatever
 * writes the public field. The value then drives shake, breakdown particle intensity and
 * flickering light intensity. Once it reaches 1, DestroyRealityPod swaps object sets, plays the
 * explosion particles, zeroes the breakdown particles and starts a coroutine that fades the
 * explosion light along a curve. podHasBeenDestroyed stops Update from doing anything after that,
 * so Update triggers the explosion only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class RealityLayersRealityPodWhichJohnEscapesFrom : MonoBehaviour
    {
        public enum eProgressMode { countdownTimer, drivenByTimeline }

        [Header("Timing")]
        public eProgressMode destructionMode = eProgressMode.countdownTimer;
        [ConditionalHideAttribute("destructionMode", 0)]
        public float explodeAfterTime = 8;
        [Range(0, 1)] public float destructionProgress = 0;

        [Header("Shake")]
        public RealityLayersRealityPod.ShakeSettings podShake = new RealityLayersRealityPod.ShakeSettings();
        public AnimationCurve breakdownParticleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        [Header("Breakdown particles")]
        public List<ParticleSystemReceiver> breakdownParticles;

        [Header("---- BREAKDOWN LIGHTS ----")]
        public List<GradualLight> breakdownLights = new List<GradualLight>();
        [Serializable]
        public class GradualLight
        {
            public Light light;
            public float maxIntensity;
        }
        public float lightFlickerSpeed;
        [Range(0, 1)] public float lightFlickerAmplitude;
        public AnimationCurve lightCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        [Header("Explosion")]
        public List<ParticleSystem> explosionParticles = new List<ParticleSystem>();
        public Light explosionLight;
        public float explosionLightMaxIntensity = 40000f;
        public float explosionLightAnimationDuration = 3f;
        public AnimationCurve explostionLightCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
        public List<GameObject> objectsToEnableInExplosion = new List<GameObject>();
        public List<GameObject> objectsToDisableInExplosion = new List<GameObject>();

        /// <summary>
        /// Set by DestroyRealityPod and never cleared, so the breakdown updates in Update stop for
        /// good.
        /// </summary>
        bool podHasBeenDestroyed;
        float timeSinceDestroyed;
        float lightFlickerParameter;

        void Update()
        {
            if (podHasBeenDestroyed == false)
            {
                if (destructionMode == eProgressMode.countdownTimer)
                {
                    // With explodeAfterTime 8 at 60 fps, each frame adds about 0.0167 / 8 ≈
                    // 0.0021, so progress reaches 1 after 8 seconds. In drivenByTimeline mode
                    // nothing here advances the value.
                    destructionProgress += Time.deltaTime / explodeAfterTime;
                }

                UpdatePodShake();
                UpdateBreakdownParticles();
                UpdateBreakdownLights();

                // The test comes after the effect updates, so the last frame's shake, particles
                // and lights see a progress of at least 1. The value is not clamped and may end
                // slightly above 1.
                if (destructionProgress >= 1)
                {
                    DestroyRealityPod();
                }
            }
        }

        void UpdatePodShake()
        {
            podShake.UpdateShake(destructionProgress);
        }

        void UpdateBreakdownParticles()
        {
            float normalisedIntensity = 0;
            // At progress 0 the particles get exactly 0, whatever the curve's value at 0 is.
            if (destructionProgress > 0)
            {
                normalisedIntensity = breakdownParticleCurve.Evaluate(destructionProgress);
            }

            foreach (ParticleSystemReceiver particleReceiver in breakdownParticles)
            {
                particleReceiver.OnReceive(normalisedIntensity);
            }
        }

        void UpdateBreakdownLights()
        {
            // Walking along the x axis of Perlin noise gives a smooth value of about 0 to 1.
            // flickerSpeed sets how fast the noise changes, and every light shares the same
            // sample, so they flicker together.
            lightFlickerParameter += Time.deltaTime * lightFlickerSpeed;
            float normalisedLightFlicker = Mathf.PerlinNoise(lightFlickerParameter, 0);

            foreach (GradualLight gradLight in breakdownLights)
            {
                float normalisedLight = lightCurve.Evaluate(destructionProgress);
                // Flicker can only dim a light, by up to lightFlickerAmplitude of its curve-scaled
                // intensity. For example, max 1000, curve 0.5, noise 0.6 and amplitude 0.5 give
                // 1000 × 0.5 × (1 − 0.3) = 350.
                gradLight.light.intensity = gradLight.maxIntensity * normalisedLight * (1 - normalisedLightFlicker * lightFlickerAmplitude);
            }
        }

        public void DestroyRealityPod()
        {
            podHasBeenDestroyed = true;
            foreach (GameObject g in objectsToEnableInExplosion)
            {
                g.SetActive(true);
            }
            foreach (GameObject g in objectsToDisableInExplosion)
            {
                g.SetActive(false);
            }

            foreach (ParticleSystem particleSystem in explosionParticles)
            {
                particleSystem.Play();
            }
            // Update no longer feeds the breakdown particles after destruction, so they are sent 0
            // once here.
            foreach (ParticleSystemReceiver particleReceiver in breakdownParticles)
            {
                particleReceiver.OnReceive(0);
            }

            StartCoroutine(ExplosionEffects());
        }

        IEnumerator ExplosionEffects()
        {
            // The light starts at full intensity and follows the curve over elapsed time divided
            // by the duration, clamped to 1. Time is added after each evaluation, so the first
            // frame samples the curve at 0. The loop ends once the curve yields 0 or less; with
            // the default curve that happens at 3 seconds.
            explosionLight.intensity = explosionLightMaxIntensity;
            while (explosionLight.intensity > 0)
            {
                explosionLight.intensity = explosionLightMaxIntensity * explostionLightCurve.Evaluate(Mathf.Clamp01(timeSinceDestroyed / explosionLightAnimationDuration));
                timeSinceDestroyed += Time.deltaTime;
                yield return null;
            }
        }
    }
}
