using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Cinemachine;
using TMPro;
using static brivatia.InputControllerSomerville;

namespace brivatia
{
	/// <summary>
	/// A single scene-wide component, reachable through the static Instance set in Awake; most of
	/// its state lives in fields that the per-frame update methods read and write in sequence.
	/// </summary>
	public class PrototypeResistanceBaseCannonGameplay04 : MonoBehaviour
	{
		//-----------------------------------------------------------//
		#region EDITOR-FACING
		//--- INPUT ---
		[Header("INPUT")]
		public float minTriggerPullToRegisterInput = 0.4f;
		/// <summary>
		/// Seconds after the last purple input during which lone blue or red readings are zeroed,
		/// so releasing one trigger of a two-trigger purple press does not count as a blue or red
		/// tap.
		/// </summary>
		public float preventBlueOrRedInputAfterPurple = 0.4f;
		/// <summary>
		/// Fraction of the red phase at which the burst and the sediment chunk appear; it also sets
		/// how long the chunk takes to travel, as charge time times (1 minus this).
		/// </summary>
		[Range(0, 1)]
		public float redBurstTimingWithinPhase = 0.5f;

		//--- AUTO-INPUTS ---
		[Header("AUTO-INPUTS")]
		public float correctInputsAreExtendedForTime = 0.5f;
		/// <summary>
		/// Real seconds at the start of every phase during which progress advances without any
		/// input.
		/// </summary>
		public float autoProgressDurationAtStartOfPhase = 1.0f;
		/// <summary>
		/// When the predicted real time left in a phase drops below this, progress advances without
		/// input, so fast phases finish themselves.
		/// </summary>
		public float autoCompleteIfThisNearEnd = 1.0f;
		/// <summary>
		/// Once the speed curve reaches this value, phases advance even if the correct input was
		/// never tapped; nothing in this class resets it.
		/// </summary>
		public float fullyAutomateGameplayWhenWeReachSpeed = 8;
		/// <summary>
		/// Shown only for reference and filled by OnValidate.
		/// </summary>
		[AkShowOnly] public float playerCanProgressByTappingWhenGameplayReachesSpeed;

		//--- GAMEPLAY SPEED ---
		[Header("GAMEPLAY SPEED")]
		public float chargeTimeToCompleteEachPhase = 2.0f;
		/// <summary>
		/// Evaluated at fractional cycle count (completed cycles plus progress through the current
		/// one), giving a speed that rises smoothly within a cycle rather than stepping at each
		/// explosion.
		/// </summary>
		public AnimationCurve gameplaySpeedMultiplierPerExplosion = new AnimationCurve(new Keyframe(0, 1), new Keyframe(10, 10));
		/// <summary>
		/// Copied from the last key of the speed curve in Start and OnValidate; drone timing uses
		/// it to normalise the current speed into a 0 to 1 range.
		/// </summary>
		[AkShowOnly] public float maxGameplaySpeed;
		[AkShowOnly] public float maxGameplaySpeedIsReachedAfterThisManyCycles;
		/// <summary>
		/// Replaces the curve speed sent to the speed manager, but automation is still judged by
		/// the curve speed.
		/// </summary>
		public bool debugOverrideSpeed;
		public float debugSpeed = 1;
		public TextMeshPro debugSpeedText = null;

		//--- COMPLETION ---
		[Header("COMPLETION")]
		public int completeAfterThisNumberOfCycles = 20;

		//--- INTRO ---
		[Header("INTRO")]
		public float introDuration = 15.0f;
		/// <summary>
		/// Both intro times are clamped into 0 to introDuration by OnValidate.
		/// </summary>
		public float dronesStartEmittingAtTimeInIntro = 6.0f;
		public float centralGearStartsAtTimeInIntro = 14.0f;

		//--- DRONES ---
		[Header("DRONES")]
		public ResistanceBaseEmittedObject dronePrefab = null;
		/// <summary>
		/// Caps both the drone emitter and the liquid emitter, and also sets how many drones one
		/// emission run releases.
		/// </summary>
		public int maxNumberOfDrones = 15;
		/// <summary>
		/// Two timing presets, blended by how close the current speed is to maxGameplaySpeed.
		/// </summary>
		[System.Serializable] public class droneSettings
		{
			/// <summary>
			/// Fraction of the combined red and purple span that passes before drones start; with a
			/// charge time of 2, a value of 0.8 starts emission (1 − 0.8) × 4 = 0.8 scaled seconds
			/// before blue.
			/// </summary>
			[Range(0, 1)] public float beginEmittingAtThisMomentBeforeBluePhase = 0.8f;
			/// <summary>
			/// Fraction of the blue phase by which emission should end; whatever remains of the
			/// blue phase becomes the time a drone takes to cross the pipe.
			/// </summary>
			[Range(0, 0.9f)] public float finishEmittingAtThisMomentDuringBluePhase = 0.5f;
		}
		public droneSettings droneTimingWhileGameIsSlow = new droneSettings();
		public droneSettings droneTimingWhenGameIsFast = new droneSettings();
		//These are calculated from the above, and are mostly for debugging:
		float timeRequiredToEmitAllDrones = 4;
		/// <summary>
		/// Each of these is recomputed every frame in UpdateDroneVisuals before use, so the initial
		/// values only matter until the first update.
		/// </summary>
		float timeRequiredForDronesToTraversePipe = 1.3f;
		float beginEmittingDronesThisEarly = 1.4f;
		/// <summary>
		/// Spline component on the drone prefab; its speed is rewritten every frame so that
		/// crossing the pipe matches the blue phase timing.
		/// </summary>
		ResistanceBaseSplineTraveller droneSplineTravellerPrefab;

		/// <summary>
		/// Created in Start with a rate of one and the drone cap; drones are released from it one
		/// at a time by EmitInstantly calls rather than by a stream.
		/// </summary>
		private ResistanceBaseEmitObjectsOverTime droneEmitter;

		//--- LIQUID SEDIMENT ---
		[Header("LIQUID SEDIMENT")]
		public MeshRenderer liquidPrevisMesh = null;
		public ResistanceBaseGlowingObject liquidGlowMaterial = null;
		public ResistanceBaseEmittedObject liquidInPipePrefab = null;

		/// <summary>
		/// Releases one liquid object for each drone melted, with the same cap as the drone
		/// emitter.
		/// </summary>
		ResistanceBaseEmitObjectsOverTime liquidInPipeEmitter;

		//--- FEEDBACK VFX ---
		[Header("FEEDBACK VFX")]
		public ParticleSystem redBurstParticles;

		//--- ROTATING CAM GEAR ---
		[Header("ROTATING CAM GEAR")]
		public UnityEngine.Playables.PlayableDirector camPlayableDirector;
		public Transform camParentForDebugRays;
		public float camDamping = 1;

		/// <summary>
		/// Target and smoothed angles are in degrees; the velocity field is carried between frames
		/// for SmoothDampAngle.
		/// </summary>
		float camTargetAngle;
		float camAngleSmoothed;
		float camAngleVelocity;

		//--- SEDIMENT CHUNK ---
		[Header("SEDIMENT CHUNK")]
		public Renderer ChunkRenderer = null;
		public ResistanceBaseGlowingObject ChunkGlow = null;
		public Transform chunkPivotThroughPipe;
		/// <summary>
		/// Degrees the chunk pivot turns about Y, applied as a negative rotation, while the chunk
		/// crosses the pipe.
		/// </summary>
		public float chunkMaxTravelAngleThroughPipe = 120;
		/// <summary>
		/// Maps linear travel progress (0 to 1) to the fraction of the maximum travel angle.
		/// </summary>
		public AnimationCurve chunkTravelCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
		public Transform chunkShakeTransform;
		public float chunkShakeAmplitude;
		public float chunkShakeFrequency;

		//--- ANODE GLOWS ---
		[System.Serializable] public class AnodeVFX
		{
			public ResistanceBaseGlowingObject anodeInner;
			public ResistanceBaseGlowingObject anodeOuter;
			public ParticleSystemReceiver[] vfxWhenChargedAtWrongMoment;
			public ParticleSystemReceiver[] vfxWhenChargedAtRightMoment;

			/// <summary>
			/// Outer-glow brightness when this anode's input is pressed outside its own phase; the
			/// inner glow is then held dark.
			/// </summary>
			[Range(0, 1)] public float brightnessWhenChargedAtWrongMoment = 0.6f;
			[Range(0, 1)] public float brightnessWhenReadyToCharge = 0.4f;
			private eGameplayState _activeInGameplayState;
			private ResistanceBaseGlowingObject.eChargeType _glowType;

			public ResistanceBaseEmittedObject cableTravellerPrefab = null;
			public Vector2 cableTravellersPerSecond;
			public ResistanceBaseEmitObjectsOverTime cableTravellerEmitter { get; set; }
			/// <summary>
			/// The phase and glow colour are fixed at construction, so each instance reacts only to
			/// its own phase.
			/// </summary>
			public AnodeVFX(eGameplayState activeDuringGameplayState, ResistanceBaseGlowingObject.eChargeType glowType)
			{
				_activeInGameplayState = activeDuringGameplayState;
				_glowType = glowType;
			}
			/// <summary>
			/// The cable emitter exists only when a prefab is assigned; UpdateAnode checks for null
			/// before streaming.
			/// </summary>
			public void Init()
			{
				if (cableTravellerPrefab != null)
				{
					cableTravellerEmitter = new ResistanceBaseEmitObjectsOverTime(cableTravellerPrefab, cableTravellersPerSecond);
				}
			}
			/// <summary>
			/// Four cases: own phase with input gives full glow and right-moment effects; own phase
			/// without input gives the ready brightness; another phase with input lights only the
			/// outer glow and wrong-moment effects; otherwise everything is dark. The effect set
			/// that does not apply is always sent 0, so it switches off as the state changes.
			/// </summary>
			public void UpdateAnode(eGameplayState currentGameplayState, float chargeInputValue)
			{
				if (_activeInGameplayState == currentGameplayState)
				{
					if (chargeInputValue > 0)
					{
						anodeInner.SetStrength(_glowType, 1, false);
						anodeOuter.SetStrength(_glowType, 1, false);

						foreach (var vfx in vfxWhenChargedAtRightMoment)
						{
							vfx.OnReceive(1); 
						}
					}
					else
					{
						anodeInner.SetStrength(_glowType, brightnessWhenReadyToCharge, false);
						anodeOuter.SetStrength(_glowType, brightnessWhenReadyToCharge, false);

						foreach (var vfx in vfxWhenChargedAtRightMoment)
						{
							vfx.OnReceive(0);
						}
					}

					foreach (var vfx in vfxWhenChargedAtWrongMoment)
					{
						vfx.OnReceive(0);
					}
				}
				else
				{
					if (chargeInputValue > 0)
					{
						anodeInner.SetStrength(_glowType, 0, false);
						anodeOuter.SetStrength(_glowType, brightnessWhenChargedAtWrongMoment, false);

						foreach (var vfx in vfxWhenChargedAtWrongMoment)
						{
							vfx.OnReceive(1);
						}
					}
					else
					{
						anodeInner.SetStrength(_glowType, 0, false);
						anodeOuter.SetStrength(_glowType, 0, false);

						foreach (var vfx in vfxWhenChargedAtWrongMoment)
						{
							vfx.OnReceive(0);
						}
					}

					foreach (var vfx in vfxWhenChargedAtRightMoment)
					{
						vfx.OnReceive(0);
					}
				}
				// Streams cable travellers at a rate scaled by the raw input value, whether or not
				// the press came in the right phase.
				if(cableTravellerEmitter != null)
				{
					cableTravellerEmitter.UpdateConstantStream(chargeInputValue);
				}
			}
		}
		/// <summary>
		/// Each anode is bound to the phase in which its input is the correct one.
		/// </summary>
		[Header("ANODE GLOWS")]
		public AnodeVFX blueAnodeVFX = new AnodeVFX(eGameplayState.AwaitingBlueCharge, ResistanceBaseGlowingObject.eChargeType.Blue);
		public AnodeVFX redAnodeVFX = new AnodeVFX(eGameplayState.AwaitingRedBurst, ResistanceBaseGlowingObject.eChargeType.Red);
		public AnodeVFX purpleAnodeVFX = new AnodeVFX(eGameplayState.AwaitingPurpleCharge, ResistanceBaseGlowingObject.eChargeType.Purple);

		//--- EXPLOSION ---
		[Header("EXPLOSION")]
		public List<ParticleSystem> ExplosionParticles = new List<ParticleSystem>();
		public Light ExplosionLight = null;
		public float ExplosionLightMaxBrightness = 10000;
		public float ExplosionLightAnimationDuration = 0.3f;
		/// <summary>
		/// Sampled over normalised time since the last explosion; after the duration has passed,
		/// the light holds the curve's value at 1.
		/// </summary>
		public AnimationCurve ExplostionLightCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

		//--- LIGHTS ---
		[Header("LIGHTS")]
		public Light lightOnBlueChamber;
		public Light lightOnRedChamber;
		public Light lightOnPurpleChamber;

		//--- BACKGROUND MACHINERY ---
		[Header("BACKGROUND MACHINERY")]
		public Transform axelTop = null;
		public Transform axelBottom = null;
		public int axelMaxSpeed = 4;
		/// <summary>
		/// Cycle count at which the axles reach full speed; an integer here, but cast to float when
		/// divided.
		/// </summary>
		public int axelReachesMaxSpeedAfterThisManyExplosions = 20;
		public float AxelSpeedSmoothing = 2;
		float targetAxelSpeed;
		float currentAxelSpeed;
		float CurrentAxelSpeedVelocity;
		float currentAxelAngle;

		//--- CAMERA SHAKE ---
		[Header("CAMERA SHAKE")]
		public CinemachineVirtualCamera CameraToApplyCameraShake = null;
		public NoiseSettings CameraShakeNoiseProfile = null;
		public CameraShake CameraShakeWhileMachineIsStatic = null;
		public CameraShake CameraShakeWhileMachineFast = null;
		public float CameraShakeResponseDamping = 0.5f;

		/// <summary>
		/// Amplitude and frequency pair; UpdateCameraShake blends a fresh copy toward the fast
		/// preset, so the inspector presets are not altered.
		/// </summary>
		[System.Serializable] public class CameraShake 
		{
			public float Amplitude, Frequency;

			/// <summary>
			/// Copies the values field by field into a new instance.
			/// </summary>
			public CameraShake(CameraShake copy) 
			{
				Amplitude = copy.Amplitude;
				Frequency = copy.Frequency;
			}

			/// <summary>
			/// Moves both values part of the way to the target; a lerp of 0 keeps them, and 1
			/// matches the target.
			/// </summary>
			public void LerpTowards(CameraShake target, float lerp) 
			{
				Amplitude = Mathf.Lerp(Amplitude, target.Amplitude, lerp);
				Frequency = Mathf.Lerp(Frequency, target.Frequency, lerp);
			}
		}
		/// <summary>
		/// Speed at which shake reaches the fast preset; speed 1 gives the static preset, and the
		/// divisor is kept at least 0.001.
		/// </summary>
		public float MaxCameraShakeHappensWhenGameplayIsAtSpeed = 10;

		float CurrentCameraShakeAmplitude, CurrentCameraShakeFrequency;
		float CurrentCameraShakeAmplitude_V, CurrentCameraShakeFrequency_V;
		float currentCameraShakeLerpValue;

		//--- DRIVEN TIMELINE ---
		[Header("DRIVEN TIMELINE")]
		public BrivatiaSequenceController progressDrivenTimeline;
		/// <summary>
		/// Clamped to the intro duration by OnValidate; during the intro the timeline eases from 0
		/// to the settle position over this many seconds.
		/// </summary>
		public float timelineTakesThisLongToSettleDuringIntro = 10;
		/// <summary>
		/// During play, the timeline moves from this position to the completion position as overall
		/// progress goes from 0 to 1.
		/// </summary>
		public float timelinePositionWhenItSettlesDuringIntro = 5;
		public bool DebugStopSettingTimelineTime;
		/// <summary>
		/// Timeline position once overall progress reaches 1.
		/// </summary>
		public float timelinePositionWhenGameplayComplete = 10;
		public float timelineDamping = 2;

		public EventData completionEvent;

		[Header("EVENTS")]
		public List<EventsPerCycle> eventsAfterEachCycle = new List<EventsPerCycle>();
		/// <summary>
		/// Built in Start from eventsAfterEachCycle, keyed by cycle number, and looked up right
		/// after each cycle completes.
		/// </summary>
		Dictionary<int, EventData[]> eventDictionary = new Dictionary<int, EventData[]>();
		[System.Serializable] public class EventsPerCycle
		{
			public EventData[] fireTheseEvents;
			public int afterThisManyCycles = 1;
		}
		#endregion

		//-----------------------------------------------------------//
		#region INTERNAL STUFF
		float blueInputValue, redInputValue, purpleInputValue;
		/// <summary>
		/// Blue comes from the primary charge control and red from the secondary; purple is not its
		/// own control but the two pressed together.
		/// </summary>
		InputControllerSomerville.eControlType blueChargeInputType = InputControllerSomerville.eControlType.ContextActionPrimaryCharge;
		InputControllerSomerville.eControlType redChargeInputType = InputControllerSomerville.eControlType.ContextActionSecondaryCharge;
		/// <summary>
		/// The large starting values put these timers well past every window, so no hold extension
		/// or purple lockout applies before the first press.
		/// </summary>
		float timeSinceRedInput = 9999;
		float timeSinceBlueInput = 9999;

		bool initialized = false;
		float timeSincePurpleInput = 9999;
		bool gameplayIsFullyAutomated = false;
		/// <summary>
		/// Starts at infinity so that auto-completion cannot trigger before a phase has computed
		/// its first prediction.
		/// </summary>
		float predictedRealTimeLeftInCurrentPhase = float.PositiveInfinity;

		float timeSinceSedimentChunkCreated = 9999;
		float timeSinceChunkExploded = 9999;

		/// <summary>
		/// The intro runs once; the three awaiting states then repeat in the order blue, red,
		/// purple.
		/// </summary>
		public enum eGameplayState
		{
			IntroSequence,
			AwaitingBlueCharge,
			AwaitingRedBurst,
			AwaitingPurpleCharge
		}
		eGameplayState gameplayState;

		float bluePhaseProgress;
		float redPhaseProgress;
		float purplePhaseProgress;

		/// <summary>
		/// Set when the red burst fires; after that, red progress keeps advancing without input
		/// until the phase ends.
		/// </summary>
		bool redBurstHappenedInThisPhase = false;
		/// <summary>
		/// Set only from real input readings, before the hold extension is applied, and required
		/// before any phase may finish unless gameplay is fully automated.
		/// </summary>
		bool tappedCorrectInputDuringCurrentPhase = false;
		float timeSinceIntroStarted;
		float progressThroughCurrentCycle;
		float progressThroughEntireChallenge;
		float realTimeSinceStartedPhase;
		int numberOfCyclesCompleted;
		float chunkTravelProgress;
		float scaledTimeSinceDroneEmitted;

		/// <summary>
		/// Drone emission follows its own small state machine, which runs alongside the gameplay
		/// phases.
		/// </summary>
		eDroneEmitterState droneEmitterState;
		enum eDroneEmitterState
		{
			waitingToStartEmitting,
			emitting,
			finishedEmitting
		}
		/// <summary>
		/// Drones melted in the current blue phase, compared with a quota proportional to blue
		/// progress.
		/// </summary>
		int dronesMeltedDuringBluePhase;
		int numberOfDronesEmittedSinceStartedEmitting;
		/// <summary>
		/// Drones still in flight when blue ends; one is melted on each later frame until none
		/// remain.
		/// </summary>
		int leftoverDronesToCleanUp;
		float progressTimelineTargetTime;
		float currentProgressTimelineTime;
		float currentProgressTimelineVelocity;

		/// <summary>
		/// Checked before writing the timeline time, but no code here sets it to true.
		/// </summary>
		bool releasedProgressTimelineToRunToEnd;
		bool completionEventFired;

		#endregion

		//-----------------------------------------------------------//
		#region UNITY EVENTS

		//-----------------------------------------------------------//
		#region CUSTOM FUNCTIONS
		#endregion

		public static PrototypeResistanceBaseCannonGameplay04 Instance;
		/// <summary>
		/// A second instance logs an error but leaves Instance pointing at the first one.
		/// </summary>
		void Awake()
		{
			if (Instance == null)
			{
				Instance = this;
			}
			else
			{
				Debug.LogError("Two instances of " + GetType().ToString() + " in the scene.");
			}
		}

		/// <summary>
		/// Start builds the emitters, sets the initial lights for the blue chamber, and reads the
		/// maximum speed from the curve.
		/// </summary>
		void Start()
		{
			SetSedimentChunkVisible(false);
			// The liquid emitter shares the drone cap, so there can be at most one liquid object
			// for each drone.
			liquidInPipeEmitter = new ResistanceBaseEmitObjectsOverTime(liquidInPipePrefab, Vector2.one, maxNumberOfObjectsAtOnce: maxNumberOfDrones);

			liquidPrevisMesh.enabled = false;
			lightOnBlueChamber.enabled = true;
			lightOnRedChamber.enabled = false;
			lightOnPurpleChamber.enabled = false;

			droneEmitter = new ResistanceBaseEmitObjectsOverTime(dronePrefab, Vector2.one, maxNumberOfObjectsAtOnce: maxNumberOfDrones);
			// Assumes the drone prefab carries a ResistanceBaseSplineTraveller; UpdateDroneVisuals
			// writes its speed every frame.
			droneSplineTravellerPrefab = dronePrefab.GetComponent<ResistanceBaseSplineTraveller>();

			// A curve with a single key leaves maxGameplaySpeed at its serialized value.
			if (gameplaySpeedMultiplierPerExplosion.length > 1)
			{
				var lastKeyframe = gameplaySpeedMultiplierPerExplosion.keys[gameplaySpeedMultiplierPerExplosion.length - 1];
				maxGameplaySpeed = lastKeyframe.value;
				maxGameplaySpeedIsReachedAfterThisManyCycles = lastKeyframe.time;
			}

			//Huge job of filing events for "fire event after X number of cycles" into a dictionary:

			foreach (var entry in eventsAfterEachCycle)
			{
				// With duplicate cycle numbers, the first entry is kept and later ones are only
				// logged.
				if (!eventDictionary.ContainsKey(entry.afterThisManyCycles))
				{
					eventDictionary.Add(entry.afterThisManyCycles, entry.fireTheseEvents);
				}
				else
				{
					Debug.LogError("The 'Events After Each Cycle' list contains multiple entries with the same cycle number. (" + entry.afterThisManyCycles + ")");
				}
			}
		}

		/// <summary>
		/// Called lazily from Update, so it runs on the first frame rather than in Start; the
		/// initialized flag stops it from running twice.
		/// </summary>
		void Init()
		{
			if (!initialized)
			{
				// The cam director is played here but scrubbed by direct time writes in
				// UpdateCamGear.
				camPlayableDirector.Play();

				blueAnodeVFX.Init();
				redAnodeVFX.Init();
				purpleAnodeVFX.Init();

				initialized = true;
            }
		}

		/// <summary>
		/// The order matters: speed must be set before state and visuals use the scaled delta time,
		/// and inputs must be read before the state machine consumes them.
		/// </summary>
		void Update()
		{
			if (!initialized)
			{
				Init();
			}

			// When the game is not ready or streaming is busy, the frame is skipped entirely, so
			// no timers, progress or visuals advance.
			bool continueUpdate = true;
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				continueUpdate = false;
			}
			else if (AppManagerSomerville.singleton.streamManager.IsBusy())
			{
				continueUpdate = false;
			}

			if (continueUpdate)
			{
				// Later calls all read the speed and input values set by these first two calls,
				// and the phase fields set by the third.
				UpdateGameplaySpeed();
				UpdateInputValues();
				UpdateGameplayState();
				UpdateAnodeVFX();
				UpdateLiquidSedimentVisuals();
				UpdateDroneVisuals();
				UpdateSolidSedimentChunk();
				UpdateExplosionVFX();
				UpdateCamGear();
				UpdateCameraShake();
				UpdateDrivenTimeline();
				UpdateBackgroundMachinery();

				// Once progress reaches 1, this fires a single time.
				if (completionEvent != null && progressThroughEntireChallenge >= 1 && !completionEventFired)
				{
					completionEventFired = true;
					EventManager.FireEvent(gameObject, completionEvent);
				}
			}
		}

		/// <summary>
		/// Turns the two raw trigger readings into three values, records whether the correct one
		/// was tapped, and then extends recent presses so that steady tapping acts like holding.
		/// </summary>
		private void UpdateInputValues()
		{
			// When input is not allowed, these three values are not read again this frame.
			if (IsPlayerInputAllowed())
			{
				bool pressedOnThisFrame;
				blueInputValue = GetInput(blueChargeInputType, out pressedOnThisFrame);
				redInputValue = GetInput(redChargeInputType, out pressedOnThisFrame);

				// Both triggers above 0.05 count as purple, taking the stronger reading; for
				// example, blue 0.7 and red 0.3 give purple 0.7, and blue and red become 0.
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

					//Hold off allowing red and blue phases for a moment when tapping was interrupted by a purple phase:
					if (timeSincePurpleInput < preventBlueOrRedInputAfterPurple)
					{
						redInputValue = 0;
						blueInputValue = 0;
					}
					else //When a button tap has just finished:
					{
						if (blueInputValue < minTriggerPullToRegisterInput) { blueInputValue = 0; }
						if (redInputValue < minTriggerPullToRegisterInput) { redInputValue = 0; }
					}
				}
			}

			// Only readings that passed the thresholds above count as a correct tap for the
			// current phase.
			switch (gameplayState)
			{
				case eGameplayState.AwaitingBlueCharge:
					if (blueInputValue > 0) { tappedCorrectInputDuringCurrentPhase = true; }

					break;

				case eGameplayState.AwaitingRedBurst:
					if (redInputValue > 0) { tappedCorrectInputDuringCurrentPhase = true; }
					break;

				case eGameplayState.AwaitingPurpleCharge:
					if (purpleInputValue > 0) { tappedCorrectInputDuringCurrentPhase = true; }
					break;
			}

			//Is the player pressing the button "a lot" rather than "rhythmically"?
			if (blueInputValue > 0)
			{
				timeSinceBlueInput = 0;
			}
			else
			{
				timeSinceBlueInput += Time.deltaTime;
			}

			if (redInputValue > 0)
			{
				timeSinceRedInput = 0;
			}
			else
			{
				timeSinceRedInput += Time.deltaTime;
			}

			if (purpleInputValue > 0)
			{
				timeSincePurpleInput = 0;
			}
			else
			{
				timeSincePurpleInput += Time.deltaTime;
			}

			//"Hold down" the correct button enough, and you don't need to rhythmically tap:
			switch (gameplayState)
			{
				default:
					break;

				// Any correct input within the last correctInputsAreExtendedForTime seconds is
				// treated as fully held; with 0.5, tapping at least every half second keeps the
				// value at 1 without a break.
				case eGameplayState.AwaitingBlueCharge:
					if (timeSinceBlueInput < correctInputsAreExtendedForTime)
					{
						blueInputValue = 1;
					}
					break;

				case eGameplayState.AwaitingRedBurst:
					if (timeSinceRedInput < correctInputsAreExtendedForTime)
					{
						redInputValue = 1;
					}
					break;

				case eGameplayState.AwaitingPurpleCharge:
					if (timeSincePurpleInput < correctInputsAreExtendedForTime)
					{
						purpleInputValue = 1;
					}
					break;
			}
		}

		/// <summary>
		/// The speed follows fractional cycles, so it climbs during a cycle; for example, 3 cycles
		/// plus a third of the next evaluates the curve at 3.33.
		/// </summary>
		private void UpdateGameplaySpeed()
		{
			float newSpeed = gameplaySpeedMultiplierPerExplosion.Evaluate(numberOfCyclesCompleted + progressThroughCurrentCycle);

			if (!debugOverrideSpeed)
			{
				ResistanceCannonSpeedManager.SetGameplaySpeed(newSpeed);
			}
			else
			{
				ResistanceCannonSpeedManager.SetGameplaySpeed(debugSpeed);
			}

			//Upon reaching a certain speed, gameplay will be fully automated:
			if (newSpeed >= fullyAutomateGameplayWhenWeReachSpeed)
			{
				// Only ever set to true here, so once the threshold is reached, automation stays
				// on for the rest of the session.
				gameplayIsFullyAutomated = true;
			}
		}

		/// <summary>
		/// True only when the app reports the game and main player are ready and the current player
		/// status allows the PlayerInput action.
		/// </summary>
		bool IsPlayerInputAllowed()
		{
			if (AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				if (AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The returned strength comes from the out value of the OnHeld query.
		/// </summary>
		private float GetInput(InputControllerSomerville.eControlType input, out bool pressedOnThisFrame)
		{
			float strength;

			pressedOnThisFrame = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out strength, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);

			_ = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out strength, InputControllerSomerville.eTrigger.OnHeld);

			return strength;
		}


		/// <summary>
		/// Runs the intro timer, then the phase machine. Each phase gains progress in scaled time
		/// while its input, the start-of-phase grace, or the near-end auto-complete applies. A
		/// phase ends at progress 1 only if the correct input was tapped during it, or gameplay is
		/// fully automated.
		/// </summary>
		private void UpdateGameplayState()
		{
			if (gameplayState == eGameplayState.IntroSequence)
			{
				timeSinceIntroStarted += Time.deltaTime;
				// The intro is timed in real seconds, not scaled time.
				if (timeSinceIntroStarted >= introDuration)
				{
					gameplayState = eGameplayState.AwaitingBlueCharge;
				}
			}
			else
			{
				// Real time since the phase began, used only for the start-of-phase grace window.
				realTimeSinceStartedPhase += Time.deltaTime;

				//For the first bit of each phase, holding the button will work . . . 
				bool progressWithoutInput = realTimeSinceStartedPhase < autoProgressDurationAtStartOfPhase;

				//While at the same time calculating how much of the current phase will be remaining,
				//If it's screaming fast, automatically progress the user's input to save them the pain of rapid tapping:
				bool willAutoCompleteAtEndOfPhase = predictedRealTimeLeftInCurrentPhase < autoCompleteIfThisNearEnd;

				switch (gameplayState)
				{
					case eGameplayState.AwaitingBlueCharge:
						// Non-short-circuit ORs; any one of the three conditions advances
						// progress.
						if (blueInputValue > 0 | progressWithoutInput | willAutoCompleteAtEndOfPhase) //Emulated progress via player input receivd OR autoprogress
						{
							// Progress gains scaled delta divided by charge time, so a phase needs
							// chargeTimeToCompleteEachPhase scaled seconds; clamping holds it at 1
							// while the transition waits for a correct tap.
							bluePhaseProgress = Mathf.Clamp01(bluePhaseProgress + ResistanceCannonSpeedManager.ScaledDeltaTime() / chargeTimeToCompleteEachPhase);
						}

						// Remaining real time is (1 − progress) × charge ÷ speed; for example,
						// progress 0.5 with charge 2 at speed 4 gives 0.25 s, which is under the
						// default 1 s and turns on auto-completion.
						predictedRealTimeLeftInCurrentPhase = (1 - bluePhaseProgress) * (chargeTimeToCompleteEachPhase / ResistanceCannonSpeedManager.GetSpeed());

						if (bluePhaseProgress >= 1)
						{
							if (tappedCorrectInputDuringCurrentPhase || gameplayIsFullyAutomated)
							{
								gameplayState = eGameplayState.AwaitingRedBurst;
								realTimeSinceStartedPhase = 0;
								tappedCorrectInputDuringCurrentPhase = false;
								bluePhaseProgress = 0;

								lightOnBlueChamber.enabled = false;
								lightOnRedChamber.enabled = true;

								// Records how many drones are still in flight when blue ends, so
								// UpdateDroneVisuals can melt them one per frame afterwards.
								leftoverDronesToCleanUp = droneEmitter.GetListOfActiveEmittedObjects().Count;
							}
						}

						// Each phase maps to one third of a cycle: blue covers 0 to 1/3, red 1/3
						// to 2/3, and purple 2/3 to 1.
						progressThroughCurrentCycle = bluePhaseProgress / 3;
						break;

					case eGameplayState.AwaitingRedBurst:
						// The final condition keeps red progress moving after the burst, even with
						// no input.
						if (redInputValue > 0 | progressWithoutInput | willAutoCompleteAtEndOfPhase || redBurstHappenedInThisPhase) //Emulated progress via player input receivd OR autoprogress
						{
							redPhaseProgress = Mathf.Clamp01(redPhaseProgress + ResistanceCannonSpeedManager.ScaledDeltaTime() / chargeTimeToCompleteEachPhase);
						}

						predictedRealTimeLeftInCurrentPhase = (1 - redPhaseProgress) * (chargeTimeToCompleteEachPhase / ResistanceCannonSpeedManager.GetSpeed());

						//Trigger the red burst, when the phase has reached a certain level:
						if (!redBurstHappenedInThisPhase)
						{
							// The burst needs both the threshold and a correct tap (or
							// automation); if neither has happened, it is checked again on each
							// later frame.
							if (redPhaseProgress >= redBurstTimingWithinPhase)
							{
								// Showing the chunk, playing particles and hiding the liquid
								// preview all happen on the same frame as the burst.
								if (tappedCorrectInputDuringCurrentPhase || gameplayIsFullyAutomated)
								{
									redBurstHappenedInThisPhase = true;
									timeSinceSedimentChunkCreated = 0;

									SetSedimentChunkVisible(true);

									redBurstParticles.Play();
									liquidGlowMaterial.ResetInstantly();
									liquidPrevisMesh.enabled = false;
								}
							}
						}

						// The burst flag is cleared only when red hands over to purple, so
						// UpdateSolidSedimentChunk keeps moving the chunk for the rest of red.
						if (redPhaseProgress >= 1)
						{
							if (tappedCorrectInputDuringCurrentPhase || gameplayIsFullyAutomated)
							{
								gameplayState = eGameplayState.AwaitingPurpleCharge;
								redPhaseProgress = 0;
								realTimeSinceStartedPhase = 0;
								tappedCorrectInputDuringCurrentPhase = false;

								lightOnRedChamber.enabled = false;
								lightOnPurpleChamber.enabled = true;

								redBurstHappenedInThisPhase = false;
							}
						}

						// For example, red progress 0.5 gives a cycle progress of (1 + 0.5) / 3 =
						// 0.5.
						progressThroughCurrentCycle = (1 + redPhaseProgress) / 3;
						break;

					case eGameplayState.AwaitingPurpleCharge:
						//Keep track of time since the chunk was created (so we can optionally shake it)
						timeSinceSedimentChunkCreated += ResistanceCannonSpeedManager.ScaledDeltaTime();


						// Unlike blue and red, purple progress is not clamped, so it can pass 1
						// while the phase waits for a correct tap; the cycle progress below caps
						// it with Min.
						if (purpleInputValue > 0 | progressWithoutInput | willAutoCompleteAtEndOfPhase) //Emulated progress via player input receivd OR autoprogress
						{
							purplePhaseProgress += ResistanceCannonSpeedManager.ScaledDeltaTime() / chargeTimeToCompleteEachPhase;
						}

						// Once purple progress passes 1, this prediction turns negative, which
						// keeps auto-completion switched on.
						predictedRealTimeLeftInCurrentPhase = (1 - purplePhaseProgress) * (chargeTimeToCompleteEachPhase / ResistanceCannonSpeedManager.GetSpeed());
						progressThroughCurrentCycle = (2 + Mathf.Min(purplePhaseProgress, 1)) / 3;

						if (purplePhaseProgress >= 1)
						{
							if (tappedCorrectInputDuringCurrentPhase || gameplayIsFullyAutomated)
							{
								// Progress is reset before the explosion and cycle count are
								// applied.
								purplePhaseProgress = 0;

								// Every listed particle system plays together at the moment of the
								// explosion.
								foreach (var particleSystem in ExplosionParticles)
								{
									particleSystem.Play();
								}
								// The count goes up before the event lookup below, so events keyed
								// to 1 fire at the end of the first cycle.
								numberOfCyclesCompleted++;

								timeSinceChunkExploded = 0;

								SetSedimentChunkVisible(false);

								gameplayState = eGameplayState.AwaitingBlueCharge;
								realTimeSinceStartedPhase = 0;
								tappedCorrectInputDuringCurrentPhase = false;

								lightOnPurpleChamber.enabled = false;
								lightOnBlueChamber.enabled = true;

								dronesMeltedDuringBluePhase = 0;

								Debug.Log("Cannon cycle " + numberOfCyclesCompleted + " completed - gameplay speed is now " + ResistanceCannonSpeedManager.GetSpeed().ToString("F1"));

								// Reset so that overall progress and the speed curve land exactly
								// on the new whole cycle count this frame.
								progressThroughCurrentCycle = 0;

								//Fire whatever events were setup in the inspector for this cycle:
								if (eventDictionary.ContainsKey(numberOfCyclesCompleted))
								{
									// Null entries in an event array are skipped.
									foreach (var eventData in eventDictionary[numberOfCyclesCompleted])
									{
										if (eventData != null)
										{
											EventManager.FireEvent(gameObject, eventData);
										}
									}
								}
							}
						}
						break;
				}

				// For example, 5 cycles plus a cycle progress of 0.5 out of 20 gives 5.5 / 20 =
				// 0.275; the result is clamped at 1 once the target count is reached.
				progressThroughEntireChallenge = Mathf.Clamp01((numberOfCyclesCompleted + progressThroughCurrentCycle) / completeAfterThisNumberOfCycles);
			}
		}

		/// <summary>
		/// Scales the liquid preview with blue progress, ignoring the part of the phase that the
		/// start-of-phase grace supplies; red shows it full until the burst, and purple sets 0.
		/// </summary>
		private void UpdateLiquidSedimentVisuals()
		{
			float visibleLiquidSedimentAmount = 0;

			switch (gameplayState)
			{
				case eGameplayState.AwaitingBlueCharge:

					// Fraction of the blue phase covered by the grace window: grace ÷ (charge ÷
					// speed); at speed 1 with the defaults, this is 1 ÷ 2 = 0.5.
					float durationOfGuaranteedProgress = autoProgressDurationAtStartOfPhase / (chargeTimeToCompleteEachPhase / ResistanceCannonSpeedManager.GetSpeed());
					durationOfGuaranteedProgress = Mathf.Clamp01(durationOfGuaranteedProgress);
					// Rescales the rest of the phase to 0 to 1; with a guaranteed share of 0.5, a
					// progress of 0.75 gives (0.75 − 0.5) / 0.5 = 0.5.
					visibleLiquidSedimentAmount = (bluePhaseProgress - durationOfGuaranteedProgress) / (1 - durationOfGuaranteedProgress);
					visibleLiquidSedimentAmount = Mathf.Clamp01(visibleLiquidSedimentAmount);

					break;

				case eGameplayState.AwaitingRedBurst:
					if (redBurstHappenedInThisPhase)
					{
						visibleLiquidSedimentAmount = 0;
					}
					else
					{
						visibleLiquidSedimentAmount = 1;
					}
					break;

				case eGameplayState.AwaitingPurpleCharge:
					visibleLiquidSedimentAmount = 0;
					break;
			}


			// A zero amount does not touch the mesh here; the burst disables it directly in
			// UpdateGameplayState.
			if (visibleLiquidSedimentAmount > 0)
			{
				liquidPrevisMesh.enabled = true;
				liquidPrevisMesh.transform.localScale = new Vector3(1, visibleLiquidSedimentAmount, 1);

				// The glow follows red progress, which is 0 during blue and rises during red until
				// the burst.
				liquidGlowMaterial.SetRedStrength(redPhaseProgress);
			}
		}


		/// <summary>
		/// Recomputes drone timing from the blended presets every frame. It then runs the emission
		/// state machine: wait until just before blue, emit one drone per interval until the cap,
		/// and rearm at red. Drones that reached the pipe end are melted during blue, and leftovers
		/// are cleared afterwards.
		/// </summary>
		private void UpdateDroneVisuals()
		{
			// Reapplied every frame, so inspector changes to the cap take effect while running.
			droneEmitter.maxNumberOfObjects = maxNumberOfDrones;


			// Normalises speed between 1 and maxGameplaySpeed; with a maximum of 10, speed 5.5
			// gives 0.5.
			float quickness = Mathf.Clamp01((ResistanceCannonSpeedManager.GetSpeed() - 1) / (maxGameplaySpeed - 1));

			float beginFromThisTimingBeforeBluePhase = Mathf.Lerp(droneTimingWhileGameIsSlow.beginEmittingAtThisMomentBeforeBluePhase, droneTimingWhenGameIsFast.beginEmittingAtThisMomentBeforeBluePhase, quickness);
			float finishEmittingAtThisMomentDuringBluePhase = Mathf.Lerp(droneTimingWhileGameIsSlow.finishEmittingAtThisMomentDuringBluePhase, droneTimingWhenGameIsFast.finishEmittingAtThisMomentDuringBluePhase, quickness);

			// Lead time before blue, taken from the two phases before it; with a begin fraction of
			// 0.8 and a charge of 2, this is (1 − 0.8) × 4 = 0.8.
			beginEmittingDronesThisEarly = (1 - beginFromThisTimingBeforeBluePhase) * (chargeTimeToCompleteEachPhase * 2);
			// With a finish fraction of 0.5 and a charge of 2, a drone gets (1 − 0.5) × 2 = 1
			// scaled second to cross the pipe.
			timeRequiredForDronesToTraversePipe = (1 - finishEmittingAtThisMomentDuringBluePhase) * (chargeTimeToCompleteEachPhase);

			// With the same numbers, 0.8 + 0.5 × 2 = 1.8 scaled seconds, split evenly across all
			// drones.
			timeRequiredToEmitAllDrones = beginEmittingDronesThisEarly + (finishEmittingAtThisMomentDuringBluePhase * chargeTimeToCompleteEachPhase);

			// A traversal time of 1 gives a spline speed of 1; shorter traversal times give faster
			// drones.
			droneSplineTravellerPrefab.speed = 1 / timeRequiredForDronesToTraversePipe;


			switch (droneEmitterState)
			{
				case eDroneEmitterState.waitingToStartEmitting:

					// During the intro, emission starts at a fixed intro time instead of from
					// phase timing.
					if (gameplayState == eGameplayState.IntroSequence)
					{
						if (timeSinceIntroStarted > dronesStartEmittingAtTimeInIntro)
						{
							droneEmitterState = eDroneEmitterState.emitting;
						}
					}
					else //In gameplay:
					{

						// Despite its name, this holds the scaled time left before blue begins:
						// the rest of red plus all of purple, or the rest of purple; it stays at
						// infinity in blue, so emission never starts from blue.
						float timeSinceStartOfPhase = float.PositiveInfinity;
						switch (gameplayState)
						{
							case eGameplayState.AwaitingRedBurst:
								timeSinceStartOfPhase = (1 - redPhaseProgress) * (chargeTimeToCompleteEachPhase) + chargeTimeToCompleteEachPhase;
								break;

							case eGameplayState.AwaitingPurpleCharge:
								// For example, purple progress 0.7 with a charge of 2 leaves 0.6,
								// which is at or under a lead time of 0.8, so emission starts.
								timeSinceStartOfPhase = (1 - purplePhaseProgress) * (chargeTimeToCompleteEachPhase);
								break;
						}

						if (timeSinceStartOfPhase <= beginEmittingDronesThisEarly)
						{
							droneEmitterState = eDroneEmitterState.emitting;
							numberOfDronesEmittedSinceStartedEmitting = 0;
						}
					}
					break;


				case eDroneEmitterState.emitting:
					// With 1.8 seconds and 15 drones, one drone leaves about every 0.12 scaled
					// seconds.
					float timeToEmitNextDrone = timeRequiredToEmitAllDrones / maxNumberOfDrones;
					if (scaledTimeSinceDroneEmitted > timeToEmitNextDrone)
					{
						droneEmitter.EmitInstantly();
						numberOfDronesEmittedSinceStartedEmitting++;
						scaledTimeSinceDroneEmitted = 0;
						// Stops after exactly maxNumberOfDrones emissions in this run.
						if (numberOfDronesEmittedSinceStartedEmitting >= maxNumberOfDrones)
						{
							droneEmitterState = eDroneEmitterState.finishedEmitting;
						}
					}

					// Reaching red ends an emission run that is still going, so every cycle starts
					// fresh from the waiting state.
					if (gameplayState == eGameplayState.AwaitingRedBurst)
					{
						droneEmitterState = eDroneEmitterState.waitingToStartEmitting;
					}

					break;


				case eDroneEmitterState.finishedEmitting: //Awaiting new cycle
					if (gameplayState == eGameplayState.AwaitingRedBurst)
					{
						droneEmitterState = eDroneEmitterState.waitingToStartEmitting;
					}
					break;

				default:
					break;
			}

			//During "Blue phase", melt as many drones as player is progressing towards purple charge:
			if (gameplayState == eGameplayState.AwaitingBlueCharge)
			{
				// The melt quota rises with blue progress; with 15 drones at progress 0.5, up to
				// (int)7.5 = 7 may melt, at most one per frame and only while blue is pressed.
				int maxDronesMeltedAllowed = (int)(maxNumberOfDrones * bluePhaseProgress);
				if (dronesMeltedDuringBluePhase < maxDronesMeltedAllowed)
				{
					if (blueInputValue > 0)
					{
						MeltADroneInTheMeltingChamber();
					}
				}
			}
			else if(leftoverDronesToCleanUp > 0)
			{
				// Outside blue, leftover drones are melted one per frame until the count set at
				// the blue-to-red change runs out.
				MeltAnyDrone();
				leftoverDronesToCleanUp--;
			}

			scaledTimeSinceDroneEmitted += ResistanceCannonSpeedManager.ScaledDeltaTime();
		}

		/// <summary>
		/// Melts the first drone that has reached the end of its spline and releases one liquid
		/// object for it.
		/// </summary>
		void MeltADroneInTheMeltingChamber()
		{
			// A null or empty list means no drone has arrived yet, and nothing happens.
			var listOfDronesFlowingThroughPipe = droneEmitter.GetActiveSplineTravellersWhichReachedEnd();
			if (listOfDronesFlowingThroughPipe != null)
			{
				if (listOfDronesFlowingThroughPipe.Count > 0)
				{
					var drone = listOfDronesFlowingThroughPipe[0];
					if (drone != null)
					{
						drone.ResetAndHide();
						liquidInPipeEmitter.EmitInstantly();

						dronesMeltedDuringBluePhase++;
					}
				}
			}
		}

		/// <summary>
		/// Melts the first active drone, wherever it is on its path; unlike the blue-phase melt,
		/// this does not add to the melted count.
		/// </summary>
		void MeltAnyDrone()
		{
			var listOfDronesFlowingThroughPipe = droneEmitter.GetListOfActiveEmittedObjects();
			if (listOfDronesFlowingThroughPipe != null)
			{
				if (listOfDronesFlowingThroughPipe.Count > 0)
				{
					listOfDronesFlowingThroughPipe[0].GetSplineTraveller().ResetAndHide();
					liquidInPipeEmitter.EmitInstantly();
				}
			}
		}


		/// <summary>
		/// Sets the chunk glow from purple progress, then poses the chunk: it travels the pipe
		/// after the red burst, sits at full travel and shakes during purple, and otherwise resets
		/// to the start.
		/// </summary>
		private void UpdateSolidSedimentChunk()
		{
			ChunkGlow.SetPurpleStrength(purplePhaseProgress);
			ChunkGlow.SetRedStrength(0);

			if (gameplayState == eGameplayState.AwaitingRedBurst && redBurstHappenedInThisPhase)
			{
				// The chunk travel fills the rest of the red phase; with a charge of 2 and a burst
				// at 0.5, it takes 2 × (1 − 0.5) = 1 scaled second.
				float chunkTravelDuration = chargeTimeToCompleteEachPhase * (1 - redBurstTimingWithinPhase);

				chunkTravelProgress = Mathf.Clamp01(chunkTravelProgress + ResistanceCannonSpeedManager.ScaledDeltaTime() / chunkTravelDuration);
				float chunkTravelAmount = chunkTravelCurve.Evaluate(chunkTravelProgress);
				// Negative Y rotation, so full travel is −chunkMaxTravelAngleThroughPipe, matching
				// the pose held during purple.
				chunkPivotThroughPipe.localRotation = Quaternion.Euler(0, -chunkTravelAmount * chunkMaxTravelAngleThroughPipe, 0);
			}
			else if (gameplayState == eGameplayState.AwaitingPurpleCharge)
			{

				chunkPivotThroughPipe.localRotation = Quaternion.Euler(0, -chunkMaxTravelAngleThroughPipe, 0);

				//Chunk should shake during the purple phase:
				Vector3 moveAmount = new Vector3();
				Vector3 scaleAmount = new Vector3();

				// Shake grows with the chunk's current purple charge, so it starts at nothing and
				// builds up during the phase.
				float currentShakeAmplitude = chunkShakeAmplitude * ChunkGlow.purpleChargeSettings.currentChargeAmount;

				// Perlin noise recentred on 0 gives offsets of about ±0.25 × amplitude; the three
				// axes sample at slightly different rates so they do not move together.
				moveAmount.x = currentShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * chunkShakeFrequency, 0) - 0.5f);
				moveAmount.y = currentShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * chunkShakeFrequency * 1.1f, 0) - 0.5f);
				moveAmount.z = currentShakeAmplitude * 0.5f * (Mathf.PerlinNoise(Time.timeSinceLevelLoad * chunkShakeFrequency * 0.9f, 0) - 0.5f);
				scaleAmount.Set(0, 0, 0);

				chunkShakeTransform.localPosition = moveAmount;
				chunkShakeTransform.localScale = Vector3.one + scaleAmount;

			}
			else
			{
				// Travel progress is reset here, so the next burst starts the chunk from the
				// beginning of the pipe.
				chunkTravelProgress = 0;
				chunkPivotThroughPipe.localRotation = Quaternion.identity;
			}
		}

		/// <summary>
		/// Turns the game phase into a target angle, smooths it in scaled time, and maps the
		/// smoothed angle onto the cam director's timeline, so one full turn covers the whole
		/// timeline.
		/// </summary>
		private void UpdateCamGear()
		{
			// Each phase sweeps between two of these angles: blue goes 60 to 180, red 180 to −60
			// (300), purple −60 to 60; in degrees, that is one full 360 turn per cycle.
			float rotationWhenRedBurstHappens = 60;
			float rotationWhenPurpleHasChargedUp = 180;
			float rotationWhenStartingBlue = -60;

			switch (gameplayState)
			{
				case eGameplayState.IntroSequence:
					if (timeSinceIntroStarted > centralGearStartsAtTimeInIntro)
					{
						// During the last part of the intro, the gear eases from 0 to the
						// red-burst angle; with the defaults, that happens between 14 s and 15 s.
						camTargetAngle = rotationWhenRedBurstHappens * Mathf.Clamp01((timeSinceIntroStarted - centralGearStartsAtTimeInIntro) / (introDuration - centralGearStartsAtTimeInIntro));
					}
					break;
				case eGameplayState.AwaitingBlueCharge: camTargetAngle = Mathf.LerpAngle(rotationWhenRedBurstHappens, rotationWhenPurpleHasChargedUp, bluePhaseProgress); break;
				// LerpAngle takes the shorter way, so red moves from 180 up to 300 rather than
				// backwards through 60.
				case eGameplayState.AwaitingRedBurst: camTargetAngle = Mathf.LerpAngle(rotationWhenPurpleHasChargedUp, rotationWhenStartingBlue, redPhaseProgress); break;
				case eGameplayState.AwaitingPurpleCharge: camTargetAngle = Mathf.LerpAngle(rotationWhenStartingBlue, rotationWhenRedBurstHappens, purplePhaseProgress); break;
			}


			//Clamp angle into the 0 - 360 range so that smoothingAngle can calculated properly:
			if (camTargetAngle > 360) { camTargetAngle -= 360; }
			else if (camTargetAngle < 0) { camTargetAngle += 360; }

			// Uses the scaled delta time, so the smoothing keeps pace with faster gameplay.
			camAngleSmoothed = Mathf.SmoothDampAngle(camAngleSmoothed, camTargetAngle, ref camAngleVelocity, camDamping, float.PositiveInfinity, ResistanceCannonSpeedManager.ScaledDeltaTime());


			// A 360 result wraps to 0; for example, 90 degrees becomes 0.25.
			float camPercentage = (camAngleSmoothed % 360) / 360;
			// The timeline plays in reverse as the angle grows; 0.25 puts the director at 75% of
			// its duration.
			camPlayableDirector.time = (1 - camPercentage) * camPlayableDirector.duration;
		}

		/// <summary>
		/// Showing the chunk sets its red glow to full at once; hiding it resets the glow.
		/// </summary>
		void SetSedimentChunkVisible(bool visible)
		{
			ChunkRenderer.enabled = visible;
			if (visible)
			{
				ChunkGlow.SetRedStrength(1, true);
			}
			else
			{
				ChunkGlow.ResetInstantly();
			}
		}

		/// <summary>
		/// Each anode gets its own colour's input value, so pressing in the wrong phase lights that
		/// anode's wrong-moment effects.
		/// </summary>
		void UpdateAnodeVFX()
		{
			blueAnodeVFX.UpdateAnode(gameplayState, blueInputValue);
			redAnodeVFX.UpdateAnode(gameplayState, redInputValue);
			purpleAnodeVFX.UpdateAnode(gameplayState, purpleInputValue);

		}

		/// <summary>
		/// The timer is reset to 0 at each explosion; it starts large, so before any explosion the
		/// light shows the curve's end value.
		/// </summary>
		void UpdateExplosionVFX()
		{
			timeSinceChunkExploded += ResistanceCannonSpeedManager.ScaledDeltaTime();

			ExplosionLight.intensity = ExplosionLightMaxBrightness * ExplostionLightCurve.Evaluate(Mathf.Clamp01(timeSinceChunkExploded / ExplosionLightAnimationDuration));
		}

		void UpdateBackgroundMachinery()
		{
			// With a maximum of 4 reached after 20 cycles, 5 cycles gives 4 × 0.25 = 1; the float
			// cast keeps the division from truncating.
			targetAxelSpeed = axelMaxSpeed * Mathf.Clamp01(numberOfCyclesCompleted / (float)axelReachesMaxSpeedAfterThisManyExplosions);
			// The smoothing time shrinks as the speed rises, so the axles react faster in fast
			// play.
			currentAxelSpeed = Mathf.SmoothDamp(currentAxelSpeed, targetAxelSpeed, ref CurrentAxelSpeedVelocity, AxelSpeedSmoothing / ResistanceCannonSpeedManager.GetSpeed());
			
			// The angle advances in real time, not scaled time; the axle speed itself is what
			// rises with the cycles.
			currentAxelAngle += currentAxelSpeed * Time.deltaTime;

			if (currentAxelAngle > 360)
			{
				currentAxelAngle -= 360;
			}
			var targetRotationTop = Quaternion.AngleAxis(currentAxelAngle, Vector3.forward);
			// The bottom axle turns about the opposite axis, so the two rotate in opposite
			// directions.
			var targetRotationBottom = Quaternion.AngleAxis(currentAxelAngle, -Vector3.forward);
			
			axelTop.localRotation = targetRotationTop;
			axelBottom.localRotation = targetRotationBottom;
		}

		/// <summary>
		/// Eases the progress timeline toward a target that follows intro time during the intro and
		/// overall challenge progress afterwards; it returns at once when no timeline is assigned.
		/// </summary>
		void UpdateDrivenTimeline()
		{
			if (progressDrivenTimeline == null) { return; }

			if (gameplayState == eGameplayState.IntroSequence)
			{
				// With the defaults, 5 s into the intro gives 5 / 10 × 5 = 2.5, and the target
				// holds at 5 from 10 s on.
				progressTimelineTargetTime = Mathf.Clamp01(timeSinceIntroStarted / timelineTakesThisLongToSettleDuringIntro) * timelinePositionWhenItSettlesDuringIntro;
			}
			else
			{
				// Overall progress 0.5 with the defaults gives a target of 7.5.
				progressTimelineTargetTime = Mathf.Lerp(timelinePositionWhenItSettlesDuringIntro, timelinePositionWhenGameplayComplete, progressThroughEntireChallenge);
			}

			// Smoothed with the default frame delta, so the timeline eases at the same real rate
			// at any gameplay speed.
			currentProgressTimelineTime = Mathf.SmoothDamp(currentProgressTimelineTime, progressTimelineTargetTime, ref currentProgressTimelineVelocity, timelineDamping);


			if (!releasedProgressTimelineToRunToEnd)
			{
				if (!DebugStopSettingTimelineTime)
				{
					progressDrivenTimeline.OurPlayableDirector.time = currentProgressTimelineTime;
				}
			}
		}

		/// <summary>
		/// Blends the static and fast shake presets by normalised speed, smooths the result, and
		/// writes it to the camera's Perlin noise component every frame.
		/// </summary>
		void UpdateCameraShake()
		{
			CameraShake target = new CameraShake(CameraShakeWhileMachineIsStatic);
			// With a full-shake speed of 10, speed 5.5 gives (5.5 − 1) / 9 = 0.5, and speed 1 or
			// below gives 0.
			currentCameraShakeLerpValue = Mathf.Clamp01((ResistanceCannonSpeedManager.GetSpeed() - 1) / Mathf.Max((MaxCameraShakeHappensWhenGameplayIsAtSpeed - 1), 0.001f));

			target.LerpTowards(CameraShakeWhileMachineFast, currentCameraShakeLerpValue);

			// The response damping is divided by the speed, so shake settles faster when gameplay
			// is fast.
			CurrentCameraShakeAmplitude = Mathf.SmoothDamp(CurrentCameraShakeAmplitude, target.Amplitude, ref CurrentCameraShakeAmplitude_V, CameraShakeResponseDamping / ResistanceCannonSpeedManager.GetSpeed());
			CurrentCameraShakeFrequency = Mathf.SmoothDamp(CurrentCameraShakeFrequency, target.Frequency, ref CurrentCameraShakeFrequency_V, CameraShakeResponseDamping / ResistanceCannonSpeedManager.GetSpeed());

			// Assumes the virtual camera has a basic multi-channel Perlin component; the noise
			// profile is reassigned on every call.
			var component = CameraToApplyCameraShake.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
			component.m_NoiseProfile = CameraShakeNoiseProfile;

			component.m_AmplitudeGain = CurrentCameraShakeAmplitude;
			component.m_FrequencyGain = CurrentCameraShakeFrequency;
		}

		/// <summary>
		/// Editor-time checks that recompute the reference fields and clamp intro timings whenever
		/// inspector values change.
		/// </summary>
		private void OnValidate()
		{
			//PREVIEW THE RATIO BETWEEN PHASE DURATION AND "AUTO COMPLETE" TIMES:
			playerCanProgressByTappingWhenGameplayReachesSpeed = chargeTimeToCompleteEachPhase / Mathf.Max(autoProgressDurationAtStartOfPhase + autoCompleteIfThisNearEnd, 0.0001f);

			//KEEP "INTRO" SETTINGS WITHIN THEIR RANGES:
			dronesStartEmittingAtTimeInIntro = Mathf.Clamp(dronesStartEmittingAtTimeInIntro, 0, introDuration);
			// Timing values outside 0 to the intro length are clamped back into range.
			centralGearStartsAtTimeInIntro = Mathf.Clamp(centralGearStartsAtTimeInIntro, 0, introDuration);
			timelineTakesThisLongToSettleDuringIntro = Mathf.Clamp(timelineTakesThisLongToSettleDuringIntro, 0, introDuration);

			//Show the final / max gameplay speed:
			if (gameplaySpeedMultiplierPerExplosion.length > 1)
			{
				// Same reading of the last key as in Start, so the inspector shows the maximum
				// speed before play.
				var lastKeyframe = gameplaySpeedMultiplierPerExplosion.keys[gameplaySpeedMultiplierPerExplosion.length - 1];
				maxGameplaySpeed = lastKeyframe.value;
				maxGameplaySpeedIsReachedAfterThisManyCycles = lastKeyframe.time;
			}
		}

		/// <summary>
		/// Draws the cam gear's target direction as a 100-unit green ray in the frame of
		/// camParentForDebugRays.
		/// </summary>
		void DrawDebug()
		{
			// Negated like the chunk rotation, so the ray turns the same way as the gear angle.
			var dir = (Quaternion.Euler(0, -camTargetAngle, 0) * Vector3.forward) * 100;
			Debug.DrawRay(camParentForDebugRays.position, camParentForDebugRays.rotation * dir, Color.green);
		}
		#endregion
	}
}
