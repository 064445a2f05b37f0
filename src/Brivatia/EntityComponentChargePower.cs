/*
 * Turns two held charge inputs into one of three powers and drives all of its feedback from one
 * per-frame OnUpdate. Blue comes from the primary input, Purple from both inputs with the combo
 * unlocked, and Red is a timed burst that fires when a long enough secondary hold is released.
 * OnUpdate reads input, refreshes the nearby-activity shader globals, resolves a red release, then
 * runs DoRedBurst or DoHeldCharge. After that it sets the light, gauge, state, interaction timers,
 * animation layer weight and VFX cleanup, and finally feeds the communication sequence manager.
 * chargeTimer is shared by charging, burst timing and interaction changes, and
 * SetCurrentNearbyActivity values last for only one update because UpdateNearbyActivity zeroes
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace brivatia
{
    public class EntityComponentChargePower : EntityComponent
    {
        /// <summary>
        /// Red is never picked by DoHeldCharge; it is only entered when a full secondary hold is
        /// released, and it ends on its own after burst_Duration.
        /// </summary>
        public enum Power { None, Blue, Red, Purple }
        /// <summary>
        /// Rebuilt from None every OnUpdate; RedChargePoweringUp and RedFullyCharged differ only by
        /// chargeTimer being below or at least burstChargeTime.
        /// </summary>
        public enum State { None, BlueCharge, RedChargePoweringUp, RedFullyCharged, RedBurst, PurpleCharge }


        /// <summary>
        /// Both controls are read through GetInput as a held analog value plus a pressed-this-frame
        /// flag.
        /// </summary>
        [SerializeField] InputControllerSomerville.eControlType blueChargeInput = InputControllerSomerville.eControlType.ContextActionPrimaryCharge;
        [SerializeField] InputControllerSomerville.eControlType redChargeInput = InputControllerSomerville.eControlType.ContextActionSecondaryCharge;

        [Space]
        public float maxChargeDuration = float.PositiveInfinity;
        /// <summary>
        /// The gauge refills deltaTime / rechargeDuration per frame while nothing is held; with 2
        /// it refills at 0.5 per second, and with 0 the division gives infinity, which the clamp
        /// turns into an instant full gauge.
        /// </summary>
        public float rechargeDuration;
        /// <summary>
        /// Seconds of lockout set when the gauge hits zero; DoHeldCharge forces None while it is
        /// above zero, and it only counts down while both inputs are released.
        /// </summary>
        public float noPowerDuration = 1f;
        /// <summary>
        /// When the lockout has finished and the gauge is exactly 0, it jumps straight back to 1
        /// instead of refilling gradually.
        /// </summary>
        public bool instantRechargeFromEmpty = true;

        [Space]
        [SerializeField] float buildUpSpeed = 1.5f;
        [SerializeField] float decreaseSpeed = 3f;
        /// <summary>
        /// Endpoints for lerping the charge light by currentIntensity; an intensity of exactly 0
        /// switches the light fully off rather than using these minimums.
        /// </summary>
        [SerializeField] float minLightIntensity = 0.5f;
        [SerializeField] float minLightRange = 1f;
        [SerializeField] float maxLightIntensity = 5f;
        [SerializeField] float maxLightRange = 10f;
        [Range(0f, 1f)]
        [SerializeField] float incrementThreshold = 0.7f;
        const int incrementLevels = 2;

        [Header("On Screen Feedback UI")]
        public bool debugCurrentLetterAllowed = false;
        public GameObject currentLetterCommsParent;
        /// <summary>
        /// The first bar grows while a sequence is in progress; the second is shown at full size
        /// once it is done or lingering.
        /// </summary>
        public Image currentLetterCommsFillBar = null; //<< actual "progress" bar
        public Image currentLetterCommsFillBar2 = null; //<< actual "progress" bar
        /// <summary>
        /// The bar size is mapped from progress 0.5–1 onto x–y.
        /// </summary>
        public Vector2 currentLetterCommsFillMinMax = new Vector2(0f, 1f);

        [Header("Red Light Burst")]
        [SerializeField] float burstChargeTime = 1.5f;
        /// <summary>
        /// chargeTimer is reset to 0 when the burst starts, and DoRedBurst ends the burst once
        /// chargeTimer passes this value.
        /// </summary>
        [SerializeField] public float burst_Duration = 0.4f; // for how long does it last

        /// <summary>
        /// Played on the first frame of a red charge and stopped once the charge reaches
        /// burstChargeTime, when redBurstReadyFX takes over.
        /// </summary>
        [SerializeField] ParticleSystem redChargeFX; // unity thing for red light
        [SerializeField] ParticleSystem redBurstReadyFX; // unity thing for red light

        [Space]
        public Light chargeLight;

        [Space]
        [SerializeField] Color blueColor = new Color(0f, 0.345f, 0.75f, 1f);
        [SerializeField] Color redColor = new Color(0.75f, 0f, 0.185f, 1f);
        [SerializeField] Color purpleColor = new Color(0.65f, 0.23f, 0.7f, 1f);
        [Space]
        [ColorUsage(true,true)][SerializeField] public Color shaderBlueColor = new Color(0f, 0.56f, 1f);
        [ColorUsage(true, true)][SerializeField] public Color shaderRedColor = new Color(1f, 0.16f, 0f);
        [ColorUsage(true, true)][SerializeField] public Color shaderPurpleColor = new Color(1f, 0.4f, 1f);

        [Header("Where the visual effect will be parented")]
        [SerializeField] BipedSkeletonDefinition.eBone gaugeBone = BipedSkeletonDefinition.eBone.RightForeArm;
        [SerializeField] BipedSkeletonDefinition.eBone upperGaugeBone = BipedSkeletonDefinition.eBone.RightUpperArm;

        [Header("Deprecating these - Visual Effects that show character's power")]
        [SerializeField] Transform gauge;
        [SerializeField] Transform UpperArmGauge;
        [SerializeField] ParticleSystem BluePowerFX;
        [SerializeField] ParticleSystem RedPowerFX;
        [SerializeField] ParticleSystem PurplePowerFX;
        [SerializeField] ParticleSystem nearbyPowerVFX;
        /// <summary>
        /// Fraction of charge left, kept in 0–1 by UpdateGauge.
        /// </summary>
        float chargeGauge = 1f;
        /// <summary>
        /// Seconds of lockout left; above zero, DoHeldCharge treats every input as released.
        /// </summary>
        float preventPower = 0;
        /// <summary>
        /// Highest value passed to SetCurrentNearbyActivity since the last update; cleared at the
        /// end of UpdateNearbyActivity.
        /// </summary>
        float currentNearbyActivity = 0;

        /// <summary>
        /// Supplies the skeleton that the gauges are reparented to, so it must be assigned before
        /// OnOwnerInitialised.
        /// </summary>
        [SerializeField] EntityComponentIKManagerBiped ikManager = null;

        [Header("Animation feedback when charging")]
        public string animationChargeLayerName = "";
        public string animationChargeTimerParamName = "";   //<< will drive a 0-1 float param with weight of the charge layer
        /// <summary>
        /// x is the blend time towards the charging weight, and y is the blend time back to zero
        /// when the state is None.
        /// </summary>
        public Vector2 blendTimeInOut = new Vector2(0.2f, 0.2f);
        [Range(0f, 1f)]
        public float chargeLayerMultiplier = 1f;

        /// <summary>
        /// When true during a red charge, the charge layer targets half weight instead of full.
        /// </summary>
        public bool isEngagingItem;
        /// <summary>
        /// Blue and Purple only send comms input and start their power FX once the counter reaches
        /// this many seconds; the counter resets whenever the power is None.
        /// </summary>
        public float testBluePurpleTimer;
        float testBluePurpleTimerCounter;

        [Space]
        [SerializeField] CommunicationSequenceManager communicationSequenceManager = null;
        public CommunicationSequenceManager CommunicationSequenceManager => communicationSequenceManager;

        /// <summary>
        /// When set, this frame's comms input is stored in CancelledPower and None is sent to the
        /// manager instead.
        /// </summary>
        public bool ExternallyDisableComms { get; set; } = false;
        CommunicationSequence.Power CancelledPower { get; set; } = CommunicationSequence.Power.None;

        /// <summary>
        /// Delay taken from the first conduit found for the current interaction, or 0 if there is
        /// none.
        /// </summary>
        protected float CurrentConduitDelay { get; set; } = 0f;
        public State CurrentState { get; set; } = State.None;

        public Power currentPower { get; private set; }
        public float currentIntensity { get; private set; }
        public float nearbyActivityAmount { get; private set; }
        public bool isChargingToBurst { get; private set; }

        /// <summary>
        /// Forces blueValue to 1 every frame even when player input is blocked; DoHeldCharge still
        /// needs UnlockedBlue before Blue can start.
        /// </summary>
        public bool overrideBluePowerEnabled { get; set; } = false;

        /// <summary>
        /// Its meaning depends on the phase: seconds held while charging, seconds elapsed during a
        /// burst, and it is zeroed on release, on lockout or idle, and when a new interaction is
        /// found.
        /// </summary>
        float chargeTimer = 0f;
        const bool useNewVFxOnly = false;
        
        /// <summary>
        /// A value of -1 on the timers below means never started; once started they grow by the
        /// frame time in UpdateExtraLogic.
        /// </summary>
        protected CharacterItemInteractionBase lastRedBurstInteractionItem = null;
        protected bool redBurstCurrentlyInteracting = false;
        protected float timeSinceRedBurstInteraction = -1f;
        protected float timeSinceRedBurstNoInteractionChecking = -1f;

        /// <summary>
        /// lastInteractionItems holds the chargeable items reached from lastInteractionItem through
        /// FindAllChargableItemConnected.
        /// </summary>
        protected CharacterItemInteractionBase lastInteractionItem = null;
        protected List<CharacterItemInteractionBase> lastInteractionItems = new List<CharacterItemInteractionBase>();
        protected Animator animator = null;

        /// <summary>
        /// Stays -1 when there is no animator; only indices above 0 are driven, so the base layer
        /// is never weighted here.
        /// </summary>
        int animLayerIndex = -1;    //<< look this up on init
        float smoothedLayerWeight = 0f;
        float smoothedLayerWeightVelocity;

        /// <summary>
        /// Talkers checked by IsAnyoneListeningToMe; RegisterTalker keeps each one in the list at
        /// most once.
        /// </summary>
        List<CommunicationStatesBase> talkersRegistered = new List<CommunicationStatesBase>();

        /// <summary>
        /// While true, the shader colour, light values and power FX writes are skipped, and
        /// SetActivePower stops all power FX.
        /// </summary>
        public bool inDefibMode { get; set; }

        /// <summary>
        /// Reads ownership from the current player status; setting it adds or removes the primary
        /// power item in the current player's inventory instead of storing a flag.
        /// </summary>
        public bool UnlockedBlue
        {
            get => AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsPrimaryPowerOwned;
            set
            {
                var inv = AppManager.CurrentPlayerCharactersInventory;
                var items = AppManagerSomerville.singleton.gameItemManager;

                if (value)
                    inv.AddItem(items.primaryPowerItem.itemID);
                else
                    inv.TryRemoveItem(items.primaryPowerItem.itemID);
            }
        }

        /// <summary>
        /// Same pattern as UnlockedBlue, using the secondary power item.
        /// </summary>
        public bool UnlockedRed
        {
            get => AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsSecondaryPowerOwned;
            set
            {
                var inv = AppManager.CurrentPlayerCharactersInventory;
                var items = AppManagerSomerville.singleton.gameItemManager;

                if (value)
                    inv.AddItem(items.secondaryPowerItem.itemID);
                else
                    inv.TryRemoveItem(items.secondaryPowerItem.itemID);
            }
        }

        /// <summary>
        /// Same pattern as UnlockedBlue, using the combo power item.
        /// </summary>
        public bool UnlockedPurple
        {
            get => AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsComboPowerOwned;
            set
            {
                var inv = AppManager.CurrentPlayerCharactersInventory;
                var items = AppManagerSomerville.singleton.gameItemManager;

                if (value)
                    inv.AddItem(items.comboPowerItem.itemID);
                else
                    inv.TryRemoveItem(items.comboPowerItem.itemID);
            }
        }

        //INIT
        public override void OnOwnerComponentsInitialised()
        {
            base.OnOwnerComponentsInitialised();

            // Clears the sequence manager's data whenever the owner's components finish
            // initialising.
            if (communicationSequenceManager)
            {
                communicationSequenceManager.ClearInternalData();
            }
        }

        bool IsPlayerInputAllowed()
        {
            // Input counts only when the game and main player are ready and the player status
            // allows the PlayerInput action.
            if (AppManagerSomerville.IsGameAndMainPlayerReady && AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput))
                return true;
            return false;
        }

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            // The gauge transforms are snapped onto their bones with a zero local pose, so gauge,
            // UpperArmGauge and ikManager must all be set.
            base.OnOwnerInitialised(_owner);

            //visual effects stuff
            gauge.parent = ikManager.bipedSkeletonInstance.GetBone(gaugeBone).transform;
            gauge.localRotation = Quaternion.identity;
            gauge.localPosition = Vector3.zero;
            //
            UpperArmGauge.parent = ikManager.bipedSkeletonInstance.GetBone(upperGaugeBone).transform;
            UpperArmGauge.localRotation = Quaternion.identity;
            UpperArmGauge.localPosition = Vector3.zero;

            animator = _owner.GetComponentInChildren<Animator>();
            if (animator)
            {
                // The charge layer index is resolved once here; without an animator it stays -1
                // and the layer code in OnUpdate is skipped.
                animLayerIndex = SomervilleUtils.AnimatorGetLayerIndex(animator, animationChargeLayerName);
            }
        }

        void EnsureVFXHasStoppedWhenNotWanted(string debug, ParticleSystem vfx, bool wantedOn)
        {
            // Only ever stops an effect and never starts one; it is called every frame to catch
            // looping effects left playing.
            if (vfx && vfx.isPlaying && !wantedOn)
            {
                vfx.Stop();
            }
        }

        //UPDATE
        public override void OnUpdate(float deltaTime)
        {
            // A zero frame time, as when the game is paused, freezes everything, including timers,
            // input, visuals and comms.
            if (deltaTime == 0f)
                return;

            if (communicationSequenceManager)
            {
                // The owner is reassigned every frame before anything queries the manager.
                communicationSequenceManager.SetOwner(this);
            }

            UpdateUIVisuals( deltaTime);

            CommunicationSequence.Power comboCommunicationInput = CommunicationSequence.Power.None;

            //Input
            float blueValue = 0f, redValue = 0f;

            bool blueInputThisFrame = false, redInputThisFrame = false;

            // When input is blocked, both values read 0, which behaves like a release, so a red
            // charge already at burstChargeTime fires here.
            if (IsPlayerInputAllowed())
            {
                blueValue = GetInput(blueChargeInput, out blueInputThisFrame);
                redValue = GetInput(redChargeInput, out redInputThisFrame);
            }

            //Gauge?
            if (!UnlockedBlue && !UnlockedRed && !UnlockedPurple)
            {
                Shader.SetGlobalFloat("_EmisPart", 0f);
                Shader.SetGlobalFloat("_GrowVein", 0f);
            }

            if (overrideBluePowerEnabled)
            {
                blueValue = 1f;
            }

            //Nearby charge
            UpdateNearbyActivity(blueValue, redValue);

            //Charge check to get Purple and Red.
            if (blueValue != 0)
                testBluePurpleTimerCounter += Time.deltaTime;

            if(blueValue != 0 && redValue != 0 && UnlockedPurple)
                testBluePurpleTimerCounter += Time.deltaTime;


            if (currentPower == Power.None)
                testBluePurpleTimerCounter = 0f;//<< do reset the blue/purple charge timer here

            //end charges, fire redBurst
            if (isChargingToBurst && currentPower != Power.Red && redValue == 0)
            {
                if (chargeTimer >= burstChargeTime)
                {
                    SetActivePower(Power.Red);
                }

                chargeTimer = 0f;
                isChargingToBurst = false;

                if (redChargeFX)
                    redChargeFX.Stop();
                if (redBurstReadyFX)
                    redBurstReadyFX.Stop();
            }


            //Charging power
            if (currentPower == Power.Red)
            {
                DoRedBurst(deltaTime);
            }
            else
            {
                DoHeldCharge(blueValue, redValue, blueInputThisFrame, redInputThisFrame, deltaTime);
            }
            if (!inDefibMode)
            {
                // For example, with the default values an intensity of 0.5 gives a light intensity
                // of 2.75 and a range of 5.5.
                if (currentIntensity == 0)
                {
                    chargeLight.intensity = 0;
                    chargeLight.range = 0;
                }
                else
                {
                    chargeLight.intensity = Mathf.Lerp(minLightIntensity, maxLightIntensity, currentIntensity);
                    chargeLight.range = Mathf.Lerp(minLightRange, maxLightRange, currentIntensity);
                }
            }

            //Gauge
            UpdateGauge(blueValue, redValue, deltaTime);

            //Set State
            CurrentState = State.None;

            // Holding secondary counts as charging up and holding primary counts as charging down;
            // a red state needs the first without the second.
            bool isBurstChargingUp = !(redValue == 0f);
            bool isBurstChargingDown = !(blueValue == 0f);

            bool isBursting = false;

            // The first matching case wins: Blue, then Purple, then an active Red burst, then a
            // red charge in progress, else None.
            if (currentPower == Power.Blue)
            {
                CurrentState = State.BlueCharge;
                
                //data used by message to say some stuff when you are "really logged on" by being here long enough
                if(testBluePurpleTimerCounter >= testBluePurpleTimer)
                {
                    if(!BluePowerFX.isPlaying && !inDefibMode)
                        BluePowerFX.Play();

                    comboCommunicationInput = CommunicationSequence.Power.BlueCharge;
                }                
            }
            else if (currentPower == Power.Purple)
            {
                CurrentState = State.PurpleCharge;
                //data used by message to say some stuff when you are "really logged on" by being here long enough
                if (testBluePurpleTimerCounter >= testBluePurpleTimer)
                {
                    if(!PurplePowerFX.isPlaying && !inDefibMode)
                        PurplePowerFX.Play();

                    comboCommunicationInput = CommunicationSequence.Power.PurpleCharge;                    
                }
            }
            else if (currentPower == Power.Red)
            {
                CurrentState = State.RedBurst;
                isBursting = true;
            }
            else if (isBurstChargingUp && !isBurstChargingDown && UnlockedRed)
            {
                // Both red states send RedCharge; they differ only for CurrentState.
                if (chargeTimer < burstChargeTime)
                {
                    CurrentState = State.RedChargePoweringUp;
                    comboCommunicationInput = CommunicationSequence.Power.RedCharge;
                }
                else if (chargeTimer >= burstChargeTime)
                {
                    CurrentState = State.RedFullyCharged;
                    comboCommunicationInput = CommunicationSequence.Power.RedCharge;
                }
            }
            else
            {
                comboCommunicationInput = CommunicationSequence.Power.None;
            }

            //Further logic
            UpdateExtraLogic(deltaTime, isBursting);

            //FEEDBACK: Animation layers handled by the IKManager obviously needs to be enabled
            if (animLayerIndex > 0)
            {
                if (isEngagingItem && isChargingToBurst == true)
                {
                    // For example, with a multiplier of 1 the weight eases towards 0.5 using the
                    // blend-in time, because the state is not None while charging red.
                    float targetWeight = 0.5f * chargeLayerMultiplier;
                    float moveTime = CurrentState == State.None ? blendTimeInOut.y : blendTimeInOut.x;
                    //or just, if its engaing and charging, make it half speed
                    smoothedLayerWeight = Mathf.SmoothDamp(smoothedLayerWeight, targetWeight, ref smoothedLayerWeightVelocity, moveTime);
                    animator.SetLayerWeight(animLayerIndex, smoothedLayerWeight);
                }

                //Custom blend to and from weight zero
                else
                {
                    // For example, with a multiplier of 0.8 the weight eases towards 0.8 over
                    // blendTimeInOut.x while charging and back to 0 over blendTimeInOut.y once the
                    // state is None.
                    float targetWeight = CurrentState == State.None ? 0f : 1f * chargeLayerMultiplier;
                    float moveTime = CurrentState == State.None ? blendTimeInOut.y : blendTimeInOut.x;
                    smoothedLayerWeight = Mathf.SmoothDamp(smoothedLayerWeight, targetWeight, ref smoothedLayerWeightVelocity, moveTime);
                    animator.SetLayerWeight(animLayerIndex, smoothedLayerWeight);
                }

                //Support a charge param driver
                if (SomervilleUtils.AnimatorGetFloat(animator, animationChargeTimerParamName, out float unusedCurrentValue))
                {
                    // The timer parameter mirrors the smoothed layer weight rather than
                    // chargeTimer.
                    animator.SetFloat(animationChargeTimerParamName, smoothedLayerWeight);
                }
            }

            //cleanup VFX - as some VFX looping and can end up stuck on in some cases?
            EnsureVFXHasStoppedWhenNotWanted("redBurstReadyFX playing when it should have ended", redBurstReadyFX, redValue > 0f);
            EnsureVFXHasStoppedWhenNotWanted("BluePowerFX playing when it should have ended", BluePowerFX, currentPower == Power.Blue);
            EnsureVFXHasStoppedWhenNotWanted("PurplePowerFX playing when it should have ended", PurplePowerFX, currentPower == Power.Purple);

            //CommunicationSequenceManager..
            if(ExternallyDisableComms)
            {
                CancelledPower = comboCommunicationInput;
                comboCommunicationInput = CommunicationSequence.Power.None;
            } else
            {
                CancelledPower = CommunicationSequence.Power.None;
            }
            // Called every frame, even with None, so the manager always advances by deltaTime.
            communicationSequenceManager?.AddToSequence(comboCommunicationInput, deltaTime);
        }

        /// <summary>
        /// Chooses the held power in priority order: None under lockout or when no unlocked input
        /// is held, then Purple, then Blue, then the red-charge branch, which builds chargeTimer
        /// without ever selecting Red. If no branch matches, for example when both inputs are held
        /// with Purple locked after the first frame, the current power is kept and chargeTimer
        /// stops.
        /// </summary>
        void DoHeldCharge(float blueValue, float redValue, bool bluePressed, bool redPressed, float deltaTime)
        {
            var newPower = currentPower;

            // Parsed as preventPower > 0 || (no usable blue && no usable red), so lockout alone is
            // enough to force None.
            if (preventPower > 0 || (!UnlockedBlue || blueValue == 0) && (!UnlockedRed || redValue == 0))
            {
                newPower = Power.None;

                isChargingToBurst = false;
                chargeTimer = 0;

                if (!inDefibMode)
                    Shader.SetGlobalColor("_EmisColor", shaderBlueColor);
            }
            else if (UnlockedPurple && blueValue > 0 && redValue > 0)
            {
                newPower = Power.Purple;
                chargeLight.color = purpleColor;

                isChargingToBurst = false;
                if (!inDefibMode)
                    Shader.SetGlobalColor("_EmisColor", shaderPurpleColor);
                chargeTimer += deltaTime;
            }
            else if (UnlockedBlue && (bluePressed || blueValue > 0 && redValue == 0))
            {
                newPower = Power.Blue;
                chargeLight.color = blueColor;
                isChargingToBurst = false;
                if (!inDefibMode)
                    Shader.SetGlobalColor("_EmisColor", shaderBlueColor);
                chargeTimer += deltaTime;
            }
            else if (UnlockedRed && (redPressed || redValue > 0 && blueValue == 0))
            {
                // Starting a red charge drops an active Blue or Purple to None; from None it stays
                // None, because Red is applied only on release.
                if (currentPower != Power.None && currentPower != Power.Red)
                    newPower = Power.None;
                chargeLight.color = redColor;
                if (!inDefibMode)
                    Shader.SetGlobalColor("_EmisColor", shaderRedColor);
                chargeTimer += deltaTime;

                // Played only on the first frame of a charge, while isChargingToBurst is still
                // false.
                if (!isChargingToBurst && redChargeFX)
                    redChargeFX.Play();

                if (chargeTimer >= burstChargeTime)
                {
                    //end the redChargeFX, and make redBurstReadyFX start 
                    if (redChargeFX)
                        redChargeFX.Stop();
                    if (redBurstReadyFX && !redBurstReadyFX.isPlaying)
                        redBurstReadyFX.Play();
                }



                isChargingToBurst = true;
            }




            // Called only on a change, because SetActivePower resets intensity and restarts or
            // stops FX.
            if (newPower != currentPower)
                SetActivePower(newPower);

            float target = 0;
            // For Red and None the target stays 0, so intensity falls at decreaseSpeed.
            switch (currentPower)
            {
                case Power.Blue:
                    target = blueValue;
                    break;
                case Power.Purple:
                    // Purple uses the average of both inputs, so holding 1 and 0.5 gives 0.75,
                    // which becomes full intensity with a threshold of 0.7.
                    target = (blueValue + redValue) / 2f;
                    break;
            }

            if (target > incrementThreshold)
                target = 1f;
            else if (target > 0)
                target = 0.5f;

            currentIntensity = Mathf.MoveTowards(currentIntensity, target, (target > 0 ? buildUpSpeed : decreaseSpeed) * deltaTime);
            currentIntensity = Mathf.Clamp01(currentIntensity);
        }

        /// <summary>
        /// Ends the burst once chargeTimer passes burst_Duration; the test runs before the timer is
        /// advanced, and intensity still rises towards 1 on that last frame after SetActivePower
        /// zeroes it.
        /// </summary>
        void DoRedBurst(float deltaTime)
        {
            if (chargeTimer > burst_Duration)
            {
                SetActivePower(Power.None);
            }

            currentIntensity = Mathf.MoveTowards(currentIntensity, 1f, buildUpSpeed * deltaTime);
            chargeTimer += deltaTime;
        }

        float GetInput(InputControllerSomerville.eControlType input, out bool pressedOnThisFrame)
        {
            //We do this to know if WE should have been counted as having been pressed
            float value = 0.0f;
            // The first query only supplies the pressed flag; its value is overwritten by the held
            // query below, which is the value returned.
            pressedOnThisFrame = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out value, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);

            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out value, InputControllerSomerville.eTrigger.OnHeld);
            return value;
        }

        void UpdateGauge(float blueValue, float redValue, float deltaTime)
        {
            // For example, with maxChargeDuration 4, rechargeDuration 2 and noPowerDuration 1, a 4
            // s hold empties the gauge. The lockout is reset to 1 s on every held frame, counts
            // down after release while the gauge stays at 0, and then the gauge either jumps to 1
            // or refills at 0.5 per second.
            if (blueValue == 0f && redValue == 0f)
            {
                if (preventPower == 0)
                {
                    if (chargeGauge == 0f && instantRechargeFromEmpty)
                    {
                        chargeGauge = 1f;
                    }
                    chargeGauge += deltaTime / rechargeDuration;
                }
                else
                {
                    preventPower -= deltaTime;
                    // Keeps the lockout between 0 and noPowerDuration, so it reads exactly 0 once
                    // it expires and the equality test above can pass.
                    preventPower = Mathf.Clamp(preventPower, 0, noPowerDuration);
                }
            }
            else
            {
                chargeGauge -= deltaTime / maxChargeDuration;
                if (chargeGauge <= 0f)
                {
                    preventPower = noPowerDuration;
                }
            }

            chargeGauge = Mathf.Clamp01(chargeGauge);
            if (gauge)
                gauge.transform.localScale = new Vector3(chargeGauge, 1f, 1f);
        }

        /// <summary>
        /// Keeps the highest value reported since the last update, so several nearby sources do not
        /// add up.
        /// </summary>
        public void SetCurrentNearbyActivity(float intensity)
        {
            if (intensity > currentNearbyActivity)
                currentNearbyActivity = intensity;
        }

        /// <summary>
        /// Publishes the activity reported since the last update, then writes the shader globals.
        /// Later writes in this method overwrite earlier ones, so the red and idle rules win over
        /// the nearby-glow value. It finishes by clearing the activity for the next frame.
        /// </summary>
        void UpdateNearbyActivity(float blueValue, float redValue)
        {
            nearbyActivityAmount = currentNearbyActivity;

            if (UnlockedBlue && !inDefibMode)
            {
                if (currentNearbyActivity > 0)
                {
                    // The vein glow reaches full at 0.9 activity; for example, 0.45 gives 0.5.
                    float blend = Mathf.InverseLerp(0, 0.9f, currentNearbyActivity);
                    float lerpedIntensity = Mathf.Lerp(0, 1f, blend);

                    Shader.SetGlobalFloat("_GrowVein", lerpedIntensity);

                    if (nearbyPowerVFX && !nearbyPowerVFX.isPlaying)
                    {
                        nearbyPowerVFX.Play();
                    }
                }
                else if (currentNearbyActivity == 0)
                {
                    Shader.SetGlobalFloat("_GrowVein", 0f);
                    if (nearbyPowerVFX)
                    {
                        nearbyPowerVFX.Stop();
                    }
                }

                // Nearby-power VFX is stopped whenever either input is held, even if activity
                // started it above.
                if (blueValue != 0 || redValue != 0)
                {
                    if (nearbyPowerVFX)
                    {
                        nearbyPowerVFX.Stop();
                    }
                }

                if (blueValue != 0)
                {
                    Shader.SetGlobalFloat("_EmisPart", 1f);
                    Shader.SetGlobalFloat("_GrowVein", 1f);
                }
            }

            // During a red charge both globals fade from 1 to 0.2 across burstChargeTime, so
            // halfway gives 0.6; at exactly burstChargeTime the next block also runs and sets 1.
            if (redValue != 0 && chargeTimer <= burstChargeTime && UnlockedRed && !inDefibMode)
            {
                Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(1, 0.2f, chargeTimer / burstChargeTime));
                Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(1, 0.2f, chargeTimer / burstChargeTime));
            }

            if (redValue != 0 && chargeTimer >= burstChargeTime && UnlockedRed && !inDefibMode)
            {
                Shader.SetGlobalFloat("_EmisPart", 1f);
                Shader.SetGlobalFloat("_GrowVein", 1f);
            }

            // At idle the emission is cleared, but the vein glow stays if nearby activity is
            // present.
            if (blueValue == 0 && redValue == 0f && !inDefibMode)
            {
                Shader.SetGlobalFloat("_EmisPart", 0f);

                if (currentNearbyActivity == 0)
                {
                    Shader.SetGlobalFloat("_GrowVein", 0f);
                }
            }

            currentNearbyActivity = 0f;
        }

        /// <summary>
        /// Always zeroes intensity and stops redChargeFX. Red starts RedPowerFX unless inDefibMode,
        /// while None or defib mode stops all three power FX. Blue and Purple FX are not started
        /// here but in OnUpdate, once the hold counter is reached.
        /// </summary>
        public void SetActivePower(Power newPower)
        {
            currentIntensity = 0f;
            if (!inDefibMode)
            {
                if (newPower == Power.Red)
                    RedPowerFX.Play();
            }

            if (newPower == Power.None || inDefibMode)
            {
                BluePowerFX.Stop();
                RedPowerFX.Stop();
                PurplePowerFX.Stop();
            }

            if (redChargeFX)
                redChargeFX.Stop();

            currentPower = newPower;
        }

        /// <summary>
        /// Tracks the first chargeable interaction and times red-burst contact with it. The first
        /// burst frame with an item records the item and starts both timers at 0, and a burst frame
        /// without an item holds the no-interaction timer at 0. Leaving the burst re-arms the
        /// recording for the next burst.
        /// </summary>
        void UpdateExtraLogic(float elapsed, bool redBurstActive)
        {
            bool tryUpdateTimer = true;

            CharacterItemInteractionBase itemInteraction = null;
            var owner_InteractionController = owner.cached_EntityComponentInteractionController;
            if (owner_InteractionController)
            {
                var list = owner_InteractionController.GetAllCurrentInteractions();
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].IsNotCurrentlyChargeable())
                        continue;

                    itemInteraction = list[i];
                    break;
                }
            }

            // A null result counts as different from a stored item, so losing the interaction also
            // reaches OnNewInteractionFound.
            if (itemInteraction != lastInteractionItem)
                OnNewInteractionFound(itemInteraction);

            if (redBurstActive)
            {
                //Cant do this from IDLE as we flicker in and out intentionally there.
                if (itemInteraction)
                {
                    if (!redBurstCurrentlyInteracting)
                    {
                        //WE are allowed to get this via timer
                        lastRedBurstInteractionItem = itemInteraction;
                        timeSinceRedBurstInteraction = 0f;
                        timeSinceRedBurstNoInteractionChecking = 0f;
                        redBurstCurrentlyInteracting = true;

                        // The timers are not advanced on the frame they start, so callers read
                        // exactly 0 for that frame.
                        tryUpdateTimer = false;
                    }
                }
                else
                {
                    timeSinceRedBurstNoInteractionChecking = 0f;
                }
            }
            else
            {
                redBurstCurrentlyInteracting = false;
            }

            if (tryUpdateTimer)
            {
                if (timeSinceRedBurstInteraction != -1f)
                {
                    timeSinceRedBurstInteraction += elapsed;
                }

                if (timeSinceRedBurstNoInteractionChecking != -1f)
                {
                    timeSinceRedBurstNoInteractionChecking += elapsed;
                }
            }
        }

        void OnNewInteractionFound(CharacterItemInteractionBase item)
        {
            // A found item, or any change while Blue is active, resets chargeTimer and the conduit
            // data; with a null item outside Blue nothing is stored, so the call repeats each
            // frame with no effect.
            if (item != null || currentPower == Power.Blue)
            {
                chargeTimer = 0;
                lastInteractionItem = item;
                CurrentConduitDelay = 0;
                lastInteractionItems.Clear();
            }

            //---- so see if this new item impacts inside a "conduit" that _INCREASES_ the delay before our charging is activated.

            if (item != null)
            {
                List<ElectricalConduit> conduitsFound;
                // Replaces the connected-item list that GetTimeSinceRedBurstChargeOnInteraction
                // checks membership against.
                lastInteractionItems = item.FindAllChargableItemConnected(true, out conduitsFound);
                //Check if we need an extra delay because we chain from a "conduit" type 
                if (conduitsFound.Count > 0)
                {
                    // Only the first conduit's delay is used.
                    CurrentConduitDelay = conduitsFound[0].delayChargeFromThisConduit;
                }
            }
        }

        /// <summary>
        /// REQUEST FROM ANOTHER SCRIPT: to know if the conduit system 
        /// has extended the delay that we need to wait before we can be "chargeable" by the RED BURST
        /// 
        /// We do this because we have the logic that redCharge will fail if there is an extended delay.
        /// </summary>
        public float GetAnyExtraConduitDelay(CharacterItemInteractionBase interactionItem)
        {
            // Returns the stored conduit delay for any item other than lastInteractionItem, and 0
            // for that item.
            if (interactionItem != lastInteractionItem)
            {
                return CurrentConduitDelay;
            }
            return 0f;
        }

        /// <summary>
        /// Get raw timer for charging the player up.
        /// </summary>
        /// <returns></returns>
        public float CurrentChargeTime()
        {
            return chargeTimer;
        }

        /// <summary>
        /// GET TIMER SINCE WE SUCCESSFULLY RED CHARGED UP TO A USEABLE ITEM.
        /// 
        /// Used by locked door
        /// </summary>
        public bool GetTimeSinceRedBurstChargeOnInteraction(CharacterItemInteractionBase interactionItem, bool testLastInteractionItems, out float timeSince)
        {
            // With false, the no-interaction timer is reported; with true, only items in
            // lastInteractionItems get the interaction timer. A timer still at -1 returns false.
            if(testLastInteractionItems == false)
            {
                timeSince = timeSinceRedBurstNoInteractionChecking;
                //Here we are just asking you if you are currently charging up with redburst (if you are chargable via conduits
                return timeSince != -1f;
            }
            else
            {
                if (lastInteractionItems.Contains(interactionItem))
                {
                    timeSince = timeSinceRedBurstInteraction;
                    return timeSince != -1f;
                }
            }
            // An item that is not in the connected list reports 0 and false.
            timeSince = 0f;
            return false;
        }

        //UPDATE UI COMMUNICATION STUFF
        //give feedback if theh are allowed to see these #DEBUG
        CommunicationSequence.Power hangAroundPower;
        float hangAroundTimer;
        void UpdateUIVisuals(float elapsed)
        {
            //Just make sure this is linked for debugging
            if (currentLetterCommsParent == null || communicationSequenceManager == null)
                return;

            //Update our hang around timer for the progress
            if (hangAroundTimer > 0f)
            {
                hangAroundTimer -= elapsed;
                if (hangAroundTimer < 0f)
                    hangAroundTimer = 0f;
            }

            var power = CommunicationSequence.Power.None;
            float progress = 0f;

            //---- ARE WE ALLOWED TO SHOW THIS EVER? (cut scenes etc.)
            //We need some extra logic to "linger on, so we can see it complete
            communicationSequenceManager.GetCurrentPowerProgress(out power, out progress);
            bool linger = false;
            // Exact completion latches the power and restarts the linger window on every frame it
            // is reported.
            if (progress == 1f && power != CommunicationSequence.Power.None)
            {
                hangAroundTimer = 0.25f;
                hangAroundPower = power;
            }

            //Lingering?
            if (power == CommunicationSequence.Power.None && hangAroundPower != CommunicationSequence.Power.None && hangAroundTimer > 0f)
            { 
                linger = true;
                power = hangAroundPower;
            }
            
            bool onScreen = power != CommunicationSequence.Power.None;

            //no comms if this is off
            if (!debugCurrentLetterAllowed || !HelperEditorSettings.DebugShowCommunications)
                onScreen = false;

            //no comms if no one alive can recieve them, ie they would be pointless
            if (!IsAnyoneListeningToMe())
                onScreen = false;

            //Make sure we enable/disable off screen to save performance.
            Utils.EnsureActive(currentLetterCommsParent, onScreen);
            // The parent is deactivated before returning, so hidden bars cost nothing.
            if (!onScreen)
                return;

            //data to update our bar with
            Color debugColour = CommunicationSequence.GetDebugColour(power, out string debugName);
            debugColour.a = 0.2f;
            currentLetterCommsFillBar.color = debugColour;
            currentLetterCommsFillBar2.color = debugColour;
            //data to show/update the bar we are displaying based on if we think we are "done"
            bool done = linger || progress == 1f;
            currentLetterCommsFillBar.enabled = !done;
            currentLetterCommsFillBar2.enabled = done;

            //lerp bar size to the progress via the min/max..
            if (!done)
            {
                var newMinMax = Utils.RangeToRange(progress, 0.5f, 1f, currentLetterCommsFillMinMax.x, currentLetterCommsFillMinMax.y);
                currentLetterCommsFillBar.rectTransform.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Horizontal, newMinMax);
                currentLetterCommsFillBar.rectTransform.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Vertical, newMinMax);
            }
            else
            {
                float newMinMax = currentLetterCommsFillMinMax.y;
                currentLetterCommsFillBar2.rectTransform.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Horizontal, newMinMax);
                currentLetterCommsFillBar2.rectTransform.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Vertical, newMinMax);
            }
        }

        bool IsAnyoneListeningToMe()
        {
            // Destroyed Unity objects test false here and are skipped.
            for (int i = 0; i < talkersRegistered.Count; i++)
            {
                if (talkersRegistered[i] && talkersRegistered[i].IAmListeningForComms())
                    return true;
            }
            return false;
        }

        public void RegisterTalker(CommunicationStatesBase talker, bool registerMe)
        {
            if (registerMe)
            {
                // Adding twice or removing an absent talker does nothing.
                if (!talkersRegistered.Contains(talker))
                {
                    talkersRegistered.Add(talker);
                }
            }
            else
            {
                if (talkersRegistered.Contains(talker))
                {
                    talkersRegistered.Remove(talker);
                }
            }
        }

        //DEBUG
        public override bool GetDebug(out string text)
        {
            text = "";

            // Dereferences communicationSequenceManager directly, so this needs it to be assigned,
            // unlike OnUpdate.
            text += $"Talk:{communicationSequenceManager.GetUserInputDebugTextLines()}\n";
            text += $"Power:{currentPower.ToString()} State:{CurrentState.ToString()} {(int)(currentIntensity * 100)}% {chargeTimer} {burstChargeTime}";

            
            if (lastInteractionItems.Count > 0)
            {
                string list = "";
                for(int i=0;i<lastInteractionItems.Count;i++)
                {
                    // Destroyed or null entries are listed as <NULL>.
                    list += $"{((lastInteractionItems[i] != null) ? lastInteractionItems[i].name : "<NULL>")} ";
                }
                text += $"\nRedBurst on {((lastRedBurstInteractionItem) ? lastRedBurstInteractionItem.name : "no_item")} @:{list}s\n{timeSinceRedBurstInteraction}";

            }
            
            return true;
        }
    }
}
