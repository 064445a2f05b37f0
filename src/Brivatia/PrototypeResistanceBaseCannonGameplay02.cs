/*
 * Runs a looping machine sequence each frame. Blue and red charge inputs, or both held together as
 * purple, spawn fuel blocks that melt under a waterfall into a bucket. The full bucket drops an
 * elevator, a red burst solidifies a sediment chunk, a hatch opens and lets the chunk fall, and
 * purple charge makes it explode before the cycle starts again. Update waits for a camera manager
 * and then calls each subsystem in a fixed order, and they share state through this component's
 * fields. The explosion count drives the background axles, lights, pool particles and camera. The
 * nested Glow, LerpedGlow and Slider helpers must be initialised, which Start does, before their
 * per-frame methods run.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

namespace brivatia
{
public class PrototypeResistanceBaseCannonGameplay02 : MonoBehaviour
{
    #region Inspector
    // Fuel Block Settings
    [Header("Fuel Blocks")]
    public Rigidbody FuelBlockPrefab;
    /// <summary>
    /// Each spawned fuel block is placed at this transform's position and rotation and parented to
    /// its parent.
    /// </summary>
    public Transform FuelBlocksSpawnHere;
    /// <summary>
    /// Only the oldest fuel block is tested, and it can melt once its position y is below this
    /// transform's y.
    /// </summary>
    public Transform fuelBlocksCanMeltBelowThisPoint;
    /// <summary>
    /// The spawn cap shrinks as the bucket fills: with 10 and bucketFill 0.45, (int)(10 * 0.55) = 5
    /// blocks at most.
    /// </summary>
    public int MaxNumberOfFuelBlocks;
    /// <summary>
    /// HP drained per second from the oldest block while the black waterfall emits. HP starts at 1,
    /// so a value of 0.5 destroys one block every two seconds.
    /// </summary>
    public float FuelBlockDestructionSpeed;
    /// <summary>
    /// Seconds after level load before blocks spawn or the waterfall can start.
    /// </summary>
    public float fuelBlocksStartAppearingAtTime = 5f;
    public float MinTimeBetweenFuelBlocks = 0.5f;
    /// <summary>
    /// HP of the oldest block only, in 0..1. It is reset to 1 when that block is destroyed or when
    /// no block is in the melt zone.
    /// </summary>
    float CurrentFuelBlockHP;


    // Liquid Sediment Settings
    [Header("Liquid sediment waterfall")]
    public float redBurstRequiresHoldTime = 0.5f;
    /// <summary>
    /// Seconds for burst power to drain from 1 to 0. A new burst cannot charge until the power
    /// reaches 0.
    /// </summary>
    public float redBurstCooldown = 3f;
    public ParticleSystem waterfallParticlesBlack;
    public ParticleSystem waterfallParticlesBlue;

    [Header("Bucket")]
    public float minTriggerHoldTimeBeforeMeltingStarts = 0.4f;
    /// <summary>
    /// Fill speed per second at an empty bucket. It lerps toward bucketFillSpeedAtWidestPoint as
    /// fill approaches bucketWidestPoint.
    /// </summary>
    public float bucketFillSpeedAtBase = 1;
    public float bucketFillSpeedAtWidestPoint = 0.1f;
    /// <summary>
    /// SmoothDamp time that bucketFillSmoothed uses to follow bucketFill. The smoothed value drives
    /// the mask and the elevator.
    /// </summary>
    public float bucketFillDamping = 1;
    /// <summary>
    /// Normalized fill level where fill speed is slowest and where elevator force stops being
    /// scaled down.
    /// </summary>
    public float bucketWidestPoint = 0.7f;
    public List<ParticleSystem> bucketParticles = new List<ParticleSystem>();
    public float elevatorMaxTravelDistance = 2;
    /// <summary>
    /// Normalized height the elevator eases to at full fill before the snap. With 0.1 and force 0.5
    /// the target is 1 - 0.5 * 0.9 = 0.55.
    /// </summary>
    public float elevatorSnapsDownAtHeight = 0.1f;
    /// <summary>
    /// Fraction of the downward speed reversed on the first contact at the bottom. The second
    /// contact stops the elevator.
    /// </summary>
    public float elevatorBounce = 0.5f;

    [Header("Red burst")]
    public ParticleSystem redBurstParticles;
    public Light redLightForLiquidSediment;
    public float redLightForLiquidSedimentBrightness;
    /// <summary>
    /// Red burst charge in 0..1. It also drives the red cable glow and the red light.
    /// </summary>
    float currentRedBurstPower;
    public Transform bucketParticleMask;


    // Machinery Settings
    [Header("Hatch")]
    public List<Slider> thingsWhichSlideLeft = new List<Slider>();
    public List<Slider> thingsWhichSlideRight = new List<Slider>();
    public float hatchMaxDistance = 2;
    public float hatchAccelerationOut = 2;
    public float hatchAccelerationIn = 2;
    public float hatchBounceMultiplier = 0.5f;
    /// <summary>
    /// Seconds after the chunk appears before the hatch opens.
    /// </summary>
    public float hatchDelayBeforeOpening = 1;
    /// <summary>
    /// Further seconds after opening before the chunk is handed to physics.
    /// </summary>
    public float hatchDelayBeforeSedimentFalls = 1.5f;
    /// <summary>
    /// Further seconds after release before the hatch closes. This is only checked in
    /// AwaitingPurpleBurst.
    /// </summary>
    public float hatchClosesAfter = 2;
    public ParticleSystem hatchDustWhenOpening;
    [Header("Elevator")]
    public Transform elevatorTransform;
    public float elevatorSpeed;
    public float elevatorDamping;
    /// <summary>
    /// Downward acceleration, in normalized height per second squared, applied while the full
    /// bucket snaps the elevator down.
    /// </summary>
    public float elevatorGravityDuringSnap;


    // Sediment Chunk Animation Settings
    [Header("Sediment Chunk Animation")]
    public List<MeshRenderer> ChunkRenderers = new List<MeshRenderer>();
    public Rigidbody ChunkRigidbody;
    public ParticleSystem ChunkLightningVFX;
    /// <summary>
    /// Seconds over which chunk gravity ramps from 0 to ChunkGravity.
    /// </summary>
    public float TimeForChunkGravityToKickIn = 1f;
    public float ChunkGravity = 250f;
    public Transform ChunkAttractPoint;
    public float ChunkAttractForce = 100f;
    /// <summary>
    /// Below this distance, or once the chunk is at or below the attract point's height, a pull
    /// toward the point replaces gravity.
    /// </summary>
    public float ChunkAttractForceReplacesGravityAtDistance = 3f;
    public float ChunkAttractForceNoise = 0.5f;
    public float ChunkAttractForceNoiseSpeed = 2f;
    public Transform ChunkShakeTransform;
    public FlickerSettings ChunkPositionShake;
    public FlickerSettings ChunkScaleShake;

    [Header("Sediment Chunk Effects")]
    public float ChunkIsAffectedByPurplePowerAtDistance = 3f;    
    public float ChunkFissureBrightness = 2f;
    public float ChunkRedCoolDuration = 4f;
    /// <summary>
    /// Floor for chunkRedCharge after cooling. The red glow therefore never fades below this.
    /// </summary>
    public float ChunkRedMinBrightness = 0.2f;
    public float ChunkPurpleChargeDuration = 4f;
    public float ChunkPurpleCoolDuration = 2f;
    public Glow ChunkGlowWhenChargedRed;
    public Glow ChunkGlowWhenChargedPurple;
    public LerpedGlow ChunkGlowLerped;
    public List<MeshRenderer> ChunkFissureMeshes = new List<MeshRenderer>();
    public ParticleSystem ChunkLevitationClouds;
    public List<ParticleSystemReceiver> ParticlesToPlayWhileChargingBlue = new List<ParticleSystemReceiver>();
    public List<ParticleSystemReceiver> ParticlesToPlayWhileChargingRed = new List<ParticleSystemReceiver>();
    public List<ParticleSystemReceiver> ParticlesToPlayWhileChargingPurple = new List<ParticleSystemReceiver>();
    /// <summary>
    /// One material shared by every fissure mesh, recoloured each frame from ChunkGlowLerped.
    /// </summary>
    Material ChunkFissureMaterial;

    [Header("Cables")]
    public Material TemplateEmissiveMaterial;
    public Glow BlueGlow;
    public Glow RedCableGlow;
    public Glow PurpleCableGlow;

    
    // Explosion
    [Header("Explosion")]
    public List<ParticleSystem> ExplosionParticles = new List<ParticleSystem>();
    public Light ExplosionLight;
    public float ExplosionLightMaxBrightness = 10000f;
    public float ExplosionLightAnimationDuration = 0.3f;
    /// <summary>
    /// Sampled over 0..1 of ExplosionLightAnimationDuration and held at its end value afterwards.
    /// Because the timer starts at 9999, the light sits at the curve's end value before any
    /// explosion too.
    /// </summary>
    public AnimationCurve ExplostionLightCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    public List<GameObject> ThingsToEnabledInExplosion = new List<GameObject>();


    [Header("Camera Shake")]
    CameraManager cameraManager;
    public CameraShakeSettings cameraShakeWhenElevatorLowers;
    public CameraShakeSettings cameraShakeWhenSedimentIsSolidified;
    public CameraShakeSettings cameraShakeForExplosion;


    // Cosmetic Machinery
    [Header("Cosmetic Machinery")]
    public Transform AxelLeft;
    public Transform AxelRight;
    public Transform AxelTopLeft;
    public Transform AxelTopRight;
    /// <summary>
    /// Target axle speed added per explosion, in degrees per second, clamped to AxelMaxSpeed.
    /// </summary>
    public float AxelSpeedIncreaseAfterExplosion = 20;
    public float AxelMaxSpeed = 100;
    public float AxelSpeedSmoothing = 2;
    float CurrentAxelSpeed;
    float CurrentAxelSpeedVelocity;
    float CurrentAxelAngle;
    public List<Light> AxelLights;
    public float AxelLightIntensityAfterOneExplosion;
    public float AxelLightIntensityAfterFiveExplosions;
    public FlickerSettings AxelLightFlickerAfterOneExplosion;
    public FlickerSettings AxelLightFlickerAfterFiveExplosions;
    public Glow PurpleGlowAfterExplosions;


    // Camera
    [Header("Camera")]
    public Transform CameraToMove;
    public Transform CameraPositionWhenIntroStarts;
    public Transform CameraFinalPosition;
    public float CameraDampingDuringIntro = 2;
    /// <summary>
    /// The camera reaches CameraFinalPosition at this many explosions. With 5 and two explosions it
    /// aims 40% of the way there.
    /// </summary>
    public int CameraMovesToFinalPointAfterNumberOfExplosions = 5;
    public float CameraDampingAfterIntro = 4;


    // Sediment pool
    [Header("Sediment pool")]
    public List<ParticleSystemReceiver> SedimentPoolParticles = new List<ParticleSystemReceiver>();

    [Header("Debug options")]
    public float DebugOverrideChunkRedCharge = -1f;
    public float DebugOverrideChunkPurpleCharge = -1f;
    #endregion


    #region Local Vars
    [Header("WIP Text")]
    public GameObject TextToShowAfterCompletion;
    public float DebugExplosionLightOverride;
    public bool DebugTestAxelSpeed;

    /// <summary>
    /// Blue held alone charges blue. Held together with red, both count as purple.
    /// </summary>
    InputControllerSomerville.eControlType blueChargeInput = InputControllerSomerville.eControlType.ContextActionPrimaryCharge;
    InputControllerSomerville.eControlType redChargeInput = InputControllerSomerville.eControlType.ContextActionSecondaryCharge;
    GameplayState gameplayState;
    float blueInputValue;
    float redInputValue;
    float purpleInputValue;

    List<Rigidbody> FuelBlocksCreated = new List<Rigidbody>();
    bool fuelBlockIsReadyToMelt;
    float timeSinceCreatedLastFuelBlock;
    float bucketFill;
    float bucketFillSmoothed;
    float bucketFillSmoothedVelocity;
    /// <summary>
    /// Seconds since a particle last hit this object. It starts at 9999 so the bucket cannot fill
    /// before the first hit.
    /// </summary>
    float timeSinceParticlesHitBucket;
    float timeSinceStartedChargingBlue;
    /// <summary>
    /// Local y at normalized height 1. The lowered height is elevatorMaxTravelDistance below it.
    /// </summary>
    float elevatorHeightWhenRaised;
    float elevatorHeightWhenLowered;
    /// <summary>
    /// Elevator height normalized so that 0 is lowered and 1 is raised.
    /// </summary>
    float elevatorHeightNormalizedSmoothed;
    float elevatorVelocity;
    bool elevatorHasBounced;
    bool redBurstIsCoolingDown;
    /// <summary>
    /// False right after a burst and set true on any frame red input is 0, so the trigger must be
    /// released before charging again.
    /// </summary>
    bool rightTriggerHasBeenReleasedSinceBurst;
    /// <summary>
    /// Set in UpdateInputValues, read later in the same frame by UpdateGameplayState, and cleared
    /// at the end of Update.
    /// </summary>
    bool redBurstHappenedOnThisFrame;
    bool hatchHasBounced;
    float hatchDistanceNormalized;
    float hatchVelocity;
    bool hatchShouldBeOpen;
    /// <summary>
    /// Captured in Start. The chunk is returned here every time it is solidified.
    /// </summary>
    Vector3 chunkInitialPosition;
    Quaternion chunkInitialRotation;
    float chunkRedCharge;
    float chunkPurpleCharge;
    float timeSinceSedimentChunkCreated;
    float timeSinceChunkExploded;
    /// <summary>
    /// Drives the completion text, axle speed and lights, pool particles and camera target.
    /// </summary>
    int numberOfSedimentsExploded;
    Vector3 currentCameraTargetPosition;
    Vector3 cameraVelocity;
    Vector3 defaultCameraPosition;

    #endregion

    #region Setup
    /// <summary>
    /// Caches the elevator range and the chunk's rest pose and initialises every glow and slider,
    /// since their later calls rely on the generated material or the stored position. It then hides
    /// the chunk as a kinematic body and moves the camera to the intro position. The 9999 timers
    /// make every "time since" check treat its event as long past.
    /// </summary>
    void Start()
    {
        elevatorHeightWhenRaised = elevatorTransform.localPosition.y;
        elevatorHeightWhenLowered = elevatorHeightWhenRaised - elevatorMaxTravelDistance;
        timeSinceParticlesHitBucket = 9999f;
        timeSinceSedimentChunkCreated = 9999f;
        timeSinceChunkExploded = 9999f;
        elevatorHeightNormalizedSmoothed = 1f;

        BlueGlow            .Init(TemplateEmissiveMaterial, "BlueGlow");
        RedCableGlow        .Init(TemplateEmissiveMaterial, "RedCableGlow");
        PurpleCableGlow     .Init(TemplateEmissiveMaterial, "PurpleCableGlow");
        ChunkGlowWhenChargedRed   .Init(TemplateEmissiveMaterial, "ChunkGlowWhenChargedRed");
        ChunkGlowWhenChargedPurple.Init(TemplateEmissiveMaterial, "ChunkGlowWhenChargedPurple");
        ChunkGlowLerped           .Init(TemplateEmissiveMaterial, "ChunkGlowLerped");
        PurpleGlowAfterExplosions.Init(TemplateEmissiveMaterial, "PurpleGlowAfterExplosions");

        foreach (Slider slider in thingsWhichSlideLeft)
            slider.Init();
        foreach (Slider slider in thingsWhichSlideRight)
            slider.Init();

        chunkInitialPosition = ChunkRigidbody.position;
        chunkInitialRotation = ChunkRigidbody.rotation;
        ChunkRigidbody.useGravity = false;
        ChunkRigidbody.isKinematic = true;
        SetSedimentChunkVisible(false);

        foreach (ParticleSystem ps in bucketParticles)
            ps.Play();
        
        // A separate instance, so colour changes do not alter the shared template.
        ChunkFissureMaterial = new Material(TemplateEmissiveMaterial);
        ChunkFissureMaterial.SetFloat("_UseEmissiveIntensity", 0);

        foreach (MeshRenderer mr in ChunkFissureMeshes)
            mr.material = ChunkFissureMaterial;

        CurrentFuelBlockHP = 1f;

        // Clones are activated explicitly after Instantiate in UpdateFuelBlocks.
        FuelBlockPrefab.gameObject.SetActive(false);

        // The default position is the camera target until the first explosion. The camera starts
        // at the intro point and damps toward it.
        defaultCameraPosition = CameraToMove.position;
        CameraToMove.position = CameraPositionWhenIntroStarts.position;
        TextToShowAfterCompletion.SetActive(false);
    }
    #endregion

    // Gameplay Logic, Rendering, and Triggers Update

    #region Update
    void Update()
    {
        // Until the camera manager is found, no gameplay runs, not even input.
        if (!cameraManager)
        {
            if (AppManagerSomerville.IsGameReady)
                cameraManager = AppManagerSomerville.singleton.gameStatus.cameraManager;

            return;
        }

        // Input is read first so every later step sees this frame's values. Elevator runs before
        // the state update so the bounce flag is current when FillingBucket checks it.
        UpdateInputValues();
        UpdateFuelBlocks();
        UpdateSedimentWaterfall();
        UpdateCables();    
        UpdateHatch();
        UpdateElevator();
        UpdateGameplayState();
        UpdateSolidSediment();
        UpdateExplosionLight();
        UpdateBackgroundMachinery();
        UpdateSedimentPool();
        UpdateCamera();

        DebugTestCameraShake();

        // Shown once more than four chunks have exploded, and never hidden again here.
        if (numberOfSedimentsExploded > 4)
            TextToShowAfterCompletion.SetActive(true);

        // Advanced after the state step reads it. OnParticleCollision sets it back to 0 between
        // frames.
        timeSinceParticlesHitBucket  += Time.deltaTime; // reset in OnParticleCollision
        redBurstHappenedOnThisFrame = false;
    }

    /// <summary>
    /// Reads blue and red and converts simultaneous presses into purple, for example blue 0.3 and
    /// red 0.8 give purple 0.8 with blue and red zeroed. It then charges or drains red burst power
    /// and tracks how long blue has been held alone. When input is not allowed, last frame's values
    /// are kept.
    /// </summary>
    void UpdateInputValues()
    {
        bool bluePressedOnThisFrame = false;
        bool redPressedOnThisFrame = false;

        if (IsPlayerInputAllowed())
        {
            blueInputValue = GetInput(blueChargeInput, out bluePressedOnThisFrame);
            redInputValue = GetInput(redChargeInput, out redPressedOnThisFrame);

            if (blueInputValue > 0.1f && redInputValue > 0.1f)
            {
                purpleInputValue = Mathf.Max(blueInputValue, redInputValue);
                blueInputValue = 0f;
                redInputValue = 0f;
            }
            else
            {
                purpleInputValue = 0f;
            }
        }

        // Reset every frame, so the red light is lit only while charging in AwaitingRedBurst.
        redLightForLiquidSediment.intensity = 0;

        // Charging needs the cooldown finished and the trigger released since the last burst.
        // Otherwise power drains.
        if (redInputValue > 0 && !redBurstIsCoolingDown && rightTriggerHasBeenReleasedSinceBurst)
        {
            // With a hold time of 0.5 and full input, power reaches 1 in 0.5 s. Mathf.Max avoids
            // dividing by zero.
            currentRedBurstPower += redInputValue * Time.deltaTime / Mathf.Max(redBurstRequiresHoldTime, 0.0001f);

            if (gameplayState == GameplayState.AwaitingRedBurst)
                redLightForLiquidSediment.intensity = redLightForLiquidSedimentBrightness * currentRedBurstPower;

            // Power can build in any state, but a burst fires only in AwaitingRedBurst.
            if (currentRedBurstPower >= 1f && gameplayState == GameplayState.AwaitingRedBurst)
            {
                redBurstHappenedOnThisFrame = true;
                redBurstParticles.Play();

                redBurstIsCoolingDown = true;
                rightTriggerHasBeenReleasedSinceBurst = false;
            }
        }
        else
        {
            // With a cooldown of 3, full power drains in 3 s, and the cooldown ends only when
            // power reaches 0.
            currentRedBurstPower -= Time.deltaTime / Mathf.Max(redBurstCooldown, 0.0001f);

            if (currentRedBurstPower <= 0)
                redBurstIsCoolingDown = false;
        }

        currentRedBurstPower = Mathf.Clamp01(currentRedBurstPower);

        if (redInputValue <= 0)
            rightTriggerHasBeenReleasedSinceBurst = true;

        // Blue is zeroed while purple, so holding both restarts the blue hold timer.
        if (blueInputValue > 0f)
            timeSinceStartedChargingBlue += Time.deltaTime;
        
        else
            timeSinceStartedChargingBlue = 0f;
    }

    bool IsPlayerInputAllowed()
    {
        if (AppManagerSomerville.IsGameAndMainPlayerReady && AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Queries the current controller twice: once for the pressed-this-frame flag, returned through
    /// the out parameter, and once for the held value, which is returned. The float from the first
    /// query is discarded.
    /// </summary>
    private float GetInput(InputControllerSomerville.eControlType input, out bool pressedOnThisFrame)
    {
        float pressedOnThisFrame_float;
        pressedOnThisFrame = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out pressedOnThisFrame_float, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
        AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out var heldValue, InputControllerSomerville.eTrigger.OnHeld);
        return heldValue;
    }

    /// <summary>
    /// Advances the four-state cycle FillingBucket, AwaitingRedBurst, DroppingSolidSediment,
    /// AwaitingPurpleBurst and back to FillingBucket. Each case reacts to flags and timers set by
    /// the other Update steps earlier in the frame.
    /// </summary>
    void UpdateGameplayState()
    {
        switch (gameplayState)
        {
            case GameplayState.FillingBucket:

                UpdateBucketFill();

                // Waits half a second after an explosion, then for the elevator to bounce or reach
                // the bottom.
                if (timeSinceChunkExploded > 0.5f && (elevatorHasBounced || elevatorHeightNormalizedSmoothed <= 0))
                {
                    Debug.Log($"Set state to {GameplayState.AwaitingRedBurst}");
                    gameplayState = GameplayState.AwaitingRedBurst;
                }

                break;

            case GameplayState.AwaitingRedBurst:

                if (redBurstHappenedOnThisFrame)
                {
                    foreach (ParticleSystem ps in bucketParticles)
                        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

                    // Pins the elevator at the bottom with no motion while the chunk sequence
                    // runs.
                    elevatorHeightNormalizedSmoothed = 0;
                    elevatorVelocity = 0;

                    timeSinceSedimentChunkCreated = 0;
                    SetSedimentChunkVisible(true);

                    ChunkRigidbody.position = chunkInitialPosition;
                    ChunkRigidbody.rotation = chunkInitialRotation;
                    ChunkRigidbody.velocity = Vector3.zero;
                    ChunkRigidbody.angularVelocity = Vector3.zero;
                    // The chunk starts fully red and cools toward ChunkRedMinBrightness.
                    chunkRedCharge = 1;

                    cameraShakeWhenSedimentIsSolidified.TriggerShake(cameraManager);

                    gameplayState = GameplayState.DroppingSolidSediment;
                    Debug.Log($"Set state to {GameplayState.DroppingSolidSediment}");
                }

                break;

            case GameplayState.DroppingSolidSediment:

                UpdateSolidSediment();

                timeSinceSedimentChunkCreated += Time.deltaTime;

                // These are separate branches, so opening the hatch and releasing the chunk always
                // happen on different frames.
                if (timeSinceSedimentChunkCreated > hatchDelayBeforeOpening && !hatchShouldBeOpen)
                {
                    hatchShouldBeOpen = true;
                }
                else if (timeSinceSedimentChunkCreated > hatchDelayBeforeOpening + hatchDelayBeforeSedimentFalls && ChunkRigidbody.isKinematic)
                {
                    ChunkRigidbody.isKinematic = false;
                }

                // Only after release is the distance to the attract point checked.
                if (!ChunkRigidbody.isKinematic && Vector3.Distance(ChunkRigidbody.position, ChunkAttractPoint.position) < ChunkIsAffectedByPurplePowerAtDistance)
                {
                    gameplayState = GameplayState.AwaitingPurpleBurst;
                    Debug.Log($"Set state to {GameplayState.AwaitingPurpleBurst}");
                    ChunkLevitationClouds.Play();
                }

                break;

            case GameplayState.AwaitingPurpleBurst:

                timeSinceSedimentChunkCreated += Time.deltaTime;

                if (hatchShouldBeOpen && timeSinceSedimentChunkCreated > hatchDelayBeforeOpening + hatchDelayBeforeSedimentFalls + hatchClosesAfter)
                {
                    hatchShouldBeOpen = false;
                }

                // Once the hatch is fully closed, the bucket is emptied and its mask is reset.
                if (hatchDistanceNormalized <= 0)
                {
                    bucketFill = 0f;
                    bucketFillSmoothed = 0f;
                    bucketFillSmoothedVelocity = 0f;
                    bucketParticleMask.localScale = Vector3.one;
                }

                // chunkPurpleCharge is built up by purple input in UpdateSolidSediment.
                if (chunkPurpleCharge >= 1)
                {
                    foreach (ParticleSystem ps in ExplosionParticles)
                        ps.Play();

                    cameraShakeForExplosion.TriggerShake(cameraManager);

                    foreach (GameObject go in ThingsToEnabledInExplosion)
                        go.SetActive(true);

                    numberOfSedimentsExploded++;

                    timeSinceChunkExploded = 0;

                    ChunkRigidbody.isKinematic = true;
                    SetSedimentChunkVisible(false);
                    ChunkLevitationClouds.Stop();

                    gameplayState = GameplayState.FillingBucket;
                    // Cleared so the FillingBucket exit check needs a fresh bounce or the height
                    // at 0.
                    elevatorHasBounced = false;

                    foreach (ParticleSystem ps in bucketParticles)
                        ps.Play();

                    Debug.Log($"Set state to {GameplayState.FillingBucket}");
                }

                break;
        }
    }

    /// <summary>
    /// The waterfall plays only while filling, with blue held past the threshold, the bucket not
    /// full, the start time passed, and either a block in the melt zone or no blocks at all. In
    /// every other case it is stopped. Play and Stop are called only on a change, so emission is
    /// not restarted each frame.
    /// </summary>
    void UpdateSedimentWaterfall()
    {
        if (gameplayState == GameplayState.FillingBucket && blueInputValue > 0f && bucketFill < 1f && timeSinceStartedChargingBlue > minTriggerHoldTimeBeforeMeltingStarts && Time.timeSinceLevelLoad > fuelBlocksStartAppearingAtTime)
        {
            if (fuelBlockIsReadyToMelt || FuelBlocksCreated.Count == 0)
            {
                if (!waterfallParticlesBlack.isEmitting)
                {
                    waterfallParticlesBlack.Play();
                    waterfallParticlesBlue.Play();
                }

                return;
            }
        }

        if (waterfallParticlesBlack.isEmitting)
        {
            waterfallParticlesBlack.Stop();
            waterfallParticlesBlue.Stop();
        }
    }

    /// <summary>
    /// Fill speed lerps from bucketFillSpeedAtBase at empty to bucketFillSpeedAtWidestPoint at the
    /// widest point. For example, base 1, widest 0.1, widest point 0.7 and fill 0.35 give a lerp
    /// factor of 0.5 and 0.55 per second. Fill only rises while particles have hit within the last
    /// 0.2 s.
    /// </summary>
    void UpdateBucketFill()
    {
        float bucketFillSpeed;

        if (bucketFillSmoothed < bucketWidestPoint)
        {
            bucketFillSpeed = Mathf.Lerp(bucketFillSpeedAtBase, bucketFillSpeedAtWidestPoint, Mathf.Clamp01(bucketFillSmoothed / bucketWidestPoint));
        }
        else
        {
            bucketFillSpeed = Mathf.Lerp(bucketFillSpeedAtWidestPoint, bucketFillSpeedAtBase, Mathf.Clamp01(bucketFillSmoothed - bucketWidestPoint) / bucketWidestPoint);
        }

        if (timeSinceParticlesHitBucket < 0.2f)
        {
            bucketFill = Mathf.Clamp01(bucketFill + Time.deltaTime * bucketFillSpeed);
        }

        bucketFillSmoothed = Mathf.SmoothDamp(bucketFillSmoothed, bucketFill, ref bucketFillSmoothedVelocity, bucketFillDamping);

        // The mask's y scale shrinks as the smoothed fill rises. At zero fill it uses 2 instead.
        if (bucketFill > 0)
            bucketParticleMask.localScale = new Vector3(1, 1 - bucketFillSmoothed, 1);
        else
            bucketParticleMask.localScale = new Vector3(1, 2, 1);
    }

    /// <summary>
    /// Normal mode damps the height toward a target set by fill. Snap mode, with a full bucket at
    /// least 1 s after an explosion, applies gravity, bounces once at the bottom with dust and a
    /// camera shake, then stops. The result is written to elevatorTransform's local y.
    /// </summary>
    void UpdateElevator()
    {
        float elevatorForce; // more pronounced at first.

        if (bucketFillSmoothed < bucketWidestPoint)
        {
            // Below the widest point, force is scaled down quadratically: widest 0.7 and fill 0.35
            // give 0.35 * 0.5 = 0.175.
            elevatorForce = bucketFillSmoothed * Mathf.Clamp01(bucketFillSmoothed / bucketWidestPoint);
        }
        else
        {
            elevatorForce = bucketFillSmoothed;
        }

        if (bucketFill >= 0.999f && timeSinceChunkExploded >= 1f)
        {
            elevatorVelocity -= elevatorGravityDuringSnap * Time.deltaTime;

            elevatorHeightNormalizedSmoothed += elevatorVelocity * Time.deltaTime;
            elevatorHeightNormalizedSmoothed = Mathf.Clamp01(elevatorHeightNormalizedSmoothed);

            // Only the first contact reverses velocity and triggers effects. Later contacts zero
            // it.
            if (elevatorHeightNormalizedSmoothed == 0 && timeSinceChunkExploded > 0.5f)
            {
                if (!elevatorHasBounced)
                {
                    elevatorVelocity = -elevatorVelocity * elevatorBounce;
                    elevatorHasBounced = true;
                    hatchDustWhenOpening.Play();
                    cameraShakeWhenElevatorLowers.TriggerShake(cameraManager);
                }
                else
                {
                    elevatorVelocity = 0f;
                }
            }
        }
        else
        {
            float targetHeight = 1f - elevatorForce * (1f - elevatorSnapsDownAtHeight);
            elevatorHeightNormalizedSmoothed = Mathf.SmoothDamp(elevatorHeightNormalizedSmoothed, targetHeight, ref elevatorVelocity, elevatorDamping);
            // Leaving snap mode re-arms the bounce for the next descent.
            elevatorHasBounced = false;
        }

        // Local x and z are forced to 0.
        elevatorTransform.localPosition = new Vector3(0, Mathf.Lerp(elevatorHeightWhenLowered, elevatorHeightWhenRaised, elevatorHeightNormalizedSmoothed), 0);
    }

    /// <summary>
    /// Feeds each cable glow its input. Red brightness drops to 40% during cooldown. Blue receivers
    /// follow the smoothed blue glow, red receivers the raw red input, and purple receivers the
    /// purple glow times purple input.
    /// </summary>
    void UpdateCables()
    {
        BlueGlow.Update(blueInputValue);

        float redBrightness = currentRedBurstPower;
        if (redBurstIsCoolingDown) redBrightness *= 0.4f;
        RedCableGlow.Update(redBrightness);

        PurpleCableGlow.Update(purpleInputValue);

        foreach (ParticleSystemReceiver psr in ParticlesToPlayWhileChargingBlue)
            psr.OnReceive(BlueGlow.GetCurrentBrightnessLerp());

        foreach (ParticleSystemReceiver psr in ParticlesToPlayWhileChargingRed)
            psr.OnReceive(redInputValue);

        foreach (ParticleSystemReceiver psr in ParticlesToPlayWhileChargingPurple)
            psr.OnReceive(PurpleCableGlow.GetCurrentBrightnessLerp() * purpleInputValue);
    }

    /// <summary>
    /// Integrates hatch velocity. Opening accelerates outward, bounces once at full open by
    /// hatchBounceMultiplier, then holds. Closing accelerates inward and stops at 0. The clamp
    /// keeps the distance in 0..1.
    /// </summary>
    void UpdateHatch()
    {
        if (hatchShouldBeOpen)
        {
            if (hatchDistanceNormalized >= 1)
            {
                if (!hatchHasBounced)
                {
                    hatchHasBounced = true;
                    hatchVelocity = -hatchVelocity * hatchBounceMultiplier;
                }
                else
                {
                    hatchVelocity = 0;
                }
            }
            else
            {
                hatchVelocity += hatchAccelerationOut * Time.deltaTime;
            }
        }
        else
        {
            hatchHasBounced = false;

            if (hatchDistanceNormalized <= 0)
            {
                hatchVelocity = 0;
            }
            else
            {
                hatchVelocity -= hatchAccelerationIn * Time.deltaTime;
            }
        }

        hatchDistanceNormalized = Mathf.Clamp01(hatchDistanceNormalized + hatchVelocity * Time.deltaTime);
        // With a max distance of 2 and normalized 0.5, left sliders sit at -1 and right sliders at
        // +1 local x.
        float hatchDistance = hatchDistanceNormalized * hatchMaxDistance;

        foreach (Slider slider in thingsWhichSlideLeft)
            slider.SetDistance(-hatchDistance);

        foreach (Slider slider in thingsWhichSlideRight)
            slider.SetDistance(hatchDistance);
    }

    /// <summary>
    /// Spawns blocks while filling and melts them in spawn order, since index 0 is the oldest
    /// block. Only the oldest block can melt, and only while the waterfall emits.
    /// </summary>
    void UpdateFuelBlocks()
    {
        if (Time.timeSinceLevelLoad < fuelBlocksStartAppearingAtTime)
            return;

        // Truncation rounds down, so the cap reaches 0 before the bucket is full.
        int currentMaxNumberOfFuelBlocks = (int)(MaxNumberOfFuelBlocks * (1 - bucketFill));

        // A spawn also needs MinTimeBetweenFuelBlocks since the last spawn and the elevator above
        // 30% height.
        if (gameplayState == GameplayState.FillingBucket &&
            FuelBlocksCreated.Count < currentMaxNumberOfFuelBlocks &&
            timeSinceCreatedLastFuelBlock > MinTimeBetweenFuelBlocks &&
            elevatorHeightNormalizedSmoothed > 0.3f)
        {
            GameObject go = GameObject.Instantiate(FuelBlockPrefab.gameObject, FuelBlocksSpawnHere.position, FuelBlocksSpawnHere.rotation, FuelBlocksSpawnHere.parent);
            go.SetActive(true);
            FuelBlocksCreated.Add(go.GetComponent<Rigidbody>());

            timeSinceCreatedLastFuelBlock = 0f;
        }


        if (FuelBlocksCreated.Count > 0 && FuelBlocksCreated[0].position.y < fuelBlocksCanMeltBelowThisPoint.position.y)
        {
            fuelBlockIsReadyToMelt = true;

            if (waterfallParticlesBlack.isEmitting)
            {
                CurrentFuelBlockHP -= Time.deltaTime * FuelBlockDestructionSpeed;

                if (CurrentFuelBlockHP <= 0f)
                {
                    Destroy(FuelBlocksCreated[0].gameObject);
                    FuelBlocksCreated.RemoveAt(0);
                    CurrentFuelBlockHP = 1f;
                }
            }
            else if (gameplayState != GameplayState.FillingBucket && blueInputValue > 0.5f)
            {
                Destroy(FuelBlocksCreated[0].gameObject);
                FuelBlocksCreated.RemoveAt(0);
            }
        }
        else
        {
            fuelBlockIsReadyToMelt = false;
            CurrentFuelBlockHP = 1;
        }

        // Also runs on frames with no spawn, so the spacing timer keeps growing.
        timeSinceCreatedLastFuelBlock += Time.deltaTime;
    }

    /// <summary>
    /// Moves and colours the chunk. Above and far from the attract point it falls under ramping
    /// gravity; otherwise it is pulled toward the point, with the force applied at a noise-offset
    /// point so it also twists. Red charge cools to a floor, and purple charge rises with purple
    /// input and decays without it. Both charges then blend the glow materials, set the fissure
    /// colours and scale the shake.
    /// </summary>
    void UpdateSolidSediment()
    {
        float distanceFromChunkToElevator = Vector3.Distance(ChunkRigidbody.position, ChunkAttractPoint.position);

        // Control attract force or gravity
        if (ChunkRigidbody.transform.position.y > ChunkAttractPoint.transform.position.y && distanceFromChunkToElevator > ChunkAttractForceReplacesGravityAtDistance)
        {
            // With a 1 s ramp, half a second after creation gives half gravity.
            float gravity = ChunkGravity * Mathf.Clamp01(timeSinceSedimentChunkCreated / TimeForChunkGravityToKickIn);
            ChunkRigidbody.AddForce(Vector3.down * gravity);
        }
        else
        {
            float time = Time.timeSinceLevelLoad * ChunkAttractForceNoiseSpeed;
            // Each Perlin sample minus 0.5 gives an offset of roughly -0.5..0.5 per axis.
            Vector3 noise = new Vector3(Mathf.PerlinNoise(time, 0) - 0.5f, Mathf.PerlinNoise(0, time) - 0.5f, Mathf.PerlinNoise(time * 1.1f, 0) - 0.5f);

            Vector3 centerPoint = ChunkRigidbody.position + noise * ChunkAttractForceNoise;
            Vector3 targetForce = (ChunkAttractPoint.position - centerPoint) * ChunkAttractForce;

            ChunkRigidbody.AddForceAtPosition(targetForce, centerPoint);
        }

        // Cool or Set Red Brightness
        if (chunkRedCharge > 0)
        {
            chunkRedCharge -= Time.deltaTime / ChunkRedCoolDuration;
        }

        // The floor keeps the chunk faintly red after cooling.
        chunkRedCharge = Mathf.Max(chunkRedCharge, ChunkRedMinBrightness);

        // Charge Purple
        if (purpleInputValue > 0)
            chunkPurpleCharge += Time.deltaTime * purpleInputValue / ChunkPurpleChargeDuration;
        else
            chunkPurpleCharge -= Time.deltaTime / ChunkPurpleCoolDuration;

        // Do the changes, set Fissure Material, also shake
        if (DebugOverrideChunkRedCharge > 0)  chunkRedCharge  = DebugOverrideChunkRedCharge;
        if (DebugOverrideChunkPurpleCharge > 0) chunkPurpleCharge = DebugOverrideChunkPurpleCharge;

        // Clamped after any debug override, so overrides above 1 still count as 1.
        chunkRedCharge  = Mathf.Clamp01(chunkRedCharge);
        chunkPurpleCharge = Mathf.Clamp01(chunkPurpleCharge);

        ChunkGlowWhenChargedRed.Update(chunkRedCharge);
        ChunkGlowWhenChargedPurple.Update(chunkPurpleCharge);
        // Blends from the red material to the purple material by purple charge.
        ChunkGlowLerped.Lerp(ChunkGlowWhenChargedRed.GetMaterial(), ChunkGlowWhenChargedPurple.GetMaterial(), chunkPurpleCharge);

        ChunkFissureMaterial.SetColor("_BaseColor", ChunkGlowLerped.GetMaterial().GetColor("_BaseColor") * ChunkFissureBrightness);
        ChunkFissureMaterial.SetColor("_EmissiveColor", ChunkGlowLerped.GetMaterial().GetColor("_EmissiveColor") * ChunkFissureBrightness);

        Vector3 targetShakePos = new Vector3();
        Vector3 targetShakeScale = new Vector3();

        // Both amplitudes scale with purple charge, so an uncharged chunk does not shake.
        float chunkPositionAmplitude = ChunkPositionShake.Amplitude * chunkPurpleCharge;
        float chunkScaleAmplitude = ChunkScaleShake.Amplitude * chunkPurpleCharge;

        // Different frequency multipliers per axis keep the axes out of step. The 0.5 halves the
        // swing.
        targetShakePos.x = chunkPositionAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * ChunkPositionShake.Frequency, 0) - 0.5f);
        targetShakePos.y = chunkPositionAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * ChunkPositionShake.Frequency * 1.1f, 0) - 0.5f);
        targetShakePos.z = chunkPositionAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * ChunkPositionShake.Frequency * 0.9f, 0) - 0.5f);

        targetShakeScale.x = chunkScaleAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * ChunkScaleShake.Frequency, 0) - 0.5f);
        targetShakeScale.y = chunkScaleAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * ChunkScaleShake.Frequency * 1.1f, 0) - 0.5f);
        targetShakeScale.z = chunkScaleAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * ChunkScaleShake.Frequency * 0.9f, 0) - 0.5f);

        ChunkShakeTransform.localPosition = targetShakePos;
        ChunkShakeTransform.localScale = Vector3.one + targetShakeScale;
    }

    /// <summary>
    /// Toggles the renderers and lightning effect only. Physics and kinematic state are changed by
    /// the caller.
    /// </summary>
    void SetSedimentChunkVisible(bool visible)
    {
        foreach (MeshRenderer rend in ChunkRenderers)
            rend.enabled = visible;

        if (visible)
        {
            ChunkLightningVFX.Play();
        }
        else
        {
            ChunkLightningVFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    /// <summary>
    /// This timer also gates the elevator snap and the FillingBucket exit, not just the light.
    /// </summary>
    void UpdateExplosionLight()
    {
        timeSinceChunkExploded += Time.deltaTime;
        ExplosionLight.intensity = ExplosionLightMaxBrightness * ExplostionLightCurve.Evaluate(Mathf.Clamp01(timeSinceChunkExploded / ExplosionLightAnimationDuration));
    }

    /// <summary>
    /// Called by the editor when inspector values change. It uses the cached raised height, which
    /// is 0 until Start runs.
    /// </summary>
    void OnValidate()
    {
        elevatorHeightWhenLowered = elevatorHeightWhenRaised - elevatorMaxTravelDistance;
    }
    #endregion

    #region Particle Detection
    /// <summary>
    /// Unity calls this for particle collisions involving this object, and any hit counts as
    /// filling the bucket.
    /// </summary>
    void OnParticleCollision(GameObject other)
    {
        timeSinceParticlesHitBucket = 0f;
    }
    #endregion

    #region Camera Shake
    /// <summary>
    /// Inspector toggles: each set flag fires its shake once and then clears itself.
    /// </summary>
    void DebugTestCameraShake()
    {
        if (cameraShakeWhenElevatorLowers.debugTest)
        {
            cameraShakeWhenElevatorLowers.debugTest = false;
            cameraShakeWhenElevatorLowers.TriggerShake(cameraManager);
        }
        if (cameraShakeWhenSedimentIsSolidified.debugTest)
        {
            cameraShakeWhenSedimentIsSolidified.debugTest = false;
            cameraShakeWhenSedimentIsSolidified.TriggerShake(cameraManager);
        }
        if (cameraShakeForExplosion.debugTest)
        {
            cameraShakeForExplosion.debugTest = false;
            cameraShakeForExplosion.TriggerShake(cameraManager);
        }
    }
    #endregion


    #region Background Machinery
    /// <summary>
    /// Axle speed target is AxelSpeedIncreaseAfterExplosion times the explosion count, clamped; for
    /// example 20 * 3 = 60 degrees per second. DebugTestAxelSpeed with no explosions still gives a
    /// target of 0.
    /// </summary>
    void UpdateBackgroundMachinery()
    {
        float targetSpeed = 0;

        if (numberOfSedimentsExploded > 0 || DebugTestAxelSpeed)
            targetSpeed = Mathf.Clamp(AxelSpeedIncreaseAfterExplosion * numberOfSedimentsExploded, 0, AxelMaxSpeed);

        CurrentAxelSpeed = Mathf.SmoothDamp(CurrentAxelSpeed, targetSpeed, ref CurrentAxelSpeedVelocity, AxelSpeedSmoothing);
        CurrentAxelAngle += CurrentAxelSpeed * Time.deltaTime;

        // Keeps the angle from growing without bound. A single step over 360 is subtracted once.
        if (CurrentAxelAngle > 360)
        {
            CurrentAxelAngle -= 360;
        }

        Quaternion leftRot   = Quaternion.AngleAxis(CurrentAxelAngle, Vector3.forward);
        // The top axles spin about the opposite axis, so they turn the other way.
        Quaternion topRot    = Quaternion.AngleAxis(CurrentAxelAngle, -Vector3.forward);

        AxelLeft    .localRotation = leftRot;
        AxelRight   .localRotation = leftRot;
        AxelTopLeft .localRotation = topRot;
        AxelTopRight.localRotation = topRot;


        // Rises 0.2 per explosion and holds at 1 from the fifth on.
        float explosionLerp = Mathf.Clamp01(numberOfSedimentsExploded / 5f);

        if (numberOfSedimentsExploded == 0)
        {
            foreach (Light light in AxelLights)
            {
                light.intensity = 0f;
            }
        }
        else
        {
            float targetFlickerAmplitude = Mathf.Lerp(AxelLightFlickerAfterOneExplosion.Amplitude, AxelLightFlickerAfterFiveExplosions.Amplitude, explosionLerp);
            float targetFlickerFrequency = Mathf.Lerp(AxelLightFlickerAfterOneExplosion.Frequency, AxelLightFlickerAfterFiveExplosions.Frequency, explosionLerp);
            float targetIntensity = Mathf.Lerp(AxelLightIntensityAfterOneExplosion, AxelLightIntensityAfterFiveExplosions, explosionLerp);

            foreach (Light light in AxelLights)
            {
                // Perlin noise dims the light by up to the flicker amplitude fraction.
                light.intensity = targetIntensity * (1f - targetFlickerAmplitude * Mathf.PerlinNoise(Time.timeSinceLevelLoad * targetFlickerFrequency, 0));                
            }
        }

        PurpleGlowAfterExplosions.Update(explosionLerp);
    }

    void UpdateSedimentPool()
    {
        // Same 0..1 progress as the machinery, fed to each pool receiver.
        float targetLerp = Mathf.Clamp01(numberOfSedimentsExploded / 5f);

        foreach (ParticleSystemReceiver psmr in SedimentPoolParticles)
            psmr.OnReceive(targetLerp);
    }
    #endregion
    #region Camera
    /// <summary>
    /// Before any explosion the camera damps toward its default position. After that it moves along
    /// the line to CameraFinalPosition in proportion to the explosion count, with a different
    /// damping time.
    /// </summary>
    void UpdateCamera()
    {
        float currentDamping;

        if (numberOfSedimentsExploded == 0)
        {
            currentCameraTargetPosition = defaultCameraPosition;
            currentDamping = CameraDampingDuringIntro;
        }
        else
        {
            currentCameraTargetPosition = Vector3.Lerp(defaultCameraPosition, CameraFinalPosition.position, Mathf.Clamp01((float)(((float)numberOfSedimentsExploded) / CameraMovesToFinalPointAfterNumberOfExplosions)));
            currentDamping = CameraDampingAfterIntro;
        }

        CameraToMove.position = Vector3.SmoothDamp(CameraToMove.position, currentCameraTargetPosition, ref cameraVelocity, currentDamping);

    }
    #endregion

// Custom classes
    #region CustomClasses
    #region Slider
    [System.Serializable]
    public class Slider
    {
        /// <summary>
        /// Transform moved along its parent's local x.
        /// </summary>
        public Transform SlidingTransform;
        [HideInInspector] public Vector3 LocalPositionBeforeSlide;

        /// <summary>
        /// Must run before SetDistance, which offsets from this stored position.
        /// </summary>
        public void Init()
        {
            LocalPositionBeforeSlide = SlidingTransform.localPosition;
        }

        public void SetDistance(float distance)
        {
            // Distance 0 returns the transform to the position stored in Init.
            SlidingTransform.localPosition = LocalPositionBeforeSlide + Vector3.right * distance;
        }
    }
    #endregion

    #region CSCameraShakeSettings
    /// <summary>
    /// Shake parameters passed to the camera manager. The start delay argument is fixed at 0.
    /// </summary>
    [System.Serializable]
    public class CameraShakeSettings
    {
        public NoiseSettings noiseSettings;

        public float amplitude;
        public float frequency;
        public float duration;
        public float fadeOutDuration;

        public bool debugTest;

        public void TriggerShake(CameraManager manager)
        {
            if (manager != null) manager.TriggerCameraShake(noiseSettings, amplitude, frequency, duration, fadeOutDuration, 0f);
        }
    }

    #endregion

    #region Glow
    /// <summary>
    /// Owns one generated emissive material per glow. Update smooths a 0..1 brightness with
    /// separate rise and fall damping, then sets base and emissive colours with Perlin flicker
    /// whose amplitude and frequency lerp between MinFlicker and MaxFlicker. Init must run first to
    /// create the material.
    /// </summary>
    [System.Serializable]
    public class Glow
    {
        public Color GlowColor = Color.white;
        public float MinBrightness;
        public float MaxBrightness = 1;
        public float DampingWhileIncreasing = 0.5f;
        public float DampingWhileDecreasing = 0.5f;
        public FlickerSettings MinFlicker;
        public FlickerSettings MaxFlicker;

        public List<Renderer> RenderersWhichShouldUseThisGlow = new List<Renderer>();

        float CurrentBrightnessLerp;
        float CurrentBrightnessLerpVelocity;
        Material GeneratedMaterial;

        /// <summary>
        /// Copies the template and starts both colours at black, so renderers show no glow before
        /// the first Update.
        /// </summary>
        public void Init(Material templateMaterial, string materialName)
        {
            GeneratedMaterial = new Material(templateMaterial);
            GeneratedMaterial.SetFloat("_UseEmissiveIntensity", 0);
            GeneratedMaterial.name = materialName + " (Generated)";
            GeneratedMaterial.SetColor("_BaseColor", Color.black);
            GeneratedMaterial.SetColor("_EmissiveColor", Color.black);

            foreach (Renderer rend in RenderersWhichShouldUseThisGlow)
                rend.material = GeneratedMaterial;
        }

        public void Update(float targetBrightnessLerp)
        {
            // Uses the increasing damping when the target is above the current value, so rise and
            // fall speeds can differ.
            float damping = targetBrightnessLerp > CurrentBrightnessLerp ? DampingWhileIncreasing : DampingWhileDecreasing;

            CurrentBrightnessLerp = Mathf.SmoothDamp(CurrentBrightnessLerp, targetBrightnessLerp, ref CurrentBrightnessLerpVelocity, damping);

            float currentBrightness = Mathf.Lerp(MinBrightness, MaxBrightness, CurrentBrightnessLerp);
            Color currentColorWithCut = Color.Lerp(GlowColor * MinBrightness, GlowColor * MaxBrightness, CurrentBrightnessLerp);

            float currentAmplitude = Mathf.Lerp(MinFlicker.Amplitude, MaxFlicker.Amplitude, CurrentBrightnessLerp);
            float currentFrequency = Mathf.Lerp(MinFlicker.Frequency, MaxFlicker.Frequency, CurrentBrightnessLerp);
            // With amplitude 0.3, the multiplier moves between about 0.7 and 1.
            float flicker = 1f - currentAmplitude * Mathf.PerlinNoise(Time.timeSinceLevelLoad * currentFrequency, 0);

            GeneratedMaterial.SetColor("_BaseColor", currentColorWithCut * flicker);
            GeneratedMaterial.SetColor("_EmissiveColor", GlowColor * currentBrightness * flicker);
        }

        public Material GetMaterial()
        {
            return GeneratedMaterial;
        }

        public float GetCurrentBrightnessLerp()
        {
            return CurrentBrightnessLerp;
        }
    }
    #endregion

    #region LerpedGlow
    /// <summary>
    /// Owns a generated material whose colours are blended each frame between two other materials.
    /// Init must run before Lerp.
    /// </summary>
    [System.Serializable]
    public class LerpedGlow
    {
        public List<Renderer> RenderersWhichShouldUseThisGlow = new List<Renderer>();

        Material GeneratedMaterial;

        public void Init(Material templateMaterial, string materialName)
        {
            GeneratedMaterial = new Material(templateMaterial);
            GeneratedMaterial.SetFloat("_UseEmissiveIntensity", 0);
            GeneratedMaterial.name = materialName + " (Generated)";

            foreach (Renderer rend in RenderersWhichShouldUseThisGlow)
                rend.material = GeneratedMaterial;
        }

        /// <summary>
        /// Reads base and emissive colours from both materials, so both must have those properties
        /// set.
        /// </summary>
        public void Lerp(Material exampleA, Material exampleB, float lerp)
        {
            Color targetColor = Color.Lerp(exampleA.GetColor("_BaseColor"), exampleB.GetColor("_BaseColor"), lerp);
            Color targetEmissive = Color.Lerp(exampleA.GetColor("_EmissiveColor"), exampleB.GetColor("_EmissiveColor"), lerp);

            GeneratedMaterial.SetColor("_BaseColor", targetColor);
            GeneratedMaterial.SetColor("_EmissiveColor", targetEmissive);
        }

        public Material GetMaterial()
        {
            return GeneratedMaterial;
        }
    }
    #endregion

    #region FlickerSettings
    /// <summary>
    /// Amplitude is a 0..1 fraction of dimming or offset; Frequency scales time for the Perlin
    /// samples.
    /// </summary>
    [System.Serializable]
    public struct FlickerSettings
    {
        [Range(0.0f, 1.0f)]
        public float Amplitude;
        public float Frequency;
    }
    #endregion

    /// <summary>
    /// The first member is 0, so the component starts in FillingBucket.
    /// </summary>
    private enum GameplayState
    {
        FillingBucket,
        AwaitingRedBurst,
        DroppingSolidSediment,
        AwaitingPurpleBurst,
    }

    #endregion
}
}
