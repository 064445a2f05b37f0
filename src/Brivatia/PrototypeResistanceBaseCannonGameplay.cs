/*
 * Drives a set-piece in which the player's charge power moves a machine toward forging and then
 * detonating a core. Each ready frame, Update reads the player's EntityComponentChargePower and
 * derives a one-frame red-burst flag. It then steps the flywheel, blue progress bar, glows, camera
 * shake, particles, riser, orb and background spinner, and finally the core. These steps share
 * plain fields rather than passing values, so their order matters: the flywheel reads
 * RiserIsTouchingFlywheel from the previous frame, while the riser reacts to a burst flagged this
 * frame. State moves one way, from WaitingForCoreToBeCreated to CoreCreated (bar nearly full with
 * the riser near its top) to CoreDetonated (purple charge held until detonation progress reaches
 * 1).
 */
using UnityEngine;
using System.Collections.Generic;
using Cinemachine;

namespace brivatia
{
    public class PrototypeResistanceBaseCannonGameplay : MonoBehaviour
    {
        public Glow ResponsiveBlueGlow = new Glow();
        [Space(10)] public Glow BlueGlowForProgressBar = new Glow();
        [Space(10)] public Glow BlueGlowForFlywheelBase = new Glow();
        [Space(10)] public Glow RedGlowForRedPowerReceivers = new Glow();
        [Space(10)] public Glow PurpleGlowForCore = new Glow();
        [Space(10)] public Glow PurpleGlowForSolvedElements = new Glow();
        [Space(20)] public MultiColorGlow MulticolorGlowUnderCrowd = new MultiColorGlow();

        /// <summary>
        /// Flywheel speed adds acceleration and subtracts a friction proportional to speed, so it
        /// settles where the two balance: speed = acceleration / friction. With the defaults, full
        /// blue intensity with the riser up gives 20 / 0.05 = 400, and the riser resting on the
        /// flywheel cuts that to 20 / 0.2 = 100.
        /// </summary>
        public float FlywheelAcceleration = 20f;
        public float FrictionWhileChargingBlue = 0.05f;
        public float FrictionWhileNotChargingBlue = 0.2f;
        public float FrictionWhileChargingBlueAndRiserIsDown = 0.2f;
        public float FrictionWhileNotChargingBlueAndRiserIsDown = 0.4f;
        
        public float BackgroundSpinnerMaxSpeed = 0.8f;
        public float BackgroundSpinnerTimeToSpeedUp = 4.5f;
        public float BackgroundSpinnerTimeToSlowDown = 3f;

        public float BlueProgressBarMaxHeight = 1f;
        public float BlueProgressBarSpeedWhenCharging = 1f;
        public float BlueProgressBarSpeedWhenIdle = -1f;
        public float BlueProgressBarSpeedWhenRiserIsDown = -0.07f;
        public float BlueProgressBarDamping = 2f;
        /// <summary>
        /// Level (0 to 1) toward which the bar drains while the riser rests on the flywheel. The
        /// drain speed shrinks in proportion to the distance above this level, and below it the
        /// normal idle or charging speed applies.
        /// </summary>
        public float BlueProgressBarStopsAtHeightIfRiserIsDown = 0.15f;
        
        /// <summary>
        /// A red burst adds RiserBoostFromRedCharge to the riser's velocity. Friction removes
        /// RiserFriction times the velocity per second, gravity removes RiserGravity per second,
        /// and RiserHangTime holds the riser in place once it would start to fall.
        /// </summary>
        public float RiserBoostFromRedCharge = 1f;
        public float RiserGravity = 1f;
        public float RiserFriction = 1f;
        public float RiserHangTime = 2.5f;

        public float CameraShakeResponseDamping = 0.5f;
        /// <summary>
        /// Flywheel speeds at which the flywheel shake fully reaches its profile. The friction
        /// value applies while the riser touches the flywheel, so with the defaults that profile
        /// peaks at half the speed.
        /// </summary>
        public float FlywheelSpeedForMaxShake = 300f;
        public float FlywheelSpeedForMaxFrictionShake = 150f;

        [Header("Feedback VFX")]
        public List<ParticleSystemReceiver> ParticlesToPlayWhileChargingBlue = new List<ParticleSystemReceiver>();
        public List<ParticleSystemReceiver> ParticlesToPlayWhileChargingRed = new List<ParticleSystemReceiver>();
        /// <summary>
        /// Strength sent to the red charging receivers at the end of the ramp that runs before the
        /// charge is full. Once the state is RedFullyCharged, the strength jumps to 1.
        /// </summary>
        [Range(0, 1)] public float RedParticleStrengthBeforeFullyCharged = 0.3f;
        public List<ParticleSystem> ParticlesForRedBurst = new List<ParticleSystem>();
        public List<ParticleSystemReceiver> ParticlesToPlayWhileChargingPurple = new List<ParticleSystemReceiver>();
        public List<ParticleSystemReceiver> BlueParticlesRisingFromCenter = new List<ParticleSystemReceiver>();
        public float FlywheelSpeedRequiredForMaxParticlesRising = 300f;

        [Header("Friction VFX")]
        public List<ParticleSystemReceiver> FrictionSparks = new List<ParticleSystemReceiver>();
        /// <summary>
        /// Sparks ramp from zero at the min speed to full at the max speed, on a squared curve (see
        /// UpdateParticles).
        /// </summary>
        public float FlywheelSpeedForMinSparks = 30f;
        public float FlywheelSpeedForMaxSparks = 100f;

        [Header("Liminal Orb")]
        public List<ParticleSystemReceiver> LiminalOrbParticles = new List<ParticleSystemReceiver>();

        [Header("Forged Core")]
        [Range(0, 1)] public float ProgressBarRequiredToForgeCore = 0.95f;
        [Range(0, 1)] public float RiserHeightRequiredToForgeCore = 0.95f;
        public List<GameObject> ToEnableWhenCoreIsForged = new List<GameObject>();
        public List<GameObject> ToDisableWhenCoreIsForged = new List<GameObject>();
        /// <summary>
        /// Seconds of full-intensity purple charge needed to take detonation progress from 0 to 1,
        /// and seconds without purple charge needed to take it from 1 back to 0.
        /// </summary>
        public float CoreDetonatesAfterChargeTime = 5.5f;
        public float CoreCoolsDownWhenIdleForTime = 3f;

        [Header("Explosion Particles")]
        public List<ParticleSystem> ExplosionParticles = new List<ParticleSystem>();
        /// <summary>
        /// After detonation, the explosion light's intensity ramps linearly from 0 to this value
        /// over ExplosionLightTimeToAppear seconds.
        /// </summary>
        public float ExplosionLightMaxBrightness = 10000f;
        public float ExplosionLightTimeToAppear = 0.3f;
        public List<GameObject> ToEnableWhenExplosionHappens = new List<GameObject>();

        [Header("Materials")]
        public Material TemplateEmissiveMaterial;

        [Header("Flywheel")]
        public Transform Flywheel;

        [Header("BackgroundSpinner")]
        public Transform BackgroundSpinner;

        [Header("Flywheel Progress Bar")]
        public Transform BlueProgressBar;

        [Header("Riser")]
        public Transform RiserTransform;
        /// <summary>
        /// Height above the riser's starting world y. Riser height is clamped to 0..RiserMaxHeight,
        /// and the orb's power divides by this value.
        /// </summary>
        public float RiserMaxHeight;
        
        [Header("Camera Shake")]
        public NoiseSettings CameraShakeNoiseProfile;
        public CameraShake CameraShakeAmbient;
        public CameraShake ShakeWhileFlywheelSpinsFreely;
        public CameraShake ShakeWhileFlywheelSpinsWithFriction;
        public CameraShake ShakeWhenCoreIsAboutToDetonate;
        /// <summary>
        /// The local position and scale of this transform, captured in Start, are the bases to
        /// which the core shake offsets are added.
        /// </summary>
        public Transform CoreTransformToShake;
        public FlickerSettings CorePositionShake;
        public FlickerSettings CoreScaleShake;

        public Light ExplosionLight;

        [Header("Debug")]
        public bool DebugForgeTheCoreInstantly = false;
        public bool DebugShowFlywheelSpeed = false;

        public enum eState
        {
            WaitingForCoreToBeCreated,
            CoreCreated,
            CoreDetonated,
        }

        /// <summary>
        /// State only moves forward: CreateCore sets CoreCreated and TriggerExplosion sets
        /// CoreDetonated, and nothing sets it back.
        /// </summary>
        eState State = eState.WaitingForCoreToBeCreated;
        /// <summary>
        /// Null until the first ready frame of Update, which fetches it from the current player
        /// entity.
        /// </summary>
        EntityComponentChargePower ChargePowerEC;
        
        /// <summary>
        /// Degrees per second applied to Flywheel around its local y axis.
        /// </summary>
        float CurrentFlywheelSpeed;

        /// <summary>
        /// Bar fill from 0 to 1. The bar's speed is smoothed toward a target, and the Acceleration
        /// field is the velocity reference SmoothDamp keeps for that speed.
        /// </summary>
        float BlueProgressBarCurrentLevel;
        float BlueProgressBarCurrentSpeed;
        float BlueProgressBarCurrentAcceleration;
        
        float CurrentCameraShakeAmplitude;
        float CurrentCameraShakeFrequency;
        /// <summary>
        /// Velocity references that Mathf.SmoothDamp keeps between calls for the two smoothed shake
        /// values.
        /// </summary>
        float CurrentCameraShakeAmplitude_V;
        float CurrentCameraShakeFrequency_V;

        /// <summary>
        /// Riser height above its starting world y, its velocity, and a flag that is set only on
        /// frames where the riser ends up clamped at height 0.
        /// </summary>
        float RiserInitialHeight;
        float CurrentRiserHeight;
        float RiserVelocity;
        bool RiserIsTouchingFlywheel = false;
        /// <summary>
        /// Seconds of hang left; this drains only on frames where the riser would otherwise be
        /// falling.
        /// </summary>
        float RiserHangTimeCountdown;

        /// <summary>
        /// RedBurstInProgress stays true while the burst condition holds, so
        /// RedBurstStartedOnThisFrame is true for exactly one frame per burst.
        /// </summary>
        bool RedBurstInProgress = false;
        bool RedBurstStartedOnThisFrame = false;
        /// <summary>
        /// Seconds for which the charge component has reported isChargingToBurst without a break;
        /// it resets to 0 on any frame that does not report it.
        /// </summary>
        float TimeSpentChargingRed = 0;

        float CurrentBackgroundSpinnerSpeed;
        float CurrentBackgroundSpinnerAcceleration;

        /// <summary>
        /// Detonation progress (0..1) and seconds since the explosion; these drive the core shake,
        /// the purple glow and the explosion light.
        /// </summary>
        float CoreDetonationProgress;
        float TimeSinceExplosion;
        Vector3 CoreInitialPosition;
        Vector3 CoreInitialScale;

        /// <summary>
        /// Five glows are initialized here. PurpleGlowForSolvedElements is initialized in
        /// CreateCore, and MulticolorGlowUnderCrowd in Update, since its Init takes the charge
        /// component.
        /// </summary>
        void Start()
        {
            ResponsiveBlueGlow.Init(TemplateEmissiveMaterial, "ResponsiveBlueGlow");
            BlueGlowForProgressBar.Init(TemplateEmissiveMaterial, "BlueGlowForProgressBar");
            BlueGlowForFlywheelBase.Init(TemplateEmissiveMaterial, "BlueGlowForFlywheelBase");
            RedGlowForRedPowerReceivers.Init(TemplateEmissiveMaterial, "RedGlowForRedPowerReceivers");
            PurpleGlowForCore.Init(TemplateEmissiveMaterial, "PurpleGlowForCore");

            // Saved so UpdateRiser can place the riser at this base height plus
            // CurrentRiserHeight, and so UpdateCore can add shake offsets to the core's resting
            // pose.
            RiserInitialHeight = RiserTransform.position.y;
            CoreInitialPosition = CoreTransformToShake.localPosition;
            CoreInitialScale = CoreTransformToShake.localScale;

            // Hidden until TriggerExplosion activates it.
            ExplosionLight.gameObject.SetActive(false);
        }

        void Update()
        {
            // Nothing runs until the app reports the game and main player ready, including the
            // lazy fetch below.
            if (AppManagerSomerville.IsGameAndMainPlayerReady == false)
                return;

            // Fetched once, on the first ready frame. MulticolorGlowUnderCrowd is initialized in
            // the same step because its Update reads this component.
            if (ChargePowerEC == false)
            {
                ChargePowerEC = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity
                    .GetEntityComponent<EntityComponentChargePower>();
                MulticolorGlowUnderCrowd.Init(TemplateEmissiveMaterial, "GlowUnderCrowd", ChargePowerEC);
            }
            
            RedBurstStartedOnThisFrame = false;
            // The burst check reads TimeSpentChargingRed before it is updated below, so it sees
            // the previous frame's total. If the timer were updated first, a frame on which
            // isChargingToBurst had just turned false would see 0 and start no burst. A burst
            // starts on the first frame where the power is Red after more than 0.2 s of charging:
            // 0.25 s qualifies, while releasing after 0.1 s does not.
            if (ChargePowerEC.currentPower == EntityComponentChargePower.Power.Red && TimeSpentChargingRed > 0.2f)
            {
                if (RedBurstInProgress == false)
                {
                    RedBurstInProgress = true;
                    RedBurstStartedOnThisFrame = true;
                }
            }
            else
            {
                RedBurstInProgress = false;
            }

            if(ChargePowerEC.isChargingToBurst)
                TimeSpentChargingRed += Time.deltaTime;
            else
                TimeSpentChargingRed = 0;

            // These steps run in a fixed order. The flywheel and progress bar read
            // RiserIsTouchingFlywheel as the previous frame's UpdateRiser left it, and
            // UpdateLiminalOrb may forge the core before UpdateCore runs in the same frame.
            UpdateBlueFlywheel();
            UpdateBlueProgressBar();
            UpdateMaterials();
            UpdateCameraShake();
            UpdateParticles();

            UpdateRiser();
            UpdateLiminalOrb();
            UpdateBackgroundSpinner();
            
            if(DebugForgeTheCoreInstantly)
                CreateCore();
            
            UpdateCore();

            // Runs only after detonation. The light ramps to full over ExplosionLightTimeToAppear;
            // for example, 0.15 s into a 0.3 s ramp with a 10000 maximum gives 5000.
            if (State == eState.CoreDetonated)
            {
                TimeSinceExplosion += Time.deltaTime;
                ExplosionLight.intensity = ExplosionLightMaxBrightness * Mathf.Clamp01(TimeSinceExplosion / ExplosionLightTimeToAppear);
            }
        }

        /// <summary>
        /// Before the core exists, the flywheel accelerates only under blue charge, scaled by
        /// charge intensity, and friction depends on charging and on whether the riser rests on it.
        /// After forging, it runs at full acceleration with the low friction, settling near
        /// FlywheelAcceleration / FrictionWhileChargingBlue.
        /// </summary>
        void UpdateBlueFlywheel()
        {
            float flywheelAcceleration;
            float frictionMultiplier;

            if (State == eState.WaitingForCoreToBeCreated)
            {
                if (ChargePowerEC.currentPower == EntityComponentChargePower.Power.Blue)
                {
                    flywheelAcceleration = ChargePowerEC.currentIntensity * FlywheelAcceleration;
                    frictionMultiplier = RiserIsTouchingFlywheel ? FrictionWhileChargingBlueAndRiserIsDown : FrictionWhileChargingBlue;
                }
                else
                {
                    flywheelAcceleration = 0;
                    frictionMultiplier = RiserIsTouchingFlywheel ? FrictionWhileNotChargingBlueAndRiserIsDown : FrictionWhileNotChargingBlue;
                }
            }
            else
            {
                flywheelAcceleration = FlywheelAcceleration;
                frictionMultiplier = FrictionWhileChargingBlue;
            }

            // Friction removes that fraction of the current speed per second. With no acceleration
            // and friction 0.4, roughly e^-0.4 ≈ 0.67 of the speed is left after one second.
            CurrentFlywheelSpeed += flywheelAcceleration* Time.deltaTime;
            CurrentFlywheelSpeed -= CurrentFlywheelSpeed * frictionMultiplier * Time.deltaTime;
            
            // Rotate takes degrees and works in the transform's local space by default.
            Flywheel.Rotate(0, CurrentFlywheelSpeed * Time.deltaTime, 0);
        }

        /// <summary>
        /// The blue glows follow intensity only while the power is Blue, and the red glow only
        /// while it is Red. Otherwise their targets are 0 and they fade with their own damping.
        /// </summary>
        void UpdateMaterials()
        {
            float blueBrightnessLerp = 0;
            if (ChargePowerEC.currentPower == EntityComponentChargePower.Power.Blue)
            {
                blueBrightnessLerp = ChargePowerEC.currentIntensity;
            }

            ResponsiveBlueGlow.Update(blueBrightnessLerp);
            BlueGlowForFlywheelBase.Update(blueBrightnessLerp);
            BlueGlowForProgressBar.Update(blueBrightnessLerp);
            
            float redBrightnessLerp = 0;
            if (ChargePowerEC.currentPower == EntityComponentChargePower.Power.Red)
            {
                redBrightnessLerp = ChargePowerEC.currentIntensity;
            }
            RedGlowForRedPowerReceivers.Update(redBrightnessLerp);
            // Passes the charge time rather than an intensity; MultiColorGlow turns that time into
            // a red ramp.
            MulticolorGlowUnderCrowd.Update(TimeSpentChargingRed);

            // The two purple glows are driven only once the core exists.
            // PurpleGlowForSolvedElements gets its material in CreateCore, so an earlier update
            // would have no material to write to.
            if (State != eState.WaitingForCoreToBeCreated)
            {
                PurpleGlowForCore.Update(CoreDetonationProgress);
                PurpleGlowForSolvedElements.Update(1);
            }
        }

        /// <summary>
        /// The bar's speed, not its level, is smoothed toward a target, so the fill eases in and
        /// out. Blue intensity blends that target between the idle drain and the charging rise.
        /// With the riser down and the level above the stop height, a drain proportional to the
        /// excess replaces it, even under blue charge: at level 0.95, (0.95 - 0.15) * -0.07 =
        /// -0.056 per second, shrinking toward 0 near 0.15.
        /// </summary>
        void UpdateBlueProgressBar()
        {
            if (State == eState.WaitingForCoreToBeCreated)
            {
                float progressBarFinalSpeed = BlueProgressBarSpeedWhenIdle;

                if (ChargePowerEC.currentPower == EntityComponentChargePower.Power.Blue)
                {
                    progressBarFinalSpeed = Mathf.Lerp(BlueProgressBarSpeedWhenIdle, BlueProgressBarSpeedWhenCharging, ChargePowerEC.currentIntensity);
                }

                if (RiserIsTouchingFlywheel &&
                    BlueProgressBarCurrentLevel > BlueProgressBarStopsAtHeightIfRiserIsDown)
                {
                    progressBarFinalSpeed = (BlueProgressBarCurrentLevel - BlueProgressBarStopsAtHeightIfRiserIsDown) * BlueProgressBarSpeedWhenRiserIsDown;
                }

                BlueProgressBarCurrentSpeed = Mathf.SmoothDamp(BlueProgressBarCurrentSpeed, progressBarFinalSpeed,
                    ref BlueProgressBarCurrentAcceleration, BlueProgressBarDamping);
                
                BlueProgressBarCurrentLevel += BlueProgressBarCurrentSpeed * Time.deltaTime;
                // At either bound, the level is clamped and any speed or smoothing velocity
                // pointing further out is zeroed. This lets the bar leave the bound as soon as the
                // target turns around, instead of first unwinding stored momentum.
                if (BlueProgressBarCurrentLevel < 0)
                {
                    BlueProgressBarCurrentLevel = 0;
                    BlueProgressBarCurrentSpeed = Mathf.Clamp(BlueProgressBarCurrentSpeed, 0, float.PositiveInfinity);
                    BlueProgressBarCurrentAcceleration = Mathf.Clamp(BlueProgressBarCurrentAcceleration, 0, float.PositiveInfinity);
                }
                else if (BlueProgressBarCurrentLevel > 1)
                {
                    BlueProgressBarCurrentLevel = 1;
                    BlueProgressBarCurrentSpeed = Mathf.Clamp(BlueProgressBarCurrentSpeed, float.NegativeInfinity, 0);
                    BlueProgressBarCurrentAcceleration = Mathf.Clamp(BlueProgressBarCurrentAcceleration, float.NegativeInfinity, 0);
                }
                
                // After the core is forged, the bar is shown full and its level no longer changes.
                BlueProgressBar.localScale = new Vector3(1, Mathf.Lerp(0,BlueProgressBarMaxHeight, BlueProgressBarCurrentLevel) , 1);
            }
            else
            {
                BlueProgressBar.localScale = new Vector3(1, BlueProgressBarMaxHeight, 1);
            }
        }

        /// <summary>
        /// Before forging, a red burst kicks the riser up and resets its hang time. Friction and
        /// gravity then slow it, the hang countdown holds it at its peak, and once the countdown
        /// expires it falls back onto the flywheel. After forging, the riser is pinned at
        /// RiserMaxHeight.
        /// </summary>
        void UpdateRiser()
        {
            if (State == eState.WaitingForCoreToBeCreated)
            {
                // Cleared each frame and set again only when the riser is clamped at the bottom
                // below. Once hang time is spent, gravity pushes a resting riser below 0 on each
                // frame, so the flag stays set while it rests there.
                RiserIsTouchingFlywheel = false;

                if (RedBurstStartedOnThisFrame)
                {
                    RiserVelocity += RiserBoostFromRedCharge;
                    RiserHangTimeCountdown = RiserHangTime;
                }
            
                RiserVelocity -= RiserVelocity * RiserFriction * Time.deltaTime;
                RiserVelocity -= RiserGravity * Time.deltaTime;
                // While hang time remains, any downward velocity is cancelled and the riser holds
                // still. Because the countdown drains only here, a RiserHangTime of 2.5 makes the
                // riser hover 2.5 s after reaching its peak.
                if (RiserVelocity < 0 && RiserHangTimeCountdown > 0)
                {
                    RiserHangTimeCountdown -= Time.deltaTime;
                    RiserVelocity = 0;
                }
                CurrentRiserHeight += RiserVelocity * Time.deltaTime;
                if (CurrentRiserHeight < 0)
                {
                    CurrentRiserHeight = 0;
                    // Downward velocity is removed at the floor and upward velocity at the
                    // ceiling, so no momentum builds against either bound.
                    RiserVelocity = Mathf.Clamp(RiserVelocity, 0, float.PositiveInfinity);
                    RiserIsTouchingFlywheel = true;
                }
                else if (CurrentRiserHeight > RiserMaxHeight)
                {
                    CurrentRiserHeight = RiserMaxHeight;
                    RiserVelocity = Mathf.Clamp(RiserVelocity, float.NegativeInfinity, 0); 
                }
            }
            else
            {
                CurrentRiserHeight = RiserMaxHeight;
                RiserIsTouchingFlywheel = false;
            }   
            
            // Only y is driven; x and z keep the riser's current world position.
            RiserTransform.position =
                new Vector3(RiserTransform.position.x, CurrentRiserHeight + RiserInitialHeight, RiserTransform.position.z);
        }

        /// <summary>
        /// The target shake is built by chained lerps on a copy of the ambient profile. It first
        /// moves toward the flywheel profile by the ratio of speed to max-shake speed, then, while
        /// the core waits to detonate, toward the detonation profile by detonation progress. For
        /// example, speed 150 with a max of 300 lands halfway between ambient and the free-spin
        /// profile.
        /// </summary>
        void UpdateCameraShake()
        {
            // A copy, so that LerpTowards, which changes the instance in place, leaves the
            // inspector's ambient settings untouched.
            CameraShake targetCameraShake = new CameraShake(CameraShakeAmbient);
            CameraShake shakeWhileFlywheelSpins = RiserIsTouchingFlywheel ? ShakeWhileFlywheelSpinsWithFriction : ShakeWhileFlywheelSpinsFreely;
            float flywheelSpeedForMaxShake = RiserIsTouchingFlywheel ? FlywheelSpeedForMaxFrictionShake : FlywheelSpeedForMaxShake;
            targetCameraShake.LerpTowards(shakeWhileFlywheelSpins, Mathf.Clamp01(CurrentFlywheelSpeed / flywheelSpeedForMaxShake));
            if (State == eState.CoreCreated)
            {
                targetCameraShake.LerpTowards(ShakeWhenCoreIsAboutToDetonate, CoreDetonationProgress);
            }
            
            // Amplitude and frequency are smoothed separately, so changes of profile or speed do
            // not jump the camera.
            CurrentCameraShakeAmplitude = Mathf.SmoothDamp(CurrentCameraShakeAmplitude, targetCameraShake.Amplitude,
                ref CurrentCameraShakeAmplitude_V, CameraShakeResponseDamping);
            CurrentCameraShakeFrequency = Mathf.SmoothDamp(CurrentCameraShakeFrequency, targetCameraShake.Frequency,
                ref CurrentCameraShakeFrequency_V, CameraShakeResponseDamping);
            
            // Written to each currently active virtual camera every frame, replacing its noise
            // profile and gains. Cameras not active this frame keep whatever they last received.
            List<CinemachineVirtualCamera> activeCameras = GlobalCameraMixer.GetActiveCameras();
            for (int i = 0; i < activeCameras.Count; i++)
            {
                CinemachineBasicMultiChannelPerlin shake = activeCameras[i].GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                shake.m_NoiseProfile = CameraShakeNoiseProfile;
                shake.m_AmplitudeGain = CurrentCameraShakeAmplitude;
                shake.m_FrequencyGain = CurrentCameraShakeFrequency;
            }
        }

        /// <summary>
        /// Orb particles follow the riser's height as a fraction of RiserMaxHeight before forging,
        /// and receive 0 afterward.
        /// </summary>
        void UpdateLiminalOrb()
        {
            float power = 0;
            if(State == eState.WaitingForCoreToBeCreated)
                power = CurrentRiserHeight / RiserMaxHeight;

            foreach (ParticleSystemReceiver particleSystemReceiver in LiminalOrbParticles)
            {
                particleSystemReceiver.OnReceive(power);
            }

            // Forging check. CreateCore ignores repeat calls, so running this every frame is
            // harmless. For example, with RiserMaxHeight 2 it needs the bar above 0.95 and the
            // riser above 1.9.
            if (BlueProgressBarCurrentLevel > ProgressBarRequiredToForgeCore &&
                CurrentRiserHeight > RiserMaxHeight * RiserHeightRequiredToForgeCore)
            {
                CreateCore();
            }
        }

        /// <summary>
        /// Pushes a strength to each receiver every frame; inactive effects are sent 0 explicitly.
        /// </summary>
        void UpdateParticles()
        {
            foreach (ParticleSystemReceiver particleSystemReceiver in ParticlesToPlayWhileChargingBlue)
            {
                if(ChargePowerEC.currentPower == EntityComponentChargePower.Power.Blue)
                    particleSystemReceiver.OnReceive(ChargePowerEC.currentIntensity);
                else
                    particleSystemReceiver.OnReceive(0);
            }
            foreach (ParticleSystemReceiver particleSystemReceiver in ParticlesToPlayWhileChargingRed)
            {
                // Red particles run at full strength once fully charged. Before that, they ramp
                // over 0.8 s of charging up to RedParticleStrengthBeforeFullyCharged; for example,
                // 0.4 s gives 0.3 * 0.5 = 0.15.
                if(ChargePowerEC.CurrentState == EntityComponentChargePower.State.RedFullyCharged)
                    particleSystemReceiver.OnReceive(1);
                else if (ChargePowerEC.isChargingToBurst)
                    particleSystemReceiver.OnReceive(RedParticleStrengthBeforeFullyCharged * Mathf.Clamp01(TimeSpentChargingRed / 0.8f));
                else 
                    particleSystemReceiver.OnReceive(0);
            }
            
            foreach (ParticleSystemReceiver particleSystemReceiver in BlueParticlesRisingFromCenter)
            {
                if (State == eState.WaitingForCoreToBeCreated)
                {
                    particleSystemReceiver.OnReceive(Mathf.Clamp01(CurrentFlywheelSpeed / FlywheelSpeedRequiredForMaxParticlesRising));
                }
                else
                {
                    particleSystemReceiver.OnReceive(0);
                }
            }

            // Burst particles play once per burst, on the frame flagged in Update.
            if (RedBurstStartedOnThisFrame)
            {
                foreach (ParticleSystem particleSystem in ParticlesForRedBurst)
                {
                    particleSystem.Play();
                }
            }
            
            foreach (ParticleSystemReceiver particleSystemReceiver in ParticlesToPlayWhileChargingPurple)
            {
                if(ChargePowerEC.currentPower == EntityComponentChargePower.Power.Purple)
                    particleSystemReceiver.OnReceive(ChargePowerEC.currentIntensity);
                else
                    particleSystemReceiver.OnReceive(0);
            }

            // A linear ramp between the spark speeds, then squared for a slower start. With 30 and
            // 100, speed 65 gives 0.5, which becomes 0.25; any speed below 30 gives 0.
            float frictionLerp =
                Mathf.Clamp01((CurrentFlywheelSpeed - FlywheelSpeedForMinSparks) / (FlywheelSpeedForMaxSparks - FlywheelSpeedForMinSparks));
            frictionLerp *= frictionLerp;
            foreach (ParticleSystemReceiver particleSystemReceiver in FrictionSparks)
            {
                if (frictionLerp > 0 && RiserIsTouchingFlywheel)
                {
                    // Sparks appear only while the riser rests on the flywheel. When on, they are
                    // lifted to at least the receiver's activationRange.min.
                    particleSystemReceiver.OnReceive(Mathf.Max(particleSystemReceiver.activationRange.min, frictionLerp));
                }
                else
                {
                    particleSystemReceiver.OnReceive(0);
                }
            }
        }

        /// <summary>
        /// The spin target follows the progress bar fill, with different smoothing times for
        /// speeding up and slowing down. The Rotate amount is not scaled by Time.deltaTime, so this
        /// speed is in degrees per frame, and the negative sign turns the spinner the opposite way
        /// to a positive Rotate.
        /// </summary>
        void UpdateBackgroundSpinner()
        {
            float targetSpeed = BackgroundSpinnerMaxSpeed * Mathf.Clamp01(BlueProgressBarCurrentLevel / 1);
            float damping = CurrentBackgroundSpinnerSpeed < targetSpeed ? BackgroundSpinnerTimeToSpeedUp : BackgroundSpinnerTimeToSlowDown;

            CurrentBackgroundSpinnerSpeed = Mathf.SmoothDamp(CurrentBackgroundSpinnerSpeed, targetSpeed,
                ref CurrentBackgroundSpinnerAcceleration, damping);
            BackgroundSpinner.Rotate(0, -CurrentBackgroundSpinnerSpeed, 0);
        }

        /// <summary>
        /// Takes effect once: the state check makes later calls no-ops. The first call switches the
        /// state, builds the solved-elements glow material, and switches the listed objects on and
        /// off.
        /// </summary>
        void CreateCore()
        {
            if(State != eState.WaitingForCoreToBeCreated)
                return;

            State = eState.CoreCreated;

            PurpleGlowForSolvedElements.Init(TemplateEmissiveMaterial, "PurpleGlowForSolvedElements");

            foreach (GameObject gameObject in ToEnableWhenCoreIsForged)
            {
                gameObject.SetActive(true);
            }

            foreach (GameObject gameObject in ToDisableWhenCoreIsForged)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Detonation progress rises with purple charge intensity and falls otherwise. For example,
        /// full intensity with 5.5 s fills it in 5.5 s and half intensity in 11 s, while idling
        /// drains a full bar in 3 s. The Mathf.Max calls stop a zero time from dividing by zero.
        /// </summary>
        void UpdateCore()
        {
            if(State == eState.WaitingForCoreToBeCreated)
                return;

            if (ChargePowerEC.currentPower == EntityComponentChargePower.Power.Purple)
            {
                CoreDetonationProgress += 1 / Mathf.Max(CoreDetonatesAfterChargeTime, 0.01f) *
                                          ChargePowerEC.currentIntensity * Time.deltaTime;
            }
            else
            {
                CoreDetonationProgress -= 1 / Mathf.Max(CoreCoolsDownWhenIdleForTime, 0.01f) * Time.deltaTime;
            }
            CoreDetonationProgress = Mathf.Clamp01(CoreDetonationProgress);
            
            Vector3 localPositionOffset = new Vector3();
            Vector3 localScaleOffset = new Vector3();
            // Shake amplitudes scale with detonation progress, so the core is still at 0 and
            // shakes hardest at 1.
            float currentCorePositionShakeAmplitude = CorePositionShake.Amplitude * CoreDetonationProgress;
            float currentCorePositionSakeShakeFrequency = CorePositionShake.Frequency;
            float currentCoreScaleShakeAmplitude = CoreScaleShake.Amplitude * CoreDetonationProgress;
            float currentCoreScaleShakeFrequency = CoreScaleShake.Frequency;
            // PerlinNoise sampled along time, shifted by 0.5 and halved, gives offsets of roughly
            // ±Amplitude/4. The 1.1 and 0.9 factors sample each axis at a slightly different rate,
            // so the axes do not move in lockstep.
            localPositionOffset.x = currentCorePositionShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * currentCorePositionSakeShakeFrequency, 0f) - .5f);
            localPositionOffset.y = currentCorePositionShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * currentCorePositionSakeShakeFrequency*1.1f, 0f) - .5f);
            localPositionOffset.z = currentCorePositionShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * currentCorePositionSakeShakeFrequency*0.9f, 0f) - .5f);
            localScaleOffset.x = currentCoreScaleShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * currentCoreScaleShakeFrequency, 0f) - .5f);
            localScaleOffset.y = currentCoreScaleShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * currentCoreScaleShakeFrequency*1.1f, 0f) - .5f);
            localScaleOffset.z = currentCoreScaleShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * currentCoreScaleShakeFrequency*0.9f, 0f) - .5f);
            CoreTransformToShake.localPosition = CoreInitialPosition + localPositionOffset;
            CoreTransformToShake.localScale = CoreInitialScale + localScaleOffset;
            
            // Explodes once: the state check stops repeat triggers even though progress can stay
            // at 1.
            if (State != eState.CoreDetonated && CoreDetonationProgress == 1)
            {
                TriggerExplosion();
            }
        }

        /// <summary>
        /// Moves to the final state and starts the explosion's light, particles and objects.
        /// </summary>
        void TriggerExplosion()
        {
            State = eState.CoreDetonated;
            
            ExplosionLight.gameObject.SetActive(true);
            // TimeSinceExplosion is still zero when this runs, so the light starts dark and
            // Update ramps ExplosionLight.intensity up afterwards.
            ExplosionLight.intensity = ExplosionLightMaxBrightness * Mathf.Clamp01(TimeSinceExplosion / ExplosionLightTimeToAppear);
            foreach (ParticleSystem particleSystem in ExplosionParticles)
            {
                particleSystem.Play();
            }
            foreach (GameObject gameObject in ToEnableWhenExplosionHappens)
            {
                gameObject.SetActive(true);
            }
        }

        
        /// <summary>
        /// Debug overlay: a 200 by 20 label centred on the bottom edge, showing the flywheel speed
        /// rounded to a whole number.
        /// </summary>
        private void OnGUI()
        {
            if (DebugShowFlywheelSpeed)
            {
                GUI.Label(new Rect(Screen.width * 0.5f - 100, Screen.height - 20, 200, 20), "Flywheel speed: " +CurrentFlywheelSpeed.ToString("F0"));
            }
        }

        /// <summary>
        /// Serializable so its inspector tuning is stored. It is not a MonoBehaviour, so its Update
        /// runs only when the owner calls it. Each Glow drives one generated material that all its
        /// renderers share.
        /// </summary>
        [System.Serializable]
        public class Glow
        {
            public Color GlowColor = Color.white;
            public float MinBrightness;
            public float MaxBrightness = 1;
            public FlickerSettings MaxFlicker;
            
            /// <summary>
            /// SmoothDamp times in seconds, used when the target is above or below the current
            /// value respectively.
            /// </summary>
            public float DampingWhileIncreasing = 0.5f;
            public float DampingWhileDecreasing = 0.5f;
            
            public List<Renderer> RenderersWhichShouldUseThisGlow = new List<Renderer>();
            
            Material GeneratedMaterial { get; set; }
            /// <summary>
            /// Smoothed 0..1 position between MinBrightness and MaxBrightness, plus SmoothDamp's
            /// velocity for it.
            /// </summary>
            float CurrentBrightnessLerp;
            float CurrentBrightnessLerpVelocity;

            /// <summary>
            /// Works on a copy, so the template is never changed. The copy starts black and is
            /// handed to each listed renderer. Init must run before Update, which writes to the
            /// copy.
            /// </summary>
            public void Init(Material templateMaterial, string materialName)
            {
                GeneratedMaterial = new Material(templateMaterial);
                GeneratedMaterial.SetFloat("_UseEmissiveIntensity", 0);
                GeneratedMaterial.name = materialName + " (Generated)";
                GeneratedMaterial.SetColor("_BaseColor", Color.black);
                GeneratedMaterial.SetColor("_EmissiveColor", Color.black);

                foreach (Renderer renderer in RenderersWhichShouldUseThisGlow)
                {
                    renderer.material = GeneratedMaterial;
                }
            }

            /// <summary>
            /// Smooths toward the target, with separate damping for rising and falling, then writes
            /// the base color and emission scaled by a flicker factor. The flicker amplitude grows
            /// with brightness, so an unlit glow is steady; for example, amplitude 0.3 at full
            /// brightness scales the color by between about 0.7 and 1.
            /// </summary>
            public void Update(float targetBrightnessLerp)
            {
                float damping = targetBrightnessLerp > CurrentBrightnessLerp ? DampingWhileIncreasing : DampingWhileDecreasing;
                CurrentBrightnessLerp = Mathf.SmoothDamp(CurrentBrightnessLerp, targetBrightnessLerp, ref CurrentBrightnessLerpVelocity, damping);
                float brightness = Mathf.Lerp(MinBrightness, MaxBrightness, CurrentBrightnessLerp);
                Color color = Color.Lerp(GlowColor * MinBrightness, GlowColor * MaxBrightness, CurrentBrightnessLerp);

                float maxFlickerAmplitude = Mathf.Lerp(0, MaxFlicker.Amplitude, CurrentBrightnessLerp);
                float flickerFrequency = MaxFlicker.Frequency;
                // Noise near 0 leaves the full color, while noise near 1 dims it by the whole
                // amplitude.
                float flicker = 1f - maxFlickerAmplitude * Mathf.PerlinNoise(Time.timeSinceLevelLoad * flickerFrequency, 0f);
                
                GeneratedMaterial.SetColor("_BaseColor", color * flicker);
                GeneratedMaterial.SetColor("_EmissiveColor", GlowColor * brightness * flicker);
            }
        }
        
        /// <summary>
        /// One material whose color and brightness follow the charge component: blue or purple
        /// power picks its color by intensity, and the red charging states override both. Red power
        /// with neither red state leaves the idle targets in place.
        /// </summary>
        [System.Serializable]
        public class MultiColorGlow
        {
            public Color IdleColor = Color.black;
            public float IdleBrightness = 0;
            
            public Color ChargingBlueColor = Color.blue;
            public float ChargingBlueBrightness = 4;
            public FlickerSettings ChargingBlueFlicker;
            
            public Color ChargingRedColor = Color.red;
            public float ChargingRedBrightness = 1;
            public float RedReadyToBurstBrightness = 7;
            public float Damping = 0.5f;
            public float RedChargeTimeRequiredForFullRed = 1f;

            public FlickerSettings ChargingRedFlicker;
            public FlickerSettings RedReadyToBurstFlicker;
            
            public Color ChargingPurpleColor = Color.magenta;
            public float ChargingPurpleBrightness = 4;
            
            public FlickerSettings ChargingPurpleFlicker;
            
            public List<Renderer> RenderersWhichShouldUseThisGlow = new List<Renderer>();

            Material GeneratedMaterial { get; set; }
            Color CurrentColor;
            Vector3 CurrentColorVelocity;
            float CurrentBrightness;
            float CurrentBrightnessVelocity;
            EntityComponentChargePower ChargePowerEC;

            public void Init(Material templateMaterial, string materialName, EntityComponentChargePower chargePower)
            {
                ChargePowerEC = chargePower;
                GeneratedMaterial = new Material(templateMaterial);
                GeneratedMaterial.SetFloat("_UseEmissiveIntensity", 0);
                GeneratedMaterial.name = materialName + " (Generated)";
                GeneratedMaterial.SetColor("_BaseColor", Color.black);
                GeneratedMaterial.SetColor("_EmissiveColor", Color.black);

                foreach (Renderer renderer in RenderersWhichShouldUseThisGlow)
                {
                    renderer.material = GeneratedMaterial;
                }
            }

            /// <summary>
            /// Red charging uses the time passed in rather than the component's intensity, ramping
            /// over RedChargeTimeRequiredForFullRed; for example, 0.5 s of 1 s gives a lerp of 0.5.
            /// Fully charged red forces the lerp to 1.
            /// </summary>
            public void Update(float timeSpentChargingRed)
            {
                Color targetColor = IdleColor;
                float targetBrightness = IdleBrightness;
                float chargingLerp = ChargePowerEC.currentIntensity;
                // With zero flicker settings the flicker factor is 1, so the idle state and red
                // power without a charge state stay steady.
                FlickerSettings flickerSettings = new FlickerSettings { Amplitude = 0, Frequency = 0 };
                switch (ChargePowerEC.currentPower)
                {
                    case EntityComponentChargePower.Power.Blue:
                        targetColor = ChargingBlueColor;
                        targetBrightness = ChargingBlueBrightness;
                        flickerSettings = ChargingBlueFlicker;
                        break;
                    case EntityComponentChargePower.Power.Purple:
                        targetColor = ChargingPurpleColor;
                        targetBrightness = ChargingPurpleBrightness;
                        flickerSettings = ChargingPurpleFlicker;
                        break;
                }
                // Checked after the switch so that the red states win over the power color.
                if (ChargePowerEC.CurrentState == EntityComponentChargePower.State.RedFullyCharged)
                {
                    targetColor = ChargingRedColor;
                    targetBrightness = RedReadyToBurstBrightness;
                    chargingLerp = 1;
                    flickerSettings = RedReadyToBurstFlicker;
                }
                else if (ChargePowerEC.isChargingToBurst)
                {
                    targetColor = ChargingRedColor;
                    targetBrightness = ChargingRedBrightness;
                    chargingLerp = Mathf.Clamp01(timeSpentChargingRed / RedChargeTimeRequiredForFullRed);
                    flickerSettings = ChargingRedFlicker;
                }
                
                Color finalTargetColor = Color.Lerp(IdleColor, targetColor, chargingLerp);
                // The color is smoothed as an RGB vector; the casts drop alpha, which is then set
                // back to 1.
                Vector3 finalCurrentColor = Vector3.SmoothDamp((Vector4)CurrentColor, (Vector4)finalTargetColor,
                    ref CurrentColorVelocity, Damping);
                CurrentColor = new Color(finalCurrentColor.x,finalCurrentColor.y,finalCurrentColor.z,1);

                float finalTargetBrightness = Mathf.Lerp(IdleBrightness, targetBrightness, chargingLerp);
                CurrentBrightness = Mathf.SmoothDamp(CurrentBrightness, finalTargetBrightness, ref CurrentBrightnessVelocity, Damping);
                
                float currentFlickerAmplitude = Mathf.Lerp(0, flickerSettings.Amplitude, chargingLerp);
                float currentFlickerFrequency = flickerSettings.Frequency;
                float flickerValue = 1f - currentFlickerAmplitude * Mathf.PerlinNoise(Time.timeSinceLevelLoad * currentFlickerFrequency, 0f);
                
                GeneratedMaterial.SetColor("_BaseColor", CurrentColor * flickerValue);
                GeneratedMaterial.SetColor("_EmissiveColor", CurrentColor * CurrentBrightness * flickerValue);
            }
        }

        /// <summary>
        /// LerpTowards changes the instance in place, so successive calls blend from the previous
        /// result rather than from the original values.
        /// </summary>
        [System.Serializable]
        public class CameraShake
        {
            public float Amplitude;
            public float Frequency;

            /// <summary>
            /// Copy constructor; the owner copies the ambient profile before blending it.
            /// </summary>
            public CameraShake(CameraShake copy)
            {
                Amplitude = copy.Amplitude;
                Frequency = copy.Frequency;
            }

            public void LerpTowards(CameraShake target, float lerp)
            {
                Amplitude = Mathf.Lerp(Amplitude, target.Amplitude, lerp);
                Frequency = Mathf.Lerp(Frequency, target.Frequency, lerp);
            }
        }

        /// <summary>
        /// The inspector limits Amplitude to 0..1, which keeps the 1 - amplitude * noise flicker
        /// factor from dropping far below zero.
        /// </summary>
        [System.Serializable]
        public struct FlickerSettings
        {
            [Range(0, 1)]
            public float Amplitude;
            public float Frequency;
        }
    }
}
