/*
 * Drives an entity's charge-power sounds by polling EntityComponentChargePower every update.
 * OnOwnerInitialised registers one audio object, hands it to each serialized slot and subscribes
 * to emotion changes, which swap in override slots. OnUpdate advances a charging-time RTPC. When
 * the power, burst-charging or defib state changes, it re-picks the slot, stopping the old one and
 * starting the new one. It then pushes intensity each frame and separately starts, stops and
 * scales the nearby-charge sound as the nearby amount crosses zero. OnDisable and OnOwnerDestroyed
 * stop whatever is playing.
 */
using System;
using UnityEngine;

namespace brivatia
{
    public class EntityComponentChargePowerAudio : EntityComponent
    {
        /// <summary>
        /// Pairs a start and a stop event with an intensity RTPC on one audio object. isPlaying
        /// only reflects the Start and Stop calls made through this class.
        /// </summary>
        [Serializable]
        public class ChargePowerAudio
        {
            [Header("Events")]
            public AK.Wwise.Event startEvent = null;
            public AK.Wwise.Event stopEvent = null;

            [Header("Parameters")]
            public AK.Wwise.RTPC intensityRtpc = null;

            float _intensity;

            public bool isPlaying { get; private set; }

            public AudioObject audioObject { get; set; }

            public float intensity
            {
                get
                {
                    return _intensity;
                }

                set
                {
                    // The RTPC is sent only when the value changes, so assigning the same
                    // intensity every frame costs no call. audioObject must be set first.
                    if (_intensity != value)
                    {
                        intensityRtpc.SetValue(audioObject.gameObject, value);
                    }

                    _intensity = value;
                }
            }

            public AK.Wwise.Event overrideStartEvent { get; set; }

            public AK.Wwise.Event overrideStopEvent { get; set; }

            public void Start()
            {
                AudioEventInterface.PostStartEvent(startEvent, audioObject, AudioEventInterface.DebugFlags.Persist);
                isPlaying = true;
            }

            public void Stop()
            {
                isPlaying = false;
                AudioEventInterface.PostStopEvent(stopEvent, audioObject);
            }
        }
        #region Serialized

        [Header("Powers")]
        [SerializeField] ChargePowerAudio bluePower = null;
        [SerializeField] ChargePowerAudio redPower = null;
        [SerializeField] ChargePowerAudio purplePower = null;
        [SerializeField] ChargePowerAudio chargeNearby = null;

        [Header("Powers - Situation Overrides")]
        public ChargePowerAudio defibBluePower = null;

        [Header("Parameters")]
        public AK.Wwise.RTPC timeChargingCurrentPowerRtpc = null;

        #endregion

        private EntityComponentChargePower chargePowerComponent = null;
        private AudioObject audioObject = null;
        /// <summary>
        /// These hold the last-seen state of the charge component. OnUpdate compares the live state
        /// against them to detect changes and copies it back afterwards.
        /// </summary>
        private EntityComponentChargePower.Power activePower = default;
        private bool isChargingPower = false;
        private bool inDefibMode = false;
        private ChargePowerAudio activeChargePowerAudio = null;
        private float previousChargeNearbyAmount = 0f;
        private float powerActiveTimer = 0.0f;
        private float previousPowerActiveTimer = 0.0f;
        /// <summary>
        /// Override slots come from emotion changes. Null means the serialized default slot is
        /// used.
        /// </summary>
        private ChargePowerAudio overrideBluePowerAudio = null;
        private ChargePowerAudio overrideRedPowerAudio = null;
        private ChargePowerAudio overridePurplePowerAudio = null;

        /// <summary>
        /// Blue uses the defib slot in defib mode, otherwise an override before the default. Red
        /// has no slot and returns null. With no power, burst charging picks the red slot (override
        /// first) and anything else picks nothing.
        /// </summary>
        private ChargePowerAudio GetChargePowerAudio(EntityComponentChargePower chargeComponent)
        {
            switch (chargeComponent.currentPower)
            {
                case EntityComponentChargePower.Power.Blue:
                    return chargeComponent.inDefibMode ? defibBluePower : overrideBluePowerAudio ?? bluePower;

                case EntityComponentChargePower.Power.Red:
                    return null;

                case EntityComponentChargePower.Power.Purple:
                    return overridePurplePowerAudio ?? purplePower;

                // No Power
                default:
                    return chargeComponent.isChargingToBurst ? overrideRedPowerAudio ?? redPower : null;
            }
        }

        /// <summary>
        /// Powers other than the three colours are ignored. Passing null clears that colour's
        /// override.
        /// </summary>
        private void OverrideChargePowerAudio(EntityComponentChargePower.Power power, EntityComponentChargePowerAudio.ChargePowerAudio chargePowerAudio)
        {
            switch (power)
            {
                case EntityComponentChargePower.Power.Blue:
                    overrideBluePowerAudio = chargePowerAudio;
                    break;

                case EntityComponentChargePower.Power.Red:
                    overrideRedPowerAudio = chargePowerAudio;
                    break;

                case EntityComponentChargePower.Power.Purple:
                    overridePurplePowerAudio = chargePowerAudio;
                    break;

                default:
                    break;
            }
        }

        private void ResetChargePowerAudioOverrides()
        {
            overrideBluePowerAudio = null;
            overrideRedPowerAudio = null;
            overridePurplePowerAudio = null;
        }

        /// <summary>
        /// A null detail clears all overrides. A non-null one changes only the colours whose flags
        /// are set and leaves the others as they were. A new slot is only picked up at the next
        /// state change in OnUpdate, not straight away.
        /// </summary>
        private void OnAudioEmotionChanged(EntityComponentAudioEmotion.AudioEmotionDetails audioEmotionDetails)
        {
            if (audioEmotionDetails != null)
            {
                if (audioEmotionDetails.overrideBluePower)
                {
                    OverrideChargePowerAudio(EntityComponentChargePower.Power.Blue, audioEmotionDetails.bluePowerAudio);
                }

                if (audioEmotionDetails.overrideRedPower)
                {
                    OverrideChargePowerAudio(EntityComponentChargePower.Power.Red, audioEmotionDetails.redPowerAudio);
                }

                if (audioEmotionDetails.overridePurplePower)
                {
                    OverrideChargePowerAudio(EntityComponentChargePower.Power.Purple, audioEmotionDetails.purplePowerAudio);
                }
            }
            else
            {
                ResetChargePowerAudioOverrides();
            }
        }

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            // Every slot needs this audio object before its Start, Stop or intensity setter is
            // used.
            audioObject = AudioObjectManager.Register(_owner.gameObject);

            bluePower.audioObject = audioObject;
            redPower.audioObject = audioObject;
            purplePower.audioObject = audioObject;
            chargeNearby.audioObject = audioObject;
            defibBluePower.audioObject = audioObject;

            chargePowerComponent = _owner.GetEntityComponent<EntityComponentChargePower>();
            // Seeded from the current amount, so an amount already above zero here does not start
            // the nearby sound until it drops to zero and rises again.
            previousChargeNearbyAmount = chargePowerComponent.nearbyActivityAmount;

            // This requires the owner to carry both an EntityComponentChargePower and an
            // EntityComponentAudioEmotion.
            _owner.GetEntityComponent<EntityComponentAudioEmotion>().emotionChanged += OnAudioEmotionChanged;
        }

        /// <summary>
        /// Stops the base sounds and the currently active sound, which may be a defib or override
        /// sound.
        /// </summary>
        private void StopAllPowers()
        {
            // defibBluePower and override slots are reached only through the active slot. Stop
            // clears isPlaying, so a base slot that was also active is not stopped a second time
            // below.
            if (activeChargePowerAudio != null && activeChargePowerAudio.isPlaying)
            {
                activeChargePowerAudio.Stop();
            }
            if (bluePower.isPlaying)
            {
                bluePower.Stop();
            }

            if (redPower.isPlaying)
            {
                redPower.Stop();
            }

            if (purplePower.isPlaying)
            {
                purplePower.Stop();
            }

            if (chargeNearby.isPlaying)
            {
                chargeNearby.Stop();
            }
        }

        public override void OnOwnerDestroyed()
        {
            StopAllPowers();

            // Stops are posted before the object is unregistered and cleared.
            AudioObjectManager.Unregister(audioObject.gameObject);
            audioObject = null;

            base.OnOwnerDestroyed();
        }

        private void OnDisable()
        {
            StopAllPowers();
            // With the active slot cleared, the next pick is compared against null, so it is
            // started even if it is the same slot as before.
            activeChargePowerAudio = null;
            // A zero previous amount means a positive nearby amount starts the nearby sound again
            // on the next update.
            previousChargeNearbyAmount = 0f;
            if (chargePowerComponent != null)
            {
                // Forces the next update to detect a state change and restart the active sound.
                inDefibMode = !chargePowerComponent.inDefibMode;
            }
        }

        /// <summary>
        /// Counts seconds while any power is held or burst charging. It restarts from zero when a
        /// different colour is selected or when burst charging begins. Dropping to no power freezes
        /// the timer instead of resetting it. Example: after holding Blue for 1.5 s, switching to
        /// Purple sends 0 on that frame, because the reset comes after that frame's time is added.
        /// This must run before OnUpdate copies activePower and isChargingPower, since it compares
        /// against their old values.
        /// </summary>
        private void UpdateChargeTimer(float elapsed)
        {
            bool chargingPower = chargePowerComponent.currentPower != EntityComponentChargePower.Power.None || chargePowerComponent.isChargingToBurst;

            powerActiveTimer += chargingPower ? elapsed : 0.0f;

            if (chargePowerComponent.currentPower != activePower && chargePowerComponent.currentPower != EntityComponentChargePower.Power.None)
            {
                powerActiveTimer = 0.0f;
            }

            if (chargePowerComponent.isChargingToBurst && !isChargingPower)
            {
                powerActiveTimer = 0.0f;
            }

            if (powerActiveTimer != previousPowerActiveTimer)
            {
                SetRTPC.SetValueWithParameters(powerActiveTimer, timeChargingCurrentPowerRtpc, false, audioObject);
            }

            previousPowerActiveTimer = powerActiveTimer;
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            UpdateChargeTimer(elapsed);

            // Any of the three tracked states changing triggers a re-pick. If the same slot comes
            // back, nothing is restarted.
            if (chargePowerComponent.currentPower != activePower ||
                chargePowerComponent.isChargingToBurst != isChargingPower ||
                chargePowerComponent.inDefibMode != inDefibMode)
            {
                var previousActivePowerAudio = activeChargePowerAudio;

                activeChargePowerAudio = GetChargePowerAudio(chargePowerComponent);

                if (activeChargePowerAudio != previousActivePowerAudio)
                {
                    if (previousActivePowerAudio != null)
                    {
                        // activePower still holds the outgoing power here, because it is updated
                        // only after this block.
                        previousActivePowerAudio.intensity = activePower == EntityComponentChargePower.Power.Red ? 1f : 0f;
                        previousActivePowerAudio.Stop();
                    }
                    if (activeChargePowerAudio != null)
                    {
                        activeChargePowerAudio.Start();
                    }
                }

                activePower = chargePowerComponent.currentPower;
                isChargingPower = chargePowerComponent.isChargingToBurst;
                inDefibMode = chargePowerComponent.inDefibMode;
            }

            if (activeChargePowerAudio != null)
            {
                // Red forces full intensity. Other states pass the component's currentIntensity,
                // and the setter skips values that have not changed.
                activeChargePowerAudio.intensity = chargePowerComponent.currentPower == EntityComponentChargePower.Power.Red ? 1f : chargePowerComponent.currentIntensity;
            }

            // The nearby sound is separate from the power slots. Example: going from 0 to 0.3
            // starts it at 0.3, 0.3 to 0.6 only rescales it, and 0.6 to 0 stops it and sets its
            // intensity to 0.
            if (previousChargeNearbyAmount != chargePowerComponent.nearbyActivityAmount)
            {
                if (chargePowerComponent.nearbyActivityAmount > 0f && previousChargeNearbyAmount <= 0f)
                {
                    chargeNearby.Start();
                }
                else if (chargePowerComponent.nearbyActivityAmount <= 0f && previousChargeNearbyAmount > 0f)
                {
                    chargeNearby.Stop();
                }

                chargeNearby.intensity = chargePowerComponent.nearbyActivityAmount;

                previousChargeNearbyAmount = chargePowerComponent.nearbyActivityAmount;
            }
        }
    }
}
