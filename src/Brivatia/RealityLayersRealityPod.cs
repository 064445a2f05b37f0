/*
 * Runs a reality pod that stays dormant, with its render camera and listed objects off, until
 * activated, then lets sustained purple charging break it down and destroy it. Each active frame,
 * Update checks whether any destruction interaction is purple, advances a 0-to-1 chargeProgress
 * and a seconds counter capped at destructionTimelineStartsAtTime, and drives lights, particles,
 * core glow, shake and core position from them. Past a charge-time threshold a destruction
 * timeline starts and charging is then treated as permanent; at full progress DestroyRealityPod
 * fires completion events and disables the interactions.
 */
using System.Collections.Generic;
using UnityEngine;
using AK.Wwise;
using DG.Tweening;


namespace brivatia
{
    public class RealityLayersRealityPod : MonoBehaviour
    {
        [Header("Activation", order = 0)]
        [InspectorNote("The pod is dormant at the start. (Its render-camera is disabled, along with some other objects.) \nTo activate the pod, use the LGL command 'Reality Pod Action', or one of the events below.", order = 1), Space(5, order = 4)]
        public bool podIsActiveByDefault;
        public EventData canBeActivatedWithThisEvent;
        public EventData canBeDeactivatedWithThisEvent;
        /// <summary>
        /// Shown by SetPodActive and hidden by DeactivateAndHide; entries are used without a null
        /// check.
        /// </summary>
        public List<GameObject> objectsToHideUntilPodIsActivated;

        [Separator(order = 0), Space(10, order = 1)]
        [Header("Interior Rendering", order = 2)]
        [InspectorNote("How the pod's interior is rendered to a texture.", order = 3), Space(5, order = 4)]
        public Camera cameraForRenderingToTexture;
        public MeshRenderer meshForRenderToTexture;
        /// <summary>
        /// Swapped onto meshForRenderToTexture while the pod is inactive; the swap in either
        /// direction only happens when this, the mesh and the cached render-texture material are
        /// all set.
        /// </summary>
        public Material materialToApplyWhenNotRendering;

        [Separator(order = 0), Space(10, order = 1)]
        [Header("Destruction", order = 2)]
        [InspectorNote("The pod will be destroyed if John charges purple for long enough.\n(But the pod isn't destructable initially; to make it destructable, use LGL command 'Reality Pod Action: Enable Pod Charging'.)", order = 3), Space(5, order = 4)]
        public List<CharacterItemInteraction01> podDestructionInteractions;
        public BrivatiaSequenceController destructionTimeline;
        public bool canBeDestroyedFromTheStart = true;
        /// <summary>
        /// Seconds of purple charging to go from 0 to full chargeProgress; e.g. 7 means each second
        /// adds about 0.143.
        /// </summary>
        public float timeRequiredForFullCharge = 7f;
        /// <summary>
        /// Seconds to drain a full chargeProgress back to 0 once purple charging stops counting.
        /// </summary>
        public float timeRequiredToCoolOff = 3f;
        /// <summary>
        /// Seconds of net charge at which the destruction timeline starts; also the cap for
        /// chargeProgressToDestructionTimeline and the divisor that turns it into the core's 0-to-1
        /// glow and position.
        /// </summary>
        public float destructionTimelineStartsAtTime = 4;
        public ShakeSettings coreShake = new ShakeSettings();

        [Separator(order = 0), Space(10, order = 1)]
        [Header("Purple Core Animation", order = 2)]
        [InspectorNote("The core shakes and glows while John charges purple.", order = 3), Space(5, order = 4)]
        public MeshRenderer coreGlowRenderer;
        public Transform coreMoverTransform;
        public Vector3 startPosCore;
        public Vector3 endPosCore;

        [Separator(order = 0), Space(10, order = 1)]
        [Header("Breakdown Particles and Lights", order = 2)]
        [InspectorNote("While the pod is approaching destruction, these lights and VFX gradually become more intense.", order = 3), Space(5, order = 4)]
        public List<ParticleSystemReceiver> breakdownParticles;
        public AnimationCurve breakdownParticleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public List<GradualLight> breakdownLights = new List<GradualLight>();
        public AnimationCurve lightCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public float lightFlickerSpeed;
        [Range(0, 1)]
        public float lightFlickerAmplitude;

        [Separator(order = 0), Space(10, order = 1)]
        [Header("Purple Lightning Towards Core", order = 2)]
        [InspectorNote("To signal that purple power damages the core, particles should fly at the core from the charge-light.\n(These particles will only play if the pod has been made destructable via the LGL command 'Reality Pod Action: Enable Pod Charging'.)", order = 3), Space(5, order = 4)]
        public ParticleSystem purpleLightningTowardsCore;

        [Space(10, order = 1)]
        [Header("Events", order = 2), Space(5, order = 3)]
        public List<EventData> eventsWhenPodBecomesDestructible;
        public List<EventData> eventsWhenCompleted;

        public bool podHasBeenDestroyed { get; private set; }
        float timeSinceDestroyed;

        /// <summary>
        /// podDestructionEffectsEnabled starts true, so lights follow chargeProgress even before
        /// charging is allowed; podHasBeenActivated gates all of Update.
        /// </summary>
        bool podHasBeenActivated, lightChargingAllowed, podDestructionAllowed, podDestructionEffectsEnabled = true, isChargingPurple;

        /// <summary>
        /// Fraction of timeRequiredForFullCharge, clamped to 0..1; reaching 1 destroys the pod on
        /// that same frame.
        /// </summary>
        public float chargeProgress { get; set; }
        /// <summary>
        /// Seconds of purple charging, clamped to 0..destructionTimelineStartsAtTime; drives the
        /// core glow and core position.
        /// </summary>
        public float chargeProgressToDestructionTimeline { get; set; }
        float lightFlickerParameter;

        void Awake()
        {
            // Awake runs before Start, so the render camera is off even when Start goes on to
            // activate the pod.
            cameraForRenderingToTexture.gameObject.SetActive(false);
        }

        Material renderTextureMaterial;

        void Start()
        {
            if (meshForRenderToTexture != null)
            {
                // Reading material gives this renderer its own material instance, which is kept so
                // SetPodActive can put it back after a swap.
                renderTextureMaterial = meshForRenderToTexture.material;
            }
            if (podIsActiveByDefault)
            {
                SetPodActive();
            }
            else
            {
                DeactivateAndHide();
            }
            // Runs after the activation choice, so a dormant pod can still be made destructible
            // and fire its destructible events at start.
            if (canBeDestroyedFromTheStart)
            {
                SetPodChargingAllowed(true);
            }
            if (canBeActivatedWithThisEvent != null)
            {
                EventManager.AddEventListener(canBeActivatedWithThisEvent, SetPodActive);
            }
            if (canBeDeactivatedWithThisEvent != null)
            {
                EventManager.AddEventListener(canBeDeactivatedWithThisEvent, DeactivateAndHide);
            }
            if (coreMoverTransform)
            {
                coreMoverTransform.localPosition = startPosCore;
            }
        }

        void Update()
        {
            // A dormant pod does no charging or effects; a destroyed pod also stops updating,
            // leaving lights and core at their last state.
            if (!podHasBeenActivated)
            {
                return;
            }
            if (!podHasBeenDestroyed)
            {
                // Charging state feeds progress, progress feeds the effects, and the timeline
                // check sees this frame's progress before destruction is tested.
                UpdateIsChargingPurple();
                UpdateChargeProgress();
                UpdateBreakdownLights();
                UpdateBreakdownParticles();
                UpdatePurpleCore();
                UpdateDestructionTimeline();
                UpdateCorePosition();
                
                if (chargeProgress >= 1)
                {
                    DestroyRealityPod();
                }
                
            }
        }

        private void UpdateIsChargingPurple()
        {
            isChargingPurple = false;
            // Once the destruction timeline has started, charging counts as ongoing whatever the
            // interactions report.
            if(destructionTimelineHasStarted)
            {
                isChargingPurple = true;
                return;
            }
            foreach (var interaction in podDestructionInteractions)
            {
                if (interaction.CurrentCharge == EntityComponentChargePower.Power.Purple)
                {
                    isChargingPurple = true;
                }
            }
        }

        private void UpdateChargeProgress()
        {
            if (podDestructionAllowed == true && isChargingPurple == true)
            {
                // E.g. with 7 s for full charge and a 0.02 s frame, chargeProgress rises by about
                // 0.0029 while the seconds counter rises by 0.02.
                chargeProgress += Time.deltaTime / timeRequiredForFullCharge;
                chargeProgressToDestructionTimeline += Time.deltaTime;
            }
            else if (chargeProgress > 0)
            {
                chargeProgress -= Time.deltaTime / timeRequiredToCoolOff;
            }
            else if(chargeProgressToDestructionTimeline > 0 && !destructionTimelineHasStarted)
            {
                chargeProgressToDestructionTimeline -= Time.deltaTime;
            }
            if(destructionTimelineHasStarted)
            {
                // After the timeline starts the counter is pinned to its maximum, holding the core
                // at endPosCore and full glow.
                chargeProgressToDestructionTimeline = destructionTimelineStartsAtTime;
            }
            chargeProgressToDestructionTimeline = Mathf.Clamp(chargeProgressToDestructionTimeline, 0, destructionTimelineStartsAtTime);
            chargeProgress = Mathf.Clamp01(chargeProgress);
        }

        private void UpdateCorePosition()
        {
            if (!coreMoverTransform)
            {
                return;
            }
            // E.g. a counter of 2 with destructionTimelineStartsAtTime 4 puts the core halfway
            // between startPosCore and endPosCore.
            coreMoverTransform.localPosition = Vector3.Lerp(startPosCore, endPosCore, chargeProgressToDestructionTimeline / destructionTimelineStartsAtTime);
        }

        private void UpdateBreakdownLights()
        {
            // The flicker noise advances every frame, even on frames where the lights are not
            // written.
            lightFlickerParameter += Time.deltaTime * lightFlickerSpeed;
            var lightFlicker = Mathf.PerlinNoise(lightFlickerParameter, 0);

            // When effects are disabled and progress is 0 the lights keep their last intensity
            // rather than being turned off.
            if (podDestructionEffectsEnabled || chargeProgress > 0)
            {
                foreach (var light in breakdownLights)
                {
                    var lerp = lightCurve.Evaluate(chargeProgress);
                    // E.g. maxIntensity 10, curve value 0.5, flicker 0.6 and amplitude 0.5 give 10
                    // * 0.5 * 0.7 = 3.5; an amplitude of 0 removes flicker.
                    light.light.intensity = light.maxIntensity * lerp * (1 - lightFlicker * lightFlickerAmplitude);
                }
            }
        }

        private void UpdateBreakdownParticles()
        {
            float availableParticles = 0;
            // Particles get 0 unless effects are enabled and some charge has built up; the value
            // is sent to every receiver each frame.
            if (chargeProgress > 0 && podDestructionEffectsEnabled)
            {
                availableParticles = breakdownParticleCurve.Evaluate(chargeProgress);
            }

            foreach (var particle in breakdownParticles)
            {
                particle.OnReceive(availableParticles);
            }

            if (purpleLightningTowardsCore != null)
            {
                // The lightning toward the core plays only while charging purple with destruction
                // allowed, and stops as soon as either is lost.
                if(!purpleLightningTowardsCore.isPlaying && isChargingPurple && podDestructionAllowed)
                {
                    purpleLightningTowardsCore.Play();
                } else if (purpleLightningTowardsCore.isPlaying)
                {
                    if (!isChargingPurple || !podDestructionAllowed)
                    {
                        purpleLightningTowardsCore.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Public, so it can be called directly as well as from Update at full charge; setting
        /// podHasBeenDestroyed stops all later per-frame work, then particles are zeroed,
        /// completion events fired and each interaction disabled.
        /// </summary>
        public void DestroyRealityPod()
        {
            podHasBeenDestroyed = true;

            foreach (var particles in breakdownParticles)
            {
                if (particles)
                {
                    particles.OnReceive(0);
                }
            }

            foreach (var wwiseEvent in eventsWhenCompleted)
            {
                if (wwiseEvent != null)
                {
                    EventManager.FireEvent(gameObject, wwiseEvent);
                }
            }

            foreach (var interaction in podDestructionInteractions)
            {
                if (interaction)
                {
                    interaction.IsDisabled = true;
                }
            }
        }

        private void UpdatePurpleCore()
        {
            if (coreGlowRenderer)
            {
                // Glow follows the seconds counter and peaks at the timeline threshold, while the
                // shake follows chargeProgress and keeps growing until destruction.
                coreGlowRenderer.material.SetFloat("_LerpEmissionBurst", Mathf.Lerp(0, 1, chargeProgressToDestructionTimeline / destructionTimelineStartsAtTime));
            }
            coreShake.UpdateShake(chargeProgress);
        }

        bool destructionTimelineHasStarted;
        private void UpdateDestructionTimeline()
        {
            // chargeProgress times timeRequiredForFullCharge converts back to seconds of net
            // charge; e.g. 0.58 * 7 = 4.06 passes a 4 s threshold. Starting is latched, and with
            // no timeline assigned it never starts.
            if(destructionTimelineHasStarted == false && destructionTimeline != null && chargeProgress * timeRequiredForFullCharge >= destructionTimelineStartsAtTime)
            {
                destructionTimeline.RequestStartPlaying();
                destructionTimelineHasStarted = true;
            }
        }

        /// <summary>
        /// Reverses DeactivateAndHide: shows the hidden objects, turns the render camera on and
        /// restores the cached render-texture material.
        /// </summary>
        public void SetPodActive()
        {
            podHasBeenActivated = true;
            foreach (var go in objectsToHideUntilPodIsActivated)
            {
                go.SetActive(true);
            }
            cameraForRenderingToTexture.gameObject.SetActive(true);
            if (meshForRenderToTexture && renderTextureMaterial && materialToApplyWhenNotRendering)
            {
                meshForRenderToTexture.material = renderTextureMaterial;
            }
        }

        /// <summary>
        /// Besides hiding, sets breakdown particles to 0 and stops Update work; charge state is
        /// kept, so progress resumes from where it was on reactivation.
        /// </summary>
        public void DeactivateAndHide()
        {
            podHasBeenActivated = false;
            foreach (var go in objectsToHideUntilPodIsActivated)
            {
                go.SetActive(false);
            }
            cameraForRenderingToTexture.gameObject.SetActive(false);
            if (meshForRenderToTexture && renderTextureMaterial && materialToApplyWhenNotRendering)
            {
                meshForRenderToTexture.material = materialToApplyWhenNotRendering;
            }
            foreach (var particles in breakdownParticles)
            {
                particles.OnReceive(0);
            }
        }

        public void SetPodChargingAllowed(bool chargingAllowed)
        {
            if(chargingAllowed == true)
            {
                // Each call with true fires the destructible events again; false turns off
                // particles at once and lets chargeProgress drain, with lights following it down
                // until it reaches 0.
                podDestructionEffectsEnabled = true;
                podDestructionAllowed = true;
                foreach (var wwiseEvent in eventsWhenPodBecomesDestructible)
                {
                    if(wwiseEvent != null)
                    {
                        EventManager.FireEvent(gameObject, wwiseEvent);
                    }
                }
            } else
            {
                podDestructionEffectsEnabled = false;
                podDestructionAllowed = false;
            }
        }

        public bool CanPodBeDestroyedByChargingPurple()
        {
            return podDestructionAllowed;
        }

        public void SetLightChargingAllowed()
        {
            lightChargingAllowed = true;
        }

        public void SetLightChargingNotAllowed()
        {
            lightChargingAllowed = false;
        }

        private void OnDestroy()
        {
            // Unregisters the event handlers added in Start.
            EventManager.RemoveEventListener(canBeActivatedWithThisEvent);
            EventManager.RemoveEventListener(canBeDeactivatedWithThisEvent);
        }

        /// <summary>
        /// Jitters a transform around the local position it had on its first shake call, with
        /// strength maxAmplitude scaled by amplitudeRamp at the given 0-to-1 value.
        /// </summary>
        [System.Serializable]
        public class ShakeSettings
        {
            public Transform transform;
            public float frequency = 26;
            public float maxAmplitude = .11f;
            public AnimationCurve amplitudeRamp = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            private Vector3 defaultPosition;
            private bool defaultPositionSaved;
            private float perlinNoiseParameter;

            public void UpdateShake(float amplitudeLerp)
            {
                if (!transform)
                {
                    return;
                }
                if(defaultPositionSaved == false)
                {
                    defaultPosition = transform.localPosition;
                    defaultPositionSaved = true;
                }
                perlinNoiseParameter += Time.deltaTime * frequency;
                // Three differently placed Perlin samples give x, y and z; the noise lies near
                // 0..1, so the offset leans toward the positive axes rather than centering on the
                // default position.
                var shakeVector = new Vector3(Mathf.PerlinNoise(perlinNoiseParameter, 0), Mathf.PerlinNoise(0, perlinNoiseParameter), Mathf.PerlinNoise(0, perlinNoiseParameter + 10));
                // E.g. maxAmplitude 0.11 and a ramp value of 0.5 allow about 0.055 per axis; a
                // ramp of 0 puts the transform back at its default position.
                transform.localPosition = defaultPosition + shakeVector * maxAmplitude * amplitudeRamp.Evaluate(amplitudeLerp);
            }
        }

        /// <summary>
        /// Pairs a light with the intensity it reaches when lightCurve returns 1 and flicker is
        /// zero.
        /// </summary>
        [System.Serializable]
        public class GradualLight
        {
            public Light light;
            public float maxIntensity;
        }
    }
}
