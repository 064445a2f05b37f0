/*
 * Drives one stage of destroying the Council's machine. While the player holds a purple charge on
 * the interaction, damage builds from 0 towards 1, and that value drives the camera shake,
 * flickering lights and particle emission. Stages chain through previousStageOfDestruction, and a
 * stage becomes chargeable only once the previous stage reaches stopped. Update runs a four-state
 * machine only while the game and main player are ready and the stream manager isn't busy.
 * Charging counts only while councilCommunicationStates reports that injuries are allowed.
 */
#pragma warning disable 0649 //Disables warnings about variables never being assigned (they're assigned in the inspector)

namespace brivatia
{
    using Cinemachine;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Handles the destruction of the council's machines.
    /// When the player charges into one and holds for a while, destruction occurs.
    /// Each stage of machine has a different process - the destructibles must be destroyed in order.
    /// </summary>
    public class CouncilDestructionViaPurplePower : MonoBehaviour
    {
        #region enums

        /// <summary>
        /// Chooses where the current charge is read from. In both modes the interaction must still
        /// be in use by the player for damage to build.
        /// </summary>
        public enum eHowToDetectCharge
        {
            TheCommunicationSequenceManager,
            TheInteraction
        }

        /// <summary>
        /// In the shown code a stage only moves forward through these states in the order declared
        /// and never returns to an earlier one.
        /// </summary>
        public enum eState
        {
            waitingForPreviousStageToFinish,    //Nothing happens until all the previous stages of destruction have been completed
            canBeCharged,                       //We're in the process of being charged or cooling down
            coolingDownAfterCompletion,         //Desctuction stage is successfully completed, but we're playing a short cooldown animation before deactivating
            stopped                             //Stage complete and cooldown finished, doing nothing anymore
        }

        #endregion enums

        #region public fields

        /// <summary>
        /// Checked on every charging frame. Once it reports injuries disallowed, charging resets
        /// and any damage drains away.
        /// </summary>
        public CouncilCommunicationStates councilCommunicationStates;

        /// <summary>
        /// Seconds of unbroken purple charge before damage starts. Any frame without the charge
        /// resets the count to zero.
        /// </summary>
        [Header("Damage")]
        public float chargeTimeRequiredToStartDamaging = 1.5f;
        /// <summary>
        /// Seconds of damaging needed to raise damage from 0 to 1. With 10, damage rises by 0.1 per
        /// second, so a hold from zero takes about 1.5 + 10 = 11.5 seconds.
        /// </summary>
        public float chargeTimeRequiredForDestruction = 10f;

        [Header("Cooldown")]
        public float idleTimeRequiredToLoseCharge = 4f;
        public float timeRequiredToLoseChargeAfterCompletion = 3f;

        [Header("(Leave blank unless there's multiple stages to the destruction)")]
        public CouncilDestructionViaPurplePower previousStageOfDestruction;

        [Header("Interaction")]
        public CharacterItemInteraction01 interaction;
        public CommunicationSequenceManager communicationSequenceManager;
        public eHowToDetectCharge HowToDetectCharge;

        /// <summary>
        /// Null entries in these lists are skipped. The damage-begins events fire each time
        /// damaging restarts after a break, so they can fire several times.
        /// </summary>
        public List<EventData> eventsWhenDamageBegins;
        public List<EventData> eventsWhenCouncilRecovers;

        [Header("Camera Shake")]
        public Object shakeThisVCam;
        public NoiseSettings cameraShakeNoiseProfile;
        public float cameraShakeResponseDamping = 0.5f;
        public float cameraShakeAmplitudeMax = 0.05f;
        public float cameraShakeAmplitudeMin = 0f;
        public float cameraShakeFrequenceyMin = 0.5f;
        public float cameraShakeFrequencyMax = 2f;
        /// <summary>
        /// Maps damage (0..1) to the gain used to lerp amplitude and frequency. With the defaults,
        /// damage 0.5 gives gain 0.5, which targets amplitude 0.025 and frequency 1.25.
        /// </summary>
        public AnimationCurve cameraShakeGainCurve = new AnimationCurve(new Keyframe(0, 0f), new Keyframe(1, 1));

        [Header("Flickering lights")]
        public List<GradualLight> breakdownLights = new List<GradualLight>();
        /// <summary>
        /// When this is 0, the noise sample never moves, so the flicker value stays constant.
        /// </summary>
        public float lightFlickerSpeed = 0.0f;
        [Range(0.0f,1.0f)]
        public float lightFlickerAmplitude = 0.0f;
        public AnimationCurve lightCurve = new AnimationCurve(new Keyframe(0, 0f), new Keyframe(1, 1));

        [Header("Gradually increasing particles")]
        public List<ParticleSystemReceiver> gradualParticles;
        public AnimationCurve gradualParticleCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1, 1));

        [Header("Completion")]
        public List<EventData> eventsWhenComplete;
        /// <summary>
        /// Counted from the moment of completion. The stage stops only once this delay has passed
        /// and damage has drained to zero.
        /// </summary>
        public float delayBeforeStartingNextStage;

        #endregion public fields

        #region private/protected fields

        /// <summary>
        /// Starts as waitingForPreviousStageToFinish, the enum's first value. The next stage reads
        /// it to know when it may start.
        /// </summary>
        public eState state { get; private set; }
        /// <summary>
        /// Time held in the current unbroken purple charge.
        /// </summary>
        float timeSpentCharging;
        /// <summary>
        /// Damage progress. It reaches 1 at completion and can slightly overshoot it by one frame's
        /// step.
        /// </summary>
        float totalDamageCaused;
        bool inflictingDamage;

        private float currentCameraShakeAmplitude;
        private float currentCameraShakeFrequency;
        /// <summary>
        /// Velocity state for SmoothDamp, kept between frames.
        /// </summary>
        float currentCameraShakeAmplitude_V = 0f;
        float currentCameraShakeFrequency_V = 0f;

        private float lightFlickerParameter;
        /// <summary>
        /// Shared by every instance. It holds the single stage that has no previous stage.
        /// </summary>
        private static CouncilDestructionViaPurplePower currentDestructionStage;
        float timeSinceChargedToMax = 0.0f;

        #endregion private/protected fields

        #region Unity functions

        /// <summary>
        /// Registers the first stage. A stage with a previous stage skips this step.
        /// </summary>
        private void Awake()
        {
            if (previousStageOfDestruction == null)
            {
                if (currentDestructionStage == null)
                {
                    currentDestructionStage = this;
                }
                else
                {
                    // A second instance with no previous stage is not registered. Only this error
                    // is logged.
                    Debug.LogError("CouncilDestructionViaPurplePower - Can't figure out which instance of this component represents 'stage 1', because there are multiple instances with an empty 'previousStageOfDestruction' field.");
                }
            }
        }
        private void Update()
        {
            // While these checks fail, no timers or damage advance, because all accumulation
            // happens inside this block.
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                if (!AppManagerSomerville.singleton.streamManager.IsBusy())
                {
                    switch (state)
                    {
                        case eState.waitingForPreviousStageToFinish:
                            if (previousStageOfDestruction == null || previousStageOfDestruction.state == eState.stopped)
                            {
                                state = eState.canBeCharged;
                            }
                            break;
                        case eState.canBeCharged:
                            UpdateCouncilDamage();
                            UpdateCameraShake();
                            UpdateFlickeringLights();
                            UpdateGradualParticles();
                            break;
                        case eState.coolingDownAfterCompletion:
                            // After completion, damage drains so that the effects fade. With 3, a
                            // full drain takes about 3 seconds.
                            totalDamageCaused -= Time.deltaTime / timeRequiredToLoseChargeAfterCompletion;
                            if (totalDamageCaused < 0)
                            {
                                totalDamageCaused = 0;
                            }
                            timeSinceChargedToMax += Time.deltaTime;
                            // Both conditions are required. For example, with a 5-second delay and
                            // a 3-second drain, the stage stops after 5 seconds.
                            if (timeSinceChargedToMax >= delayBeforeStartingNextStage && totalDamageCaused <= 0)
                            {
                                Debug.Log("Next destruction stage permitted");
                                state = eState.stopped;
                            }
                            // Effects keep updating during cooldown. In stopped, nothing updates,
                            // so the last written shake and light values stay applied.
                            UpdateCameraShake();
                            UpdateFlickeringLights();
                            UpdateGradualParticles();
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        #endregion Unity functions

        #region private/protected functions

        void UpdateCouncilDamage()
        {
            // Read in both modes. In TheInteraction mode it is overwritten just below.
            CommunicationSequence.Power currentPowerCharge = communicationSequenceManager.LastPower();

            // Any other interaction charge counts as no charge.
            if (HowToDetectCharge == eHowToDetectCharge.TheInteraction)
            {
                switch (interaction.CurrentCharge)
                {
                    case EntityComponentChargePower.Power.Red:    currentPowerCharge = CommunicationSequence.Power.RedCharge; break;
                    case EntityComponentChargePower.Power.Blue:   currentPowerCharge = CommunicationSequence.Power.BlueCharge; break;
                    case EntityComponentChargePower.Power.Purple: currentPowerCharge = CommunicationSequence.Power.PurpleCharge; break;
                    default: currentPowerCharge = CommunicationSequence.Power.None; break;
                }
            }

            // All three conditions must hold on the same frame, or charging and damaging reset.
            if (councilCommunicationStates.AreInjuriesAllowed() && interaction.IsInUseByPlayer && currentPowerCharge == CommunicationSequence.Power.PurpleCharge)
            {
                timeSpentCharging += Time.deltaTime;

                // The inflictingDamage flag makes the damage-begins events fire once per unbroken
                // hold rather than every frame.
                if (!inflictingDamage && timeSpentCharging > chargeTimeRequiredToStartDamaging)
                {
                    Debug.Log(name + ": Started damaging the Council");
                    inflictingDamage = true;

                    foreach (var eventWhenDamageBegins in eventsWhenDamageBegins)
                    {
                        if (eventWhenDamageBegins != null)
                        {
                            EventManager.FireEvent(gameObject, eventWhenDamageBegins);
                        }
                    }
                }
            }
            else
            {
                timeSpentCharging = 0;
                inflictingDamage = false;
            }

            if (inflictingDamage)
            {
                // For example, at 60 fps with 10 seconds required, each frame adds about 0.00167.
                totalDamageCaused += Time.deltaTime / chargeTimeRequiredForDestruction;

                if (totalDamageCaused >= 1.0f)
                {
                    // After this, UpdateCouncilDamage is no longer called, so damage stops
                    // building.
                    state = eState.coolingDownAfterCompletion;

                    Debug.Log(name + ": Destruction complete! ");

                    foreach (var eventWhenComplete in eventsWhenComplete)
                    {
                        if (eventWhenComplete != null)
                        {
                            EventManager.FireEvent(gameObject, eventWhenComplete);
                        }
                    }
                }
            }
            else
            {
                // Recovery events fire only when damage that was above zero drains to zero, not on
                // frames where it is already zero.
                if (totalDamageCaused > 0)
                {
                    totalDamageCaused -= Time.deltaTime / idleTimeRequiredToLoseCharge;

                    if (totalDamageCaused <= 0)
                    {
                        Debug.Log(name + ": The Council has fully recovered.");
                        totalDamageCaused = 0;

                        foreach (var eventWhenCouncilRecovers in eventsWhenCouncilRecovers)
                        {
                            if (eventWhenCouncilRecovers != null)
                            {
                                EventManager.FireEvent(gameObject, eventWhenCouncilRecovers);
                            }
                        }
                    }
                }
            }
        }

        void UpdateCameraShake()
        {
            var shakeThisVCamResolved = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CinemachineVirtualCamera>(shakeThisVCam);

            if (!shakeThisVCamResolved)
            {
                return;
            }

            // Applies shake only while the camera manager has no shake of its own. Otherwise the
            // velocities reset, so the smoothing restarts from rest while the current values are
            // kept.
            if (AppManagerSomerville.singleton.gameStatus.cameraManager.m_CameraShake == CameraManager.eCameraShake.None)
            {
                float gain = cameraShakeGainCurve.Evaluate(totalDamageCaused);

                float desiredAmplitude = Mathf.Lerp(cameraShakeAmplitudeMin, cameraShakeAmplitudeMax, gain);
                float desiredFrequency = Mathf.Lerp(cameraShakeFrequenceyMin, cameraShakeFrequencyMax, gain);

                // The smoothing time is divided by the speed from ResistanceCannonSpeedManager.
                // With damping 0.5 and speed 2, the values settle over roughly 0.25 seconds.
                currentCameraShakeAmplitude = Mathf.SmoothDamp(currentCameraShakeAmplitude, desiredAmplitude, ref currentCameraShakeAmplitude_V, cameraShakeResponseDamping / ResistanceCannonSpeedManager.GetSpeed());
                currentCameraShakeFrequency = Mathf.SmoothDamp(currentCameraShakeFrequency, desiredFrequency, ref currentCameraShakeFrequency_V, cameraShakeResponseDamping / ResistanceCannonSpeedManager.GetSpeed());

                var perlin = shakeThisVCamResolved.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                perlin.m_NoiseProfile = cameraShakeNoiseProfile;
                perlin.m_AmplitudeGain = currentCameraShakeAmplitude;
                perlin.m_FrequencyGain = currentCameraShakeFrequency;
            }
            else
            {
                currentCameraShakeAmplitude_V = 0.0f;
                currentCameraShakeFrequency_V = 0.0f;
            }
        }
        void UpdateFlickeringLights()
        {
            // Advances along one row of Perlin noise, giving a value that varies smoothly over
            // time.
            lightFlickerParameter += Time.deltaTime * lightFlickerSpeed;
            float flicker = Mathf.PerlinNoise(lightFlickerParameter, 0f);

            foreach (var wibblyLight in breakdownLights)
            {
                if (wibblyLight.light != null)
                {
                    float gain = lightCurve.Evaluate(totalDamageCaused);
                    // For example, maxIntensity 2, gain 0.5, flicker 0.6 and amplitude 0.5 give 2
                    // × 0.5 × (1 − 0.3) = 0.7.
                    wibblyLight.light.intensity = wibblyLight.maxIntensity * gain * (1 - flicker * lightFlickerAmplitude);
                }
            }
        }
        void UpdateGradualParticles()
        {
            float gain = 0f;

            // At or above full damage, the gain is fixed at 1 instead of being read from the
            // curve.
            if (totalDamageCaused >= 1f)
            {
                gain = 1f;
                foreach (var particleReceiver in gradualParticles)
                {
                    if (particleReceiver != null)
                    {
                        particleReceiver.OnReceive(gain);
                    }
                }
            }
            else
            {
                gain = gradualParticleCurve.Evaluate(totalDamageCaused);
                foreach (var particleReceiver in gradualParticles)
                {
                    if (particleReceiver != null)
                    {
                        particleReceiver.OnReceive(gain);
                    }
                }
            }
        }

        #endregion private/protected functions

        #region Serializable types

        /// <summary>
        /// One light dimmed and brightened with damage. maxIntensity is its intensity at gain 1
        /// with no flicker, and entries with no light are skipped.
        /// </summary>
        [System.Serializable]
        public class GradualLight
        {
            public Light light;
            public float maxIntensity;
        }

        #endregion Serializable types
    }
}
