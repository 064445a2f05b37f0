/*
 * Runs a looping 24-hour clock whose speed eases between a slow and a fast extreme, and drives
 * scene lighting and crowd particles from it each frame. Update advances the time first, then
 * recolours the lights and the shared lightbulb material, then adjusts the crowd emitters, so
 * every step reads the same frame's time. The speed target comes from the gameplay controller's
 * challenge progress. One instance is exposed statically so material animators can share its
 * generated material and its on and off hours.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class PrototypeBaseDayNightCycle : MonoBehaviour
    {
        public PrototypeBaseHospitalGameplay BaseGameplayController;
        public Gradient LightSourceColours;
        
        [Header("Speed Extremes")]
        public float FastestCycleSpeed = 4.0f;
        public float SlowestCycleSpeed = 0.02f;

        [Header("Speed Variations")]
        [Range(0, 1)] public float SpeedSliderDuringIntro = 0.3f; // Value between Extremes during Intro, unless player has progressed     
        /// <summary>
        /// Indexed by the number of completed challenges and clamped to the last entry, so the last
        /// value is reused once progress passes the end of the list.
        /// </summary>
        [Range(0, 1)] public List<float> SpeedSliderDuringChallenges = new List<float>(); // Optional: Set Different value per challenge 
        public float SpeedChangeSmoothing = 4.0f;

        [Header("Light Animation")]
        public List<Light> LightSources = new List<Light>();

        [Header("Lightbulb Material Animation")]
        [Range(0, 24)] public float LightsTurnOnAtTime = 7.0f;
        [Range(0, 24)] public float LightsTurnOffAtTime = 22.0f;
        public Material MaterialForLightbulbsWhileOn;
        public Material MaterialForLightbulbsWhileOff;
        public Gradient LightMaterialColours;
        public AnimationCurve LightMaterialBrightness = new AnimationCurve(new Keyframe(0, 1), new Keyframe(0.5f, 40), new Keyframe(1, 1));

        [Header("Crowds")]
        public List<ParticleSystem> CrowdEmitters = new List<ParticleSystem>();
        
        // Peak-Trough curve over 24 hours for how many particles are spawned per second
        public AnimationCurve CrowdEmittersDuringCycle = new AnimationCurve(new Keyframe(0, 0.1f), new Keyframe(0.5f, 1), new Keyframe(1, 0.1f));
        public Vector2 CrowdEmitterRate = new Vector2(0.1f, 1.0f);
        
        public float CrowdSpeedWhileRealtime = 0.4f;
        public float CrowdSpeedWhileFastForward = 2.0f;

        // Internal
        private static PrototypeBaseDayNightCycle _instance;
        public static PrototypeBaseDayNightCycle Instance => _instance; 

        void Awake() // Called before Start(), so Public variables are already set up
        {
            // Setting up singleton (allowing static accessors such as PrototypeBaseDayNightCycle)
            if (_instance != null && _instance != this)
            { Destroy(this.gameObject); }
            else
            { _instance = this; }

            // A copy of the on material is animated, so the source asset is left unchanged, and
            // every renderer given this copy changes colour together.
            AnimatedMaterialForLights = new Material(MaterialForLightbulbsWhileOn);
            AnimatedMaterialForLights.name += "(Generated)";
            AnimatedMaterialForLights.SetFloat("_UseEmissiveIntensity", 0);
            // Without this the slider would start at zero and ease up to the intro speed.
            CurrentSpeedSlider = SpeedSliderDuringIntro;
        }

        void Update()
        {
            UpdateTime();
            UpdateLights();
            UpdateCrowds();
        }

        private void UpdateTime()
        {
            float SpeedSliderTargetValue = SpeedSliderDuringIntro;

            if (BaseGameplayController != null)
            {
                if (BaseGameplayController.HasGameplaySequenceStarted() && SpeedSliderDuringChallenges.Count > 0)
                {
                    // With three entries and five challenges completed, the index clamps to 2.
                    int ChallengeIndex = Mathf.Clamp(BaseGameplayController.GetNumberOfCompletedChallenges(), 0, SpeedSliderDuringChallenges.Count - 1);
                    SpeedSliderTargetValue = SpeedSliderDuringChallenges[ChallengeIndex];
                }
            }

            // SpeedChangeSmoothing is SmoothDamp's smooth time, roughly the seconds taken to reach
            // the target; the velocity carries between frames in CurrentSpeedSlider_V.
            CurrentSpeedSlider = Mathf.SmoothDamp(CurrentSpeedSlider, SpeedSliderTargetValue, ref CurrentSpeedSlider_V, SpeedChangeSmoothing); 
            // The slider maps linearly between the extremes, in clock hours per real second: with
            // the defaults, 0.3 gives 0.02 + 0.3 × 3.98 ≈ 1.21.
            float CurrentSpeedMultiplier = Mathf.Lerp(SlowestCycleSpeed, FastestCycleSpeed, CurrentSpeedSlider);
            
            CurrentTime += CurrentSpeedMultiplier * Time.deltaTime;
            // The clock starts at hour 0 and wraps past 24, so 24.3 becomes 0.3.
            if (CurrentTime > 24.0f)
                CurrentTime -= 24.0f;

            // Normalised time from 0 to 1 is the sample position for every gradient and curve
            // below; hour 12 gives 0.5, the peak of the default brightness and crowd curves.
            CurrentNormalisedTime = CurrentTime / 24.0f;
        }

        private void UpdateLights()
        {
            Color LightColour = LightSourceColours.Evaluate(CurrentNormalisedTime);
            Color LightMaterialColour = LightMaterialColours.Evaluate(CurrentNormalisedTime);

            // Update Light Sources
            foreach (Light Light in LightSources)
            {
                Light.color = LightColour;
            }

            // Update Lightbulb Material
            AnimatedMaterialForLights.SetColor("_BaseColor", LightMaterialColour);
            // Emission is the base colour scaled by the brightness curve, which by default rises
            // from 1 at midnight to 40 at midday.
            AnimatedMaterialForLights.SetColor("_EmissiveColor", LightMaterialColour * LightMaterialBrightness.Evaluate(CurrentNormalisedTime));
        }

        private void UpdateCrowds()
        {
            // Update Crowd Speed
            foreach (var emitter in CrowdEmitters)
            {
                var particleEmitterMainParameters = emitter.main;
                // The slider sets this mix, not the resulting clock speed, so 0.3 gives 0.4 + 0.3
                // × 1.6 = 0.88.
                particleEmitterMainParameters.simulationSpeed = Mathf.Lerp(CrowdSpeedWhileRealtime, CrowdSpeedWhileFastForward, CurrentSpeedSlider);   
            }

            // Update Crowd Spawn Rate
            foreach (var emitter in CrowdEmitters)
            {
                // Restarts any stopped emitter so crowds keep spawning.
                if (!emitter.isEmitting)
                {
                    emitter.Play();
                }
                
                float ParticleRateModifier = CrowdEmittersDuringCycle.Evaluate(CurrentNormalisedTime);
                var particleEmitterMainParameters = emitter.emission;

                // The rate is random between two constants scaled by the curve: with the defaults,
                // 0.1 to 1 per second at midday and 0.01 to 0.1 at midnight.
                particleEmitterMainParameters.rateOverTime = new ParticleSystem.MinMaxCurve(
                    CrowdEmitterRate.x * ParticleRateModifier,
                    CrowdEmitterRate.y * ParticleRateModifier);
            }        
        }

        /// <summary>
        /// Every caller gets this same instance, so renderers that are given it share one animated
        /// material.
        /// </summary>
        public Material GetAnimatedMaterialForLights()
        {
            return AnimatedMaterialForLights;
        }

        public float GetCurrentTime()
        {
            return CurrentTime;
        }

        // Runtime vars:
        //  ---------------
        
        private Material AnimatedMaterialForLights;
        private float CurrentTime;
        private float CurrentNormalisedTime;
        private float CurrentSpeedSlider;
        private float CurrentSpeedSlider_V;
    }
}
