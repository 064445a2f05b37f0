/*
 * Runs a repeating three-step charging minigame: after a timed intro, each cycle goes from blue
 * charge to red burst to purple charge and explosion, and it repeats until a set number of cycles
 * is complete. Update runs only after an external trigger and while the app reports the game
 * ready. Each frame it sets the gameplay speed, reads the two charge inputs (both held together
 * count as purple), and advances the state machine. The drone, liquid, chunk, light, camera,
 * timeline and event systems then read the shared phase progress fields and the cycle count. The
 * order matters: input is read before the state advances, and the reactor events run last so they
 * see the state-change flag raised earlier in the same frame.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.VFX;

namespace brivatia
{
    /// <summary>
    /// A single instance is expected per scene; Awake stores it in the static Instance field and
    /// logs an error if a second one appears.
    /// </summary>
    public class ResistanceBaseCannonGameplay : MonoBehaviour
    {
        
        #region Public properties

        /// <summary>
        /// Held trigger values below this are zeroed for single blue or red input; purple input is
        /// detected before this threshold applies, so it is not affected.
        /// </summary>
        [Header("INPUT")]
        public float minTriggerPullToRegisterInput = 0.4f;
        /// <summary>
        /// Seconds after the last purple input during which blue and red are forced to zero, so
        /// releasing the two triggers a little apart does not register as a single-color charge.
        /// </summary>
        public float preventBlueOrRedInputAfterPurple = 0.4f;

        [Header("AUTO-INPUTS")]
        public float correctInputsAreExtendedForTime = 0.5f;
        /// <summary>
        /// For this many unscaled seconds after a phase starts, its progress advances without any
        /// input.
        /// </summary>
        public float autoProgressDurationAtStartOfPhase = 1f;
        /// <summary>
        /// When the predicted unscaled seconds left in the phase fall below this, progress advances
        /// without input.
        /// </summary>
        public float autoCompleteIfThisNearEnd = 1f;
        /// <summary>
        /// Once the speed curve's target reaches this value, gameplayIsFullyAutomated latches true
        /// and phases complete without the player tapping; nothing in this class clears it.
        /// </summary>
        public float fullyAutomateGameplayWhenWeReachSpeed = 8;
        /// <summary>
        /// Written by OnValidate as chargeTimeToCompleteEachPhase /
        /// (autoProgressDurationAtStartOfPhase + autoCompleteIfThisNearEnd). At or above this speed
        /// the start and end auto-progress windows cover the whole phase, so one tap per phase is
        /// enough. Example: 2 / (1 + 1) = 1.
        /// </summary>
        [AkShowOnly] public float playerCanProgressByTappingWhenGameplayReachesSpeed;

        
        [Header("GAMEPLAY SPEED")]
        public float chargeTimeToCompleteEachPhase = 2f;
        /// <summary>
        /// Evaluated at completed cycles plus the fraction of the current cycle, and the result is
        /// sent to ResistanceCannonSpeedManager as the gameplay speed; the default keys go from
        /// speed 1 at cycle 0 to speed 10 at cycle 10.
        /// </summary>
        public AnimationCurve gameplaySpeedMultiplierPerExplosion = new AnimationCurve
        {
            keys = new Keyframe[]
            {
              new Keyframe(0,1),
              new Keyframe(10,10)
            }
        };
        /// <summary>
        /// Copied from the last curve key's value in Start and OnValidate, only when the curve has
        /// at least two keys; the drone timing interpolation uses it as its upper bound.
        /// </summary>
        [AkShowOnly] public float maxGameplaySpeed;
        /// <summary>
        /// Time of the last curve key, shown in the inspector only.
        /// </summary>
        [AkShowOnly] public float maxGameplaySpeedIsReachedAfterThisManyCycles;
        /// <summary>
        /// Latched by UpdateGameplaySpeed; when true, the blue, red and purple transitions and
        /// drone melting skip the tapped-input requirement.
        /// </summary>
        private bool gameplayIsFullyAutomated;
        /// <summary>
        /// When set, the speed manager receives debugSpeed instead, but the automation threshold is
        /// still checked against the curve's value.
        /// </summary>
        public bool debugOverrideSpeed;
        public float debugSpeed = 1;


        [Header("INTRO")]
        public float introDuration = 32; 
        /// <summary>
        /// Clamped to 0..introDuration by OnValidate; the drone emitter starts once the intro timer
        /// passes it.
        /// </summary>
        public float dronesStartEmittingAtTimeInIntro = 17; 


        [Header("DRONES")]
        public ResistanceBaseEmittedObject dronePrefab;
        /// <summary>
        /// Cached from dronePrefab in Start; it is the prefab's component, not an emitted drone's.
        /// </summary>
        private ResistanceBaseSplineTraveller droneSplineTravellerPrefab;
        /// <summary>
        /// Caps the drone emitter, sets how many drones melt per blue phase, and divides the melted
        /// count to give the liquid level.
        /// </summary>
        public int maxNumberOfDrones = 15;
        /// <summary>
        /// Drone timing at speed 1; it is interpolated toward droneTimingWhenGameIsFast as speed
        /// approaches maxGameplaySpeed.
        /// </summary>
        public droneSettings droneTimingWhileGameIsSlow = new droneSettings();
        public droneSettings droneTimingWhenGameIsFast = new droneSettings();

        /// <summary>
        /// These three are recomputed every frame in UpdateDroneVisuals, so their initial values
        /// only last until the first update.
        /// </summary>
        private float timeRequiredToEmitAllDrones = 4;
        private float timeRequiredForDronesReachChamber = 1.3f;
        private float beginEmittingDronesThisEarly = 1.4f;
        
        /// <summary>
        /// Per-speed timing for drone emission, expressed as fractions of a phase.
        /// </summary>
        [Serializable]
        public class droneSettings
        {
            [Range(0,1)]
            public float beginEmittingAtThisMomentBeforeBluePhase = 0.8f;
            [Range(0,0.9f)] 
            public float finishEmittingAtThisMomentDuringBluePhase = 0.5f;
        }

        /// <summary>
        /// Built in Start; drones are emitted one at a time through EmitInstantly, not by a rate.
        /// </summary>
        private ResistanceBaseEmitObjectsOverTime droneEmitter;

        [HeaderAttribute("LIQUID IN PIPE")]
        public ResistanceBaseEmittedObject liquidInPipePrefab;
        /// <summary>
        /// Built in Start; emits one liquid object each time the blue chamber is flushed.
        /// </summary>
        private ResistanceBaseEmitObjectsOverTime liquidInPipeEmitter;

        [HeaderAttribute("RED BURST")]
        public ParticleSystem redBurstParticles;
        
        /// <summary>
        /// Blue progress at which all drones should be melted: melt progress is bluePhaseProgress /
        /// this value. The blue anode also counts as correctly charged only below it. Example with
        /// 0.8 and 15 drones: blue progress 0.4 gives melt 0.5, so (int)7.5 = 7 drones.
        /// </summary>
        [Range(0, 1)] public float droneMeltCompletesAtThisPointInBluePhase = 0.8f;

        [Range(0,1)]
        public float redBurstTimingWithinPhase = 0.5f;

        /// <summary>
        /// Once true, red progress keeps advancing without input; it is cleared on the move to
        /// purple.
        /// </summary>
        private bool redBurstHappenedInThisPhase;
        
        #endregion

        #region Private properties
        
        /// <summary>
        /// Blue and red each come from one trigger; purple has no control of its own and is both
        /// held together.
        /// </summary>
        private InputControllerSomerville.eControlType blueChargeInputType = InputControllerSomerville.eControlType.ContextActionPrimaryCharge;
        private InputControllerSomerville.eControlType redChargeInputType = InputControllerSomerville.eControlType.ContextActionSecondaryCharge;
        /// <summary>
        /// Start at 9999 so no hold-over extension or purple lockout applies on the first frames.
        /// </summary>
        private float timeSinceRedInput = 9999f;
        private float timeSinceBlueInput = 9999f;
        private float timeSincePurpleInput = 9999f;

        /// <summary>
        /// The previous frame's estimate of unscaled seconds left in the phase; Infinity keeps
        /// near-end auto-completion off until the first estimate. At the start of a new phase it
        /// still holds the old phase's final value of 0.
        /// </summary>
        private float predictedRealTimeLeftInCurrentPhase = Mathf.Infinity;

        /// <summary>
        /// Default enum value is IntroSequence, so gameplay begins in the intro.
        /// </summary>
        private eGameplayState gameplayState;
        /// <summary>
        /// Cleared at the start of each Update, set by SetGameplayState, and read later in the same
        /// frame by UpdateReactorEvents.
        /// </summary>
        private bool gameplayStateChangedOnThisFrame;
        /// <summary>
        /// Each phase progress value is kept in 0..1 by Mathf.Clamp01 and reset to 0 when its phase
        /// completes.
        /// </summary>
        private float bluePhaseProgress;
        /// <summary>
        /// Makes the blue-to-red liquid flush happen once per cycle; reset on the explosion.
        /// </summary>
        private bool flushedLiquidOutOfBlueChamber;
        private float redPhaseProgress;
        private float purplePhaseProgress;
        /// <summary>
        /// Purple progress recorded during the start-of-phase auto-move, used as the zero point for
        /// the chunk glow.
        /// </summary>
        private float purplePhaseProgressDuringInitialAutoMove;
        /// <summary>
        /// A phase at full progress stays there until this is true or play is fully automated; it
        /// is reset at every phase transition.
        /// </summary>
        private bool tappedCorrectInputDuringCurrentPhase;
        /// <summary>
        /// Thirds of a cycle: blue covers 0..1/3, red 1/3..2/3, purple 2/3..1.
        /// </summary>
        private float progressThroughCurrentCycle;
        /// <summary>
        /// Clamped to 0..1; drives the completion event and the progress timeline.
        /// </summary>
        private float progressThroughEntireChallenge;
        /// <summary>
        /// Unscaled seconds since the current phase began; reset at each transition.
        /// </summary>
        private float realTimeSinceStartedPhase;
        /// <summary>
        /// Incremented only when a purple charge completes and the chunk explodes.
        /// </summary>
        private int numberOfCyclesCompleted;
        /// <summary>
        /// Set to 0 at the red burst and accumulated with scaled time during purple.
        /// </summary>
        private float timeSinceSedimentChunkCreated = 9999f;

        /// <summary>
        /// The intro runs once; afterwards the state loops Blue → Red → Purple → Blue.
        /// </summary>
        public enum eGameplayState
        {
            IntroSequence, AwaitingBlueCharge, AwaitingRedBurst, AwaitingPurpleCharge
        }

        /// <summary>
        /// Chooses which phase progress UpdateReactorEvents compares against.
        /// </summary>
        public enum eReactorType
        {
            Blue, Red, Purple
        }
        
        #endregion
        
        
        #region Feedback VFX

        /// <summary>
        /// Feedback for one anode color. The constructor binds it to the gameplay state where
        /// charging is correct and to a glow type, Init builds its optional cable emitter, and
        /// UpdateAnode is called every frame with that color's input value.
        /// </summary>
        [System.Serializable]
        public class AnodeVFX
        {
            [InspectorNoteAttribute("(The prototype version had glowing meshes named 'anodes'. They were deprecated when proper art was added.)")]
            public ResistanceBaseGlowingObject anodeInner;
            public ResistanceBaseGlowingObject anodeOuter;
            
            public ResistanceBaseEmittedObject cableTravellerPrefab;
            /// <summary>
            /// Created by Init only when cableTravellerPrefab is set; its stream is driven by the
            /// charge input each frame.
            /// </summary>
            public  ResistanceBaseEmitObjectsOverTime cableTravellerEmitter { get; set; }
            public Vector2 cableTravellersPerSecond;

            /// <summary>
            /// Outer glow while charging at the wrong moment; the inner glow is off then.
            /// </summary>
            [Range(0, 1)] public float brightnessWhenChargedAtWrongMoment = 0.6f;
            /// <summary>
            /// Both glows while the moment is correct but the player is not charging.
            /// </summary>
            [Range(0, 1)] public float brightnessWhenReadyToCharge = 0.4f;

            /// <summary>
            /// Each receiver is sent 1 while charging at the wrong moment and 0 otherwise.
            /// </summary>
            public ParticleSystemReceiver[] vfxWhenChargedAtWrongMoment;
            /// <summary>
            /// Each receiver is sent 1 while charging at the correct moment and 0 otherwise.
            /// </summary>
            public ParticleSystemReceiver[] vfxWhenChargedAtRightMoment;

            /// <summary>
            /// The three events fire on transitions, not every frame; see UpdateAnode.
            /// </summary>
            public EventData eventWhenChargingAtWrongMoment;
            public EventData eventWhenChargingAtRightMoment;
            public EventData eventWhenStoppedChargingTooEarly;
            
            private eGameplayState _activeInGameplayState;
            private ResistanceBaseGlowingObject.eChargeType _glowType;
            
            /// <summary>
            /// Previous-frame state used to detect when charging starts or stops.
            /// </summary>
            private bool wasChargingOnPreviousFrame;
            private bool wasCorrectMomentToChargeOnPreviousFrame;
            

            public AnodeVFX(eGameplayState activeDuringGameplayState, ResistanceBaseGlowingObject.eChargeType glowType)
            {
                _activeInGameplayState = activeDuringGameplayState;
                _glowType = glowType;
            }

            /// <summary>
            /// Called once from the owning component's Init.
            /// </summary>
            public void Init()
            {
                if (cableTravellerPrefab != null)
                {
                    cableTravellerEmitter = new ResistanceBaseEmitObjectsOverTime(cableTravellerPrefab,cableTravellersPerSecond,null,-1);
                }
            }

            /// <summary>
            /// Decides whether this is the right moment for this color, then applies one of four
            /// cases. Correct and charging: full glow, right-moment receivers at 1. Correct and
            /// idle: ready brightness. Wrong and charging: inner off, outer at wrong-moment
            /// brightness, wrong-moment receivers at 1. Wrong and idle: all off. The receivers of
            /// the unused set are always sent 0.
            /// </summary>
            public void UpdateAnode(ResistanceBaseCannonGameplay gameplayController, float chargeInputValue)
            {

                bool isCorrectMomentToCharge = false;
                
                switch (_activeInGameplayState)
                {
                    case eGameplayState.AwaitingBlueCharge:
                    {
                        // Blue is correct only during the blue phase and only until the drone melt
                        // point is reached.
                        if (gameplayController.GetGameplayState() == eGameplayState.AwaitingBlueCharge && gameplayController.GetBluePhaseProgress() < gameplayController.droneMeltCompletesAtThisPointInBluePhase)
                        {
                            isCorrectMomentToCharge = true;
                        }
                        break;

                    }

                    case eGameplayState.AwaitingRedBurst:
                    {
                        // Red is correct only during the red phase and only before the burst has
                        // happened.
                        if (gameplayController.GetGameplayState() == eGameplayState.AwaitingRedBurst && gameplayController.IsSedimentInsideRedChamber())
                        {
                            isCorrectMomentToCharge = true;
                        }
                        break;
                    }
                    
                    case eGameplayState.AwaitingPurpleCharge:
                    {
                        // Purple is correct for the whole purple phase.
                        if (gameplayController.GetGameplayState() == eGameplayState.AwaitingPurpleCharge)
                        {
                            isCorrectMomentToCharge = true;
                        }
                        break;
                    }

                }

                if (isCorrectMomentToCharge)
                {
                    if (chargeInputValue > 0)
                    {
                        // Glow strengths are changed only when both anode objects are assigned.
                        if (anodeInner && anodeOuter)
                        {
                            anodeInner.SetStrength(_glowType, 1f);
                            anodeOuter.SetStrength(_glowType, 1f);
                        }

                        foreach (ParticleSystemReceiver vfxWhenChargedAtRightMoment in vfxWhenChargedAtRightMoment)
                        {
                            vfxWhenChargedAtRightMoment.OnReceive(1);
                        }
                        // Fires when a charge starts at a correct moment, or when a held charge
                        // carries into a moment that has just become correct.
                        if (!wasChargingOnPreviousFrame || ! wasCorrectMomentToChargeOnPreviousFrame)
                        {
                            if (eventWhenChargingAtRightMoment != null)
                            {
                                EventManager.FireEvent(gameplayController.gameObject, eventWhenChargingAtRightMoment);
                            }
                        }
                        wasChargingOnPreviousFrame = true;
                    }
                    else
                    {
                        if (anodeInner && anodeOuter)
                        {
                            anodeInner.SetStrength(_glowType, brightnessWhenReadyToCharge);
                            anodeOuter.SetStrength(_glowType, brightnessWhenReadyToCharge);
                        }

                        foreach (ParticleSystemReceiver vfxWhenChargedAtRightMoment in vfxWhenChargedAtRightMoment)
                        {
                            vfxWhenChargedAtRightMoment.OnReceive(0);
                        }
                        // Fires on any release during a correct moment, whether or not the
                        // previous frame was also a correct moment.
                        if (wasChargingOnPreviousFrame)
                        {
                            if (eventWhenStoppedChargingTooEarly != null)
                            {
                                EventManager.FireEvent(gameplayController.gameObject, eventWhenStoppedChargingTooEarly);
                            }
                        }
                        wasChargingOnPreviousFrame = false;

                    }

                    foreach (ParticleSystemReceiver vfxWhenChargedAtWrongMoment in vfxWhenChargedAtWrongMoment)
                    {
                        vfxWhenChargedAtWrongMoment.OnReceive(0);
                    }

                }
                else
                {

                    if (chargeInputValue > 0)
                    {
                        if (anodeInner && anodeOuter)
                        {
                            anodeInner.SetStrength(_glowType, 0);
                            anodeOuter.SetStrength(_glowType, brightnessWhenChargedAtWrongMoment);
                        }

                        foreach (ParticleSystemReceiver vfxWhenChargedAtWrongMoment in vfxWhenChargedAtWrongMoment)
                        {
                            vfxWhenChargedAtWrongMoment.OnReceive(1f);
                        }
                        
                        // Fires only when charging starts at a wrong moment; holding through a
                        // change from correct to wrong does not fire it.
                        if (!wasChargingOnPreviousFrame)
                        {
                            if (eventWhenChargingAtWrongMoment != null)
                            {
                                EventManager.FireEvent(gameplayController.gameObject, eventWhenChargingAtWrongMoment);
                            }
                        }

                        wasChargingOnPreviousFrame = true;
                    }
                    else
                    {
                        if (anodeInner && anodeOuter)
                        {
                            anodeInner.SetStrength(_glowType, 0);
                            anodeOuter.SetStrength(_glowType, 0);
                        }

                        foreach (ParticleSystemReceiver vfxWhenChargedAtWrongMoment in vfxWhenChargedAtWrongMoment)
                        {
                            vfxWhenChargedAtWrongMoment.OnReceive(0f);
                        }
                        wasChargingOnPreviousFrame = false;

                    }

                    foreach (ParticleSystemReceiver vfxWhenChargedAtRightMoment in vfxWhenChargedAtRightMoment)
                    {
                        vfxWhenChargedAtRightMoment.OnReceive(0);
                    }
                }

                // Cable travellers stream in proportion to the input whether or not the moment is
                // correct.
                if (cableTravellerEmitter != null)
                {
                    cableTravellerEmitter.UpdateConstantStream(chargeInputValue);
                }


                // Must be stored after the branches above, which read the previous frame's value.
                wasCorrectMomentToChargeOnPreviousFrame = isCorrectMomentToCharge;
            }
            
            
        }
        
        [HeaderAttribute("FEEDBACK VFX")]
        public AnodeVFX blueAnodeVFX = new AnodeVFX(eGameplayState.AwaitingBlueCharge, ResistanceBaseGlowingObject.eChargeType.Blue);
        public AnodeVFX redAnodeVFX = new AnodeVFX(eGameplayState.AwaitingRedBurst, ResistanceBaseGlowingObject.eChargeType.Red);
        public AnodeVFX purpleAnodeVFX = new AnodeVFX(eGameplayState.AwaitingPurpleCharge, ResistanceBaseGlowingObject.eChargeType.Purple);
        [HeaderAttribute("SEDIMENT CHUNK")]
        public Renderer ChunkRenderer;
        /// <summary>
        /// Shown at the red burst and hidden at the explosion by SetSedimentChunkVisible.
        /// </summary>
        public GameObject coreChunk;
        /// <summary>
        /// Scaled from 0 to 4 on each axis with purple progress and set back to zero on the
        /// explosion.
        /// </summary>
        public GameObject coreFXBuildUp;
        
        // The timeline which plays when the red burst event ocurrs, and normally continues through until the purple charge completes
        public ResistanceBaseGlowingObject ChunkGlow;
        public PlayableDirector ChunkTimelineForTravellingInPipe;
        /// <summary>
        /// Timeline time reached when chunkTravelProgress is 1; the time is set as this value ×
        /// chunkTravelProgress.
        /// </summary>
        public float ChunkTimelineTimeWhenReachingPurpleChamber = 4;
        /// <summary>
        /// Receives a Perlin-noise offset during the purple phase.
        /// </summary>
        public Transform chunkShakeTransform;
        public float chunkShakeAmplitude;
        public float chunkShakeFrequency;
        
        
        /// <summary>
        /// Grows with scaled time from the red burst onward and is not clamped, so it keeps rising
        /// past 1 during the purple phase; reset to 0 in the other states.
        /// </summary>
        private float chunkTravelProgress;
        /// <summary>
        /// Purple glow strength for the chunk, set during the purple phase and reset to 0 on the
        /// explosion.
        /// </summary>
        private float targetChunkGlowStrength;

        
        [Header("EXPLOSION")]
        public List<ParticleSystem> ExplosionParticles = new List<ParticleSystem>();
        public Light ExplosionLight;
        /// <summary>
        /// Peak intensity; the curve value scales it.
        /// </summary>
        public float ExplosionLightMaxBrightness = 10000;
        /// <summary>
        /// Scaled seconds over which the light curve is sampled from 0 to 1 after an explosion.
        /// </summary>
        public float ExplosionLightAnimationDuration = 0.3f;
        public AnimationCurve ExplostionLightCurve = new AnimationCurve
        {
            keys = new Keyframe[]
            {
              new Keyframe(0, 0),
              new Keyframe(1,1)
            }
        };
        
        
        [HeaderAttribute("LIGHTS")]
        public List<Light> lightsWhenBlueChamberIsReady = new List<Light>();
        public List<Light> lightsWhenRedChamberIsReady = new List<Light>();
        public List<Light> lightsWhenPurpleChamberIsReady = new List<Light>();

        /// <summary>
        /// Loop rate of the background machinery's cycle value at full speed.
        /// </summary>
        public float machineryMaxSpeed = 50;
        /// <summary>
        /// Machinery target speed rises linearly with completed cycles up to this count.
        /// </summary>
        public int machineryReachesMaxSpeedAfterExplosionCount = 20;
        /// <summary>
        /// SmoothDamp time, divided by gameplay speed so the machinery responds faster as the game
        /// speeds up.
        /// </summary>
        public float machinerySpeedSmoothing = 5;
        [HeaderAttribute("BACKGROUND MACHINERY")]
        public SceneCommunicatorRetransmitter wheelCycleValueTransmitter;
        
        private float machineryTargetSpeed;
        private float currentMachinerySpeed;
        private float currentMachineryVelocity;
        private float currentMachineryProgress;

        [HeaderAttribute("CAMERA SHAKE")]
        public CinemachineVirtualCamera GameplayCameraToShake;
        public NoiseSettings CameraShakeNoiseProfile;
        public List<CinemachineVirtualCamera> CopyCameraShakeToTimelineCameras = new List<CinemachineVirtualCamera>();

        /// <summary>
        /// SmoothDamp time for the ambient shake, divided by the gameplay speed.
        /// </summary>
        public float CameraShakeResponseDamping = 0.5f;
        /// <summary>
        /// Gameplay speed at which the shake reaches CameraShakeWhileMachineFast; speed 1 gives the
        /// static shake.
        /// </summary>
        public float MaxCameraShakeHappensWhenGameplayIsAtSpeed = 10;
        
        /// <summary>
        /// Amplitude and frequency gains for a Perlin noise channel.
        /// </summary>
        [Serializable]
        public class CameraShake
        {
            public float Amplitude;
            public float Frequency;

            /// <summary>
            /// Copies both values into a new instance so later smoothing does not change the
            /// source.
            /// </summary>
            public CameraShake(CameraShake copy)
            {
                Amplitude = copy.Amplitude;
                Frequency = copy.Frequency;
            }

            /// <summary>
            /// Blends two shakes; Mathf.Lerp clamps lerp to 0..1.
            /// </summary>
            public CameraShake(CameraShake a, CameraShake b, float lerp)
            {
                Amplitude = Mathf.Lerp(a.Amplitude, b.Amplitude, lerp);
                Frequency = Mathf.Lerp(a.Frequency, b.Frequency, lerp);
            }

            /// <summary>
            /// Moves both values the given fraction toward the target.
            /// </summary>
            public void LerpTowards(CameraShake target, float lerp)
            {
                Amplitude = Mathf.Lerp(Amplitude, target.Amplitude, lerp);
                Frequency = Mathf.Lerp(Frequency, target.Frequency, lerp);
            }

        }

        public CameraShake CameraShakeWhileMachineIsStatic;
        public CameraShake CameraShakeWhileMachineFast;
        /// <summary>
        /// Working copy of the static shake, created in Start and smoothed each frame toward the
        /// speed-based target.
        /// </summary>
        private CameraShake AmbientCameraShake;
        
        /// <summary>
        /// SmoothDamp velocities for the ambient shake; zeroed while the camera manager runs its
        /// own shake.
        /// </summary>
        float CurrentCameraShakeAmplitude_V = 0;
        float CurrentCameraShakeFrequency_V = 0;
        float ambientCameraShakeIntensityLerp = 0;

        [HeaderAttribute("DRIVEN TIMELINE")]
        public BrivatiaSequenceController progressDrivenTimeline;
        /// <summary>
        /// When set, the smoothed time is still computed but not applied.
        /// </summary>
        public bool DebugStopSettingTimelineTime;
        /// <summary>
        /// During the intro the target time ramps from 0 to
        /// timelinePositionWhenItSettlesDuringIntro over this many unscaled seconds; OnValidate
        /// clamps it to the intro length.
        /// </summary>
        public float timelineTakesThisLongToSettleDuringIntro = 10;
        public float timelinePositionWhenItSettlesDuringIntro = 5;
        /// <summary>
        /// Target time when overall progress reaches 1; between the settle position and this, the
        /// target follows progress linearly.
        /// </summary>
        public float timelinePositionWhenGameplayComplete = 10;
        /// <summary>
        /// SmoothDamp time for the timeline position.
        /// </summary>
        public float timelineDamping = 2;
        
        
        private float progressTimelineTargetTime;
        private float currentProgressTimelineTime;
        private float currentProgressTimelineVelocity;
        /// <summary>
        /// While false, the director's time is overwritten each frame.
        /// </summary>
        private bool releasedProgressTimelineToRunToEnd;

        /// <summary>
        /// Fired once per cycle when the liquid is flushed from the blue chamber.
        /// </summary>
        public EventData eventWhenBlueReactorEmptied;
        public EventData eventOnRedBurst;

        [Header("DRONE EVENTS")]
        public EventData eventWhenDronesStart;
        /// <summary>
        /// Normalised spline distance the first drone of a cycle must reach before
        /// eventWhenDronesStart fires.
        /// </summary>
        [Range(0, 1)] public float delayEventWhenDronesStart;
        public EventData eventWhenDronesReachChamber;
        private bool firedEventWhenDronesStart;
        private bool firedEventWhenDronesReachChamber;

        /// <summary>
        /// One cycle count and the events fired on the explosion that brings the completed count to
        /// that number.
        /// </summary>
        [Serializable]
        public class EventsPerCycle
        {
            [NonReorderableAttribute] public EventData[] fireTheseEvents;

            public int afterThisManyCycles = 1; 
        } 

        /// <summary>
        /// An event tied to one reactor's phase progress, with rules for which cycles it may fire
        /// in and a guard so it fires at most once per cycle.
        /// </summary>
        [Serializable]
        public class ReactorEvent
        {
            public enum eFrequencyMode
            {
                EveryCycle,Once,CycleRange 
            }

            [HideInInspector] public string name;
            public EventData eventToFire;
            
            public eFrequencyMode frequencyMode;

            /// <summary>
            /// Used by Once (exact cycle) and CycleRange (first cycle of the range).
            /// </summary>
            [ConditionalHide("frequencyMode",1,2)] public int fireDuringCycle;
            /// <summary>
            /// Last cycle of a CycleRange, inclusive.
            /// </summary>
            [ConditionalHide("frequencyMode",2)] public int continueFiringUntilCycle;

            /// <summary>
            /// Fires when phase progress is strictly greater than this; since progress is clamped
            /// to 1, a value of 1 only fires through the phase-end fallback in UpdateReactorEvents.
            /// </summary>
            [Range(0,1)] public float fireAtThisMomentWithinPhase = 1;
            
            /// <summary>
            /// -1 means never fired; an event is skipped while this is at or above the completed
            /// cycle count, which limits it to one firing per cycle.
            /// </summary>
            [HideInInspector] public int cycleCountWhenLastFired = -1;

            public void Init()
            {
                cycleCountWhenLastFired = -1;
            }

            /// <summary>
            /// Keeps the hidden name in step with the event so list entries are labelled in the
            /// inspector.
            /// </summary>
            public void OnValidate()
            {
                if (eventToFire != null)
                {
                    name = eventToFire.name;
                }
                else
                {
                    name = "Null";
                }
            }

            public void Fire(int currentCycle,GameObject eventSender)
            {
                EventManager.FireEvent(eventSender, eventToFire);
                cycleCountWhenLastFired = currentCycle;
            }

            /// <summary>
            /// EveryCycle always passes; Once needs an exact match; CycleRange needs
            /// fireDuringCycle ≤ cycle ≤ continueFiringUntilCycle. Example: range 3..5 passes
            /// cycles 3, 4 and 5.
            /// </summary>
            public bool IsAllowedToFireDuringCycle(int cycle)
            {
                switch (frequencyMode)
                {
                    case eFrequencyMode.EveryCycle:
                        return true;

                    case eFrequencyMode.Once:
                        return fireDuringCycle == cycle;

                    case eFrequencyMode.CycleRange:
                        if (cycle >= fireDuringCycle)
                        {
                            if (cycle <= continueFiringUntilCycle)
                            {
                                return true;
                            }
                        }

                        return false;
                  
                }

                // Reached only for enum values outside the three cases.
                return true;
                
            }

        }
        
        [HeaderAttribute("REACTOR EVENTS")]
        [InspectorNoteAttribute("(To set up events which fire when John charges, please look in the section named 'FEEDBACK VFX' .)")]
        [NonReorderableAttribute]
        public List<EventsPerCycle> eventsAfterEachCycle = new List<EventsPerCycle>();
        /// <summary>
        /// Keyed by completed-cycle count and looked up right after each explosion.
        /// </summary>
        private Dictionary<int, EventData[]> eventsPerCycleDictionary = new Dictionary<int, EventData[]>();

        [NonReorderableAttribute]
        public List<ReactorEvent> eventsFromBlueReactor = new List<ReactorEvent>();
        
        [NonReorderableAttribute]
        public List<ReactorEvent> eventsFromRedReactor = new List<ReactorEvent>();
        
        [NonReorderableAttribute]
        public List<ReactorEvent> eventsFromPurpleReactor = new List<ReactorEvent>();
        
        
        [Header("COMPLETION")]
        public int completeAfterThisNumberOfCycles = 20;
        public EventData completionEvent;
        /// <summary>
        /// Keeps the completion event to a single firing.
        /// </summary>
        private bool completionEventHasBeenFired;
        
        
        

        #endregion

        #region Private utility methods

        
        
        #endregion
        
        #region Unity methods

        /// <summary>
        /// Registers the singleton before any Start runs.
        /// </summary>
        void Awake()
        {

            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Debug.LogError("Two instances of " + GetType() + " in the scene.");
            }

        }

        /// <summary>
        /// One-time setup: hides the chunk, builds the liquid and drone emitters, turns off every
        /// chamber light, reads the top speed from the curve, builds the per-cycle event table,
        /// resets reactor event counters and copies the static camera shake. Scene objects that
        /// only matter once gameplay runs are prepared later in Init.
        /// </summary>
        void Start()
        {
            SetSedimentChunkVisible(false);

            liquidInPipeEmitter = new ResistanceBaseEmitObjectsOverTime(liquidInPipePrefab,
                Vector2.one, null, maxNumberOfDrones);


            foreach (var chamberLight in lightsWhenBlueChamberIsReady)
            {
                chamberLight.enabled = false;
            }
            foreach (var chamberLight in lightsWhenRedChamberIsReady)
            {
                chamberLight.enabled = false;
            }
            foreach (var chamberLight in lightsWhenPurpleChamberIsReady)
            {
                chamberLight.enabled = false;
            }

            // The rate argument is not what paces drones; UpdateDroneVisuals emits them one by
            // one.
            droneEmitter = new ResistanceBaseEmitObjectsOverTime(dronePrefab, Vector2.one, null, maxNumberOfDrones);

            droneSplineTravellerPrefab = dronePrefab.GetComponent<ResistanceBaseSplineTraveller>();
            
            
            
            // With fewer than two keys, maxGameplaySpeed keeps its serialized value.
            if (gameplaySpeedMultiplierPerExplosion.length > 1)
            {
                var lastKeyFrame = gameplaySpeedMultiplierPerExplosion.keys[gameplaySpeedMultiplierPerExplosion.length-1];
                maxGameplaySpeed = lastKeyFrame.value;
                maxGameplaySpeedIsReachedAfterThisManyCycles = lastKeyFrame.time;
            }

            

            foreach (var cycleToFireEvent in eventsAfterEachCycle)
            {
                if ( ! eventsPerCycleDictionary.ContainsKey(cycleToFireEvent.afterThisManyCycles))
                {
                    eventsPerCycleDictionary.Add(cycleToFireEvent.afterThisManyCycles, cycleToFireEvent.fireTheseEvents);
                }
                else
                {
                    Debug.LogError("The 'Events After Each Cycle' list contains multiple entries with the same cycle number. (" + cycleToFireEvent.afterThisManyCycles + ")");
                }
            }
            
            foreach (var reactorEvent in eventsFromBlueReactor)
            {
                reactorEvent.Init();
            }

            foreach (var reactorEvent in eventsFromRedReactor)
            {
                reactorEvent.Init();
            }

            foreach (var reactorEvent in eventsFromPurpleReactor)
            {
                reactorEvent.Init();
            }
            

            // A copy, so smoothing the ambient shake never changes the inspector's static values.
            AmbientCameraShake = new CameraShake(CameraShakeWhileMachineIsStatic);
        }

        /// <summary>
        /// Runs on the first triggered Update rather than in Start: starts the chunk timeline (its
        /// time is then set by hand each frame), builds the anode cable emitters and sets the
        /// camera noise to the static shake.
        /// </summary>
        private void Init()
        {
            if ( ! initialized)
            {
                ChunkTimelineForTravellingInPipe.Play();

                blueAnodeVFX.Init();
                redAnodeVFX.Init();
                purpleAnodeVFX.Init();
                initialized = true;

                var cameraPerlin = GameplayCameraToShake.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();

                 cameraPerlin.m_AmplitudeGain = CameraShakeWhileMachineIsStatic.Amplitude;
                 cameraPerlin.m_FrequencyGain = CameraShakeWhileMachineIsStatic.Frequency;
            }
        }

        private bool gameplayTriggered;
        private bool allowedToExecute;
        
        /// <summary>
        /// Update does nothing until this is called; stopping only pauses it, and all state is
        /// kept.
        /// </summary>
        public void TriggerStartExecuting()
        {
            gameplayTriggered = true;
        }

        public void TriggerStopExecuting()
        {
            gameplayTriggered = false;
        }


        /// <summary>
        /// Each frame: wait for the trigger, initialise once, check app readiness, then run the
        /// systems in a fixed order. Speed comes first so everything after it reads this frame's
        /// speed; input comes before the state update that consumes it; reactor events come after
        /// the state update so they see this frame's transitions.
        /// </summary>
        void Update()
        {
            if ( ! gameplayTriggered)
                return;
            
            if ( ! initialized)
            {
                Init();
            }

            // While not allowed, nothing advances, including the intro timer.
            if ( ! AppManagerSomerville.IsGameAndMainPlayerReady || AppManagerSomerville.singleton.streamManager.IsBusy())
            {
                allowedToExecute = false;
            }
            else
            {
                allowedToExecute = true;
                // UpdateCameraShake reads cameraManager, and it is only reached after this
                // assignment.
                cameraManager = AppManagerSomerville.singleton.gameStatus.cameraManager;
            }

            // Must be cleared before UpdateGameplayState can set it for this frame.
            gameplayStateChangedOnThisFrame = false;
            
            if (allowedToExecute)
            {
                UpdateGameplaySpeed();
                
                UpdateInputValues();
                UpdateGameplayState();
                UpdateAnodeVFX();

                
                UpdateDroneVisuals();
                UpdateSolidSedimentChunk();
                UpdateExplosionVFX();
                UpdateCameraShake();

                
                UpdateDrivenTimeline();

                UpdateBackgroundMachinery();

                UpdateReactorEvents(eventsFromBlueReactor,eReactorType.Blue);
                UpdateReactorEvents(eventsFromRedReactor,eReactorType.Red);
                UpdateReactorEvents(eventsFromPurpleReactor,eReactorType.Purple);
                
                // Checked each frame; the flag makes it fire once when overall progress reaches 1.
                if (completionEvent != null)
                {
                    if (progressThroughEntireChallenge >= 1 && completionEventHasBeenFired == false)
                    {
                
                        EventManager.FireEvent(gameObject, completionEvent);
                        completionEventHasBeenFired = true;
                    }
                }
            }

        }

        #endregion

        /// <summary>
        /// Builds the three input values in stages: raw held values, purple detection, post-purple
        /// lockout, minimum pull threshold, autoplay override, tap tracking, release timers, then
        /// the hold-over that keeps the current phase's input at 1 briefly after release. When
        /// player input is not allowed, the values are not read again and keep last frame's
        /// contents.
        /// </summary>
        private void UpdateInputValues()
        {

            // Latches autoplay on; nothing in this class turns it back off.
            if (HelperEditorSettings.DebugForceAutoPlayMode)
            {
                AutoPlayEnabled = true;
            }

            if (IsPlayerInputAllowed())
            {
                blueInputValue = GetInput(blueChargeInputType, out bool blueNotUsed);
                redInputValue = GetInput(redChargeInputType, out bool redNotUsed);

                // Both triggers above 0.05 count as purple, using the larger value. Example: blue
                // 0.3 and red 0.9 give purple 0.9, with blue and red zeroed.
                if (blueInputValue > 0.05f && redInputValue > 0.05f)
                {
                    purpleInputValue = Mathf.Max(blueInputValue, redInputValue);
                    blueInputValue = 0;
                    redInputValue = 0;
                    timeSincePurpleInput = 0;
                }
                else
                {
                    purpleInputValue = 0;

                    // Uses the purple timer from the previous frame, since the timers are updated
                    // further down.
                    if (timeSincePurpleInput < preventBlueOrRedInputAfterPurple)
                    {
                        redInputValue = 0;
                        blueInputValue = 0;
                    }
                    else
                    {
                        if (blueInputValue < minTriggerPullToRegisterInput)
                        {
                            blueInputValue = 0;
                        }

                        if (redInputValue < minTriggerPullToRegisterInput)
                        {
                            redInputValue = 0;
                        }
                    }
                }
            }


            // Overrides every value after filtering, so autoplay always charges all three.
            if (AutoPlayEnabled)
            {
                blueInputValue = 1;
                redInputValue = 1;
                purpleInputValue = 1;
            }

            // Only the current phase's own color marks a tap; this runs before the hold-over
            // below, so extended values never count as new taps.
            switch (gameplayState)
            {
                case eGameplayState.AwaitingBlueCharge:
                {
                    if (blueInputValue > 0)
                    {
                        tappedCorrectInputDuringCurrentPhase = true;
                    }
                    break;
                }

                case eGameplayState.AwaitingRedBurst:
                {
                    if (redInputValue > 0)
                    {
                        tappedCorrectInputDuringCurrentPhase = true;
                    }
                    break;
                }

                case eGameplayState.AwaitingPurpleCharge:
                {
                    if (purpleInputValue > 0)
                    {
                        tappedCorrectInputDuringCurrentPhase = true;
                    }
                    break;
                }
                
            }

            // Timers use unscaled Time.deltaTime and reset to 0 on any frame with input.
            timeSinceBlueInput = blueInputValue > 0 ? 0 : timeSinceBlueInput + Time.deltaTime;
            timeSinceRedInput = redInputValue > 0 ? 0 : timeSinceRedInput + Time.deltaTime;
            timeSincePurpleInput = purpleInputValue > 0 ? 0 : timeSincePurpleInput + Time.deltaTime;

            // Only the current phase's color is extended. Example with 0.5: after release its
            // value stays 1 until 0.5 unscaled seconds have passed.
            switch (gameplayState)
            {
                case eGameplayState.AwaitingBlueCharge:
                {
                    if (timeSinceBlueInput < correctInputsAreExtendedForTime)
                    {
                        blueInputValue = 1;
                    }
                    break;
                }

                case eGameplayState.AwaitingRedBurst:
                {
                    if (timeSinceRedInput < correctInputsAreExtendedForTime)
                    {
                        redInputValue = 1;
                    }
                    break;
                }

                case eGameplayState.AwaitingPurpleCharge:
                {
                    if (timeSincePurpleInput < correctInputsAreExtendedForTime)
                    {
                        purpleInputValue = 1;
                    }
                    break;
                }

            }


        }

        /// <summary>
        /// Evaluates the curve at completed cycles plus the current cycle fraction from the
        /// previous frame. Example: 3 cycles done and halfway through the next gives time 3.5.
        /// </summary>
        private void UpdateGameplaySpeed()
        {
            var target = gameplaySpeedMultiplierPerExplosion.Evaluate(numberOfCyclesCompleted + progressThroughCurrentCycle);
            
            if ( ! debugOverrideSpeed)
            {
                ResistanceCannonSpeedManager.SetGameplaySpeed(target);
            }
            else
            {
                ResistanceCannonSpeedManager.SetGameplaySpeed(debugSpeed);
            }

            // One-way latch: reaching the threshold once keeps gameplay automated even if the
            // speed later drops.
            if (target >= fullyAutomateGameplayWhenWeReachSpeed)
            {
                gameplayIsFullyAutomated = true;
            }
        }

        private bool AutoPlayEnabled { get; set; }
        
        private bool IsPlayerInputAllowed()
        {
            return AppManagerSomerville.IsGameAndMainPlayerReady && AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput);
        }

        private float blueInputValue;
        private float redInputValue;
        private float purpleInputValue;

        /// <summary>
        /// Queries the controller twice: the pressed-this-frame query sets the out flag, and the
        /// held query supplies the returned analog value.
        /// </summary>
        private float GetInput(InputControllerSomerville.eControlType input, out bool pressedOnThisFrame)
        {
            var foundInputValue = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out float pressedValue,
                InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);

            var unused = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out float heldValue,
                InputControllerSomerville.eTrigger.OnHeld);

            pressedOnThisFrame = foundInputValue;


            return heldValue;
        }

        

        private float timeSinceIntroStarted;
        private bool initialized;

        /// <summary>
        /// Runs the intro timer, then the phase state machine. Each phase adds progress while its
        /// input is held or auto-progress applies, estimates the unscaled time left, and moves to
        /// the next state at full progress if the player tapped or play is automated; it then
        /// updates the cycle fraction and overall progress.
        /// </summary>
        private void UpdateGameplayState()
        {
            if (gameplayState == eGameplayState.IntroSequence)
            {
                // The intro is timed in unscaled seconds.
                timeSinceIntroStarted += Time.deltaTime;

                if (timeSinceIntroStarted >= introDuration)
                {
                    SetGameplayState( eGameplayState.AwaitingBlueCharge);
                    
                    foreach (var chamberLight in lightsWhenBlueChamberIsReady)
                    {
                        chamberLight.enabled = true;
                    }
                }
            }
            else
            {
                realTimeSinceStartedPhase += Time.deltaTime;
                // True during the opening window of a phase or when last frame's estimate says the
                // phase is nearly over.
                bool shouldAutoProgress = realTimeSinceStartedPhase < autoProgressDurationAtStartOfPhase  || predictedRealTimeLeftInCurrentPhase < (autoCompleteIfThisNearEnd);
                
                switch (gameplayState)
                {
                    case eGameplayState.AwaitingBlueCharge:
                    {
                        // After every drone is melted, the rest of the blue phase fills by itself.
                        if (droneMeltCompleted)
                        {
                            shouldAutoProgress = true;
                        }

                        if (blueInputValue > 0 || shouldAutoProgress)
                        {
                            bluePhaseProgress = Mathf.Clamp01(bluePhaseProgress + ( ResistanceCannonSpeedManager.ScaledDeltaTime()/chargeTimeToCompleteEachPhase));
                        }

                        // Unscaled seconds left at the current speed. Example: progress 0.75, 2 s
                        // charge time, speed 4 gives 0.25 × 0.5 = 0.125 s.
                        predictedRealTimeLeftInCurrentPhase = (1 - bluePhaseProgress) * (chargeTimeToCompleteEachPhase / ResistanceCannonSpeedManager.GetSpeed());

                        if (bluePhaseProgress >= 1)
                        {
                            // Without a tap, progress waits at 1 until the player taps the correct
                            // input.
                            if (tappedCorrectInputDuringCurrentPhase || gameplayIsFullyAutomated)
                            {
                                SetGameplayState(eGameplayState.AwaitingRedBurst);
                                realTimeSinceStartedPhase = 0;
                                tappedCorrectInputDuringCurrentPhase = false;
                                bluePhaseProgress = 0;

                                // If blue ends before every drone melted, the remaining drones are
                                // cleared and the chamber is shown full.
                                if(droneMeltCompleted == false)
                                {
                                    MeltAllRemainingDrones();
                                    amountOfLiquidInBlueChamber = 1;
                                }

                                foreach (var chamberLight in lightsWhenRedChamberIsReady)
                                {
                                    chamberLight.enabled = true;
                                }


                            }
                        }

                        // Blue progress 0.6 gives a cycle fraction of 0.2.
                        progressThroughCurrentCycle = bluePhaseProgress / 3f;
                        
                        break;

                    }

                    case eGameplayState.AwaitingRedBurst:
                {
                    // After the burst, red fills even with no input held.
                    if (redInputValue > 0 || shouldAutoProgress || redBurstHappenedInThisPhase)
                    {
                        redPhaseProgress = Mathf.Clamp01(redPhaseProgress +
                                                         (ResistanceCannonSpeedManager.ScaledDeltaTime() /
                                                          chargeTimeToCompleteEachPhase));
                    }

                    predictedRealTimeLeftInCurrentPhase = (1 - redPhaseProgress) * (chargeTimeToCompleteEachPhase / ResistanceCannonSpeedManager.GetSpeed());


                    if (!redBurstHappenedInThisPhase)
                    {
                        // If progress passes the burst point before a tap, the burst waits and
                        // happens on the first frame the player taps.
                        if (redPhaseProgress >= redBurstTimingWithinPhase)
                        {
                            if (tappedCorrectInputDuringCurrentPhase || gameplayIsFullyAutomated)
                            {
                                redBurstHappenedInThisPhase = true;
                                timeSinceSedimentChunkCreated = 0;

                                SetSedimentChunkVisible(true); 
                                
                                redBurstParticles.Play();
                                if (eventOnRedBurst != null)
                                {
                                    EventManager.FireEvent(gameObject, eventOnRedBurst);
                                }

                                foreach (var chamberLight in lightsWhenRedChamberIsReady)
                                {
                                    chamberLight.enabled = false;
                                }
                            }
                        }
                    }

                    if (redPhaseProgress >= 1)
                    {
                        if (tappedCorrectInputDuringCurrentPhase || gameplayIsFullyAutomated)
                        {
                            SetGameplayState(eGameplayState.AwaitingPurpleCharge);
                            redPhaseProgress = 0;
                            realTimeSinceStartedPhase = 0;
                            tappedCorrectInputDuringCurrentPhase = false;

                            foreach (var chamberLight in lightsWhenPurpleChamberIsReady)
                            {
                                chamberLight.enabled = true;
                            }

                            redBurstHappenedInThisPhase = false;
                        }
                    }

                    // Red progress 0.5 gives (1 + 0.5) / 3 = 0.5 of the cycle.
                    progressThroughCurrentCycle = (1f+redPhaseProgress) / 3f;

                        break;
                }

                    case eGameplayState.AwaitingPurpleCharge:
                    {
                        timeSinceSedimentChunkCreated += ResistanceCannonSpeedManager.ScaledDeltaTime();
                        
                        if (purpleInputValue > 0 || shouldAutoProgress)
                        {
                            purplePhaseProgress = Mathf.Clamp01(purplePhaseProgress + (ResistanceCannonSpeedManager.ScaledDeltaTime() / chargeTimeToCompleteEachPhase));
                        }

                        // Build-up grows from zero to four times scale as purple progress goes
                        // from 0 to 1.
                        if (coreFXBuildUp)
                        {
                            coreFXBuildUp.transform.localScale = Vector3.Lerp(Vector3.zero, new Vector3(4, 4, 4), purplePhaseProgress);
                        }

                        // Glow is rescaled to start from the progress made during the auto-move at
                        // the start of the phase. For example, if 0.2 came from auto-move, a
                        // progress of 0.6 gives (0.6 − 0.2) / 0.8 = 0.5. If the auto-move alone
                        // fills the phase, the glow is full.
                        if (realTimeSinceStartedPhase < autoProgressDurationAtStartOfPhase)
                        {
                            purplePhaseProgressDuringInitialAutoMove = purplePhaseProgress;
                        }
                        else
                        {
                            targetChunkGlowStrength = purplePhaseProgressDuringInitialAutoMove < 1
                                ? (purplePhaseProgress - purplePhaseProgressDuringInitialAutoMove) /
                                  (1 - purplePhaseProgressDuringInitialAutoMove)
                                : 1f;
                        }

                        predictedRealTimeLeftInCurrentPhase =
                            (1 - purplePhaseProgress) * (chargeTimeToCompleteEachPhase / ResistanceCannonSpeedManager.GetSpeed());

                        if (purplePhaseProgress >= 1)
                        {
                            // The explosion resets purple state, plays the explosion, increments
                            // the cycle count and returns to blue, clearing the drone and liquid
                            // flags for the next cycle.
                            if (tappedCorrectInputDuringCurrentPhase || gameplayIsFullyAutomated)
                            {
                                if (coreFXBuildUp)
                                {
                                    coreFXBuildUp.transform.localScale = Vector3.zero;
                                }

                                purplePhaseProgress = 0;
                                purplePhaseProgressDuringInitialAutoMove = 0;
                                targetChunkGlowStrength = 0;

                                foreach (var particleSystem in ExplosionParticles)
                                {
                                    particleSystem.Play();
                                }

                                // Incremented before the per-cycle lookup below, so an entry for
                                // cycle 1 fires on the first explosion.
                                numberOfCyclesCompleted++;
                                // Restarts the explosion light curve.
                                timeSinceChunkExploded = 0;

                                SetSedimentChunkVisible(false);

                                SetGameplayState(eGameplayState.AwaitingBlueCharge);
                                realTimeSinceStartedPhase = 0;
                                tappedCorrectInputDuringCurrentPhase = false;
                                dronesMeltedDuringBluePhase = 0;
                                droneMeltCompleted = false;
                                flushedLiquidOutOfBlueChamber = false;

                                foreach (var chamberLight in lightsWhenPurpleChamberIsReady)
                                {
                                    chamberLight.enabled = false;
                                }

                                foreach (var chamberLight in lightsWhenBlueChamberIsReady)
                                {
                                    chamberLight.enabled = true;
                                }


                                if (eventsPerCycleDictionary.ContainsKey(numberOfCyclesCompleted))
                                {
                                    foreach (EventData singleEvent in eventsPerCycleDictionary[numberOfCyclesCompleted])
                                    {
                                        if (singleEvent != null)
                                        {
                                            EventManager.FireEvent(gameObject, singleEvent);
                                        }
                                    }
                                }


                            }
                        }

                        progressThroughCurrentCycle = (2f+purplePhaseProgress) / 3f;

                        break;
                    }
                }


                // Example: 3 cycles done and two thirds into the next, with 20 required, gives
                // 3.667 / 20 ≈ 0.18.
                progressThroughEntireChallenge = Mathf.Clamp01((numberOfCyclesCompleted + progressThroughCurrentCycle) / (1f * completeAfterThisNumberOfCycles));

            }
        }

        /// <summary>
        /// All state changes go through here so the per-frame change flag is set.
        /// </summary>
        private void SetGameplayState(eGameplayState newState)
        {
            gameplayState = newState;
            gameplayStateChangedOnThisFrame = true;
        }

        /// <summary>
        /// Drones melted into liquid so far in the current blue phase; reset on the explosion.
        /// </summary>
        private int dronesMeltedDuringBluePhase = 0;
        private int numberOfDronesEmittedSinceStartedEmitting;

        private bool droneMeltCompleted;
        
        private eDroneEmitterState droneEmitterState;
        /// <summary>
        /// Scaled time since the last drone was emitted; emission waits until it exceeds the
        /// per-drone interval.
        /// </summary>
        private float scaledTimeSinceDroneEmitted;
        
        /// <summary>
        /// The emitter waits, emits the cycle's drones one by one, then waits again until the red
        /// phase resets it.
        /// </summary>
        enum eDroneEmitterState
        {
            waitingToStartEmitting,emitting,finishedEmitting
        }

        /// <summary>
        /// Its spline position decides when the drone start and arrival events fire.
        /// </summary>
        private ResistanceBaseEmittedObject firstDroneEmittedInThisCycle;

        /// <summary>
        /// Recomputes drone timing from the current speed, runs the emitter state machine, melts
        /// drones in step with blue progress, and flushes liquid to the red chamber once melting is
        /// done or the red phase begins.
        /// </summary>
        private void UpdateDroneVisuals()
        {
            droneEmitter.maxNumberOfObjects = maxNumberOfDrones;

            

            //customize drone timing
            var lerp =
                Mathf.Clamp01((ResistanceCannonSpeedManager.GetSpeed() - 1) / (maxGameplaySpeed - 1));

            var beginEmittingDrones =
                Mathf.Lerp(droneTimingWhileGameIsSlow.beginEmittingAtThisMomentBeforeBluePhase,
                    droneTimingWhenGameIsFast.beginEmittingAtThisMomentBeforeBluePhase, lerp);

            var finishEmittingDrones =
                Mathf.Lerp(droneTimingWhileGameIsSlow.finishEmittingAtThisMomentDuringBluePhase,
                    droneTimingWhenGameIsFast.finishEmittingAtThisMomentDuringBluePhase, lerp);

            // Lead time before blue starts. Example: begin 0.8 and a 2 s phase give (1 − 0.8) × 4
            // = 0.8 s.
            beginEmittingDronesThisEarly = (1 - beginEmittingDrones) * (chargeTimeToCompleteEachPhase*2);
                    
            // Total emission window: the lead time plus the finish fraction of blue. Example: 0.8
            // + 0.5 × 2 = 1.8 s.
            timeRequiredToEmitAllDrones = beginEmittingDronesThisEarly + (finishEmittingDrones * chargeTimeToCompleteEachPhase);
            
            var dronesEmittedByThisPoint = chargeTimeToCompleteEachPhase * (droneMeltCompletesAtThisPointInBluePhase);
            // Time for a drone to travel the spline. Example: 2 × 0.8 × (1 − 0.5) = 0.8 s, which
            // gives a spline speed of 1.25.
            timeRequiredForDronesReachChamber = dronesEmittedByThisPoint * (1f-finishEmittingDrones);

            droneSplineTravellerPrefab.speed = 1f / (timeRequiredForDronesReachChamber);


            switch (droneEmitterState)
            {
                case eDroneEmitterState.waitingToStartEmitting:
                {
                    if (gameplayState == eGameplayState.IntroSequence)
                    {
                        if (timeSinceIntroStarted > dronesStartEmittingAtTimeInIntro)
                        {
                            droneEmitterState = eDroneEmitterState.emitting;
                        }
                    }
                    else
                    {
                        // During blue the time left stays infinite, so the emitter never starts
                        // from waiting in that state.
                        var timeLeftInPhase = float.PositiveInfinity;

                        switch (gameplayState)
                        {
                            case eGameplayState.AwaitingRedBurst:
                            {
                                // In red, the time left counts the rest of red plus the whole
                                // purple phase, since drones are timed against the next blue
                                // phase.
                                timeLeftInPhase = (1f - redPhaseProgress) * chargeTimeToCompleteEachPhase+chargeTimeToCompleteEachPhase;
                                break;
                            }
                            case eGameplayState.AwaitingPurpleCharge:
                            {
                                timeLeftInPhase = (1f - purplePhaseProgress) * chargeTimeToCompleteEachPhase;
                                break;
                            }
                        }

                        if (timeLeftInPhase <= beginEmittingDronesThisEarly)
                        {
                            droneEmitterState = eDroneEmitterState.emitting;
                            numberOfDronesEmittedSinceStartedEmitting = 0;
                        }
                    }
                    break;
                }

                case eDroneEmitterState.emitting:
                {
                    // Example: 1.8 s over 15 drones gives one drone every 0.12 scaled seconds; at
                    // most one is emitted per frame.
                    var timeToEmitEachDrone = (timeRequiredToEmitAllDrones / (maxNumberOfDrones));

                    if (scaledTimeSinceDroneEmitted > timeToEmitEachDrone)
                    {
                        var newDrone = droneEmitter.EmitInstantly();
                        if (numberOfDronesEmittedSinceStartedEmitting == 0)
                        {
                            firstDroneEmittedInThisCycle = newDrone;
                        }

                        numberOfDronesEmittedSinceStartedEmitting++;
                        scaledTimeSinceDroneEmitted = 0;

                        // Both drone events are checked only on frames that emit a drone, using
                        // the first drone's position at that moment.
                        if (eventWhenDronesStart != null)
                        {
                            if ( ! firedEventWhenDronesStart)
                            {
                                if (firstDroneEmittedInThisCycle.GetSplineTraveller()
                                        .GetNormalisedDistanceAlongSpline() >= delayEventWhenDronesStart)
                                {
                                    EventManager.FireEvent(gameObject, eventWhenDronesStart);
                                    firedEventWhenDronesStart = true;
                                }
                            }
                        }
                        
                        if (eventWhenDronesReachChamber != null)
                        {
                            if ( ! firedEventWhenDronesReachChamber)
                            {
                                if (firstDroneEmittedInThisCycle.GetSplineTraveller()
                                        .GetNormalisedDistanceAlongSpline() >= 1)
                                {
                                    EventManager.FireEvent(gameObject, eventWhenDronesReachChamber);
                                    firedEventWhenDronesReachChamber = true;
                                }
                            }
                        }

                        // After the last drone both event flags are cleared for the next cycle.
                        if (numberOfDronesEmittedSinceStartedEmitting >= maxNumberOfDrones)
                        {
                            droneEmitterState = eDroneEmitterState.finishedEmitting;
                            firedEventWhenDronesStart = false;
                            firedEventWhenDronesReachChamber = false;
                        }
                    }
                    
                    // Entering red cancels any emission still running and resets the event flags.
                    if(gameplayState == eGameplayState.AwaitingRedBurst)
                    {
                        droneEmitterState = eDroneEmitterState.waitingToStartEmitting;
                        firedEventWhenDronesStart = false;
                        firedEventWhenDronesReachChamber = false;
                    }
                    break;
                }

                case eDroneEmitterState.finishedEmitting:
                {
                    if(gameplayState == eGameplayState.AwaitingRedBurst)
                    {
                        droneEmitterState = eDroneEmitterState.waitingToStartEmitting;
                    }
                    break;
                }
            }
            
            //while charging blue
            //progress melting drones in step with the charge bar

            bool FlushLiquidIfRequired = false;

            if (gameplayState == eGameplayState.AwaitingBlueCharge)
            {
                if ( ! droneMeltCompleted)
                {
                    var droneMeltProgress =
                        Mathf.Clamp01(bluePhaseProgress / (droneMeltCompletesAtThisPointInBluePhase));

                    // Truncation means a drone melts only once its whole share of progress is
                    // reached.
                    var totalDronesToBeMelted = (int) (maxNumberOfDrones * droneMeltProgress);
                    
                    if (tappedCorrectInputDuringCurrentPhase || gameplayIsFullyAutomated)
                    {
                        var dronesToMelt = (totalDronesToBeMelted) -
                                           (dronesMeltedDuringBluePhase);

                        // Each call melts one drone only if one has reached the chamber; otherwise
                        // the count stays behind and catches up on later frames.
                        for (int i = 1; i <= dronesToMelt; i++)
                        {
                            MeltADroneInTheMeltingChamber();
                            amountOfLiquidInBlueChamber = dronesMeltedDuringBluePhase / (1f * maxNumberOfDrones);
                        }
                       
                    }

                    // Once the count reaches the cap, any stray drones are cleared and the chamber
                    // is shown full.
                    if (dronesMeltedDuringBluePhase >= maxNumberOfDrones)
                    {
                        droneMeltCompleted = true;

                        MeltAllRemainingDrones();
                        amountOfLiquidInBlueChamber = 1;
                    }
                }
                else
                {
                    FlushLiquidIfRequired = true;

                    if (droneEmitter.GetListOfActiveEmittedObjects().Count > 0)
                    {
                        MeltAllRemainingDrones();
                    }
                }

            }
            else if (gameplayState == eGameplayState.AwaitingRedBurst)
            {
                // Drones still in flight when red begins are cleared and melting is marked
                // complete.
                if (droneEmitter.GetListOfActiveEmittedObjects().Count > 0)
                {
                    MeltAllRemainingDrones();
                    droneMeltCompleted = true;
                }

                FlushLiquidIfRequired = true;
                amountOfLiquidInBlueChamber = 0;

            }

            // The flushed flag limits the flush to once per cycle.
            if (FlushLiquidIfRequired && flushedLiquidOutOfBlueChamber == false)
            {
                TriggerLiquidMoveToRedChamber();
            }


            scaledTimeSinceDroneEmitted += ResistanceCannonSpeedManager.ScaledDeltaTime();
        }

        /// <summary>
        /// Turns off the blue lights, sets the liquid's travel speed on the prefab's spline
        /// traveller so it arrives over the remainder of the blue phase, emits it, and empties the
        /// blue chamber. Example: melt point 0.8 and a 2 s phase give 0.4 s of travel, so speed
        /// 2.5.
        /// </summary>
        private void TriggerLiquidMoveToRedChamber()
        {
            foreach (var chamberLight in lightsWhenBlueChamberIsReady)
            {
                chamberLight.enabled = false;
            }

            float liquidInPipeTravelDuration = (1 - droneMeltCompletesAtThisPointInBluePhase) * chargeTimeToCompleteEachPhase;
            liquidInPipePrefab.GetSplineTraveller().speed = 1f / liquidInPipeTravelDuration;



            liquidInPipeEmitter.EmitInstantly();
            amountOfLiquidInBlueChamber = 0;
            flushedLiquidOutOfBlueChamber = true;

            

            if (eventWhenBlueReactorEmptied != null)
            {
                EventManager.FireEvent(gameObject, eventWhenBlueReactorEmptied);
            }
        }

        /// <summary>
        /// Only drones that reached the end of their spline can melt, and the first one in that
        /// list is taken.
        /// </summary>
        private void MeltADroneInTheMeltingChamber()
        {
            var listOfDrones = droneEmitter.GetActiveSplineTravellersWhichReachedEnd();

            if (listOfDrones != null && listOfDrones.Count > 0)
            {
                var firstDrone = listOfDrones[0];

                if (firstDrone != null)
                {
                    firstDrone.ResetAndHide();
                    dronesMeltedDuringBluePhase++;
                }

            }
        }

        /// <summary>
        /// Hides the first active drone, whether or not it has reached the chamber.
        /// </summary>
        private void MeltAnyDrone()
        {
            var listOfDrones = droneEmitter.GetListOfActiveEmittedObjects();
            
            if (listOfDrones != null && listOfDrones.Count > 0)
            {
                var firstDrone = listOfDrones[0];

                firstDrone.GetSplineTraveller().ResetAndHide();
            }
        }

        /// <summary>
        /// Hides the spline traveller of every active drone.
        /// </summary>
        private void MeltAllRemainingDrones()
        {
            var listOfDrones = droneEmitter.GetListOfActiveEmittedObjects();

            for (int i = 0; i < droneEmitter.GetListOfActiveEmittedObjects().Count; i++)
            {
                listOfDrones[i].GetSplineTraveller().ResetAndHide();
            }
         
        }

        /// <summary>
        /// Sets the chunk glow, then moves the chunk along its pipe timeline from the red burst
        /// through the purple phase and shakes it during purple; in all other states the timeline
        /// is rewound to 0.
        /// </summary>
        private void UpdateSolidSedimentChunk()
        {
            ChunkGlow.SetPurpleStrength(targetChunkGlowStrength, false);
            ChunkGlow.SetRedStrength(0, false);

            if (ChunkTimelineForTravellingInPipe == null)
                return;
            
            if ((gameplayState == eGameplayState.AwaitingRedBurst && redBurstHappenedInThisPhase) || gameplayState == eGameplayState.AwaitingPurpleCharge)
            {
                // Scaled time from the burst to the end of red. Example: 2 × (1 − 0.5) = 1 s, so
                // the chunk reaches the purple chamber time as red ends.
                var timeToTravel =
                    chargeTimeToCompleteEachPhase * (1 - redBurstTimingWithinPhase);

                chunkTravelProgress += ResistanceCannonSpeedManager.ScaledDeltaTime() / timeToTravel;

                var targetTime = ChunkTimelineTimeWhenReachingPurpleChamber * chunkTravelProgress;

                ChunkTimelineForTravellingInPipe.time = targetTime;

                if (gameplayState == eGameplayState.AwaitingPurpleCharge)
                {
                    Vector3 position=  new Vector3();
                    Vector3 scale= new Vector3();

                    // Shake grows with the chunk's current purple charge; subtracting 0.5 centres
                    // each noise axis on zero, and slightly different frequencies keep the three
                    // axes apart.
                    var shakeAmount = chunkShakeAmplitude * ChunkGlow.purpleChargeSettings.currentChargeAmount;
                    
                     position.x = ( (shakeAmount * 0.5f) * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * chunkShakeFrequency, 0)-0.5f));
                     position.y =( (shakeAmount * 0.5f) * (Mathf.PerlinNoise(Time.timeSinceLevelLoad* chunkShakeFrequency*1.1f, 0)-0.5f));
                     position.z =( (shakeAmount * 0.5f) * (Mathf.PerlinNoise(Time.timeSinceLevelLoad* chunkShakeFrequency*0.9f, 0)-0.5f));

                    chunkShakeTransform.localPosition = position;
                    chunkShakeTransform.localScale =  Vector3.one+scale;

                }
            }
            else
            {
                chunkTravelProgress = 0;
                ChunkTimelineForTravellingInPipe.time = 0;
            }
            

        }

        /// <summary>
        /// Showing sets full red glow, and hiding resets the glow.
        /// </summary>
        private void SetSedimentChunkVisible(bool visible)
        {
            coreChunk.SetActive(visible);

            if (visible)
            {
                ChunkGlow.SetRedStrength(1, true);
            }
            else
            {
                ChunkGlow.ResetInstantly();
            }
        }

        private void UpdateAnodeVFX()
        {
            blueAnodeVFX.UpdateAnode(this, blueInputValue);
            redAnodeVFX.UpdateAnode(this, redInputValue);
            purpleAnodeVFX.UpdateAnode(this, purpleInputValue);
        }

        /// <summary>
        /// With the large start value, the light shows the curve's value at time 1 until the first
        /// explosion.
        /// </summary>
        private float timeSinceChunkExploded = 9999f;

        /// <summary>
        /// The light follows the curve over ExplosionLightAnimationDuration scaled seconds after
        /// each explosion, then holds the curve's end value.
        /// </summary>
        private void UpdateExplosionVFX()
        {
            timeSinceChunkExploded += ResistanceCannonSpeedManager.ScaledDeltaTime();

            ExplosionLight.intensity = ExplosionLightMaxBrightness *
                                       (ExplostionLightCurve.Evaluate(Mathf.Clamp01(timeSinceChunkExploded /
                                                                                     ExplosionLightAnimationDuration)));
        }

        private void UpdateBackgroundMachinery()
        {
            // Example: 10 of 20 cycles with a top speed of 50 gives a target of 25.
            machineryTargetSpeed = machineryMaxSpeed * Mathf.Clamp01((float) numberOfCyclesCompleted /
                                                                    machineryReachesMaxSpeedAfterExplosionCount);

            currentMachinerySpeed = Mathf.SmoothDamp(currentMachinerySpeed, machineryTargetSpeed, ref currentMachineryVelocity, (machinerySpeedSmoothing/ResistanceCannonSpeedManager.GetSpeed()));

            currentMachineryProgress += currentMachinerySpeed * Time.deltaTime;

            // Subtracts 1 once per frame so the value loops.
            if (currentMachineryProgress > 1)
            {
                currentMachineryProgress--;
            }

            wheelCycleValueTransmitter.OnReceive(currentMachineryProgress);
        }

        /// <summary>
        /// During the intro the target ramps from 0 toward the settle position; afterwards it moves
        /// from the settle position toward the complete position with overall progress, and the
        /// director time is smoothed toward it.
        /// </summary>
        private void UpdateDrivenTimeline()
        {
            
            if (progressDrivenTimeline == null)
                return;


            if (gameplayState == eGameplayState.IntroSequence)
            {
             
                    progressTimelineTargetTime = Mathf.Clamp01(timeSinceIntroStarted / timelineTakesThisLongToSettleDuringIntro) *  timelinePositionWhenItSettlesDuringIntro;

            }
            else
            {
               progressTimelineTargetTime = Mathf.Lerp(timelinePositionWhenItSettlesDuringIntro,
                                    timelinePositionWhenGameplayComplete, progressThroughEntireChallenge);

            }

            currentProgressTimelineTime = Mathf.SmoothDamp(currentProgressTimelineTime, progressTimelineTargetTime,
                ref currentProgressTimelineVelocity, timelineDamping);


            if ( (releasedProgressTimelineToRunToEnd == false))
            {
                if ( ! DebugStopSettingTimelineTime)
                {
                    progressDrivenTimeline.OurPlayableDirector.time = (currentProgressTimelineTime);
                }
            }

       
        }

        /// <summary>
        /// For each event not yet fired this cycle, fires it once its phase progress passes the set
        /// moment. If the phase ended this frame before that moment, it fires on the transition
        /// instead so no allowed event is skipped.
        /// </summary>
        private void UpdateReactorEvents(List<ReactorEvent> eventsFromReactors, eReactorType reactorType)
        {
            // The purple phase ends on the explosion frame, which has already incremented the
            // count, so the fallback uses the previous cycle.
            int previousCycle = numberOfCyclesCompleted - 1;

            foreach (var reactorEvent in eventsFromReactors)
            {
                // Skips events already fired this cycle and events with nothing to fire.
                if (reactorEvent.cycleCountWhenLastFired >= numberOfCyclesCompleted || reactorEvent.eventToFire == null)
                {
                    continue;
                }

                bool firedOnThisFrame = false;
                bool allowedDuringThisCycle = reactorEvent.IsAllowedToFireDuringCycle(numberOfCyclesCompleted);

                if (allowedDuringThisCycle)
                {
                    switch (reactorType)
                    {
                        case eReactorType.Blue:
                        {
                            if (bluePhaseProgress > reactorEvent.fireAtThisMomentWithinPhase)
                            {
                                reactorEvent.Fire(numberOfCyclesCompleted, gameObject);
                                firedOnThisFrame = true;
                            }
                            break;
                        }

                        case eReactorType.Red:
                        {
                            if (redPhaseProgress > reactorEvent.fireAtThisMomentWithinPhase)
                            {
                                reactorEvent.Fire(numberOfCyclesCompleted, gameObject);
                                firedOnThisFrame = true;
                            }
                            break;
                        }

                        case eReactorType.Purple:
                        {
                            if (purplePhaseProgress > reactorEvent.fireAtThisMomentWithinPhase)
                            {
                                reactorEvent.Fire(numberOfCyclesCompleted, gameObject);
                                firedOnThisFrame = true;
                            }
                            break;
                        }
                    }
                }

                // The phase ended on this frame, so fire events whose moment was not reached before it reset
                if (!firedOnThisFrame && gameplayStateChangedOnThisFrame)
                {
                    switch (reactorType)
                    {
                        case eReactorType.Blue:
                        {
                            if (gameplayState == eGameplayState.AwaitingRedBurst && allowedDuringThisCycle)
                            {
                                reactorEvent.Fire(numberOfCyclesCompleted, gameObject);
                            }
                            break;
                        }

                        case eReactorType.Red:
                        {
                            if (gameplayState == eGameplayState.AwaitingPurpleCharge && allowedDuringThisCycle)
                            {
                                reactorEvent.Fire(numberOfCyclesCompleted, gameObject);
                            }
                            break;
                        }

                        case eReactorType.Purple:
                        {
                            // Checks the previous cycle's firing record and permissions, and
                            // stores that cycle number when firing.
                            if (gameplayState == eGameplayState.AwaitingBlueCharge &&
                                reactorEvent.cycleCountWhenLastFired < previousCycle &&
                                reactorEvent.IsAllowedToFireDuringCycle(previousCycle))
                            {
                                reactorEvent.Fire(previousCycle, gameObject);
                            }
                            break;
                        }
                    }
                }
            }
        }
        
        CameraManager cameraManager;

        /// <summary>
        /// While the camera manager has no shake of its own, the ambient shake eases toward a blend
        /// of the static and fast shakes based on gameplay speed; otherwise the velocities are
        /// zeroed. In both cases the gameplay camera's noise settings are copied to the timeline
        /// cameras. Example: speed 5 with the maximum at 10 gives a blend of 4 / 9 ≈ 0.44.
        /// </summary>
        private void UpdateCameraShake()
        {
            var cameraPerlin = GameplayCameraToShake.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();

            if (cameraManager.m_CameraShake == CameraManager.eCameraShake.None)
            {
                ambientCameraShakeIntensityLerp =
                    Mathf.Clamp01((ResistanceCannonSpeedManager.GetSpeed() - 1) /
                                  Mathf.Max((MaxCameraShakeHappensWhenGameplayIsAtSpeed - 1), 0.001f));

                CameraShake target = new CameraShake(CameraShakeWhileMachineIsStatic, CameraShakeWhileMachineFast,
                    ambientCameraShakeIntensityLerp);

                // Higher gameplay speed shortens the smoothing time.
                var damping = CameraShakeResponseDamping / ResistanceCannonSpeedManager.GetSpeed();

                
                
                AmbientCameraShake.Amplitude =  Mathf.SmoothDamp(AmbientCameraShake.Amplitude, target.Amplitude, ref CurrentCameraShakeAmplitude_V,
                    damping);

                AmbientCameraShake.Frequency =  Mathf.SmoothDamp(AmbientCameraShake.Frequency, target.Frequency, ref CurrentCameraShakeFrequency_V,
                    damping);

                CameraShake cameraShake = new CameraShake(AmbientCameraShake);

                cameraPerlin.m_NoiseProfile = CameraShakeNoiseProfile;
                cameraPerlin.m_AmplitudeGain = cameraShake.Amplitude;
                cameraPerlin.m_FrequencyGain = cameraShake.Frequency;
            }
            else
            {
                
                CurrentCameraShakeAmplitude_V = 0;
                CurrentCameraShakeFrequency_V = 0 ;
            }


            foreach (var cameraToCopyNoiseFrom in CopyCameraShakeToTimelineCameras)
            {
                var otherCameraPerlin = cameraToCopyNoiseFrom.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();

                otherCameraPerlin.m_NoiseProfile = cameraPerlin.m_NoiseProfile;
                otherCameraPerlin.m_AmplitudeGain = cameraPerlin.m_AmplitudeGain;
                otherCameraPerlin.m_FrequencyGain = cameraPerlin.m_FrequencyGain;

            }

        }

        public int GetNumberOfCyclesCompleted()
        {
            return numberOfCyclesCompleted;
        }

        public float GetBluePhaseProgress()
        {
            return bluePhaseProgress;
        }

        private float amountOfLiquidInBlueChamber;

        /// <summary>
        /// 0 to 1: rises as drones melt during blue, is set to 1 when melting completes, and drops
        /// to 0 on the flush or in red.
        /// </summary>
        public float GetAmountOfLiquidInBlueChamber()
        {
            return amountOfLiquidInBlueChamber;
        }

        public float GetRedPhaseProgress()
        {
            return redPhaseProgress;
        }

        /// <summary>
        /// True from the start of red until the burst.
        /// </summary>
        public bool IsSedimentInsideRedChamber()
        {
            return gameplayState == eGameplayState.AwaitingRedBurst && redBurstHappenedInThisPhase == false;
        }

        public float GetPurplePhaseProgress()
        {
            return purplePhaseProgress;
        }

        public float GetProgressThroughCurrentCycle()
        {
            return progressThroughCurrentCycle;
        }
        
        /// <summary>
        /// True only once Init has run, the trigger is on and the app is ready this frame.
        /// </summary>
        public bool GetHasGameplayStarted()
        {
            return initialized && gameplayTriggered && allowedToExecute;
        }

        public float GetBlueInputValue()
        {
            return blueInputValue;
        }

        public float GetRedInputValue()
        {
            return redInputValue;
        }

        public float GetPurpleInputValue()
        {
            return purpleInputValue;
        }
        
        public eGameplayState GetGameplayState()
        {
            return gameplayState;
        }

        #region Public Unity methods

        
        /// <summary>
        /// Editor-time upkeep: recomputes the read-only speed fields, clamps intro timings,
        /// refreshes reactor event labels and caps the drone finish timing.
        /// </summary>
        private void OnValidate()
        {
              playerCanProgressByTappingWhenGameplayReachesSpeed = chargeTimeToCompleteEachPhase / Mathf.Max((autoProgressDurationAtStartOfPhase+autoCompleteIfThisNearEnd),0.0001f);

              dronesStartEmittingAtTimeInIntro = Mathf.Clamp(dronesStartEmittingAtTimeInIntro, 0, introDuration);
              timelineTakesThisLongToSettleDuringIntro = Mathf.Clamp(timelineTakesThisLongToSettleDuringIntro, 0, introDuration);

              if (gameplaySpeedMultiplierPerExplosion.length > 1)
              {
                  var lastKeyFrame = gameplaySpeedMultiplierPerExplosion.keys[gameplaySpeedMultiplierPerExplosion.length-1];
                  maxGameplaySpeed = lastKeyFrame.value;
                  maxGameplaySpeedIsReachedAfterThisManyCycles = lastKeyFrame.time;
              }

              foreach (var reactorEvent in eventsFromBlueReactor)
              {
                  reactorEvent.OnValidate();
              }

              foreach (var reactorEvent in eventsFromRedReactor)
              {
                  reactorEvent.OnValidate();
              }
              
              foreach (var reactorEvent in eventsFromPurpleReactor)
              {
                  reactorEvent.OnValidate();
              }



              // Keeps emission ending at least 0.1 of the blue phase before the melt point.
              // Example: melt point 0.8 caps both settings at 0.7.
              droneTimingWhenGameIsFast.finishEmittingAtThisMomentDuringBluePhase =
                  Mathf.Min(droneTimingWhenGameIsFast.finishEmittingAtThisMomentDuringBluePhase,
                      Mathf.Clamp01(droneMeltCompletesAtThisPointInBluePhase - 0.1f));

              droneTimingWhileGameIsSlow.finishEmittingAtThisMomentDuringBluePhase =
                  Mathf.Min(droneTimingWhileGameIsSlow.finishEmittingAtThisMomentDuringBluePhase,
                      Mathf.Clamp01(droneMeltCompletesAtThisPointInBluePhase - 0.1f));

        }

        #endregion

        #region Private Unity methods
        

        #endregion
        
        
        
        #region singleton code

        /// <summary>
        /// Set by Awake on the first instance in the scene.
        /// </summary>
        public static ResistanceBaseCannonGameplay Instance;

        #endregion
    }
}
