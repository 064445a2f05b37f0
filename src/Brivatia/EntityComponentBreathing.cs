/*
 * Drives a character's breathing audio and the matching animator parameter, as a component whose
 * OnUpdate the owner entity calls with the elapsed time. A breath loop in OnUpdate alternates
 * inhale and exhale and posts a sound event for each one. That event's duration callback sets how
 * long the animator takes to sweep the current half of the breath, and the next breath waits until
 * the event has ended and that time has passed. Falling, landing, flagged animation events,
 * swimming underwater and mantling put the cycle into Hold or Interrupted, which pause or replace
 * the loop until a callback or a later update restores inhale or exhale. Alongside, it tracks a
 * tiredness value and sends it, the energy level, emotion, fall height and drowning amount to the
 * audio object as switches and RTPCs. OnOwnerInitialised must run before any update, because it
 * registers the audio object that every switch and event targets and subscribes to the sibling
 * components whose events feed this state.
 */
using System;
using AK.Wwise;
using Brivatia;
using UnityEngine;
using Event = AK.Wwise.Event;

namespace brivatia
{
    public class EntityComponentBreathing : EntityComponent
    {
        /// <summary>
        /// Top of the tiredness scale: the default ceiling in UpdateTiredness, and the value
        /// maxTirednessOverride returns to when no emotion details are set.
        /// </summary>
        private const float kMaxTiredness = 100.0f;

        /// <summary>
        /// OnOwnerInitialised passes this to the listener manager as the listener override for this
        /// entity's audio object.
        /// </summary>
        [Header("Listener")]
        [AudioListenerSelection]
        public AudioListenerAsset listener;

        /// <summary>
        /// When false, OnUpdate stops posting new breaths, but tiredness, energy, animation and the
        /// hold and interrupt handling keep running.
        /// </summary>
        [Header("Event")]
        public bool isCycleActive = true;

        /// <summary>
        /// Posted for every regular inhale and exhale. Its duration callback sets the length of the
        /// half-cycle that the animator parameter sweeps.
        /// </summary>
        public Event breathEvent;
        /// <summary>
        /// OnStartedFalling picks one of these two by whether the cycle was inhaling or exhaling
        /// when the fall began. In any other state it picks neither.
        /// </summary>
        public Event startFallingDuringInhaleEvent;
        public Event startFallingDuringExhaleEvent;
        /// <summary>
        /// Posted by OnLanded through ResetBreathingCycleForLanding, which restarts the cycle from
        /// an exhale.
        /// </summary>
        public Event landingEvent;

        /// <summary>
        /// Hashed in OnValidate and Awake. UpdateAnimation writes a value from 0 to 1 into it:
        /// inhale covers 0 to 0.5, and every other state covers 0.5 to 1.
        /// </summary>
        [Tooltip("The name of the parameter in the character's animator that controls the breath cycle's progress")]

        public string breathProgressAnimParam = "breath_progress";

        /// <summary>
        /// The switch for the current state is set just before each breath or landing event is
        /// posted. Hold and Interrupted have no switch, so the last one set stays in place.
        /// </summary>
        [Header("Breathing Cycle")]
        public Switch inhaleSwitch;
        public Switch exhaleSwitch;
        /// <summary>
        /// Starts at Exhale, so the first CycleBreathingState in OnUpdate turns it into Inhale and
        /// the first breath posted is an inhale.
        /// </summary>
        public BreathingCycle breathingCycleState { get; private set; } = BreathingCycle.Exhale;
        /// <summary>
        /// If this bank is not valid, the breath bank counts as loaded at once. Otherwise breathing
        /// and animation wait for the load events.
        /// </summary>
        [Tooltip("The sound bank for the breathing sounds. If specified, breathing will not start until this sound bank has loaded, preventing any animation glitches")]
        public Bank waitForSoundBank;

        [Header("Breath Variants")]
        public BreathVariantData normalBreath;
        public BreathVariantData gulpBreath;
        /// <summary>
        /// Sum of both variant weights, filled in by OnValidate and serialized so it is available
        /// at runtime. While it is zero, UpdateBreathVariant picks no variant.
        /// </summary>
        [HideInInspector, SerializeField] private float totalBreathVariantWeight = 0.0f;

        [Header("Rhythmic Breathing")]

        [Tooltip("When this is set to true, breaths will try to match the rhythm of footsteps when the character is walking.")]
        public bool matchBreathingToFootsteps = true;
        /// <summary>
        /// Multiplies the measured footstep spacing only while running; walking uses a multiplier
        /// of 1. Example: steps 0.4 s apart with an interval of 3 make a breath last at least 1.2
        /// s.
        /// </summary>
        [Tooltip("When the character is running, this many footsteps will be taken between breaths")]
        [ConditionalHide("matchBreathingToFootsteps", HideInInspector = false)]
        public int breathFootstepInterval = 3;

        [Header("Emotions")]
        [Tooltip("This breath emotion is used in any case where there is not an overriding emotion")]
        public Switch defaultBreathEmotion;

        /// <summary>
        /// Set only once, in OnOwnerInitialised.
        /// </summary>
        [Header("Actions")]
        public Switch inMotionSwitch;

        /// <summary>
        /// UpdatePotentialFallHeight sets this whenever a drop is reported close ahead and its
        /// depth differs from the last value sent, not at the moment a fall starts.
        /// </summary>
        [Header("Falling")]
        [Tooltip("When the character starts falling, this RTPC is set with the height the character is falling from")]
        public RTPC fallHeightRTPC;
        /// <summary>
        /// True from OnStartedFalling until OnLanded. While true, UpdateTiredness can switch to the
        /// falling rate.
        /// </summary>
        public bool isInFallingState { get; private set; }

        [Header("Stamina")]
        [Tooltip("How tired the character is, expressed by a number from 0 to 100 with 0 being totally fresh and 100 being super tired out.")]
        public RTPC tirednessRTPC;
        /// <summary>
        /// UpdateTiredness keeps this between max(0, minTirednessOverride) and the smaller of the
        /// state cap and maxTirednessOverride.
        /// </summary>
        public float currentTiredness { get; private set; }
        /// <summary>
        /// These rates are per second and are multiplied by elapsed. The idle rate is the default
        /// whenever no other case applies, including when there is no state-driven character.
        /// </summary>
        [Header("Stamina - Tiredness Gain Rates and Thresholds")]
        [Range(-10.0f, 10.0f)]
        [Tooltip("Tiredness change from idling - how much tiredness is added or taken away when the character is standing still")]
        public float tirednessChangeFromIdling = -5.0f;
        [Range(-10.0f, 10.0f)]
        [Tooltip("Tiredness change from walking - how much tiredness is added or taken away when the character is walking")]
        public float tirednessChangeFromWalking = 2.0f;
        /// <summary>
        /// Walking uses its rate and this cap only while tiredness is at or below the cap. Above it
        /// the idle rate applies, so after a run the value falls by 5/s by default until it reaches
        /// the cap, and walking then holds it there.
        /// </summary>
        [Range(0.0f, 100.0f)]
        [Tooltip("The maximum value that tiredness can go up to when walking. This will prevent tiredness going above this amount when walking, but will not make it snap back down after running.")]
        public float maxTirednessWhenWalking = 15.0f;
        [Range(-10.0f, 10.0f)]
        [Tooltip("Tiredness change from running - how much tiredness is added or taken away when the character is running")]
        public float tirednessChangeFromRunning = 5.0f;
        /// <summary>
        /// Replaces every other rate once the character has been falling longer than
        /// fallTimeAllowedWithNoTirednessChange.
        /// </summary>
        [Range(-10.0f, 200.0f)]
        [Tooltip("How much tiredness changes per second when falling. Starts being applied after Fall Time Allowed With No Tiredness Change has elapsed")]
        public float tirednessChangeFromFalling = 50.0f;
        /// <summary>
        /// Compared against the state-driven character's timeFalling, and only while
        /// isInFallingState is true.
        /// </summary>
        [Tooltip("The amount of time the character has to be falling for before Tiredness Change From Falling will start to take effect")]
        [Min(0.0f)]
        public float fallTimeAllowedWithNoTirednessChange = 1.0f;
        /// <summary>
        /// Selected by wasSwimmingUnderwater. UpdateTiredness runs before
        /// UpdateHoldBreathUnderwater, so it sees the flag from the previous update.
        /// </summary>
        [Range(-10.0f, 20.0f)]
        [Tooltip("How much tiredness changes per second when underwater")]
        public float tirednessChangeFromBeingUnderwater = 10.0f;
        /// <summary>
        /// Applies only during DragPushHeavy, while moving forward and while tiredness is below
        /// maxTirednessWhenPushingDraggable.
        /// </summary>
        [Range(-10.0f, 20.0f)]
        [Tooltip("How much tiredness changes per second when pushing a draggable")]
        public float tirednessChangeFromPushingDraggable = 10.0f;
        [Range(0.0f, 100.0f)]
        [Tooltip("The maximum value that tiredness can go up to when pushing a draggable. This will prevent tiredness going above this amount when pushing a draggable, but will not make it snap back down after running.")]
        public float maxTirednessWhenPushingDraggable = 80.0f;
        [Tooltip("The switch for when the character is in a low energy state, eg walking or resting")]
        public Switch lowEnergySwitch;
        [Tooltip("The switch for when the character is in a high energy state, eg running or sprinting")]
        public Switch highEnergySwitch;
        /// <summary>
        /// Read only when no emotion details are active; an emotion's own walkingIsHighEnergy takes
        /// its place.
        /// </summary>
        [Tooltip("Should walking be considered high energy? For characters that might get puffed a lil easier, or don't run")]
        public bool walkingIsHighEnergy;

        /// <summary>
        /// The feedback event starts when the character goes under and is stopped on surfacing. The
        /// death event fires once when the drown amount reaches 1. The emerge event interrupts the
        /// breath cycle.
        /// </summary>
        [Header("Underwater")]
        public Event startingToDrownFeedbackEvent;
        public Event deathFromDrowningEvent;
        public Event emergeFromUnderwaterEvent;
        public RTPC drowningAmountRTPC;

        /// <summary>
        /// Null when the owner has no master player controller. Tiredness rates, footstep matching,
        /// animation and mantling all skip their state-driven parts in that case.
        /// </summary>
        private StateDrivenCharacterBase stateDrivenCharacter;
        /// <summary>
        /// Used for the energy switch when the state-driven branch of UpdateEnergyState does not
        /// run.
        /// </summary>
        private EntityComponentSimpleMover simpleMover;
        private EntityComponentFeatureDetector featureDetector;
        private EntityComponentFluidSwimmer fluidSwimmer;
        private AudioObject audioObject;

        /// <summary>
        /// Requests both duration and end-of-event callbacks. The duration gives the breath length,
        /// and the end of the event clears activeEventId so the loop can continue.
        /// </summary>
        private CallbackFlags callbackFlags = new CallbackFlags() { value = (uint)AkCallbackType.AK_EndOfEvent | (uint)AkCallbackType.AK_Duration };
        /// <summary>
        /// Playing ID of the last breath, landing or interrupt event posted. OnUpdate posts a new
        /// breath only when this is zero.
        /// </summary>
        private uint activeEventId = 0u;
        private int breathProgressAnimParamHash = -1;
        /// <summary>
        /// Seconds since the last breath, landing or interrupt event was posted; each post resets
        /// it.
        /// </summary>
        private float currentBreathTimer = 0.0f;
        /// <summary>
        /// Starts small but not zero, so the first breath begins almost at once and UpdateAnimation
        /// never divides by zero before a duration callback arrives.
        /// </summary>
        private float currentBreathDurationSeconds = 0.01f;
        /// <summary>
        /// Time between the last two footsteps while walking or running. It is reset to zero
        /// whenever the character idles.
        /// </summary>
        private float footstepInterval = 0.0f;
        private float footstepIntervalSmoothed = 0.0f;
        private float timeSinceLastFootstep = 0.0f;
        /// <summary>
        /// Last depth sent to fallHeightRTPC, so the RTPC is sent only when the depth changes.
        /// </summary>
        private float potentialFallHeight = 0.0f;
        private bool wasSwimmingUnderwater = false;
        /// <summary>
        /// Drown amount from the previous update. It is used to detect change, and to post the
        /// death event only when the amount crosses up to 1.
        /// </summary>
        private float previousDrownAmount = 0.0f;
        /// <summary>
        /// Starts at eNone, which no real speed mode is expected to match, so the first update
        /// sends an energy switch.
        /// </summary>
        private StateDrivenCharacterBase.eSpeedIntend stateDrivenCharacterPreviousSpeedMode = StateDrivenCharacterBase.eSpeedIntend.eNone;
        private EntityComponentSimpleMover.eHighLevelState simpleMoverPrevHighLevelState = EntityComponentSimpleMover.eHighLevelState.None;
        private bool wasPerformingAction = false;
        /// <summary>
        /// Emotion-driven bounds on tiredness. UpdateTiredness raises the minimum to at least 0 and
        /// lowers the state cap to at most the maximum.
        /// </summary>
        private float minTirednessOverride = 0.0f;
        private float maxTirednessOverride = kMaxTiredness;
        private bool shouldWalkingUseHighEnergyState = false;
        /// <summary>
        /// Set on every emotion change and cleared at the end of UpdateEnergyState, so the energy
        /// switch is sent again with the new walking rule even if movement did not change.
        /// </summary>
        private bool shouldResetEnergyStateSwitch = false;
        /// <summary>
        /// Gates both the breath loop and the animator parameter, so neither runs before the bank
        /// is ready.
        /// </summary>
        private bool hasBreathSoundBankLoaded;

        [Serializable]
        public class BreathVariantData
        {
            public Switch variantSwitch;
            [Range(0.0f, 100.0f)]
            public float weight = 50.0f;
        };

        /// <summary>
        /// Hold blocks OnUpdate from posting breaths. Interrupted marks an interrupt event as
        /// playing. CycleBreathingState leaves both of these states unchanged.
        /// </summary>
        public enum BreathingCycle
        {
            Inhale = 0,
            Exhale,
            Hold,
            Interrupted
        }

        // ------------------------------------------------
        // Unity Lifecycle

        private void OnValidate()
        {
            breathProgressAnimParamHash = Animator.StringToHash(breathProgressAnimParam);

            // Example: normal weight 50 and gulp weight 25 give a total of 75. A null entry adds
            // nothing.
            totalBreathVariantWeight = 0.0f;
            totalBreathVariantWeight += (normalBreath != null ? normalBreath.weight : 0.0f);
            totalBreathVariantWeight += (gulpBreath   != null ? gulpBreath.weight   : 0.0f);
        }

        private void Awake()
        {
            // The hash field is not serialized, so it has to be computed again at runtime; the
            // OnValidate result only lasts in the editor session.
            breathProgressAnimParamHash = Animator.StringToHash(breathProgressAnimParam);
        }

        // ------------------------------------------------
        // Interface

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            // Must come first, because every switch, RTPC and event below targets this audio
            // object.
            audioObject = AudioObjectManager.Register(_owner.gameObject);
            Brivatia.AudioListenerManager.OverrideListenerForObject(listener, audioObject.handleId);

            inMotionSwitch.SetValue(audioObject.gameObject);
            // Null-conditional: stateDrivenCharacter stays null when there is no master player
            // controller.
            stateDrivenCharacter = _owner.GetEntityComponent<EntityComponentMasterPlayerController>()?.stateDrivenCharacter;
            EntityComponentFootstepDetector footstepDetector = _owner.GetEntityComponent<EntityComponentFootstepDetector>();
            // FootstepDetected measures step spacing, which lets breath length follow walking and
            // running rhythm.
            footstepDetector.footstepDetectedEvent += FootstepDetected;
            simpleMover = _owner.GetEntityComponent<EntityComponentSimpleMover>();
            EntityComponentBipedAudio bipedAudio = _owner.GetEntityComponent<EntityComponentBipedAudio>();
            // Falling and landing handling is optional; without biped audio, Hold from falling
            // never happens.
            if (bipedAudio)
            {
                bipedAudio.startedFallingEvent += OnStartedFalling;
                bipedAudio.landedEvent += OnLanded;
            }
            featureDetector = _owner.GetEntityComponent<EntityComponentFeatureDetector>();
            fluidSwimmer = _owner.GetEntityComponent<EntityComponentFluidSwimmer>();

            if (_owner is EntityAnimated)
            {
                Animator characterAnimator = (_owner as EntityAnimated).SpawnedAnimatorInstance;
                if (characterAnimator)
                {
                    // Lets the animator's audio animation event listener target this GameObject,
                    // which is the path by which animation events can reach this component.
                    AudioAnimationEventListener.GetOrAddListener(characterAnimator).AddMessageTarget(gameObject);
                }
            }

            EntityComponentAudioEmotion audioEmotion = _owner.GetEntityComponent<EntityComponentAudioEmotion>();
            if (audioEmotion)
            {
                audioEmotion.emotionChanged += OnEmotionChanged;
            }
            // Applies the defaults straight away: the default emotion switch, a 0 to 100 tiredness
            // range, the walking energy rule from the inspector field, and a pending energy switch
            // reset.
            OnEmotionChanged(null);

            // With a valid bank that is not loaded yet, it subscribes to load and unload events
            // and waits. In every other case the flag is already final.
            if (waitForSoundBank.IsValid())
            {
                hasBreathSoundBankLoaded = AudioDataManager.IsBankLoaded(waitForSoundBank);
                if (!hasBreathSoundBankLoaded)
                {
                    AudioDataManager.soundBankAssetLoaded += OnSoundBankAssetLoaded;
                    AudioDataManager.soundBankAssetUnloaded += OnSoundBankAssetUnloaded;
                    return;
                }
            }
            else
            {
                hasBreathSoundBankLoaded = true;
            }
        }

        public override void OnOwnerDestroyed()
        {
            // Removing a handler that was never added has no effect on a C# event, so this is fine
            // even when the bank was loaded at init.
            AudioDataManager.soundBankAssetLoaded -= OnSoundBankAssetLoaded;
            AudioDataManager.soundBankAssetUnloaded -= OnSoundBankAssetUnloaded;

            EntityComponentAudioEmotion audioEmotion = owner.GetEntityComponent<EntityComponentAudioEmotion>();
            if (audioEmotion)
            {
                audioEmotion.emotionChanged -= OnEmotionChanged;
            }

            EntityComponentBipedAudio bipedAudio = owner.GetEntityComponent<EntityComponentBipedAudio>();
            if (bipedAudio)
            {
                bipedAudio.startedFallingEvent -= OnStartedFalling;
                bipedAudio.landedEvent -= OnLanded;
            }

            owner.GetEntityComponent<EntityComponentFootstepDetector>().footstepDetectedEvent -= FootstepDetected;

            AudioObjectManager.Unregister(audioObject.gameObject);
            audioObject = null;

            base.OnOwnerDestroyed();
        }

        private void OnSoundBankAssetLoaded(SoundBankAsset soundBankAsset)
        {
            // Only an asset that contains the awaited bank sets the flag.
            if (waitForSoundBank.IsValid() && soundBankAsset.ContainsBank(waitForSoundBank))
            {
                hasBreathSoundBankLoaded = true;
            }
        }

        private void OnSoundBankAssetUnloaded(SoundBankAsset soundBankAsset)
        {
            if (waitForSoundBank.IsValid() && soundBankAsset.ContainsBank(waitForSoundBank))
            {
                // Queries again instead of clearing the flag, so the flag stays true if
                // IsBankLoaded still reports the bank after this asset is unloaded.
                hasBreathSoundBankLoaded = AudioDataManager.IsBankLoaded(waitForSoundBank);
            }
        }

        // ------------------------------------------------
        // Emotion

        private void OnEmotionChanged(EntityComponentAudioEmotion.AudioEmotionDetails audioEmotionDetails)
        {
            // A null argument resets all three settings to their defaults.
            SetBreathEmotionSwitch(audioEmotionDetails);
            SetTirednessOverrides(audioEmotionDetails);
            SetHighEnergyOverride(audioEmotionDetails);
        }

        private void SetBreathEmotionSwitch(EntityComponentAudioEmotion.AudioEmotionDetails audioEmotionDetails)
        {
            // The emotion's switch wins when it is valid; otherwise the default is used. If
            // neither is valid, the switch set earlier stays.
            if (audioEmotionDetails != null && audioEmotionDetails.breathingEmotionSwitch != null && audioEmotionDetails.breathingEmotionSwitch.IsValid())
            {
                audioEmotionDetails.breathingEmotionSwitch.SetValue(audioObject.gameObject);
            }
            else if (defaultBreathEmotion != null && defaultBreathEmotion.IsValid())
            {
                defaultBreathEmotion.SetValue(audioObject.gameObject);
            }
        }

        private void SetTirednessOverrides(EntityComponentAudioEmotion.AudioEmotionDetails audioEmotionDetails)
        {
            if (audioEmotionDetails != null)
            {
                minTirednessOverride = audioEmotionDetails.minTirednessOverride;
                maxTirednessOverride = audioEmotionDetails.maxTirednessOverride;
            }
            else
            {
                minTirednessOverride = 0.0f;
                maxTirednessOverride = kMaxTiredness;
            }
        }

        private void SetHighEnergyOverride(EntityComponentAudioEmotion.AudioEmotionDetails audioEmotionDetails)
        {
            if (audioEmotionDetails != null)
            {
                shouldWalkingUseHighEnergyState = audioEmotionDetails.walkingIsHighEnergy;
            }
            else
            {
                shouldWalkingUseHighEnergyState = walkingIsHighEnergy;
            }

            // Consumed by the next UpdateEnergyState, so the new walking rule reaches the audio
            // object at once.
            shouldResetEnergyStateSwitch = true;
        }

        // ------------------------------------------------
        // Breathing

        private Switch GetCurrentBreathingCycleStateSwitch()
        {
            // Hold and Interrupted return null, so UpdateCycleStateSwitch leaves the last inhale
            // or exhale switch in place.
            switch (breathingCycleState)
            {
                case BreathingCycle.Inhale: return inhaleSwitch;
                case BreathingCycle.Exhale: return exhaleSwitch;

                default: return null;
            }
        }

        private void CycleBreathingState()
        {
            switch (breathingCycleState)
            {
                case BreathingCycle.Inhale: breathingCycleState = BreathingCycle.Exhale; break;
                case BreathingCycle.Exhale: breathingCycleState = BreathingCycle.Inhale; break;

                default: break;
            }
        }

        private void UpdateBreathVariant()
        {
            // A variant is picked only on inhales; exhales keep the one chosen for their inhale.
            // Example with total 75: rand 30 is below 50, so normal; rand 60 gives gulp; rand
            // exactly 75 also gives gulp through the <= bound.
            if (breathingCycleState == BreathingCycle.Inhale && totalBreathVariantWeight > 0.0f)
            {
                float rand = UnityEngine.Random.Range(0.0f, totalBreathVariantWeight);
                if (rand >= 0.0f && rand < normalBreath.weight)
                {
                    normalBreath.variantSwitch.SetValue(audioObject.gameObject);
                }
                else if (rand >= normalBreath.weight && rand <= totalBreathVariantWeight)
                {
                    gulpBreath.variantSwitch.SetValue(audioObject.gameObject);
                }
            }
        }

        private void UpdateCycleStateSwitch()
        {
            Switch cycleStateSwitch = GetCurrentBreathingCycleStateSwitch();
            if (cycleStateSwitch != null)
            {
                cycleStateSwitch.SetValue(audioObject.gameObject);
            }
        }

        private void PostNextBreathEvent()
        {
            // The switch must be set before posting so the event plays the matching inhale or
            // exhale.
            UpdateCycleStateSwitch();

            activeEventId = AudioEventInterface.PostEventWithCallback(breathEvent, callbackFlags, BreathCycleEventCallback, audioObject);
            currentBreathTimer = 0.0f;
        }

        /// <summary>
        /// Sets the state directly instead of toggling it. The landing callback only clears
        /// activeEventId, so after the landing sound the next OnUpdate toggles Exhale to Inhale and
        /// breathing resumes with an inhale.
        /// </summary>
        private void ResetBreathingCycleForLanding(BreathingCycle cycleState)
        {
            breathingCycleState = cycleState;
            UpdateCycleStateSwitch();

            activeEventId = AudioEventInterface.PostEventWithCallback(landingEvent, callbackFlags, LandingBreathEventCallback, audioObject);
            currentBreathTimer = 0.0f;
        }

        private void InterruptBreathingCycle(Event interruptEvent, BreathingCycle nextCycleState)
        {
            breathingCycleState = BreathingCycle.Interrupted;
            // The next state travels as the callback cookie. InterruptBreathEventCallback sets it
            // and then toggles it, so passing Inhale leaves Exhale after the interrupt, and the
            // following OnUpdate then posts an inhale.
            activeEventId = AudioEventInterface.PostEventWithCallback(interruptEvent, callbackFlags, InterruptBreathEventCallback, nextCycleState, audioObject);

            currentBreathTimer = 0.0f;
        }

        /// <summary>
        /// Handles callbacks for regular breath events. Duration sets the half-cycle length, and
        /// end of event unblocks the loop.
        /// </summary>
        private void BreathCycleEventCallback(object in_cookie, AkCallbackType in_type, AkCallbackInfo in_info)
        {
            switch (in_type)
            {
                case AkCallbackType.AK_Duration:
                    AkDurationCallbackInfo akDurationCallbackInfo = (AkDurationCallbackInfo)in_info;
                    // Ignores durations from events that a later post has already replaced.
                    if (akDurationCallbackInfo.playingID == activeEventId)
                    {
                        // Example: an fDuration of 1500 gives 1.5 s.
                        currentBreathDurationSeconds = akDurationCallbackInfo.fDuration / 1000.0f; // fDuration is in milliseconds

                        if (stateDrivenCharacter)
                        {
                            StateDrivenCharacterBase.eSpeedIntend speedIntent = stateDrivenCharacter.speedMode;

                            // Moving with matching enabled stretches the breath to at least one
                            // footstep interval, or breathFootstepInterval intervals when running.
                            // Example: sound 1.0 s, steps 0.45 s apart, running with interval 3,
                            // so the breath lasts max(1.0, 1.35) = 1.35 s.
                            if (speedIntent != StateDrivenCharacterBase.eSpeedIntend.eIdle && matchBreathingToFootsteps)
                            {
                                float multiplier = speedIntent == StateDrivenCharacterBase.eSpeedIntend.eRun ? breathFootstepInterval : 1.0f;
                                currentBreathDurationSeconds = Mathf.Max(currentBreathDurationSeconds, footstepInterval * multiplier);
                            }
                        }
                    }
                    break;

                case AkCallbackType.AK_EndOfEvent:
                    // An end from a breath that a later post has replaced, or one arriving while
                    // an interrupt is in progress, must not clear the ID and unblock the loop.
                    if (breathingCycleState != BreathingCycle.Interrupted && ((AkEventCallbackInfo)in_info).playingID == activeEventId)
                    {
                        activeEventId = 0u;
                    }
                    break;

                default:
                    break;
            }
        }
        
        private void LandingBreathEventCallback(object in_cookie, AkCallbackType in_type, AkCallbackInfo in_info)
        {
            switch (in_type)
            {
                case AkCallbackType.AK_EndOfEvent:
                    // Clears without checking the playing ID, so the end of the landing sound
                    // always unblocks the loop.
                    activeEventId = 0u;
                    break;

                default:
                    break;
            }
        }

        private void InterruptBreathEventCallback(object in_cookie, AkCallbackType in_type, AkCallbackInfo in_info)
        {
            switch (in_type)
            {
                case AkCallbackType.AK_EndOfEvent:
                    activeEventId = 0u;
                    // The cookie is the BreathingCycle boxed by InterruptBreathingCycle. The
                    // toggle that follows turns Inhale into Exhale and Exhale into Inhale.
                    breathingCycleState = (BreathingCycle)in_cookie;
                    CycleBreathingState();
                    break;

                default:
                    break;
            }
        }

        // ------------------------------------------------
        // Footsteps

        private void FootstepDetected(int footIndex, EntityComponentFootstepDetector.FootInfo footInfo)
        {
            if (stateDrivenCharacter)
            {
                // Only walking and running footsteps are counted. Idle updates keep resetting the
                // timer, so the first step after idling measures the time since the character
                // stopped idling.
                if (stateDrivenCharacter.speedMode == StateDrivenCharacterBase.eSpeedIntend.eRun ||
                    stateDrivenCharacter.speedMode == StateDrivenCharacterBase.eSpeedIntend.eWalk)
                {
                    footstepInterval = timeSinceLastFootstep;
                    timeSinceLastFootstep = 0.0f;
                }
            }
        }

        // ------------------------------------------------
        // Falling

        private void OnStartedFalling()
        {
            Event fallingEvent = null;

            // Only Inhale and Exhale have a falling event. A fall that starts during Hold or
            // Interrupted plays none.
            switch (breathingCycleState)
            {
                case BreathingCycle.Inhale:
                    fallingEvent = startFallingDuringInhaleEvent;
                    break;
                case BreathingCycle.Exhale:
                    fallingEvent = startFallingDuringExhaleEvent;
                    break;

                default: break;
            }

            // Hold keeps OnUpdate from posting breaths until OnLanded restarts the cycle.
            breathingCycleState = BreathingCycle.Hold;
            isInFallingState = true;

            if (fallingEvent != null)
            {
                AudioEventInterface.PostEvent(fallingEvent, audioObject);
            }
        }

        private void OnLanded(float timeInAir)
        {
            isInFallingState = false;
            // Clears the falling flag and posts the landing breath, so OnUpdate resumes with an
            // inhale once that sound ends.
            ResetBreathingCycleForLanding(BreathingCycle.Exhale);
        }

        private void AudioAnimationEvent(AudioAnimationEventData audioAnimationEventData)
        {
            // Only events flagged to interrupt change the cycle. Their own audio event is played
            // as the interrupt, and the cycle resumes with an inhale.
            if (audioAnimationEventData.interruptsBreathSequencer)
            {
                InterruptBreathingCycle(audioAnimationEventData.audioEvent, BreathingCycle.Inhale);
            }
        }

        // ------------------------------------------------
        // Stamina

        private void UpdateTiredness(float elapsed)
        {
            // Priority from top to bottom: falling past the grace time, then underwater, then the
            // current high-level action. Any case not matched keeps the idle rate and the full
            // cap.
            float tirednessGainedPerSecond = tirednessChangeFromIdling;
            float maxAllowedTiredness = kMaxTiredness;

            if (stateDrivenCharacter)
            {
                if (isInFallingState && stateDrivenCharacter.timeFalling > fallTimeAllowedWithNoTirednessChange)
                {
                    tirednessGainedPerSecond = tirednessChangeFromFalling;
                }
                else if (wasSwimmingUnderwater)
                {
                    tirednessGainedPerSecond = tirednessChangeFromBeingUnderwater;
                }
                else
                {
                    switch (stateDrivenCharacter.CurrentHighLevelAction)
                    {
                        case StateDrivenCharacterBase.eHighLevelAction.OnFoot:
                            switch (stateDrivenCharacter.speedMode)
                            {
                                case StateDrivenCharacterBase.eSpeedIntend.eWalk:
                                    // When tiredness is above the walking cap, this case is
                                    // skipped and the idle rate and the full cap apply, so the
                                    // value falls toward the walking cap.
                                    if (currentTiredness <= maxTirednessWhenWalking)
                                    {
                                        maxAllowedTiredness = maxTirednessWhenWalking;
                                        tirednessGainedPerSecond = tirednessChangeFromWalking;
                                    }
                                    break;
                                case StateDrivenCharacterBase.eSpeedIntend.eRun:
                                    tirednessGainedPerSecond = tirednessChangeFromRunning;
                                    break;

                                default:
                                    break;
                            }
                            break;

                        case StateDrivenCharacterBase.eHighLevelAction.DragPushHeavy:
                            // Standing still while attached to a draggable, or being at or above
                            // its cap, falls back to the idle rate.
                            if (stateDrivenCharacter.currentForwardSpeed > 0.0f && currentTiredness < maxTirednessWhenPushingDraggable)
                            {
                                tirednessGainedPerSecond = tirednessChangeFromPushingDraggable;
                                maxAllowedTiredness = maxTirednessWhenPushingDraggable;
                            }
                            break;
                    }
                }
            }

            float oldTiredness = currentTiredness;
            // Example: an emotion with min 20 and max 60 while running gives a clamp range of 20
            // to 60. With no emotion the range is 0 to 100.
            float minTiredness = Mathf.Max(0.0f, minTirednessOverride);
            maxAllowedTiredness = Mathf.Min(maxAllowedTiredness, maxTirednessOverride);

            // Example: tiredness 14.9 while walking at 2/s, with elapsed 0.1, gives 15.1, which is
            // clamped to the walking cap of 15.
            currentTiredness += tirednessGainedPerSecond * elapsed;
            currentTiredness = Mathf.Clamp(currentTiredness, minTiredness, maxAllowedTiredness);

            // save bandwidth and only set the RTPC if the tiredness has changed (even a little - only exact changes are filtered out)
            if (!Mathf.Approximately(Mathf.Abs(currentTiredness - oldTiredness), 0.0f))
            {
                tirednessRTPC.SetValue(audioObject.gameObject, currentTiredness);
            }
        }

        /// <summary>
        /// Running is always high energy, and walking only when the current walking rule says so.
        /// Every other mode is low energy.
        /// </summary>
        private bool IsStateDrivenCharacterSpeedModeHighEnergy(StateDrivenCharacterBase.eSpeedIntend speedMode)
        {
            switch (speedMode)
            {
                case StateDrivenCharacterBase.eSpeedIntend.eRun:
                    return true;

                case StateDrivenCharacterBase.eSpeedIntend.eWalk:
                    return shouldWalkingUseHighEnergyState;

                default:
                    return false;
            }
        }

        private bool IsSimpleMoverHighLevelStateConsideredHighEnergy(EntityComponentSimpleMover.eHighLevelState highLevelState)
        {
            switch (highLevelState)
            {
                case EntityComponentSimpleMover.eHighLevelState.Running:
                    return true;

                case EntityComponentSimpleMover.eHighLevelState.Walking:
                    return shouldWalkingUseHighEnergyState;

                default:
                    return false;
            }
        }

        private void UpdateEnergyState()
        {
            // Sends the switch only when the speed mode changes or a reset is pending. The simple
            // mover branch runs whenever this condition fails, including when a state-driven
            // character exists but nothing changed.
            if (stateDrivenCharacter && (stateDrivenCharacter.speedMode != stateDrivenCharacterPreviousSpeedMode || shouldResetEnergyStateSwitch))
            {
                if (IsStateDrivenCharacterSpeedModeHighEnergy(stateDrivenCharacter.speedMode))
                {
                    highEnergySwitch.SetValue(audioObject.gameObject);
                }
                else
                {
                    lowEnergySwitch.SetValue(audioObject.gameObject);
                }
                stateDrivenCharacterPreviousSpeedMode = stateDrivenCharacter.speedMode;
            }
            else if (simpleMover)
            {
                if (simpleMover.GetHighLevelState() != simpleMoverPrevHighLevelState || shouldResetEnergyStateSwitch)
                {
                    if (IsSimpleMoverHighLevelStateConsideredHighEnergy(simpleMover.GetHighLevelState()))
                    {
                        highEnergySwitch.SetValue(audioObject.gameObject);
                    }
                    else
                    {
                        lowEnergySwitch.SetValue(audioObject.gameObject);
                    }
                }
            }

            // Cleared whichever branch ran, so a pending reset is used up in a single update.
            shouldResetEnergyStateSwitch = false;
        }

        // ------------------------------------------------
        // Animation

        private void UpdateAnimation(float elapsed)
        {
            if (hasBreathSoundBankLoaded)
            {
                currentBreathTimer += elapsed;
                // Example: duration 1.2 s and timer 0.6 s give 0.25, so an inhale writes 0.25 and
                // an exhale writes 0.75. The value stops at the end of the half until the next
                // breath resets the timer.
                float normalizedTime = Mathf.Clamp01(currentBreathTimer / currentBreathDurationSeconds) * 0.5f;
                
                if (stateDrivenCharacter)
                {
                    if (stateDrivenCharacter.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.Crawling)
                    {
                        // force the animator to breathe anim layer to be at the start of the breath cycle,
                        // which will make it appear that the character is holding their breath
                        stateDrivenCharacter.animator.SetFloat(breathProgressAnimParamHash, 0.0f);
                    }
                    else
                    {
                        stateDrivenCharacter.animator.SetFloat(breathProgressAnimParamHash, (breathingCycleState == BreathingCycle.Inhale ? 0.0f : 0.5f) + normalizedTime);
                    }
                }
            }
        }

        // ------------------------------------------------
        // Footstep Cycle

        private void UpdateFootstepCycle(float elapsed)
        {
            timeSinceLastFootstep += elapsed;
            // Eases the smoothed interval toward the latest measured one using the elapsed time.
            footstepIntervalSmoothed = Utils.ApproachPerFrame(footstepIntervalSmoothed, footstepInterval, elapsed);

            // When idle, both values return to zero, so the footstep stretch in the duration
            // callback falls away.
            if (stateDrivenCharacter && stateDrivenCharacter.speedMode == StateDrivenCharacterBase.eSpeedIntend.eIdle)
            {
                timeSinceLastFootstep = 0.0f;
                footstepInterval = 0.0f;
            }
        }

        // ------------------------------------------------
        // Falling

        private void UpdatePotentialFallHeight()
        {
            // Sends the RTPC only when the depth differs from the last value sent.
            if (featureDetector && featureDetector.GetSmoothedSheerDropDistanceValue() < 1.0f) // within jumping distance - probably about to fall
            {
                float fallHeight = featureDetector.PathAheadSheerDropDepth;
                if (fallHeight != potentialFallHeight)
                {
                    fallHeightRTPC.SetValue(audioObject.gameObject, fallHeight);
                    potentialFallHeight = fallHeight;
                }
            }
        }

        // ------------------------------------------------
        // Underwater

        private void UpdateHoldBreathUnderwater()
        {
            if (fluidSwimmer)
            {
                bool isSwimmingUnderwater = fluidSwimmer.IsSwimmingUnderSurface;

                // when swimming underwater, hold breath
                if (isSwimmingUnderwater)
                {
                    // Set again on every update while the character is underwater, so an interrupt
                    // or landing cannot bring back inhale or exhale before surfacing.
                    breathingCycleState = BreathingCycle.Hold;
                }
                else if (wasSwimmingUnderwater)
                {
                    // Surfacing plays the emerge event as an interrupt, and the cycle resumes with
                    // an inhale once it ends.
                    InterruptBreathingCycle(emergeFromUnderwaterEvent, BreathingCycle.Inhale);
                }

                // Edge checks against the previous update: the feedback event starts on going
                // under and stops on surfacing.
                if (isSwimmingUnderwater && !wasSwimmingUnderwater)
                {
                    AudioEventInterface.PostEvent(startingToDrownFeedbackEvent, audioObject);
                }
                else if (!isSwimmingUnderwater && wasSwimmingUnderwater)
                {
                    AudioEventInterface.StopEvent(startingToDrownFeedbackEvent, audioObject);
                }

                if (previousDrownAmount != fluidSwimmer.drownAmount)
                {
                    if (isSwimmingUnderwater)
                    {
                        // set the proper drowning amount
                        drowningAmountRTPC.SetValue(audioObject.gameObject, fluidSwimmer.drownAmount);
                        // The death event fires only on the update where the amount first reaches
                        // 1 from below.
                        if (fluidSwimmer.drownAmount >= 1.0f && previousDrownAmount < 1.0f)
                        {
                            AudioEventInterface.PostEvent(deathFromDrowningEvent, audioObject);
                        }
                    }
                    else
                    {
                        // forces the drowning sound switch to go to "none"
                        drowningAmountRTPC.SetValue(audioObject.gameObject, 0.0f);
                    }
                }

                // Stored after the comparisons above so that the next update can detect edges.
                previousDrownAmount = fluidSwimmer.drownAmount;
                wasSwimmingUnderwater = isSwimmingUnderwater;
            }
        }

        // ------------------------------------------------
        // Action

        private void UpdateHoldBreathWhilePerformingAction()
        {
            bool isPerformingAction = false;

            if (stateDrivenCharacter)
            {
                // hold breath while performing an action
                if (stateDrivenCharacter.CurrentHighLevelAction == StateDrivenCharacterBase.eHighLevelAction.Mantelling)
                {
                    breathingCycleState = BreathingCycle.Hold;
                    isPerformingAction = true;
                }
            }

            // On the update after mantling ends the state returns to Exhale, so the loop can post
            // again and its next toggle gives an inhale.
            if (!isPerformingAction && wasPerformingAction)
            {
                breathingCycleState = BreathingCycle.Exhale;
            }

            wasPerformingAction = isPerformingAction;
        }

        // ------------------------------------------------
        // Update

        public override void OnUpdate(float elapsed)
        {
            // Order matters: UpdateTiredness reads the underwater flag from the previous update,
            // and the hold updates run before the breath check, so a Hold set during this update
            // already blocks posting.
            base.OnUpdate(elapsed);

            UpdateTiredness(elapsed);
            UpdateEnergyState();
            UpdateAnimation(elapsed);
            UpdateFootstepCycle(elapsed);
            UpdatePotentialFallHeight();
            UpdateHoldBreathUnderwater();
            UpdateHoldBreathWhilePerformingAction();

            // A new breath needs the bank loaded, no event still playing, the cycle enabled, the
            // current half-cycle finished, and no Hold.
            if (hasBreathSoundBankLoaded && activeEventId == 0u && isCycleActive && currentBreathTimer >= currentBreathDurationSeconds && breathingCycleState != BreathingCycle.Hold)
            {
                CycleBreathingState();
                UpdateBreathVariant();
                PostNextBreathEvent();
            }
        }

        // ------------------------------------------------
        // Debug

        public float timeToNextBreath
        {
            // Goes negative once the timer passes the duration while an event is still playing or
            // the cycle is holding.
            get { return currentBreathDurationSeconds - currentBreathTimer; }
        }
    }
}
