using System;
using System.Collections.Generic;
using DG.Tweening.Plugins;
using Brivatia;
using UnityEngine;
using UnityEngine.Assertions;
using Cinemachine;
using SplineMesh;

namespace brivatia
{
  public class PrototypeResistanceBaseCannonGameplay03 : MonoBehaviour
  {
    // External inputs.
    private InputControllerSomerville.eControlType blueChargeInput = InputControllerSomerville.eControlType.ContextActionPrimaryCharge;
    /// <summary>
    /// Blue reads the primary charge control and red the secondary one; UpdateInputValues turns
    /// holding both at once into purple.
    /// </summary>
    private InputControllerSomerville.eControlType redChargeInput = InputControllerSomerville.eControlType.ContextActionSecondaryCharge;
    [Header("INPUT")]

    public float minTriggerPullToRegisterInput = 0.4f;
    /// <summary>
    /// Seconds after purple charging stops during which blue and red are both forced to zero, so
    /// letting go of one trigger slightly before the other does not fire a single colour.
    /// </summary>
    public float preventBlueOrRedInputAfterPurple = 0.4f;

    /// <summary>
    /// These counters start large so every fade and gate reads as long expired at startup; e.g. the
    /// blue reactor amount is 1 - Clamp01(9999 / 1) = 0.
    /// </summary>
    float timeSinceBluePowerReachedReactor = 9999;
    float timeSinceRedPowerReachedReactor = 9999;
    float timeSincePurplePowerReachedReactor = 9999;
    float timeSinceStartedMeltingFuel = 9999;
    float timeSinceParticlesHitBucket = 9999;
    /// <summary>
    /// Advanced only inside UpdateInputValues while purple is not held, not in Update with the
    /// other counters.
    /// </summary>
    float timeSinceStoppedChargingPurple = 9999;

    // To track gameplay speed.
    public float gameplaySpeedDamping = 1;

    // Gameplay speed.
    [Header("GAMEPLAY SPEED")]
    public List<float> gameplaySpeedAfterEachSedimentExplosion;

    // Fuel blocks.
    [Header("FUEL BLOCKS")]
    public ResistanceBaseEmittedObject fuelBlockPrefab;
    public Transform fuelBlocksSpawnHere;
    public Transform fuelBlocksCanMeltBelowThisPoint;
    /// <summary>
    /// Compared against Time.timeSinceLevelLoad, so this delay is in unscaled seconds since the
    /// level loaded.
    /// </summary>
    public float fuelBlocksStartAppearingAtTime = 5f;
    public Vector2 fuelBlocksPerSecond = new Vector2(7f, 9f);
    /// <summary>
    /// Passed to the emitter's constructor and then also written to its maxNumberOfObjects field in
    /// Start.
    /// </summary>
    public int maxNumberOfFuelBlocks;
    public float fuelBlockGravity = 10f;
    /// <summary>
    /// The up axis of this transform defines which way chunk gravity pulls in UpdateSolidSediment.
    /// </summary>
    public Transform localSpaceForGravity;

    // Blue charge.
    [Header("BLUE CHARGE VFX")]
    public ResistanceBaseGlowingObject blueCable;
    public ResistanceBaseEmittedObject blueCableTravellerPrefab;
    public ParticleSystemReceiver[] blueEffectsInReactor;
    public List<ResistanceBaseGlowingObject> blueGlowsInReactor;
    public Vector2 blueCableTravellersPerSecond = new Vector2(7f, 9f);
    /// <summary>
    /// Reactor effects fade linearly to zero over this many seconds after the last blue arrival;
    /// e.g. 0.5 s after with a linger of 1 gives 0.5.
    /// </summary>
    public float blueReactorLingerTime = 1f;

    // Red charge.
    [Header("RED CHARGE VFX")]
    public ResistanceBaseGlowingObject redCable;
    public ResistanceBaseEmittedObject redCableTravellerPrefab;
    public ParticleSystemReceiver[] redEffectsInReactor;
    public List<ResistanceBaseGlowingObject> redGlowsInReactor;
    public ParticleSystem redBurstParticles;
    /// <summary>
    /// Lit in proportion to the red burst charge, only while the state is AwaitingRedBurst.
    /// </summary>
    public Light redLightForLiquidSediment;
    public float redLightForLiquidSedimentBrightness;
    public Vector2 redCableTravellersPerSecond = new Vector2(7f, 9f);
    public float redReactorLingerTime = 1f;
    /// <summary>
    /// A full trigger held this long takes burst power from 0 to 1; at half pull it takes twice as
    /// long.
    /// </summary>
    public float redBurstRequiresHoldTime = 0.5f;
    /// <summary>
    /// Seconds for burst power to drain from 1 to 0 when red is not being charged.
    /// </summary>
    public float redBurstCooldown = 3;
    /// <summary>
    /// Kept in the range 0..1 by the clamp at the end of UpdateInputValues.
    /// </summary>
    float currentRedBurstPower;

    // Purple charge.
    [Header("PURPLE CHARGE VFX")]
    public ResistanceBaseGlowingObject purpleCable;
    public ResistanceBaseEmittedObject purpleCableTravellerPrefab;
    public ParticleSystemReceiver[] purpleEffectsInReactor;
    public List<ResistanceBaseGlowingObject> purpleGlowsInReactor;
    public Vector2 purpleCableTravellersPerSecond = new Vector2(7f, 9f);
    public float purpleReactorLingerTime = 1f;

    // Bucket and elevator.
    [Header("LIQUID SEDIMENT")]
    public ResistanceBaseParticleCollisionDetector waterfallParticlesBlack;
    public ParticleSystem waterfallParticlesBlue;
    /// <summary>
    /// The waterfall runs only while a fuel block has melted within this many seconds.
    /// </summary>
    public float waterfallLingerTime;
    [Header("BUCKET")]
    public float bucketFillSpeedAtBase = 1f;
    public float bucketFillSpeedAtWidestPoint = 0.1f;
    public float bucketFillDamping = 1f;
    public float bucketWidestPoint = 0.7f;
    public List<ParticleSystem> bucketParticles = new List<ParticleSystem>();
    /// <summary>
    /// Its Y scale is driven from the fill level; 2 while empty and 1 - smoothed fill otherwise.
    /// </summary>
    public Transform bucketParticleMask;

    // Elevator.
    [Header("ELEVATOR")]
    public Transform elevatorTransform;
    /// <summary>
    /// The lowered height is the raised height captured in Start minus this distance.
    /// </summary>
    public float elevatorMaxTravelDistance = 2f;
    /// <summary>
    /// Following the bucket, a completely full fill drives the elevator only down to this
    /// normalized height; the rest of the way down happens in the snap branch of UpdateElevator.
    /// </summary>
    public float elevatorSnapsDownAtHeight = 0.1f;
    public float elevatorSpeed;
    /// <summary>
    /// Smooth time for following the bucket fill, in scaled seconds.
    /// </summary>
    public float elevatorDamping;
    /// <summary>
    /// Downward acceleration in normalized height per second squared used while the elevator snaps
    /// down.
    /// </summary>
    public float elevatorGravityDuringSnap;
    /// <summary>
    /// Fraction of the landing velocity kept, reversed, for the single bounce at the bottom.
    /// </summary>
    public float elevatorBounce = 0.5f;

    // Hatch.
    [Header("HATCH")]
    public List<Transform> hatchPivots;
    /// <summary>
    /// Z rotation in degrees applied to every hatch pivot when the hatch is fully open.
    /// </summary>
    public float hatchMaxAngle = 2;
    public float hatchAccelerationOut = 2;
    public float hatchAccelerationIn = 2;
    public float hatchBounceMultiplier = 0.5f;
    public ParticleSystem hatchDustWhenOpening;
    /// <summary>
    /// Measured from chunk creation: the hatch opens after this delay, the chunk is released after
    /// it plus hatchDelayBeforeSedimentFalls, and the hatch closes after those two plus
    /// hatchClosesAfter.
    /// </summary>
    public float hatchDelayBeforeOpening = 1;
    public float hatchDelayBeforeSedimentFalls = 1.5f;
    public float hatchClosesAfter = 2;

    // Sediment chunk.
    [Header("SEDIMENT CHUNK TO EXPLODE")]
    public Transform ChunkSpawnPoint;
    /// <summary>
    /// Kept kinematic with gravity off; all pull on it comes from forces added in
    /// UpdateSolidSediment once it is released.
    /// </summary>
    public Rigidbody ChunkRigidbody;
    public ResistanceBaseGlowingObject ChunkGlow;
    public ParticleSystem ChunkLightningVFX;
    public Transform ChunkAttractPoint;
    public Transform ChunkShakeTransform;
    /// <summary>
    /// Both shakes are scaled by the chunk's current purple charge, so an uncharged chunk does not
    /// shake.
    /// </summary>
    public FlickerSettings ChunkPositionShake;
    public FlickerSettings ChunkScaleShake;
    public List<MeshRenderer> ChunkRenderers = new List<MeshRenderer>();
    public ParticleSystem ChunkLevitationClouds;
    /// <summary>
    /// Chunk gravity ramps linearly from zero to ChunkGravity over this many seconds since
    /// creation; e.g. 0.5 s of 1 gives 125 of 250.
    /// </summary>
    public float TimeForChunkGravityToKickIn = 1;
    public float ChunkGravity = 250;
    public float ChunkAttractForce = 100;
    /// <summary>
    /// Closer than this to the attract point, or below it, the chunk is pulled toward the point
    /// instead of falling.
    /// </summary>
    public float ChunkAttractForceReplacesGravityAtDistance = 3;
    /// <summary>
    /// Size of the random wobble applied to where the attraction is aimed; 133 sets how fast it
    /// wanders.
    /// </summary>
    public float ChunkAttractForceNoise = 0.5f;
    public float ChunkAttractForceNoiseSpeed = 2;
    /// <summary>
    /// Once the released chunk is within this distance of the attract point, the state moves to
    /// AwaitingPurpleBurst.
    /// </summary>
    public float ChunkIsAffectedByPurplePowerAtDistance = 3;
    /// <summary>
    /// The chunk explodes once its purple charge amount exceeds this fraction.
    /// </summary>
    [Range(0, 1)]
    public float ChunkExplodesWhenGlowReaches = 0.9f;

    bool shouldChunkBeGettingCharged;

    // Camera shake.
    [Header("CAMERA SHAKE")]
    public CinemachineVirtualCamera CameraToApplyCameraShake;
    /// <summary>
    /// Reassigned to the camera's Perlin noise component every frame in UpdateCameraShake.
    /// </summary>
    public NoiseSettings CameraShakeNoiseProfile;
    public CameraShake AmbientCameraShakeMin;
    public CameraShake AmbientCameraShakeMax;
    public float CameraShakeResponseDamping = 0.5f;
    /// <summary>
    /// Shake reaches the max settings after this many explosions, eased quadratically on the way.
    /// </summary>
    public int MaxCameraShakeAfterNumberOfSedimentsExploded = 6;
    float CurrentCameraShakeAmplitude;
    float CurrentCameraShakeFrequency;
    /// <summary>
    /// Velocity state owned by the two SmoothDamp calls in UpdateCameraShake.
    /// </summary>
    float CurrentCameraShakeAmplitude_V;
    float CurrentCameraShakeFrequency_V;

    // Explosion VFX.
    [Header("EXPLOSION")]
    public List<ParticleSystem> ExplosionParticles = new List<ParticleSystem>();
    public float ExplosionLightMaxBrightness = 10000f;
    public float ExplosionLightAnimationDuration = 0.3f;
    /// <summary>
    /// Evaluated over 0..1 of ExplosionLightAnimationDuration and multiplied by
    /// ExplosionLightMaxBrightness to give the light intensity.
    /// </summary>
    public AnimationCurve ExplostionLightCurve = new AnimationCurve(new Keyframe[] { new Keyframe(0, 0), new Keyframe(1, 1) });
    public List<GameObject> ThingsToEnabledInExplosion = new List<GameObject>();
    public Light ExplosionLight;

    // Energy pipe vfx.
    [Header("ENERGY PIPES")]
    public List<Spline> EnergyPipes;
    /// <summary>
    /// Instantiated once per spline in Start; the instances are kept in EnergyPipeVFXInstances.
    /// </summary>
    public ResistanceBaseSplineTraveller EnergyPipeVFXPrefab;
    List<ResistanceBaseSplineTraveller> EnergyPipeVFXInstances = new List<ResistanceBaseSplineTraveller>();
    public float EnergyVFXDelayAfterExplosion = 0.5f;
    /// <summary>
    /// Starts true so no energy is released before the first explosion.
    /// </summary>
    bool EnergyHasBeenReleasedSinceLastExplosion = true;
    /// <summary>
    /// One-shot inspector toggle: it starts every pipe traveller and then clears itself.
    /// </summary>
    public bool DebugTestEnergyPipes;

    [Header("BACKGROUND")]
    public Transform AxelTop;
    public Transform AxelBottom;
    /// <summary>
    /// Indexed by explosions minus one; past the end the last reached speed is kept.
    /// </summary>
    public List<float> axelSpeedAfterEachExplosion;
    /// <summary>
    /// Starts at zero, so the axles stay still until the first explosion sets a speed.
    /// </summary>
    float targetAxelSpeed;
    float CurrentAxelSpeed;
    public float AxelSpeedSmoothing = 2;
    float CurrentAxelSpeedVelocity;
    float CurrentAxelAngle;
    public List<Light> AxelLights;
    /// <summary>
    /// Lights are off before any explosion and blended toward the five-explosion value by count / 5
    /// afterwards.
    /// </summary>
    public float AxelLightIntensityAfterOneExplosion;
    public float AxelLightIntensityAfterFiveExplosions;

    [Header("PROGRESS TIMELINE")]
    // Moving through explosions.
    public BrivatiaSequenceController ProgressTimeline;
    /// <summary>
    /// Target director time after each explosion, indexed by explosions minus one; running past the
    /// end releases the timeline.
    /// </summary>
    public List<float> ProgressTimelineTimeAfterEachSedimentExplosion;
    float progressTimelineTargetTime;
    float currentProgressTimelineTime;
    float currentProgressTimelineVelocity;
    public float TimelineDamping = 5;
    /// <summary>
    /// Once set, this class stops writing director time, leaving the timeline to play on by itself.
    /// </summary>
    bool releasedProgressTimelineToRunToEnd;
    /// <summary>
    /// Ensures CompletionEvent fires once only.
    /// </summary>
    bool completionEventFired;
    public bool DebugStopSettingTimelineTime;

    // Completion.
    [Header("COMPLETION")]
    public float CompletedWhenTimelineIsThisCloseToEnd = 2;
    public EventData CompletionEvent;

    // Internals.
    float blueInputValue;
    float redInputValue;
    float purpleInputValue;
    bool redBurstIsCoolingDown;
    /// <summary>
    /// Starts false, but becomes true on the first frame red input is zero, so red must be released
    /// after each burst before it can charge again.
    /// </summary>
    bool rightTriggerHasBeenReleasedSinceBurst;
    /// <summary>
    /// Set in UpdateInputValues, read by UpdateGameplayState in the same frame, and cleared at the
    /// end of Update.
    /// </summary>
    bool redBurstHappenedOnThisFrame;

    /// <summary>
    /// Created in Start; each emitter is fed its colour's input value every frame by
    /// UpdateCableTravellers.
    /// </summary>
    ResistanceBaseEmitObjectsOverTime blueCableTravellerEmitter;
    ResistanceBaseEmitObjectsOverTime redCableTravellerEmitter;
    ResistanceBaseEmitObjectsOverTime purpleCableTravellerEmiter;
    ResistanceBaseEmitObjectsOverTime fuelBlockEmitter;
    /// <summary>
    /// Exposed through GetShouldFuelBlocksBeMelting; true while the blue reactor amount is above
    /// 0.2.
    /// </summary>
    bool fuelBlocksShouldBeMelting;
    /// <summary>
    /// bucketFill is the target in 0..1; bucketFillSmoothed follows it and drives the mask and the
    /// elevator.
    /// </summary>
    float bucketFill;
    float bucketFillSmoothed;
    float bucketFillSmoothedVelocity;
    float elevatorHeightWhenRaised;
    float elevatorHeightWhenLowered;
    /// <summary>
    /// 1 means raised and 0 lowered; it starts raised.
    /// </summary>
    float elevatorHeightNormalizedSmoothed = 1;
    float elevatorVelocity;
    bool elevatorHasBounced;

    bool hatchHasBounced;
    /// <summary>
    /// 0 is closed and 1 fully open; multiplied by hatchMaxAngle for the pivot rotation.
    /// </summary>
    float hatchDistanceNormalized;
    float hatchVelocity;
    bool hatchShouldBeOpen;

    /// <summary>
    /// Advanced only in the DroppingSolidSediment and AwaitingPurpleBurst states.
    /// </summary>
    float timeSinceSedimentChunkCreated = 9999;
    /// <summary>
    /// Starts large so the 0.5 s and 1 s post-explosion checks do not hold back the first fill.
    /// </summary>
    float timeSinceChunkExploded = 9999;
    int numberOfSedimentsExploded;
    private float targetGameplaySpeed = 1;

    /// <summary>
    /// Defaults to FillingBucket, the first enum member.
    /// </summary>
    eGameplayState gameplayState;
    float currentGameplayAcceleration;

    /// <summary>
    /// Set by the first instance's Awake.
    /// </summary>
    public static PrototypeResistanceBaseCannonGameplay03 Instance;

    /// <summary>
    /// The states run in declaration order; a chunk explosion in AwaitingPurpleBurst returns to
    /// FillingBucket.
    /// </summary>
    enum eGameplayState
    {
      FillingBucket,
      AwaitingRedBurst,
      DroppingSolidSediment,
      AwaitingPurpleBurst,
    }

    /// <summary>
    /// A class rather than a struct, so UpdateCameraShake copies the min settings before lerping
    /// instead of changing AmbientCameraShakeMin in place.
    /// </summary>
    [System.Serializable]
    public class CameraShake
    {
      public float Amplitude;
      public float Frequency;

      public CameraShake(CameraShake copy)
      {
        Amplitude = copy.Amplitude;
        Frequency = copy.Frequency;
      }

      /// <summary>
      /// Moves both values the given fraction toward the target; Mathf.Lerp clamps the fraction to
      /// 0..1.
      /// </summary>
      public void LerpTowards(CameraShake target, float lerp)
      {
        Amplitude = Mathf.Lerp(Amplitude, target.Amplitude, lerp);
        Frequency = Mathf.Lerp(Frequency, target.Frequency, lerp);
      }
    }

    /// <summary>
    /// Amplitude and frequency of Perlin noise used to shake the chunk's position or scale.
    /// </summary>
    [System.Serializable]
    public struct FlickerSettings
    {
      [Range(0, 1)]
      public float Amplitude;
      public float Frequency;
    }

    /// <summary>
    /// A second instance only logs an error; Instance keeps pointing at the first.
    /// </summary>
    private void Awake()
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
    /// Deactivates the four template objects handed to the emitters, builds the emitters and
    /// subscribes their callbacks, captures the elevator's heights, and creates one energy
    /// traveller per pipe.
    /// </summary>
    private void Start()
    {
      fuelBlockPrefab.gameObject.SetActive(false);
      blueCableTravellerPrefab.gameObject.SetActive(false);
      redCableTravellerPrefab.gameObject.SetActive(false);
      purpleCableTravellerPrefab.gameObject.SetActive(false);

      blueCableTravellerEmitter = new ResistanceBaseEmitObjectsOverTime(blueCableTravellerPrefab, blueCableTravellersPerSecond);
      redCableTravellerEmitter = new ResistanceBaseEmitObjectsOverTime(redCableTravellerPrefab, redCableTravellersPerSecond);
      purpleCableTravellerEmiter = new ResistanceBaseEmitObjectsOverTime(purpleCableTravellerPrefab, purpleCableTravellersPerSecond);

      // Each progress callback resets that colour's time-since counter, which
      // UpdateEffectsInReactor turns into a fading reactor amount.
      blueCableTravellerEmitter.OnEmittedObjectProgress += OnBluePowerReachedReactor;
      redCableTravellerEmitter.OnEmittedObjectProgress += OnRedPowerReachedReactor;
      purpleCableTravellerEmiter.OnEmittedObjectProgress += OnPurplePowerReachedReactor;

      fuelBlockEmitter = new ResistanceBaseEmitObjectsOverTime(fuelBlockPrefab, fuelBlocksPerSecond, fuelBlocksSpawnHere, maxNumberOfFuelBlocks);
      fuelBlockEmitter.OnEmittedObjectProgress += OnFuelBlockMelted;
      fuelBlockEmitter.maxNumberOfObjects = maxNumberOfFuelBlocks;

      // The raised height is read from the elevator's starting local Y, so its placement in the
      // scene sets the top of travel.
      elevatorHeightWhenRaised = elevatorTransform.localPosition.y;
      elevatorHeightWhenLowered = elevatorHeightWhenRaised - elevatorMaxTravelDistance;

      // Collisions from the black waterfall particles reset timeSinceParticlesHitBucket, which
      // gates bucket filling.
      waterfallParticlesBlack.OnParticleCollisionEvent += OnSedimentWaterfallHitsBucket;

      ChunkRigidbody.useGravity = false;
      ChunkRigidbody.isKinematic = true;
      SetSedimentChunkVisible(false);

      foreach (Spline pipe in EnergyPipes)
      {
        ResistanceBaseSplineTraveller vfxInstance = Instantiate(EnergyPipeVFXPrefab);
        vfxInstance.spline = pipe;
        EnergyPipeVFXInstances.Add(vfxInstance);
      }

      targetGameplaySpeed = 1;
    }

    void Update()
    {
      UpdateGameplaySpeed();
      UpdateInputValues();
      UpdateGlowingCables();
      UpdateCableTravellers();
      UpdateEffectsInReactor();
      UpdateFuelBlockEmitter();
      UpdateSedimentWaterfall();
      UpdateElevator();
      UpdateGameplayState();
      UpdateHatch();
      UpdateSolidSediment();
      UpdateExplosionVFX();
      UpdateProgressTimeline();
      UpdateBackgroundMachinery();
      UpdateCameraShake();

      // Advanced after every reader has run, so a counter reset during this frame's updates reads
      // as one frame's delta on the next frame.
      timeSinceRedPowerReachedReactor += ResistanceCannonSpeedManager.ScaledDeltaTime();
      timeSinceBluePowerReachedReactor += ResistanceCannonSpeedManager.ScaledDeltaTime();
      timeSincePurplePowerReachedReactor += ResistanceCannonSpeedManager.ScaledDeltaTime();
      timeSinceStartedMeltingFuel += ResistanceCannonSpeedManager.ScaledDeltaTime();
      timeSinceParticlesHitBucket += ResistanceCannonSpeedManager.ScaledDeltaTime();

      redBurstHappenedOnThisFrame = false;
    }

    /// <summary>
    /// Eases the director toward the target time for the current explosion count and fires the
    /// completion event near the end.
    /// </summary>
    void UpdateProgressTimeline()
    {
      if (ProgressTimeline == null) return;

      // The smooth time is divided by gameplay speed, so faster play catches up sooner; e.g.
      // damping 5 at speed 2 gives 2.5.
      currentProgressTimelineTime = Mathf.SmoothDamp(currentProgressTimelineTime, progressTimelineTargetTime, ref currentProgressTimelineVelocity, TimelineDamping / ResistanceCannonSpeedManager.GetSpeed());
      if (!releasedProgressTimelineToRunToEnd && !DebugStopSettingTimelineTime)
      {
        // Scrubs the director by writing its time directly while the timeline is held.
        ProgressTimeline.OurPlayableDirector.time = currentProgressTimelineTime;
      }
      // This check runs every frame, but the completion event only fires the first time the
      // timeline is inside the end window.
      if (!completionEventFired && ProgressTimeline.OurPlayableDirector.time > ProgressTimeline.OurPlayableDirector.duration - CompletedWhenTimelineIsThisCloseToEnd)
      {
        // E.g. with a 60 s duration and a window of 2, this fires on the first frame the time
        // passes 58.
        completionEventFired = true;
        EventManager.FireEvent(gameObject, CompletionEvent);
      }
    }

    /// <summary>
    /// When player input is not allowed, the three input values keep whatever they held on the
    /// previous frame.
    /// </summary>
    void UpdateInputValues()
    {
      bool blueJustPressed = false;
      bool redJustPressed = false;

      if (IsPlayerInputAllowed())
      {
        blueInputValue = GetInput(blueChargeInput, out blueJustPressed);
        redInputValue = GetInput(redChargeInput, out redJustPressed);

        // Both triggers above 0.05 mean purple at the stronger pull; e.g. blue 0.3 and red 0.8
        // give purple 0.8 with blue and red zeroed.
        if (blueInputValue > 0.05f && redInputValue > 0.05f)
        {
          purpleInputValue = Mathf.Max(blueInputValue, redInputValue);
          blueInputValue = 0;
          redInputValue = 0;
          timeSinceStoppedChargingPurple = 0;
        }
        else
        {
          purpleInputValue = 0;

          // After purple is released, both single colours stay off until the suppression window
          // has passed.
          if (timeSinceStoppedChargingPurple < preventBlueOrRedInputAfterPurple)
          {
            redInputValue = 0;
            blueInputValue = 0;
          }
          else
          {
            if (blueInputValue < minTriggerPullToRegisterInput) blueInputValue = 0;
            if (redInputValue < minTriggerPullToRegisterInput) redInputValue = 0;
          }

          // Only advanced in this branch, so the counter stays at zero while purple is held.
          timeSinceStoppedChargingPurple += ResistanceCannonSpeedManager.ScaledDeltaTime();
        }
      }

      // Reset every frame, so the light is lit only on frames where red is charging in
      // AwaitingRedBurst.
      redLightForLiquidSediment.intensity = 0;

      if (redInputValue > 0 && !redBurstIsCoolingDown && rightTriggerHasBeenReleasedSinceBurst)
      {
        // E.g. full pull, a 0.5 s hold time and a 0.02 s step add 0.04 per frame, reaching 1 after
        // 25 frames; the Max guards against a zero hold time.
        currentRedBurstPower += redInputValue * ResistanceCannonSpeedManager.ScaledDeltaTime() / Mathf.Max(redBurstRequiresHoldTime, 0.0001f);

        if (gameplayState == eGameplayState.AwaitingRedBurst)
        {
          redLightForLiquidSediment.intensity = redLightForLiquidSedimentBrightness * currentRedBurstPower;
        }

        // Power still fills in other states, so holding red through the fill fires the burst on
        // the first AwaitingRedBurst frame.
        if (currentRedBurstPower >= 1 && gameplayState == eGameplayState.AwaitingRedBurst)
        {
          redBurstHappenedOnThisFrame = true;
          redBurstParticles.Play();
          // Blocks further charging until the power has drained to zero and the trigger has been
          // released.
          redBurstIsCoolingDown = true;
          rightTriggerHasBeenReleasedSinceBurst = false;
        }
      }
      else
      {
        // Draining also runs while red is held during cooldown; e.g. a cooldown of 3 empties a
        // full charge in 3 s, which then ends the cooldown.
        currentRedBurstPower -= ResistanceCannonSpeedManager.ScaledDeltaTime() / Mathf.Max(redBurstCooldown, 0.0001f);
        if (currentRedBurstPower <= 0) redBurstIsCoolingDown = false;
      }

      currentRedBurstPower = Mathf.Clamp01(currentRedBurstPower);

      if (redInputValue <= 0)
      {
        rightTriggerHasBeenReleasedSinceBurst = true;
      }
    }

    /// <summary>
    /// Recomputes the lowered height from whatever raised height Start has captured.
    /// </summary>
    void OnValidate()
    {
      elevatorHeightWhenLowered = elevatorHeightWhenRaised - elevatorMaxTravelDistance;
    }

    void UpdateGameplaySpeed()
    {
      // Uses unscaled Time.deltaTime so the rate of speed change does not depend on the current
      // speed.
      ResistanceCannonSpeedManager.SetGameplaySpeed(Mathf.SmoothDamp(ResistanceCannonSpeedManager.GetSpeed(), targetGameplaySpeed, ref currentGameplayAcceleration, gameplaySpeedDamping, Mathf.Infinity, Time.deltaTime));
    }

    /// <summary>
    /// Input requires the game and main player to be ready and the player status to allow input.
    /// </summary>
    bool IsPlayerInputAllowed()
    {
      if (!AppManagerSomerville.IsGameAndMainPlayerReady || !AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput)) return false;
      return true;
    }

    float GetInput(InputControllerSomerville.eControlType input, out bool pressedOnThisFrame)
    {
      float inputAmount;
      // The first query only reports whether the control was pressed this frame; the second
      // overwrites inputAmount with the held amount, which is returned.
      pressedOnThisFrame = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out inputAmount, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
      AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out inputAmount, InputControllerSomerville.eTrigger.OnHeld);

      return inputAmount;
    }

    /// <summary>
    /// Advances the loop state; UpdateHatch, UpdateSolidSediment and the elevator react to the
    /// flags and timers set here.
    /// </summary>
    void UpdateGameplayState()
    {
      switch (gameplayState)
      {
        case eGameplayState.FillingBucket:
        UpdateBucketFill();

        // Waits 0.5 s after an explosion, then until the elevator has bounced or reached the
        // bottom.
        if (timeSinceChunkExploded > 0.5f && (elevatorHasBounced || elevatorHeightNormalizedSmoothed <= 0))
        {
          Debug.Log("Set state to " + eGameplayState.AwaitingRedBurst);
          gameplayState = eGameplayState.AwaitingRedBurst;
        }

        break;

        case eGameplayState.AwaitingRedBurst:

        // The burst hides the bucket particles, pins the elevator at the bottom and spawns the
        // still kinematic chunk at its spawn point with no motion.
        if (redBurstHappenedOnThisFrame)
        {
          foreach (var particleSystem in bucketParticles)
          {
            particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
          }

          elevatorHeightNormalizedSmoothed = 0;
          elevatorVelocity = 0;
          timeSinceSedimentChunkCreated = 0;
          SetSedimentChunkVisible(true);
          ChunkRigidbody.transform.SetPositionAndRotation(ChunkSpawnPoint.position, ChunkSpawnPoint.rotation);
          ChunkRigidbody.velocity = Vector3.zero;
          ChunkRigidbody.angularVelocity = Vector3.zero;
          gameplayState = eGameplayState.DroppingSolidSediment;
          Debug.Log("Set state to " + eGameplayState.DroppingSolidSediment);
        }

        break;

        case eGameplayState.DroppingSolidSediment:
        UpdateSolidSediment();

        timeSinceSedimentChunkCreated += ResistanceCannonSpeedManager.ScaledDeltaTime();
        if (timeSinceSedimentChunkCreated > hatchDelayBeforeOpening && !hatchShouldBeOpen)
        {
          hatchShouldBeOpen = true;
        }
        else if (timeSinceSedimentChunkCreated > hatchDelayBeforeOpening + hatchDelayBeforeSedimentFalls && ChunkRigidbody.isKinematic)
        {
          // Else-if means release cannot happen on the frame the hatch is told to open.
          ChunkRigidbody.isKinematic = false;
        }

        // Only a released chunk can reach AwaitingPurpleBurst; the levitation clouds start with
        // that state.
        if (!ChunkRigidbody.isKinematic && Vector3.Distance(ChunkRigidbody.position, ChunkAttractPoint.position) < ChunkIsAffectedByPurplePowerAtDistance)
        {
          gameplayState = eGameplayState.AwaitingPurpleBurst;
          Debug.Log("Set state to " + eGameplayState.AwaitingPurpleBurst);

          ChunkLevitationClouds.Play();
        }

        break;

        case eGameplayState.AwaitingPurpleBurst:

        timeSinceSedimentChunkCreated += ResistanceCannonSpeedManager.ScaledDeltaTime();
        // The hatch closes hatchClosesAfter seconds after the chunk was released.
        if (hatchShouldBeOpen && timeSinceSedimentChunkCreated > hatchDelayBeforeOpening + hatchDelayBeforeSedimentFalls + hatchClosesAfter)
        {
          hatchShouldBeOpen = false;
        }

        // While waiting, the bucket is emptied once the hatch is fully shut. An explosion also
        // closes the hatch and empties the bucket.
        if (hatchDistanceNormalized <= 0)
        {
          bucketFill = 0;
          bucketFillSmoothed = 0;
          bucketFillSmoothedVelocity = 0;
          bucketParticleMask.localScale = Vector3.one;
        }

        // Explosion plays effects, hides the chunk, closes the hatch, empties the bucket and
        // schedules the energy pipe release.
        if (ChunkGlow.purpleChargeSettings.currentChargeAmount > ChunkExplodesWhenGlowReaches)
        {
          foreach (var explosionParticle in ExplosionParticles)
          {
            explosionParticle.Play();
          }
          foreach (var thingToEnabledInExplosion in ThingsToEnabledInExplosion)
          {
            thingToEnabledInExplosion.SetActive(true);
          }
          numberOfSedimentsExploded++;
          timeSinceChunkExploded = 0;
          ChunkRigidbody.isKinematic = true;
          SetSedimentChunkVisible(false);
          ChunkLevitationClouds.Stop();
          hatchShouldBeOpen = false;
          bucketFill = 0;
          bucketFillSmoothed = 0;
          bucketFillSmoothedVelocity = 0;
          bucketParticleMask.localScale = Vector3.one;
          EnergyHasBeenReleasedSinceLastExplosion = false;

          // Lists are indexed from zero, so the first explosion reads entry 0.
          int explosionsThatHaveOccurredMinusOne = numberOfSedimentsExploded - 1;

          if (explosionsThatHaveOccurredMinusOne < ProgressTimelineTimeAfterEachSedimentExplosion.Count)
          {
            progressTimelineTargetTime = ProgressTimelineTimeAfterEachSedimentExplosion[explosionsThatHaveOccurredMinusOne];
          }
          else
          {
            releasedProgressTimelineToRunToEnd = true;
          }
          // If a speed list is shorter than the explosion count, the last reached target stays in
          // effect.
          if (explosionsThatHaveOccurredMinusOne < gameplaySpeedAfterEachSedimentExplosion.Count)
          {
            targetGameplaySpeed = gameplaySpeedAfterEachSedimentExplosion[explosionsThatHaveOccurredMinusOne];
          }
          if (explosionsThatHaveOccurredMinusOne < axelSpeedAfterEachExplosion.Count)
          {
            targetAxelSpeed = axelSpeedAfterEachExplosion[explosionsThatHaveOccurredMinusOne];
          }

          gameplayState = eGameplayState.FillingBucket;
          // Cleared so the next fill has to bring the elevator down and bounce it again before
          // AwaitingRedBurst.
          elevatorHasBounced = false;

          foreach (var particleSystem in bucketParticles)
          {
            particleSystem.Play();
          }

          Debug.Log("Set state to " + eGameplayState.FillingBucket);
        }

        break;
      }
    }

    void UpdateGlowingCables()
    {
      // Each cable is optional; a missing one is skipped.
      if (blueCable != null)
      {
        blueCable.SetBlueStrength(blueInputValue);
      }

      if (redCable != null)
      {
        redCable.SetRedStrength(redInputValue);
      }

      if (purpleCable != null)
      {
        purpleCable.SetPurpleStrength(purpleInputValue);
      }
    }

    void UpdateCableTravellers()
    {
      // Each colour's current input value is passed as the stream amount, so a released trigger
      // passes zero.
      blueCableTravellerEmitter.UpdateConstantStream(blueInputValue);
      redCableTravellerEmitter.UpdateConstantStream(redInputValue);
      purpleCableTravellerEmiter.UpdateConstantStream(purpleInputValue);
    }

    void UpdateEffectsInReactor()
    {
      // Linear fade from 1 at arrival to 0 after the linger time; e.g. 0.25 s after arrival with
      // linger 1 gives 0.75.
      float blueAmount = 1 - Mathf.Clamp01(timeSinceBluePowerReachedReactor / blueReactorLingerTime);
      float redAmount = 1 - Mathf.Clamp01(timeSinceRedPowerReachedReactor / redReactorLingerTime);
      float purpleAmount = 1 - Mathf.Clamp01(timeSincePurplePowerReachedReactor / purpleReactorLingerTime);

      foreach (ParticleSystemReceiver particleSystem in blueEffectsInReactor)
      {
        particleSystem.OnReceive(blueAmount);
      }

      foreach (ResistanceBaseGlowingObject glow in blueGlowsInReactor)
      {
        glow.SetBlueStrength(blueAmount);
      }

      foreach (ParticleSystemReceiver particleSystem in redEffectsInReactor)
      {
        particleSystem.OnReceive(redAmount);
      }

      foreach (ResistanceBaseGlowingObject glow in redGlowsInReactor)
      {
        glow.SetRedStrength(redAmount);
      }

      foreach (ParticleSystemReceiver particleSystem in purpleEffectsInReactor)
      {
        particleSystem.OnReceive(purpleAmount);
      }

      foreach (ResistanceBaseGlowingObject glow in purpleGlowsInReactor)
      {
        glow.SetPurpleStrength(purpleAmount);
      }

      // With a linger of 1, fuel melts and the chunk charges for 0.8 s after the last arrival.
      fuelBlocksShouldBeMelting = (blueAmount > 0.2f);
      shouldChunkBeGettingCharged = purpleAmount > 0.2f;
    }

    void OnBluePowerReachedReactor()
    {
      timeSinceBluePowerReachedReactor = 0;
    }

    void OnRedPowerReachedReactor()
    {
      timeSinceRedPowerReachedReactor = 0;
    }

    void OnPurplePowerReachedReactor()
    {
      timeSincePurplePowerReachedReactor = 0;
    }

    void OnFuelBlockMelted()
    {
      timeSinceStartedMeltingFuel = 0;
    }

    void UpdateFuelBlockEmitter()
    {
      // Fuel appears only after the start delay, while filling, and while the elevator is above
      // 0.1 of its height.
      if (Time.timeSinceLevelLoad > fuelBlocksStartAppearingAtTime && gameplayState == eGameplayState.FillingBucket && elevatorHeightNormalizedSmoothed > 0.1f)
      {
        fuelBlockEmitter.UpdateConstantStream(1);
      }
      else
      {
        fuelBlockEmitter.UpdateConstantStream(0);
      }
    }

    void UpdateSedimentWaterfall()
    {
      // The waterfall needs the filling state, blue held, a bucket not yet full, and recent
      // melting.
      if (gameplayState == eGameplayState.FillingBucket && blueInputValue > 0 && bucketFill < 1f && timeSinceStartedMeltingFuel < waterfallLingerTime)
      {
        if (!waterfallParticlesBlack.particles.isEmitting)
        {
          waterfallParticlesBlack.particles.Play();
          waterfallParticlesBlue.Play();
          var main = waterfallParticlesBlack.particles.main;
          var main2 = waterfallParticlesBlue.main;
          // Simulation speed is set only when the waterfall starts, so speed changes while it runs
          // do not reach it.
          main.simulationSpeed = ResistanceCannonSpeedManager.GetSpeed();
          main2.simulationSpeed = ResistanceCannonSpeedManager.GetSpeed();
        }
      }
      else
      {
        if (waterfallParticlesBlack.particles.isEmitting)
        {
          waterfallParticlesBlack.particles.Stop();
          waterfallParticlesBlue.Stop();
        }
      }
    }

    void OnSedimentWaterfallHitsBucket()
    {
      timeSinceParticlesHitBucket = 0;
    }

    /// <summary>
    /// Fills the bucket only while waterfall particles are hitting it; the fill speed varies with
    /// how full the bucket already is.
    /// </summary>
    void UpdateBucketFill()
    {
      float bucketFillSpeed;

      if (bucketFillSmoothed < bucketWidestPoint)
      {
        // E.g. base 1, widest 0.1, widest point 0.7 and smoothed fill 0.35 give t 0.5 and a speed
        // of 0.55.
        bucketFillSpeed = Mathf.Lerp(bucketFillSpeedAtBase, bucketFillSpeedAtWidestPoint, Mathf.Clamp01(bucketFillSmoothed / bucketWidestPoint));
      }
      else
      {
        bucketFillSpeed = Mathf.Lerp(bucketFillSpeedAtWidestPoint, bucketFillSpeedAtBase, Mathf.Clamp01(bucketFillSmoothed - bucketWidestPoint) / bucketWidestPoint);
      }

      // Filling needs a particle hit within the last 0.2 s.
      if (timeSinceParticlesHitBucket < 0.2f)
      {
        bucketFill = Mathf.Clamp01(bucketFill + ResistanceCannonSpeedManager.ScaledDeltaTime() * bucketFillSpeed);
      }

      // The smoothed fill uses scaled delta time, so gameplay speed shortens its response.
      bucketFillSmoothed = Mathf.SmoothDamp(bucketFillSmoothed, bucketFill, ref bucketFillSmoothedVelocity, bucketFillDamping, Mathf.Infinity, ResistanceCannonSpeedManager.ScaledDeltaTime());

      if (bucketFill > 0)
      {
        bucketParticleMask.localScale = new Vector3(1, 1 - bucketFillSmoothed, 1);
      }
      else
      {
        bucketParticleMask.localScale = new Vector3(1, 2, 1);
      }
    }

    /// <summary>
    /// Maps bucket fill to elevator height until the bucket is full, then drops the elevator with
    /// gravity and one bounce.
    /// </summary>
    void UpdateElevator()
    {
      float extraBucketFill;

      if (bucketFillSmoothed < bucketWidestPoint)
      {
        // Below the widest point the fill counts quadratically; e.g. 0.35 with widest 0.7 gives
        // 0.35 * 0.5 = 0.175.
        extraBucketFill = bucketFillSmoothed * Mathf.Clamp01(bucketFillSmoothed / bucketWidestPoint);
      }
      else
      {
        extraBucketFill = bucketFillSmoothed;
      }

      // Follow mode runs while the bucket is not full or within 1 s of an explosion; the explosion
      // also empties the bucket.
      if (bucketFill < 0.999f || timeSinceChunkExploded < 1f)
      {
        // Elevator follows the bucket fill.
        float heightNormalized = 1f - extraBucketFill * (1 - elevatorSnapsDownAtHeight);
        // E.g. a full extra fill with snap height 0.1 gives 1 - 1 * 0.9 = 0.1.
        elevatorHeightNormalizedSmoothed = Mathf.SmoothDamp(elevatorHeightNormalizedSmoothed, heightNormalized, ref elevatorVelocity, elevatorDamping, Mathf.Infinity, ResistanceCannonSpeedManager.ScaledDeltaTime());
        elevatorHasBounced = false;
      }
      else
      {
        // Elevator snaps down.
        elevatorVelocity -= elevatorGravityDuringSnap * ResistanceCannonSpeedManager.ScaledDeltaTime();
        elevatorHeightNormalizedSmoothed += elevatorVelocity * ResistanceCannonSpeedManager.ScaledDeltaTime();
        elevatorHeightNormalizedSmoothed = Mathf.Clamp01(elevatorHeightNormalizedSmoothed);

        // The first landing reverses and scales the velocity and plays the dust; a later landing
        // just stops.
        if (elevatorHeightNormalizedSmoothed == 0 && timeSinceChunkExploded > 0.5f)
        {
          if (!elevatorHasBounced)
          {
            elevatorVelocity = -elevatorVelocity * elevatorBounce;
            elevatorHasBounced = true;
            hatchDustWhenOpening.Play();
          }
          else
          {
            elevatorVelocity = 0;
          }
        }
      }

      // The elevator's local X and Z are pinned to zero.
      elevatorTransform.localPosition = new Vector3(0, Mathf.Lerp(elevatorHeightWhenLowered, elevatorHeightWhenRaised, elevatorHeightNormalizedSmoothed), 0);
    }

    /// <summary>
    /// Moves the hatch with acceleration toward open or closed, with one bounce at fully open and a
    /// dead stop at closed.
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
          hatchVelocity += hatchAccelerationOut * ResistanceCannonSpeedManager.ScaledDeltaTime();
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
          hatchVelocity -= hatchAccelerationIn * ResistanceCannonSpeedManager.ScaledDeltaTime();
        }
      }

      // Clamped to 0..1, so the hatch cannot pass fully open or closed.
      hatchDistanceNormalized = Mathf.Clamp01(hatchDistanceNormalized + hatchVelocity * ResistanceCannonSpeedManager.ScaledDeltaTime());

      float angle = hatchDistanceNormalized * hatchMaxAngle;

      foreach (Transform hatch in hatchPivots)
      {
        hatch.localRotation = Quaternion.Euler(0f, 0f, angle);
      }
    }

    /// <summary>
    /// Returns the flag set by UpdateEffectsInReactor this frame.
    /// </summary>
    public bool GetShouldFuelBlocksBeMelting()
    {
      return fuelBlocksShouldBeMelting;
    }

    /// <summary>
    /// Pulls the chunk with ramped gravity while it is above and far from the attract point,
    /// otherwise with a noisy spring toward that point, then applies glow and shake.
    /// </summary>
    void UpdateSolidSediment()
    {
      float distance = Vector3.Distance(ChunkRigidbody.position, ChunkAttractPoint.position);

      if (ChunkRigidbody.transform.position.y > ChunkAttractPoint.transform.position.y && distance > ChunkAttractForceReplacesGravityAtDistance)
      {
        float ChunkActualGravity = ChunkGravity * Mathf.Clamp01(timeSinceSedimentChunkCreated / TimeForChunkGravityToKickIn);
        ChunkRigidbody.AddForce(-localSpaceForGravity.up * ChunkActualGravity);
      }
      else
      {
        float noiseVal = Time.timeSinceLevelLoad * ChunkAttractForceNoiseSpeed;
        Vector3 noise = new Vector3(Mathf.PerlinNoise(noiseVal, 0) - 0.5f, Mathf.PerlinNoise(0, noiseVal) - 0.5f, Mathf.PerlinNoise(noiseVal * 1.1f, 0) - 0.5f);

        Vector3 noisyattractPos = ChunkRigidbody.position + noise * ChunkAttractForceNoise;
        // The pull grows with the offset; e.g. 2 units away with force 100 gives 200.
        Vector3 attractForce = (ChunkAttractPoint.position - noisyattractPos) * ChunkAttractForce;

        // Applying the force at the noisy point off the body's center also adds torque, giving the
        // chunk a wobble.
        ChunkRigidbody.AddForceAtPosition(attractForce, noisyattractPos);
      }

      // Add shader stuff.
      if (shouldChunkBeGettingCharged)
      {
        // Purple strength is 1 while the reactor's purple amount is above 0.2, otherwise 0.
        ChunkGlow.SetPurpleStrength(1);
      }
      else
      {
        ChunkGlow.SetPurpleStrength(0);
      }

      ChunkGlow.SetRedStrength(0);

      Vector3 posShake = new Vector3();
      Vector3 scaleShake = new Vector3();

      // Shake scales with the current purple charge, so it grows as the chunk nears explosion.
      float posShakeAmplitude = ChunkPositionShake.Amplitude * ChunkGlow.purpleChargeSettings.currentChargeAmount;
      float scaleShakeAmplitude = ChunkScaleShake.Amplitude * ChunkGlow.purpleChargeSettings.currentChargeAmount;

      // Perlin noise minus 0.5 is about -0.5..0.5, so each axis moves by roughly a quarter of the
      // amplitude; the 1.1 and 0.9 multipliers keep the axes out of step.
      posShake.x = posShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * ChunkPositionShake.Frequency, 0) - 0.5f);
      posShake.y = posShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * ChunkPositionShake.Frequency * 1.1f, 0) - 0.5f);
      posShake.z = posShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * ChunkPositionShake.Frequency * 0.9f, 0) - 0.5f);

      scaleShake.x = scaleShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * ChunkScaleShake.Frequency, 0) - 0.5f);
      scaleShake.y = scaleShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * ChunkScaleShake.Frequency * 1.1f, 0) - 0.5f);
      scaleShake.z = scaleShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * ChunkScaleShake.Frequency * 0.9f, 0) - 0.5f);

      ChunkShakeTransform.localPosition = posShake;
      ChunkShakeTransform.localScale = Vector3.one + scaleShake;
    }

    /// <summary>
    /// Toggles the chunk's renderers together with its lightning effect and glow.
    /// </summary>
    void SetSedimentChunkVisible(bool visible)
    {
      foreach (var r in ChunkRenderers)
      {
        r.enabled = visible;
      }

      if (visible)
      {
        ChunkLightningVFX.Play();

        ChunkGlow.SetRedStrength(1, true);
      }
      else
      {
        ChunkLightningVFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        // Hiding clears the lightning particles at once and resets the glow.
        ChunkGlow.ResetInstantly();
      }
    }

    /// <summary>
    /// Plays the explosion light curve and starts the energy pipe travellers after a delay.
    /// </summary>
    void UpdateExplosionVFX()
    {
      timeSinceChunkExploded += ResistanceCannonSpeedManager.ScaledDeltaTime();
      // E.g. 0.15 s into a 0.3 s animation evaluates the curve at 0.5.
      ExplosionLight.intensity = ExplosionLightMaxBrightness * ExplostionLightCurve.Evaluate(Mathf.Clamp01(timeSinceChunkExploded / ExplosionLightAnimationDuration));

      // Runs once per explosion; the flag blocks repeats until the next explosion clears it.
      if (!EnergyHasBeenReleasedSinceLastExplosion && timeSinceChunkExploded > EnergyVFXDelayAfterExplosion)
      {
        foreach (ResistanceBaseSplineTraveller vfx in EnergyPipeVFXInstances)
        {
          vfx.gameObject.SetActive(true);
          vfx.StartTravelling();
        }
        EnergyHasBeenReleasedSinceLastExplosion = true;
      }

      if (DebugTestEnergyPipes)
      {
        foreach (ResistanceBaseSplineTraveller vfx in EnergyPipeVFXInstances)
        {
          vfx.gameObject.SetActive(true);
          vfx.StartTravelling();
        }
        DebugTestEnergyPipes = false;
      }
    }

    /// <summary>
    /// Spins the two axles in opposite directions at a smoothed speed and sets axle light
    /// brightness from the explosion count.
    /// </summary>
    void UpdateBackgroundMachinery()
    {
      CurrentAxelSpeed = Mathf.SmoothDamp(CurrentAxelSpeed, targetAxelSpeed, ref CurrentAxelSpeedVelocity, AxelSpeedSmoothing / ResistanceCannonSpeedManager.GetSpeed());
      // The angle uses unscaled Time.deltaTime, while the speed smoothing is scaled by dividing
      // the smooth time by gameplay speed.
      CurrentAxelAngle += CurrentAxelSpeed * Time.deltaTime;
      if (CurrentAxelAngle > 360)
      {
        CurrentAxelAngle -= 360;
      }

      // Opposite axes make the top and bottom axles turn in opposite directions by the same angle.
      Quaternion DesiredAxelTopRotation = Quaternion.AngleAxis(CurrentAxelAngle, Vector3.forward);
      Quaternion DesiredAxelBottomRotation = Quaternion.AngleAxis(CurrentAxelAngle, -Vector3.forward);

      AxelTop.localRotation = DesiredAxelTopRotation;
      AxelBottom.localRotation = DesiredAxelBottomRotation;

      if (numberOfSedimentsExploded == 0)
      {
        foreach (Light light in AxelLights)
        {
          light.intensity = 0f;
        }
      }
      else
      {
        foreach (Light light in AxelLights)
        {
          // Mathf.Lerp clamps, so five or more explosions give the five-explosion value; one
          // explosion gives 20% of the way from the one-explosion value.
          light.intensity = Mathf.Lerp(AxelLightIntensityAfterOneExplosion, AxelLightIntensityAfterFiveExplosions, numberOfSedimentsExploded / 5f);
        }
      }
    }

    /// <summary>
    /// Blends ambient camera shake from min toward max by explosion count, smooths it, and writes
    /// it to the camera's Perlin noise component.
    /// </summary>
    void UpdateCameraShake()
    {
      CameraShake DesiredMinAndMaxBiased = new CameraShake(AmbientCameraShakeMin);
      float NormalizedSedimentsExploded = Mathf.Clamp01(((float)numberOfSedimentsExploded) / MaxCameraShakeAfterNumberOfSedimentsExploded);
      // Squaring eases the ramp; e.g. 3 of 6 explosions gives 0.5, then 0.25.
      NormalizedSedimentsExploded *= NormalizedSedimentsExploded;
      DesiredMinAndMaxBiased.LerpTowards(AmbientCameraShakeMax, NormalizedSedimentsExploded);
      CurrentCameraShakeAmplitude = Mathf.SmoothDamp(CurrentCameraShakeAmplitude, DesiredMinAndMaxBiased.Amplitude, ref CurrentCameraShakeAmplitude_V, CameraShakeResponseDamping / ResistanceCannonSpeedManager.GetSpeed());
      CurrentCameraShakeFrequency = Mathf.SmoothDamp(CurrentCameraShakeFrequency, DesiredMinAndMaxBiased.Frequency, ref CurrentCameraShakeFrequency_V, CameraShakeResponseDamping / ResistanceCannonSpeedManager.GetSpeed());

      // The component is fetched and updated every frame.
      var ChannelPerlin = CameraToApplyCameraShake.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
      ChannelPerlin.m_NoiseProfile = CameraShakeNoiseProfile;
      ChannelPerlin.m_AmplitudeGain = CurrentCameraShakeAmplitude;
      ChannelPerlin.m_FrequencyGain = CurrentCameraShakeFrequency;
    }
  }
}
