/*
 * Each ready frame, turns the power John charges into council ring feedback. It can wake the
 * council and start communication after a delay, fires a house-ending event once on major
 * confusion, and lets John force the council to listen. Power and fill come from the communication
 * sequence manager, whose timing it overrides every frame; listening status comes from
 * CommunicationStatesBase on the same object. A feedback state machine tracks building up, full,
 * released and not-listening, and fires events for each letter and on sentence timeout. It then
 * pushes power and fill to every kid ring, the debug ring, particle effects and the sentence-time
 * objects.
 */
using Brivatia.Foundation;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class CouncilDialogueManager : MonoBehaviour
	{
		/// <summary>
		/// True only when the hold interaction is assigned, in use by the player and not disabled.
		/// An unassigned interaction yields false, which also disables John's comms each frame.
		/// </summary>
		private bool JohnIsHoldingHandsToCommunicate => johnKidHoldInteraction && johnKidHoldInteraction.IsInUseByPlayer && !johnKidHoldInteraction.IsDisabled;

		public EventData eventOn_PowerBlueSent_1;
		public EventData eventOn_PowerBlueSent_2_UserReleased;
		public EventData eventOn_PowerRedSent_1;
		public EventData eventOn_PowerRedSent_2_UserReleased;
		public EventData eventOn_PowerPurpleSent_1;
		public EventData eventOn_PowerPurpleSent_2_UserReleased;
		public EventData eventOn_WordTimeout;
		public EventData eventOn_SentenceTimeout;


		[Header("Disable this if you are using an LGL to trigger council comms")]
		public bool _wakeCouncilAndStartCommsAutomatically;

		[Header("High Level Options")]
		public bool allowJohnToInteruptCouncil = true;
		public bool useDebugKidsRingVisual = false;

		public bool doSpecialAnimWhenNotListeningAndPowerUsed = false;
		public bool debugRingAlwaysListening = false;
		public bool enableDisableItemsWhenCouncilListening = false;


		[Header("Power Timing Settings")]
		public float _minimumPowerHoldTime = 0.5f;
		public float _maximumPeriodTwixtLetters = 0.7f;
		public float _maximumPeriodTwixtWords = 2.0f;
		/// <summary>
		/// Fixed 1.5-second word gap. It is passed to the sequence manager every frame in place of
		/// the inspector value, and is also the length of the final-letter drain countdown.
		/// </summary>
		private const float _maximumPeriodTwixtWordsHARDCODE = 1.5f;

		[Space]

		public CouncilCommunicationStates m_CommunicationStates;

		public float m_TimeToAwake =10.0f;
		private bool m_CouncilSleeping = true;
		public List<KidGroupCouncil> m_KidGroups = new List<KidGroupCouncil>();

		[Space]

		public CharacterItemInteraction01 johnKidHoldInteraction;
		public EventData triggerHouseEndingEvent;
		private bool m_HouseEndingTriggered;
		private bool m_CommunicationTriggered;

		[Header("For testing add some debug kids")]
		public CommunicationFeedbackRingManager debugKidVisuals;

		[Space]
		public CommunicationSequenceManager m_CommunicationSequenceManager = null;

		[Header("Helper effects")]
		public GameObject positionAtLeftRingPowerEndDuringFill;
		public GameObject positionAtRightRingPowerEndDuringFill;
		public float optionalEffectsRadius = -1.0f;

		public ParticleSystem blueBurst_VFX;
		public ParticleSystem redBurst_VFX;
		public ParticleSystem purpleBurst_VFX;

		public ParticleSystem bluePlasmaBall_VFX_Left;
		public ParticleSystem redPlasmaBall_VFX_Left;
		public ParticleSystem purplePlasmaBall_VFX_Left;

		public ParticleSystem bluePlasmaBall_VFX__Right;
		public ParticleSystem redPlasmaBall_VFX_Right;
		public ParticleSystem purplePlasmaBall_VFX_Right;


		[Header("Want to turn on something when listening/not listening?")]
		public GameObject enabledWhenCouncilListening;
		public GameObject enabledWhenCouncilListeningButJohnNotHoldingHands;
		public GameObject enabledWhenCouncilNotListening;
		public UnityEngine.Object enabledWhenCouncilNotListeningRef;
		private Transform cachedEnabledWhenCouncilNotListening;


		[Header("Enable objects when sentence time remains - based on last charge user sent")]
		//This feature is quite basic and has just for one character now such as John
		public GameObject enableWhenSentenceTimeRemainingBlue;
		public GameObject enableWhenSentenceTimeRemainingRed;
		public GameObject enableWhenSentenceTimeRemainingPurple;

		public bool animateHeightOfSentenceEffect = false;
		public AnimationCurve sentenceAnimationHeightCurve = null;


		private float m_StartTime = 0.0f;

		public CommunicationStatesBase communicationStatesBase = null;


		public enum eKidsFeedbackState
		{
			None,
			Idle,
            ShowingNotListeningToPowers,
            ShowingPowerBuildingUp,
			ShowingPowerFull,
			ShowingPowerReleased
		}

		public enum eSpecialEvent
		{
			None,
			LetterSent,
			LetterSentUserReleased,
			SentenceTimeout
		}

		/// <summary>
		/// Current state of the ring feedback machine in UpdateKidsGroup. A transition chosen in
		/// one frame is acted on from the next frame's switch.
		/// </summary>
		eKidsFeedbackState currentFeedbackState = eKidsFeedbackState.Idle;
		
		float currentFeedbackStateTimer = 0.0f;
		CommunicationSequence.Power currentPowerForState = CommunicationSequence.Power.None;


		/// <summary>
		/// Colour of the most recent letter that reached full fill, used to choose which
		/// sentence-time object is shown. Once lastFullPowerValid is set, nothing in this class
		/// clears it.
		/// </summary>
		CommunicationSequence.Power lastFullPower = CommunicationSequence.Power.None;
		bool lastFullPowerValid = false;

		bool councilHaveAskedTheirFirstQuestion = false;

		private int testIndex = 0;
		private int testCounter = 0;

		/// <summary>
		/// Colour cycle stepped through for the not-listening special animation, alternating each
		/// charge with None.
		/// </summary>
		List<CommunicationSequence.Power> tests = new List<CommunicationSequence.Power>()
		{
			CommunicationSequence.Power.BlueCharge,
			CommunicationSequence.Power.None,
            CommunicationSequence.Power.RedCharge,
            CommunicationSequence.Power.None,
            CommunicationSequence.Power.PurpleCharge,
            CommunicationSequence.Power.None,
		};

		// Last power filled had count down to allow board to empty out on final letter
		private CommunicationSequence.Power lastPowerFilled = CommunicationSequence.Power.None;
		/// <summary>
		/// Seconds left for the last filled letter to drain from the ring. Every frame spent in
		/// ShowingPowerFull resets it to 1.5, so it only counts down after that state is left.
		/// </summary>
		private float lastPowerFilledCountdown = 0.0f;

		//Sentence time out is how long player has to finish sentence and start the next word
		private bool sentenceTimeOutValid = false;

		private void Awake()
		{
			Initialise();
		}



		private void Initialise()
		{
			// Requires at least one kid group. The first group's power travel time becomes the
			// delay before the council listens for a response.
			m_CommunicationStates.m_ListeningToResponseDelay = m_KidGroups[0].m_PowerTravelTime;
		}

		private void Update()
		{
			float elapsed = Time.deltaTime;
			if(!AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				return;
			}

			// The start time is captured on the first ready frame, so the auto-wake delay counts
			// from when play is possible, not from scene load.
			if (m_StartTime == 0.0f)
			{
				m_StartTime = Time.time;
			}

			// Fetched lazily and retried every frame while missing. Most checks below treat a
			// missing component as not listening.
			if (communicationStatesBase == null)
			{
				communicationStatesBase = gameObject.GetComponent<CommunicationStatesBase>();
			}

			// We overrided the m_minimumPowerHoldTime for both getting started and sending to the next word.
			// We leave the configurable _maximumPeriodTwixtWordsHARDCODE as is
			//
			if (m_CommunicationSequenceManager)
			{
				// Pushed every frame. The minimum hold time serves as both the start and the
				// next-word hold, and the fixed 1.5 s gap replaces the configurable word gap.
				m_CommunicationSequenceManager.OverrideParameters(_minimumPowerHoldTime, _minimumPowerHoldTime, _maximumPeriodTwixtWordsHARDCODE);
			}

			OnUpdate(elapsed);
		}

		
		
		
		
		private void OnUpdate(float elapsed)
		{
			// With auto start on, the council wakes once m_TimeToAwake seconds have passed since
			// m_StartTime (for example 10 s after the first ready frame). It skips the rest of
			// that frame and begins communication exactly once on the next frame.
			if( _wakeCouncilAndStartCommsAutomatically)
			{
				if (m_CouncilSleeping && (Time.time > (m_StartTime + m_TimeToAwake)))
				{
					m_CommunicationStates.AwakeCommunicationSequence(false);
					m_CouncilSleeping = false;
					return;
				}

				if(m_CouncilSleeping == false)
				{
					if (m_CommunicationTriggered == false)
					{
						m_CommunicationStates.BeginCommunicationSequence();
					}
					m_CommunicationTriggered = true;
				}
			}
			// Fires the house-ending event a single time, on the first frame major confusion is
			// seen; the flag is never reset here.
			if (m_CommunicationStates.CurrentState == CommunicationStatesBase.State.Signalling_Major_Confusion)
			{
				if (!m_HouseEndingTriggered)
				{
					EventManager.FireEvent(gameObject, triggerHouseEndingEvent);
					m_HouseEndingTriggered = true;
				}
			}

            // Latched on the first frame the council waits for a response. This is what first
            // unlocks interruption in CanPlayerInterruptCouncil.
            if (!councilHaveAskedTheirFirstQuestion && m_CommunicationStates.CurrentState == CommunicationStatesBase.State.Waiting_For_Response)
            {
                councilHaveAskedTheirFirstQuestion = true;
                Debug.Log("councilHaveAskedTheirFirstQuestion");
            }

            UpdateKidsGroup(elapsed);
		}

		/// <summary>
		/// Refuses interruption before the first question, while the states component is missing,
		/// and while the council is asking a question or signalling major understanding. Any other
		/// state allows it.
		/// </summary>
		private bool CanPlayerInterruptCouncil()
		{
			if(!councilHaveAskedTheirFirstQuestion)
			{
                return false;
			}

            if (!communicationStatesBase || communicationStatesBase.CurrentState == CommunicationStatesBase.State.Asking_Question ||
                communicationStatesBase.CurrentState == CommunicationStatesBase.State.Signalling_Major_Understanding)
            {
                return false;
            }

			return true;
		}




		/// <summary>
		/// Returns quietly unless interruption is enabled, John is holding, an interaction
		/// controller exists and a power is charging. If interruption is barred, it only shows
		/// debug text; otherwise it forces the council into listening when it is not already
		/// listening.
		/// </summary>
		private void CheckForPlayerDemandingToSpeak(float elapsed, bool johnIsChargingRing )
		{
			CommunicationSequence.Power currentPower;
			float currentPowerRingFill;

			m_CommunicationSequenceManager.GetCurrentPowerProgress(out currentPower, out currentPowerRingFill);

            if (allowJohnToInteruptCouncil == false )
			{
				return;
			}

            if (johnIsChargingRing == false)
            {
                return;
            }

            if (AppManagerSomerville.Helper_PlayerInteractionController == null)
			{
				return;
			}

            if (currentPower == CommunicationSequence.Power.None)
			{
				return;
			}

			if(CanPlayerInterruptCouncil()==false)
			{
                // Debug to explain ...
                if (HelperEditorSettings.DebugShowCommunications)
                {
                    if(!councilHaveAskedTheirFirstQuestion)
                    {
						DebugManager.ShowTemporaryDebugText($"Cannot speak till council have asked first question!");
                    }
                    else
					{
						DebugManager.ShowTemporaryDebugText($"Cannot speak during {(communicationStatesBase ? communicationStatesBase.CurrentState.ToString() : "")}");
					}
                }
                return;
			}


			if ((communicationStatesBase? communicationStatesBase.IAmListeningForComms() : false)==false)
			{
				if( johnIsChargingRing )
				{
					// communicationStatesBase is non-null here because CanPlayerInterruptCouncil
					// returned true. A failed force is only reported in debug text.
					bool success = communicationStatesBase.TryAndForceListeningState() ;
			        if (HelperEditorSettings.DebugShowCommunications)
			        {
				        DebugManager.ShowTemporaryDebugText($"LISTEN TO ME COUNCIL !!!{(success ? "" : "(failed)")}");
			        }
                }
            }
		}


        /// <summary>
        /// Per-frame core. It reads the charging power and fill, updates comms enabling and the
        /// listening-dependent objects, and advances the feedback state machine. It then writes the
        /// chosen power and fill to every kid ring and effect; if no state sets them, the rings
        /// receive None with zero fill.
        /// </summary>
        private void UpdateKidsGroup(float elapsed)
        {
			if (AppManagerSomerville.IsGameAndMainPlayerReady == false)
			{
				return;
			}

			if (m_CommunicationSequenceManager == null)
			{
				return;
			}


			CommunicationSequence.Power currentPower;
			float currentPowerRingFill;

			m_CommunicationSequenceManager.GetCurrentPowerProgress(out currentPower, out currentPowerRingFill);


			if (debugKidVisuals)
				Utils.EnsureActive(debugKidVisuals.gameObject, useDebugKidsRingVisual);

			// Select as default "No power"
			//
			var m_powerToSendToKids = CommunicationSequence.Power.None;
			float m_powerFillToSendToKids = 0.0f;

			eKidsFeedbackState m_comingIdle = eKidsFeedbackState.None;

			bool weAreListeningActually = communicationStatesBase? communicationStatesBase.IAmListeningForComms() : false;
			bool johnIsChargingRing = JohnIsHoldingHandsToCommunicate;
			bool disableJohnComms = !JohnIsHoldingHandsToCommunicate;

			// While John is not holding hands, the owner's power input is disabled externally.
			// This is reapplied each frame, so a change in the hold takes effect on the next
			// update.
			if (m_CommunicationSequenceManager && m_CommunicationSequenceManager.OwnerPower)
			{
				m_CommunicationSequenceManager.OwnerPower.ExternallyDisableComms = disableJohnComms;
			}

			// Support interupting the council and know if we
			// are allowed to start again asking questions 
			// after word/sentence time out has been reached
			//
			CheckForPlayerDemandingToSpeak(elapsed, johnIsChargingRing);



			// Each listening-dependent object is driven only when
			// enableDisableItemsWhenCouncilListening is on; with it off, all three are kept
			// inactive.
			Utils.EnsureActive(enabledWhenCouncilListening, enableDisableItemsWhenCouncilListening && weAreListeningActually && johnIsChargingRing);
			Utils.EnsureActive(enabledWhenCouncilListeningButJohnNotHoldingHands, enableDisableItemsWhenCouncilListening&& weAreListeningActually && (!johnIsChargingRing));
			Utils.EnsureActive(enabledWhenCouncilNotListening, enableDisableItemsWhenCouncilListening && (!weAreListeningActually));
			// The reference is resolved once and cached; while resolution fails, it is retried
			// every frame.
			if (!cachedEnabledWhenCouncilNotListening && enabledWhenCouncilNotListeningRef)
				cachedEnabledWhenCouncilNotListening = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(enabledWhenCouncilNotListeningRef, false);
			if (cachedEnabledWhenCouncilNotListening)
			{
				// Active only after the first question and while interruption is refused; before
				// the first question it stays hidden.
				bool johnMustWait = !CanPlayerInterruptCouncil() && councilHaveAskedTheirFirstQuestion;
				Utils.EnsureActive(cachedEnabledWhenCouncilNotListening.gameObject, johnMustWait);
			}

			{
				// Drains the final-letter countdown. When it reaches zero, the last filled power
				// is cleared and the ring's outgoing progress goes back to 1.
				if (lastPowerFilled != CommunicationSequence.Power.None)
				{
					lastPowerFilledCountdown -= elapsed;
					if (lastPowerFilledCountdown <= 0.0f)
					{
						lastPowerFilled = CommunicationSequence.Power.None;
					}
				}
			}


			// Forth - Feedback State Machine
			//
			switch (currentFeedbackState)
			{
				// Leaves idle only when a power is charging while John holds and the council
				// listens (or the debug override is on). Building up starts being processed next
				// frame.
				case eKidsFeedbackState.Idle:
					if (currentPower != CommunicationSequence.Power.None && johnIsChargingRing)
					{
                        if (weAreListeningActually || debugRingAlwaysListening)
                        {
							currentPowerForState = currentPower;
							m_comingIdle = eKidsFeedbackState.ShowingPowerBuildingUp;
                        }
					}
					break;
				// The order of checks matters: losing the listener wins over release, and release
				// wins over completion. A letter counts as sent only when fill equals exactly 1.0;
				// that fires LetterSent, records the colour and arms the sentence timeout.
				case eKidsFeedbackState.ShowingPowerBuildingUp:
					if (currentPower != CommunicationSequence.Power.None)
					{
						if (currentPower != currentPowerForState)
						{
							currentPowerForState = currentPower;
						}
					}

					m_powerFillToSendToKids = currentPowerRingFill;
					
					if (!weAreListeningActually && !debugRingAlwaysListening)
					{
						m_comingIdle = eKidsFeedbackState.ShowingNotListeningToPowers;
					}
					else if(!johnIsChargingRing || currentPower == CommunicationSequence.Power.None)
					{
						m_comingIdle = eKidsFeedbackState.ShowingPowerReleased;
					}
					else
					{
						if (currentPower != currentPowerForState)
						{
							currentPowerForState = currentPower;
						}

						m_powerToSendToKids = currentPowerForState;
						
						if (currentPowerRingFill == 1.0f)
						{
							TriggerSpecialEvent(eSpecialEvent.LetterSent, currentPowerForState);
							lastFullPower = currentPowerForState;
							lastFullPowerValid = true;

							// Allow timeout on new sentence
							sentenceTimeOutValid = true;
							m_comingIdle = eKidsFeedbackState.ShowingPowerFull;
						}
					}

					break;
				// Released lasts one frame before returning to idle, and no power is sent to the
				// rings during it.
				case eKidsFeedbackState.ShowingPowerReleased:
					m_comingIdle = eKidsFeedbackState.Idle;
					break;
				// Holds at full fill until John lets go or the power ends, then fires the
				// user-released event for the same colour. Each frame here restarts the 1.5 s
				// drain countdown.
				case eKidsFeedbackState.ShowingPowerFull:
					lastPowerFilled = currentPowerForState;
					lastPowerFilledCountdown = _maximumPeriodTwixtWordsHARDCODE;
					m_powerToSendToKids = currentPowerForState;
					m_powerFillToSendToKids = 1.0f;
					if (currentPower == CommunicationSequence.Power.None || !johnIsChargingRing)
					{
						TriggerSpecialEvent(eSpecialEvent.LetterSentUserReleased, currentPowerForState);
						m_comingIdle = eKidsFeedbackState.Idle;
					}
					break;
				// Returns to idle once charging stops. Meanwhile, the optional special animation
				// sends the tests colours instead of the real power.
				case eKidsFeedbackState.ShowingNotListeningToPowers:
                    // Allow animations whilst we wait
                    if (currentPower == CommunicationSequence.Power.None || !johnIsChargingRing)
					{
						m_comingIdle = eKidsFeedbackState.Idle;
					}

					// Do special animations?
					//
					if (doSpecialAnimWhenNotListeningAndPowerUsed)
					{
						testCounter++;
						if (testCounter > 0)
						{
							testCounter = 0;
							testIndex++;
							if (testIndex >= tests.Count)
							{
								testIndex = 0;
							}
						}
						m_powerToSendToKids = tests[testIndex];
					}
					break;
			}
			// The timer restarts on any transition and otherwise accumulates frame time.
			if (m_comingIdle != eKidsFeedbackState.None)
			{
				currentFeedbackState = m_comingIdle;
				currentFeedbackStateTimer = 0.0f;
			}
			else
			{
				currentFeedbackStateTimer += elapsed;
			}

			// Every kid group is forced to HOLDING and given the same power each frame.
			for (int i = 0; i< m_KidGroups.Count; i++)
			{
				m_KidGroups[i].m_KidState = KidGroupCouncil.e_KidState.HOLDING;
				m_KidGroups[i].ActivePowerForRing = m_powerToSendToKids;
			}


			// Progress of the final-letter drain, from 0 to 1. With the 1.5 s window, 0.75 s left
			// gives 1 - 0.75/1.5 = 0.5; with no letter draining, it is 1.
			float letterFinishedCountdownUse = 1.0f;
			if (lastPowerFilled != CommunicationSequence.Power.None)
			{
				letterFinishedCountdownUse = 1.0f - (lastPowerFilledCountdown / _maximumPeriodTwixtWordsHARDCODE);
			}
			bool isFullyCharged = (currentFeedbackState == eKidsFeedbackState.ShowingPowerFull);
			HelperSetKidRing(isFullyCharged, m_powerToSendToKids, m_powerFillToSendToKids, lastPowerFilled, letterFinishedCountdownUse);
            UpdateEffects(m_powerFillToSendToKids);
        }

        [Header("Use an animation curve for the Kid ring fill rather than just linear?")]
        public bool useRingAnimationCurve = false;
        public AnimationCurve ringAnimationCurve = null;
        /// <summary>
        /// Maps ring fill through the curve when the option is enabled, otherwise returns it
        /// unchanged. The curve must be assigned when the option is on.
        /// </summary>
        private float GetCurveAnim(float value)
        {
            if (useRingAnimationCurve)
            {
				return ringAnimationCurve.Evaluate(value);
            }
            return value;
        }

        /// <summary>
        /// Both fills pass through the curve. Each power id is then the enum value plus 10 unless
        /// the ring is fully charged, so charging and full reach the rings as distinct ids. The
        /// debug ring gets the same values as every kid group.
        /// </summary>
        private void HelperSetKidRing(bool fullyCharged, CommunicationSequence.Power inPower, float inPowerEnd, CommunicationSequence.Power outPower, float outPowerStart)
		{
            inPowerEnd = GetCurveAnim(inPowerEnd);
			outPowerStart = GetCurveAnim(outPowerStart);

            int inPowerUse = (int)inPower;
			if (!fullyCharged)
			{
				inPowerUse += 10;
			}
			int outPowerUse = (int)outPower;
            if (!fullyCharged)
            {
                outPowerUse += 10;
            }

            if (debugKidVisuals) debugKidVisuals.SetFillAmount(inPowerUse, inPowerEnd, outPowerUse, outPowerStart);
			for (int i = 0; i < m_KidGroups.Count; i++)
			{
				m_KidGroups[i].SetFillAmount(inPowerUse, inPowerEnd, outPowerUse, outPowerStart);
			}
		}

		/// <summary>
		/// All nine particle systems must be assigned, because they are used without null checks.
		/// </summary>
		private void UpdateEffects(float kid_ring_fill_amount)
		{
            kid_ring_fill_amount = GetCurveAnim(kid_ring_fill_amount);

            bool isCharging = currentFeedbackState == eKidsFeedbackState.ShowingPowerBuildingUp;

			// Each colour's burst fires only when its left plasma ball starts, so it plays once
			// per start rather than every frame. Outside building up, every plasma ball is
			// stopped.
			if (isCharging)
			{
				if (currentPowerForState == CommunicationSequence.Power.BlueCharge)
				{
					if (!bluePlasmaBall_VFX_Left.isPlaying)
					{
						blueBurst_VFX.Play();
						bluePlasmaBall_VFX_Left.Play();
					}
					if (!bluePlasmaBall_VFX__Right.isPlaying)
					{
						bluePlasmaBall_VFX__Right.Play();
					}
				}
				if (currentPowerForState == CommunicationSequence.Power.RedCharge)
				{
					if (!redPlasmaBall_VFX_Left.isPlaying)
					{
						redBurst_VFX.Play();
						redPlasmaBall_VFX_Left.Play();
					}
					if (!redPlasmaBall_VFX_Right.isPlaying)
					{
						redPlasmaBall_VFX_Right.Play();
					}
				}
				if (currentPowerForState == CommunicationSequence.Power.PurpleCharge)
				{
					if (!purplePlasmaBall_VFX_Left.isPlaying)
					{
						purpleBurst_VFX.Play();
						purplePlasmaBall_VFX_Left.Play();
					}
					if (!purplePlasmaBall_VFX_Right.isPlaying)
					{
						purplePlasmaBall_VFX_Right.Play();
					}
				}
			}
			else
			{
				if (bluePlasmaBall_VFX_Left.isPlaying)
					bluePlasmaBall_VFX_Left.Stop();
				if (bluePlasmaBall_VFX__Right.isPlaying)
					bluePlasmaBall_VFX__Right.Stop();

				if (redPlasmaBall_VFX_Left.isPlaying)
					redPlasmaBall_VFX_Left.Stop();
				if (redPlasmaBall_VFX_Right.isPlaying)
					redPlasmaBall_VFX_Right.Stop();

				if (purplePlasmaBall_VFX_Left.isPlaying)
					purplePlasmaBall_VFX_Left.Stop();
				if (purplePlasmaBall_VFX_Right.isPlaying)
					purplePlasmaBall_VFX_Right.Stop();
			}


			// Position 
			//
			float radiusToUse = (optionalEffectsRadius >= 0.0f || !debugKidVisuals) ? optionalEffectsRadius : debugKidVisuals.radius;
			// A non-negative optionalEffectsRadius overrides the debug ring's radius. Both helpers
			// are placed only when the debug ring exists, at the curved fill position on the left
			// and right.
			if (positionAtLeftRingPowerEndDuringFill && debugKidVisuals)
			{
				debugKidVisuals.CalcEffectPosition(kid_ring_fill_amount, false, radiusToUse, out Vector3 effectPosition);
				positionAtLeftRingPowerEndDuringFill.transform.position = effectPosition;
			}

			if (positionAtRightRingPowerEndDuringFill && debugKidVisuals)
			{
				debugKidVisuals.CalcEffectPosition(kid_ring_fill_amount, true, radiusToUse, out Vector3 effectPosition);
				positionAtRightRingPowerEndDuringFill.transform.position = effectPosition;
			}



			// Enable effects if sentence time left
			//
			GameObject showForSentenceCount = null;
            // Sentence effects need a filled letter and a started sentence. The timeout event
            // fires once per filled letter when the word gap reaches zero, because
            // sentenceTimeOutValid is rearmed only on a new fill.
            if (lastFullPowerValid && m_CommunicationSequenceManager.SentenceStarted())
			{
				m_CommunicationSequenceManager.GetWordSentenceGapInfo(out float wordTimeLeft);
				if ( sentenceTimeOutValid && (wordTimeLeft <= 0.0f) )
				{
					sentenceTimeOutValid = false;
					TriggerSpecialEvent(eSpecialEvent.SentenceTimeout, lastPowerFilled);
				}

				// While time remains, the object matching the last full colour is picked. Every
				// other sentence object, or all of them when none is picked, is deactivated below.
				if (wordTimeLeft > 0.0f)
				{
					switch (lastFullPower)
					{
						case CommunicationSequence.Power.BlueCharge:
							showForSentenceCount = enableWhenSentenceTimeRemainingBlue;
							break;
						case CommunicationSequence.Power.RedCharge:
							showForSentenceCount = enableWhenSentenceTimeRemainingRed;
							break;
						case CommunicationSequence.Power.PurpleCharge:
							showForSentenceCount = enableWhenSentenceTimeRemainingPurple;
							break;
					}

					if (showForSentenceCount && animateHeightOfSentenceEffect)
					{
                        float height = sentenceAnimationHeightCurve.Evaluate(1.0f - wordTimeLeft);
						Vector3 heightOffset = new Vector3(0.0f, height, 0.0f);
                        showForSentenceCount.transform.position = heightOffset;
                    }
				}
			}
			// Disable if not correct
			//
			Utils.EnsureActive(enableWhenSentenceTimeRemainingBlue, showForSentenceCount == enableWhenSentenceTimeRemainingBlue);
			Utils.EnsureActive(enableWhenSentenceTimeRemainingRed, showForSentenceCount == enableWhenSentenceTimeRemainingRed);
			Utils.EnsureActive(enableWhenSentenceTimeRemainingPurple, showForSentenceCount == enableWhenSentenceTimeRemainingPurple);
		}

		/// <summary>
		/// Letter events pick blue or red by colour and fall back to the purple event for any other
		/// power. The timeout event ignores the power, and an unassigned event fires nothing.
		/// </summary>
		private void TriggerSpecialEvent(eSpecialEvent specialEvent, CommunicationSequence.Power power)
		{
			EventData eventToTrigger = null;
			switch(specialEvent)
			{
				case eSpecialEvent.LetterSent:
					if(power == CommunicationSequence.Power.BlueCharge)
					{
						eventToTrigger = eventOn_PowerBlueSent_1;
					}
					else if(power == CommunicationSequence.Power.RedCharge)
					{
						eventToTrigger = eventOn_PowerRedSent_1;
					}
					else
					{
						eventToTrigger = eventOn_PowerPurpleSent_1;
					}
					break;
				case eSpecialEvent.LetterSentUserReleased:
					if (power == CommunicationSequence.Power.BlueCharge)
					{
						eventToTrigger = eventOn_PowerBlueSent_2_UserReleased;
					}
					else if (power == CommunicationSequence.Power.RedCharge)
					{
						eventToTrigger = eventOn_PowerRedSent_2_UserReleased;
					}
					else
					{
						eventToTrigger = eventOn_PowerPurpleSent_2_UserReleased;
					}
					break;
				case eSpecialEvent.SentenceTimeout:
                    eventToTrigger = eventOn_SentenceTimeout;
                    break;
			}

			if (eventToTrigger != null)
			{
                EventManager.FireEvent(gameObject, eventToTrigger);
            }
        }
	}
}
