/*
 * Drives a per-frame communication state machine for a character that signals to the player,
 * speaks scripted questions as timed sequences of powers, listens for the player's reply and
 * reacts with understanding, confusion or a follow-up dialogue. Update subscribes to the
 * CommunicationSequenceManager player events and registers with the player's charge-power
 * component. PollState then applies any forced state, runs the handler for the current state and
 * commits the state that handler requests. The handlers share timers, heard-sentence flags and the
 * active dialogue, and they use StateChanged to do their entry work on the first poll in a new
 * state. Subclasses supply the abstract *_Behaviour methods, which return true once their signal
 * is done, and may override handlers, debug UI and the word-by-word repeat hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UnityEngine.SocialPlatforms;
using Brivatia.Audio.Audio;
using TMPro;

namespace brivatia
{
	/// <summary>
	/// Subclasses must implement the five *_Behaviour methods. Each one is polled every frame while
	/// its state is current, and that state only moves on once it returns true.
	/// </summary>
	public abstract class CommunicationStatesBase : MonoBehaviour
	{
		/// <summary>
		/// None is the starting state. In ForceOverrideState and in the handlers' triggerNextState
		/// it also means "no change requested".
		/// </summary>
		public enum State
		{
			None,
			Idle,
			Signalling_Attention,
			Asking_Question,
			Waiting_For_Response,
			Listening_To_Response,
			Signalling_Word_Recieved,
			Registering_Response,
			Signalling_Minor_Understanding,
			Signalling_Major_Understanding,
			Signalling_Minor_Confusion,
			Signalling_Major_Confusion,
			Signalling_Minor_Panic,
			Signalling_Major_Panic,
			Signalling_Injured
		}


#region Exposed Variables 

		/// <summary>
		/// Seeds ActiveDialogSequence in Awake. When null, the character has no question to ask and
		/// relies on the player-driven list instead.
		/// </summary>
		public DialogueSequence m_OptionalInitialQuestion = null;

		/// <summary>
		/// When set, Awake replaces the inspector list below with this prefab's sequences.
		/// </summary>
		[Header( "Or supply a dialog collection prefab " )]
		public DialogueSequenceCollection dialogueSequenceCollectionPrefab = null;

		// support for a repeat list of dialogues i.e. PowerCube reponds with redirect to key or jammer ...
		[Header( "Supply list of dialogues we respond to ..." )]
		public List<DialogueSequence> m_PlayerDriven_CommunicationSequences = new List<DialogueSequence>();

		[Space]
		public bool m_SignalAttention = true;

		[Header( "Idle Values" )]
		public float m_IdleState_SignalAttentionWait = 8f;

		[ Header( "Ask Question Values" )]
		[ Tooltip( "How long does the communication light stay on for, gets multiplied by the communication sequence timings" )]
		public float m_QuestionState_SequenceTickDurationMultiplier = 0.3f;
		public float m_QuestionReplyWindow = 15f;

		/// <summary>
		/// These are shared by every instance: how long each power shows when repeating the player,
		/// the blank gap after each power, and the blank gap after a whole sequence. Example: two
		/// powers with durations 0.5 and 0.5 take about 0.5+0.1+0.5+0.1+0.15 = 1.35 s, rounded up
		/// to whole frames.
		/// </summary>
		public static float LetterDisplayedPeriodWhenRepeatingPlayerResponse = 0.1f;
		public static float GapBetweenLettersPeriod = 0.1f;
		public static float GapBetweenWordsPeriod = 0.15f;

		[Header( "Waiting For Response Values" )]
		public float m_WaitingForResponseState_SignalAttentionDuration = 8f;
		public float m_MinimumDurationForAResponseBeforeQuestionRepeat = 2.0f;

		[Header( "Listening To Response Values" )]
		public float m_ListeningToResponseState_SignalAttentionDuration = 8f;
		// How long we wait after we have received a response before we register it...
		public float m_ListeningToResponseDelay = 4f;

		[Header( "Registering Response Values" )]
		protected int m_DialogAnswerSequenceIndex = -1;
		protected int m_FinalDialogAnswerIndex = -1;

		/* Short hand is when player responds to a question with the last word. Long hand is 
		when the player repeats the question, or the first part of the question in response. 
		We should respond accordingly with visual and audio feedback*/
		protected List<int> m_DialogAnswerIndices = new List<int>();

		[Header( "Major confusion Values" )]
		public int m_MajorConfusionGuessLimit = 3;

		[Header( "Minor panic Values" )]
		public float m_MinorPanicBuildUpTime = 4f;

		[Header( "Major panic Values" )]
		public float m_MajorPanicBuildUpTime = 3f;

		[Header("Optional Events to fire on state change..")]
		public EventData m_Idle_Event;
		public EventData m_Signalling_Attention_Event;
		public EventData m_Asking_Question_Event;
		public EventData m_Waiting_For_Response_Event;
		public EventData m_Listening_To_Response_Event;
		public EventData m_Signalling_Word_Recieved_Event;
		public EventData m_Registering_Response_Event;
		public EventData m_Signalling_Minor_Understanding_Event;
		public EventData m_Signalling_Major_Understanding_Event;
		public EventData m_Signalling_Minor_Confusion_Event;
		public EventData m_Signalling_Major_Confusion_Event;
		public EventData m_Signalling_Minor_Panic_Event;
		public EventData m_Signalling_Major_Panic_Event;
		public EventData m_Signalling_Injured_Event;

		/// <summary>
		/// True during the first poll in a newly entered state, so handlers can run entry setup. It
		/// is cleared at the end of any poll that requests no transition.
		/// </summary>
		protected bool StateChanged { get; private set; } = false;

		public State CurrentState { get; private set; }
		public State PreviousState { get; private set; }
		/// <summary>
		/// Applied at the start of the next PollState, ahead of the normal flow, and then reset to
		/// None.
		/// </summary>
		public State ForceOverrideState { get; set; }

		public DialogueSequence ActiveDialogSequence { get; protected set; }
		public CommunicationSequence ActiveSequence { get; protected set; }
		/// <summary>
		/// A one-off sequence that Communication_Iterate_Speaker_Sequences plays instead of the
		/// dialogue's speaker sequences; it is cleared as playback starts.
		/// </summary>
		public CommunicationSequence ForceSequence { get; set; }

#endregion

#region Unity Lifecycle (Awake, Update, Ondestroy ect..)
		/// <summary>
		/// Either flag makes Idle move on to Asking_Question or Waiting_For_Response. The first is
		/// cleared on each entry to Idle, the second once Idle has acted on it.
		/// </summary>
		protected bool m_BeginCommunicationSequenceTriggered = false;
		protected bool m_BeginCommsImmediately = false;
		protected float m_StateStartTimer = 0f;

		protected float m_QuestionState_SequenceTickDuration = 0f;
		protected float m_QuestionState_SequenceTickTimer = 0f;
		/// <summary>
		/// m_PowerIndex is the power being shown within one sequence; m_SequenceIndex is the
		/// speaker sequence within ActiveDialogSequence.
		/// </summary>
		protected int m_PowerIndex = -1;
		protected int m_SequenceIndex = 0;
		protected float m_DelayNextWord = 0;

		// Listening...
		// Received data
		public CommunicationSequence.Power ActiveCommunicationPower { get; protected set; }
		/// <summary>
		/// These are set by the player event callbacks, which run outside PollState, and consumed
		/// by the Waiting and Listening handlers on a later poll.
		/// </summary>
		protected bool m_CommunicationResponseTriggered = false;
		protected float m_ResponseReceivedTime = 0f;
		protected bool m_CommunicationSequenceComplete = false;
		protected CommunicationSequence m_ReceivedCommunicationSequence = null;

		protected bool wordHeard = false;
		protected bool sentenceHeardValid = false;
		protected bool sentenceHeardInvalid = false;
		/// <summary>
		/// The whole word list of the latest valid complete sentence. It holds the list reference
		/// passed to the callback.
		/// </summary>
		protected List<CommunicationSequence> sentenceHeard;
		protected bool m_PlayerDrivenQuestion = false;
		protected int m_MajorConfusionGuessCounter = 0;

		protected bool m_PurplePowerHeld = false;
		protected float m_PurplePowerHoldStartTime = 0f;

		[Header("Debug")] 
		public bool m_ShowDebugText = false;
		public TextMeshPro m_DebugText;

		bool IsFirstRun = true;
		/// <summary>
		/// Every state starts as None, and PollState has no handler for None, so nothing happens
		/// until some call forces a state. AddRange copies the prefab's entries into this
		/// instance's list, so single-use removals later do not touch the prefab.
		/// </summary>
		protected virtual void Awake()
		{
			ActiveCommunicationPower = CommunicationSequence.Power.None;
			CurrentState = State.None;
			PreviousState = State.None;
			StateChanged = false;
			ForceOverrideState = State.None;

			ActiveDialogSequence = m_OptionalInitialQuestion;

			if ( dialogueSequenceCollectionPrefab )
			{
				m_PlayerDriven_CommunicationSequences.Clear();
				m_PlayerDriven_CommunicationSequences.AddRange( dialogueSequenceCollectionPrefab.sequences );
			}
		}

		bool CallbacksSetup { get; set; } = false;
		EntityComponentChargePower iAmRegisteredTo;
		/// <summary>
		/// Called every frame with true and on disable or destroy with false. The event
		/// subscriptions happen at most once, guarded by CallbacksSetup. Registration with the
		/// player's charge-power component is retried on each call until the player entity and its
		/// component exist. While they are missing, the remembered component is only forgotten;
		/// RegisterTalker is not called.
		/// </summary>
		void EnsureRegisteredWithPlayer( bool register )
		{
			if ( register && !CallbacksSetup )
			{
				CallbacksSetup = true;
				CommunicationSequenceManager.OnPlayerStartedSequence += OnCommunicationStart;
				CommunicationSequenceManager.OnPlayerWord += OnCommunicationWordReceived;
				CommunicationSequenceManager.OnValidPlayerSequence += OnValidCommunicationSequenceReceived;
				CommunicationSequenceManager.OnInvalidPlayerSequence += OnInvalidCommunicationSequenceReceived;
			}
			else if( !register && CallbacksSetup )
			{
				CallbacksSetup = false;
				CommunicationSequenceManager.OnPlayerStartedSequence -= OnCommunicationStart;
				CommunicationSequenceManager.OnPlayerWord -= OnCommunicationWordReceived;
				CommunicationSequenceManager.OnValidPlayerSequence -= OnValidCommunicationSequenceReceived;
				CommunicationSequenceManager.OnInvalidPlayerSequence -= OnInvalidCommunicationSequenceReceived;
			}

			// Register/Unregister with player charge comms.....
			var chargePower = AppManagerSomerville.Helper_PlayerEntity ? AppManagerSomerville.Helper_PlayerEntity.cached_EntityComponentChargePower : null;
			if ( chargePower == null ) 
			{ 
				if( iAmRegisteredTo != null )
				{
					iAmRegisteredTo = null;
				}
				return; 
			}

			if ( register )
			{
				if ( iAmRegisteredTo == null && chargePower )
				{
					chargePower.RegisterTalker( this, true );
					iAmRegisteredTo = chargePower;
				}
			}
			else
			{
				if ( iAmRegisteredTo != null )
				{
					chargePower.RegisterTalker( this, false );
					iAmRegisteredTo = null;
				}
			}



		}

		/// <summary>
		/// Refuses while panicking or injured. Otherwise it queues Waiting_For_Response for the
		/// next poll, so the character starts accepting the player's words.
		/// </summary>
		public virtual bool TryAndForceListeningState()  
		{
			// Harsh to bail because we are in panic - need to be better over-riding states .....
			if ( CurrentState == State.Signalling_Minor_Panic || CurrentState == State.Signalling_Major_Panic || CurrentState == State.Signalling_Injured )
			{
				return false;
			}

			ForceOverrideState = State.Waiting_For_Response;
			return true;
		}

		/// <summary>
		/// Only these two states react to the player's start and word events.
		/// </summary>
		public bool IAmListeningForComms()
		{
			if ( CurrentState == State.Listening_To_Response || CurrentState == State.Waiting_For_Response )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each frame runs registration, the state step, the debug text and then the subclass hook,
		/// so OnUpdate sees the state already advanced this frame.
		/// </summary>
		protected virtual void Update()
		{
			EnsureRegisteredWithPlayer( true );

			// Lets have a new state....
			// Idle
			// Say something (Character changes colour briefly)
			// Ask Question (Character changes colour briefly)
			// Ask Question (Character)
			// Listening To Response
			// Signalling Minor Understanding
			// Signalling Major Unerstanding
			// Signalling Major Confused
			// Signalling Minor Confused

			// Walk the states...

			PollState();

			UpdateDebug();

			OnUpdate( Time.deltaTime );
		}

		public virtual void OnUpdate( float elapsed)
		{
		}

		void UpdateDebug()
		{
			if ( !m_DebugText ) { return; }
			
			// Shown only when both the global communications debug setting and this component's
			// flag are on; the text is also turned to face the main camera.
			bool showDebugText = HelperEditorSettings.DebugShowCommunications && m_ShowDebugText;
			m_DebugText.gameObject.EnsureActive( showDebugText ); // Some multi materials and text don't work on the same gameObject....
			if ( showDebugText )
			{
				DoDebugUI();
				m_DebugText.transform.rotation = Camera.main.transform.rotation;
			}
		}

		protected virtual void DoDebugUI()
		{
			if ( GetCommsDebug( out string text ) )
			{
				m_DebugText.text = text;
			}
		}

		/// <summary>
		/// Builds rich text listing the active dialogue, the current state (green when listening),
		/// the heard sentence, the answers and, when there is no dialogue, the player-driven
		/// triggers. It always returns true.
		/// </summary>
		public bool GetCommsDebug( out string text )
		{
			text = "";
			if ( ActiveDialogSequence )
			{
				text += $"Active:{ActiveDialogSequence.name.AddRichTextColourTag( Color.green )}\n";
			}

			var isListening = IAmListeningForComms();
			text += $"[{CurrentState.ToString().AddRichTextColourTag(  isListening ? Color.green : Color.yellow )}{ ( !isListening ? " - NOT LISTENING" : "" )}]\n";

			if ( isListening || CurrentState == State.Registering_Response || CurrentState == State.Signalling_Major_Understanding || CurrentState == State.Signalling_Minor_Understanding )
			{
				text += $"Heard:{( sentenceHeardValid ? CommunicationSequence.GetAsDebugInfo( sentenceHeard, false ) : "-" )}\n";
			}

			if ( isListening || CurrentState == State.Signalling_Major_Understanding )
			{
				// Option1
				if ( ActiveDialogSequence && ActiveDialogSequence.answers.Length > 0 )
				{
					text += "--------------------------------\n";
					for ( int i = 0; i < ActiveDialogSequence.answers.Length; i++ )
					{
						// show the winner!
						if ( ( CurrentState == State.Signalling_Major_Understanding && m_FinalDialogAnswerIndex != i ) ) { continue; }

						var answer = ActiveDialogSequence.answers[i];
						var eventObject = answer.m_event ? answer.m_event.name : "";
						// A linked follow-up question replaces the event name in the listing.
						if ( answer.questionLink )
						{
							eventObject = $" => {answer.questionLink.name}";
						}

						text += $" -> {i + 1}.{answer.GetAsDebugString()} {eventObject}\n";
					}
				}
			}

			if ( isListening && ActiveDialogSequence == null )
			{
				text += $"x{m_PlayerDriven_CommunicationSequences.Count} PlayerDriven_CommunicationSequences active\n";
				for ( int i = 0; i < m_PlayerDriven_CommunicationSequences.Count; i++ )
				{
					var sequence = m_PlayerDriven_CommunicationSequences[ i ];
					text += $"-> {i + 1}.{sequence.name} {( sequence.playerTrigger ? sequence.playerTrigger.GetAsDebugInfo() : "n/a" )}\n";
				}
			}

			return true;


		}

#endregion
		/// <summary>
		/// Only takes effect when no dialogue is active, and returns false otherwise. The forced
		/// Asking_Question state starts speaking on the next poll.
		/// </summary>
		public bool ForceConversationStart( DialogueSequence sequence )
		{
			// Do a fully fledged start.
			if ( ActiveDialogSequence == null )
			{
				ActiveDialogSequence = sequence;
				ForceOverrideState = State.Asking_Question;
				return true;
			}
			return false;
		}

		/// <summary>
		/// A forced state is applied first and sets StateChanged, so its handler runs entry work in
		/// this same poll. A state requested by a handler is committed after the switch, so the new
		/// handler first runs next frame with StateChanged still true. Example: Idle requests
		/// Asking_Question in frame N. In frame N+1, Asking_Question resets its bookkeeping and
		/// starts speaking, and StateChanged goes false unless it requests another move.
		/// </summary>
		protected void PollState()
		{
			if ( IsFirstRun ) // This will happen when a component becomes active for the first time..
			{
				IsFirstRun = false;
			}

			// Can be forced over-ridden by some rules....
			if ( ForceOverrideState != CommunicationStatesBase.State.None )
			{
				PreviousState = CurrentState;
				CurrentState = ForceOverrideState;
				ForceOverrideState = State.None;
				StateChanged = true;
			}

			var triggerNextState = State.None;

			// Normal flow state...
			switch ( CurrentState )
			{
				// No Dialog, nothing in the input bank..
				// Wait until stimuli occurs, either blasting NPC or dialog trigger
				// A state after previosu state is complete
				case State.Idle:
				{
					Communication_Idle( ref triggerNextState );
					break;
				}
				// Only used when recieving "71" - i.e. Do you want to talk? - a simple query, said in 2 pulses, amber and red
				case State.Signalling_Attention:
				{
					Communication_Signalling_Attention( ref triggerNextState, PreviousState );
					break;
				}
				// A query, a statement - or a prompt from one answer to the next diaglogue.
				// Constructed from an array of dialog objects
				case State.Asking_Question:
				{
					Communication_Asking_Question( ref triggerNextState );
					break;
				}
				// Just hanging out, waiting for a key
				case State.Waiting_For_Response:
				{
					Communication_Waiting_For_Response( ref triggerNextState );
					break;
				}
				case State.Listening_To_Response:
				{
					Communication_Listening_To_Response( ref triggerNextState );
					break;
				}
				case State.Signalling_Word_Recieved:
				{
					Communication_Signalling_Word_Recieved( ref triggerNextState );
					break; 
				}
				case State.Registering_Response:
				{
					// You've given us a sentence, answer it..
					Communication_Registering_Response( ref triggerNextState );
					break;
				}
				case State.Signalling_Minor_Understanding:
				{
					Communication_Signalling_Minor_Understanding( ref triggerNextState );
					break;
				}
				case State.Signalling_Major_Understanding:
				{
					Communication_Signalling_Major_Understanding( ref triggerNextState );
					break;
				}
				case State.Signalling_Minor_Confusion:
				{
					Communication_Signalling_Minor_Confusion( ref triggerNextState );
					break;
				}
				case State.Signalling_Major_Confusion:
				{
					Communication_Signalling_Major_Confusion( ref triggerNextState );
					break;
				}
				case State.Signalling_Minor_Panic:
				{
					Communication_Signalling_Minor_Panic( ref triggerNextState );
					break;
				}
				case State.Signalling_Major_Panic:
				{
					Communication_Signalling_Major_Panic( ref triggerNextState );
					break;
				}
				case State.Signalling_Injured:
				{
					Communication_Signalling_Injured( ref triggerNextState );
					break;
				}
			}

			if ( triggerNextState != State.None )
			{
				PreviousState = CurrentState;
				CurrentState = triggerNextState;
				StateChanged = true;
			}
			else
			{
				StateChanged = false;
			}
		}

		/// <summary>
		/// Both checks can request a move in the same poll. The begin check runs second, so a
		/// pending begin wins over the attention timeout. Example: with an 8 s wait and Idle
		/// entered at t=20, attention is requested on the first poll after t=28 unless a begin is
		/// pending.
		/// </summary>
		protected virtual void Communication_Idle( ref State triggerNextState )
		{
			FireStateEvent( m_Idle_Event );

			if ( StateChanged )
			{
				m_StateStartTimer = Time.time;
				m_BeginCommunicationSequenceTriggered = false;
				ActiveCommunicationPower = CommunicationSequence.Power.None;
			}

			if ( Time.time > ( m_StateStartTimer + m_IdleState_SignalAttentionWait ) && m_SignalAttention == true )
			{
				triggerNextState = State.Signalling_Attention;
			}

			if ( m_BeginCommunicationSequenceTriggered || m_BeginCommsImmediately )
			{
				if ( ActiveDialogSequence )
				{
					triggerNextState = State.Asking_Question;	// Begin the option tree process...
				}
				else
				{
					triggerNextState = State.Waiting_For_Response;
				}

				m_BeginCommsImmediately = false;
			}
		}

		/// <summary>
		/// Returns true once the subclass has finished its attention signal.
		/// </summary>
		protected abstract bool Communication_Signalling_Attention_Behaviour();

		/// <summary>
		/// When the signal ends, a dialogue with answers moves on to asking. Otherwise the handler
		/// returns to prevState, which is PreviousState at the time of the call; re-entering Idle
		/// restarts its wait timer.
		/// </summary>
		protected virtual void Communication_Signalling_Attention( ref State triggerNextState, State prevState )
		{
			FireStateEvent( m_Signalling_Attention_Event );

			if ( StateChanged )
			{
				ActiveCommunicationPower = CommunicationSequence.Power.None;
			}

			if ( Communication_Signalling_Attention_Behaviour() )
			{
				if ( ActiveDialogSequence && ActiveDialogSequence.answers.Length > 0 )
				{
					triggerNextState = State.Asking_Question;
				}
				else
				{
					// We are complete - bail to whatever we were in before, so it can start it!
					triggerNextState = prevState;
				}
			}
		}

		/// <summary>
		/// Entry resets the answer bookkeeping. The confusion guess counter survives only when
		/// coming back from Minor Confusion, so repeated minor failures build toward the major
		/// limit, while any other entry starts counting again.
		/// </summary>
		protected virtual void Communication_Asking_Question( ref State triggerNextState )
		{
			FireStateEvent( m_Asking_Question_Event );

			if ( StateChanged )
			{
				m_StateStartTimer = 0f;
				m_DialogAnswerIndices.Clear();
				m_DialogAnswerSequenceIndex = 0;
				m_ReceivedCommunicationSequence = null;
				if ( PreviousState != State.Signalling_Minor_Confusion )
				{
					m_MajorConfusionGuessCounter = 0;
				}
			}

			// Lets walk the states - this allows us to sequence diagolgue... see the .speakerSequences sequence...
			Communication_Iterate_Speaker_Sequences( ref triggerNextState );
		}

		/// <summary>
		/// A sub-state machine over the active dialogue's speaker sequences, advanced one step per
		/// poll. On entry it picks ForceSequence or the dialogue, or falls back to Idle if neither
		/// exists. A forced sequence plays once and then returns to Idle, leaving
		/// ActiveDialogSequence in place for a later start. Dialogue sequences play in order with a
		/// 0.5 s pause between them, then lead to Waiting_For_Response if the dialogue has answers
		/// and to Idle otherwise.
		/// </summary>
		protected virtual void Communication_Iterate_Speaker_Sequences( ref State triggerNextState )
		{


			float elapsed = Time.deltaTime;

			if ( StateChanged )
			{
				m_SequenceIndex = 0;
				if ( ActiveDialogSequence || ForceSequence )
				{
					sentenceState = eIterateSentenceState.TriggerWord;

				}
				else
				{
					triggerNextState = State.Idle;
					sentenceState = eIterateSentenceState.Finished;
					Debug.Log( "Communication_Iterate_Speaker_Sequences no next sequence." );
				}
			}

			switch ( sentenceState )
			{
				default: break;
				case eIterateSentenceState.TriggerWord:
					{
						bool isForceSequence = ForceSequence != null;
						if ( isForceSequence )
						{
							ActiveSequence = ForceSequence;
							ForceSequence = null;
						}
						else
						{
							ActiveSequence = ActiveDialogSequence.speakerSequences[ m_SequenceIndex ];
						}

						// The reset call only arms the inner sequence player and its result is
						// ignored. The first power appears on the next poll.
						Communication_Iterate_Sequence( ActiveSequence.sequence, ActiveSequence.durations, true, false );
						if ( isForceSequence )
						{
							sentenceState = eIterateSentenceState.SayingWord_ForceSequence;
						}
						else
						{
							sentenceState = eIterateSentenceState.SayingWord_ActiveDialogSequence;
						}

						break;
					}
				case eIterateSentenceState.SayingWord_ForceSequence:
					{
						if ( Communication_Iterate_Sequence( ActiveSequence.sequence, ActiveSequence.durations, false, false ) )
						{
							triggerNextState = State.Idle;
							sentenceState = eIterateSentenceState.Finished;
						}
						break;
					}
				case eIterateSentenceState.SayingWord_ActiveDialogSequence:
					{
						if ( Communication_Iterate_Sequence( ActiveSequence.sequence, ActiveSequence.durations, false, false ) )
						{

							if ( m_SequenceIndex < ( ActiveDialogSequence.speakerSequences.Length - 1 ) )
							{
								m_SequenceIndex++;

								// A half-second pause between speaker sequences, counted down by
								// frame time in DelayingBeforeNextWord.
								m_DelayNextWord = 0.5f;
								sentenceState = eIterateSentenceState.DelayingBeforeNextWord;
							}
							else
							{
								if ( ActiveDialogSequence.answers.Length > 0 )
								{
									triggerNextState = State.Waiting_For_Response;
								}
								else
								{
									triggerNextState = State.Idle;
								}
								sentenceState = eIterateSentenceState.Finished;
							}
						}
						break;
					}
				case eIterateSentenceState.DelayingBeforeNextWord:
					{
						m_DelayNextWord -= elapsed;
						if ( m_DelayNextWord <= 0 )
						{
							sentenceState = eIterateSentenceState.TriggerWord;
						}

						break;
					}
			}
		}

		/// <summary>
		/// Progress through the speaker sequences. It is kept across polls and re-armed on each
		/// entry to Asking_Question.
		/// </summary>
		eIterateSentenceState sentenceState = eIterateSentenceState.None;
		public enum eIterateSentenceState
		{
			None,
			TriggerWord,
			SayingWord_ActiveDialogSequence,
			SayingWord_ForceSequence,
			DelayingBeforeNextWord,
			Finished,
		}

		public enum eIterateSequenceState
		{
			None,
			ShowPower,
			DelayAfterShowingPower,
			FinalDelay,
			Finished
		}
		/// <summary>
		/// Progress and elapsed time of the inner power-by-power player; the timer restarts at 0 on
		/// every sub-state change.
		/// </summary>
		eIterateSequenceState sequenceState = eIterateSequenceState.None;
		float sequenceStateTimer = 0;

		/// <summary>
		/// ShowPower sets ActiveCommunicationPower for durations[i] seconds, or for the fixed
		/// repeat period when isRepeatingPlayer is true. DelayAfterShowingPower then blanks it for
		/// the letter gap, and after the last power FinalDelay blanks it for the word gap. The
		/// method returns true once Finished is reached and keeps returning true until reset. An
		/// empty sequence goes straight to Finished on reset. When not repeating, durations needs
		/// at least as many entries as sequence.
		/// </summary>
		protected virtual bool Communication_Iterate_Sequence( CommunicationSequence.Power[] sequence, float[] durations, bool resetSequence, bool isRepeatingPlayer )
		{
			var nextState = eIterateSequenceState.None;

			if ( resetSequence )
			{
				m_PowerIndex = 0;

				if ( sequence.Length == 0 )
				{
					nextState = eIterateSequenceState.Finished;
				}
				else
				{
					nextState = eIterateSequenceState.ShowPower;
				}
			}
			else
			{
				switch ( sequenceState )
				{
					case eIterateSequenceState.ShowPower:
						{
							ActiveCommunicationPower = sequence[ m_PowerIndex ];
							float periodDisplayedFor = isRepeatingPlayer ? LetterDisplayedPeriodWhenRepeatingPlayerResponse : durations[ m_PowerIndex ];
							if ( sequenceStateTimer >= periodDisplayedFor )
							{
								nextState = eIterateSequenceState.DelayAfterShowingPower;

							}
							break;
						}
					case eIterateSequenceState.DelayAfterShowingPower:
						{
							ActiveCommunicationPower = CommunicationSequence.Power.None;
							if ( sequenceStateTimer >= GapBetweenLettersPeriod )
							{
								if ( m_PowerIndex < ( sequence.Length - 1 ) )
								{
									m_PowerIndex++;
									nextState = eIterateSequenceState.ShowPower;
								}
								else
								{
									nextState = eIterateSequenceState.FinalDelay;
								}
							}
							break;
						}
					case eIterateSequenceState.FinalDelay:
						{
							ActiveCommunicationPower = CommunicationSequence.Power.None;
							if ( sequenceStateTimer >= GapBetweenWordsPeriod )
							{
								nextState = eIterateSequenceState.Finished;
							}
							break;
						}
				}
			}

			if ( nextState != eIterateSequenceState.None )
			{
				sequenceState = nextState;
				sequenceStateTimer = 0f;
			}
			else
			{
				// The timer only grows on polls with no sub-state change, so each period is
				// measured from the frame after the change.
				sequenceStateTimer += Time.deltaTime;
			}

			return sequenceState == eIterateSequenceState.Finished;
		}

		/// <summary>
		/// Waits with no time limit for the player's start event. Entry clears the flag so a value
		/// left from an earlier wait is not reused.
		/// </summary>
		protected virtual void Communication_Waiting_For_Response( ref State triggerNextState )
		{
			FireStateEvent( m_Waiting_For_Response_Event );

			if ( StateChanged )
			{
				ActiveCommunicationPower = CommunicationSequence.Power.None;
				m_CommunicationResponseTriggered = false;
				m_StateStartTimer = Time.time;
			}

			if ( m_CommunicationResponseTriggered )
			{
				triggerNextState = State.Listening_To_Response;
			}
		}

		// Many instances where we are not awaiting words - they can just jam us up....
		private bool ProcessFullSentence( out int answerChosen )
		{
			// Picks the first answer whose reply sequences equal the heard words, with the same
			// count and order. The flag is raised on the first differing word, and only answers
			// with no difference are chosen. It returns false for an invalid sentence, with no
			// active dialogue, or when nothing matches, leaving -1. Example: heard [A,B] matches
			// replies [A,B] but not [A] or [B,A].
			answerChosen = -1;

			if ( !sentenceHeardValid )
				return false;

			if ( ActiveDialogSequence )
			{
				for ( int i = 0; i < ActiveDialogSequence.answers.Length; i++ )
				{
					DialogueSequence.Answer answer = ActiveDialogSequence.answers[ i ];
					if ( sentenceHeard.Count == answer.replySequences.Length )
					{
						// Check in order.
						bool isMatch = false;
						for ( int j = 0; j < sentenceHeard.Count; j++ )
						{
							if ( sentenceHeard[ j ] != answer.replySequences[ j ] )
							{
								isMatch = true;
								break;
							}
						}
						if ( !isMatch )
						{
							answerChosen = i;
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Entry clears the heard flags and timers, including on each return from
		/// Signalling_Word_Recieved. A complete sentence, valid or invalid, is registered
		/// m_ListeningToResponseDelay seconds after it arrives. With 4 s and a sentence at t=10,
		/// the first poll after t=14 requests Registering_Response, and that check wins over the
		/// word check.
		/// </summary>
		protected virtual void Communication_Listening_To_Response( ref State triggerNextState )
		{
			FireStateEvent( m_Listening_To_Response_Event );

			if ( StateChanged )
			{
				m_CommunicationSequenceComplete = false;
				m_ReceivedCommunicationSequence = null;
				m_ResponseReceivedTime = 0f;
				m_StateStartTimer = Time.time;
				wordHeard = false;
				sentenceHeardValid = false;
				sentenceHeardInvalid = false;
			}

			// React to comms quickly...
			if ( wordHeard )
			{
				triggerNextState = State.Signalling_Word_Recieved;
			}

			// THIS CAN HAPPEN FOR INVALID SENTENCES, OR VALID SENTENCES....
			if ( sentenceHeardValid || sentenceHeardInvalid )
			{
				if ( Time.time > m_ResponseReceivedTime + m_ListeningToResponseDelay )
				{
					triggerNextState = State.Registering_Response;
				}
			}
		}

		/// <summary>
		/// Lasts a single poll: it fires its event on entry and hands back to
		/// Listening_To_Response, which then runs its entry reset.
		/// </summary>
		protected virtual void Communication_Signalling_Word_Recieved( ref State triggerNextState )
		{
			FireStateEvent( m_Signalling_Word_Recieved_Event );
			triggerNextState = State.Listening_To_Response;
		}

		protected abstract bool Communication_Registering_Response_Behaviour();

		/// <summary>
		/// After the subclass behaviour finishes, a received sequence is matched against the active
		/// dialogue's answers or, with no dialogue, against the player-driven triggers. An invalid
		/// sentence leaves the received sequence null and counts as a failed guess.
		/// </summary>
		protected virtual void Communication_Registering_Response( ref State triggerNextState ) 
		{
			FireStateEvent( m_Registering_Response_Event );
			
			if( StateChanged )
			{
				m_PlayerDrivenQuestion = false;
			}

			if ( Communication_Registering_Response_Behaviour() )
			{
				// Have we got a complete sentence?
				if ( m_ReceivedCommunicationSequence != null )
				{
					if ( ActiveDialogSequence ) 
					{
						Communication_ActiveQuestion_RegisterLogic( ref triggerNextState );
					}
					else
					{
						Communication_CheckPlayerDrivenInput_RegisterLogic( ref triggerNextState );
					}
				}
				else
				{
					m_MajorConfusionGuessCounter ++;
					triggerNextState = m_MajorConfusionGuessCounter >= m_MajorConfusionGuessLimit ? State.Signalling_Major_Confusion : State.Signalling_Minor_Confusion;
				}

			}
		}

		protected virtual void Communication_ActiveQuestion_RegisterLogic( ref State triggerNextState )
		{
			// An active quetion means we are listening for the completed sentence to match a known answer with a known response
			if ( ProcessFullSentence( out var answerChosen ) )
			{
				m_FinalDialogAnswerIndex = answerChosen;
				triggerNextState = State.Signalling_Major_Understanding;
			}
			else
			{
				m_MajorConfusionGuessCounter ++;
				triggerNextState = m_MajorConfusionGuessCounter >= m_MajorConfusionGuessLimit ? State.Signalling_Major_Confusion : State.Signalling_Minor_Confusion;
			}
		}

		/// <summary>
		/// Only the last word of the heard sentence is compared with each playerTrigger. The first
		/// match becomes the active dialogue and, if single-use, is removed from this list so it
		/// cannot trigger again. m_PlayerDrivenQuestion makes Major Understanding skip the answer
		/// event and go straight to asking the matched dialogue.
		/// </summary>
		protected virtual void Communication_CheckPlayerDrivenInput_RegisterLogic( ref State triggerNextState )
		{
			// Check if this sequence pair hits a trigger we are interested in - mutable though, collection could be different component to layout query response dialogues...
			for ( int i = 0; i < m_PlayerDriven_CommunicationSequences.Count; i++ )
			{
				if ( m_PlayerDriven_CommunicationSequences[ i ].playerTrigger != null && m_PlayerDriven_CommunicationSequences[ i ].playerTrigger == m_ReceivedCommunicationSequence )
				{
					ActiveDialogSequence = m_PlayerDriven_CommunicationSequences[ i ];
					triggerNextState = State.Signalling_Major_Understanding;

					if ( m_PlayerDriven_CommunicationSequences[ i ].singleUseSequence )
					{
						m_PlayerDriven_CommunicationSequences.RemoveAt( i );
					}

					m_PlayerDrivenQuestion = true;
					return;
				}
			}
			// The lampo said something we are not trained for - no feedback necassary
			m_MajorConfusionGuessCounter ++;
			triggerNextState = m_MajorConfusionGuessCounter >= m_MajorConfusionGuessLimit ? State.Signalling_Major_Confusion : State.Signalling_Minor_Confusion;
		}


		protected abstract bool Communication_Signalling_Minor_Understanding_Behaviour();

		/// <summary>
		/// Returns to waiting for another response once the subclass signal ends.
		/// </summary>
		protected virtual void Communication_Signalling_Minor_Understanding( ref State triggerNextState )
		{
			FireStateEvent( m_Signalling_Minor_Understanding_Event );
			if ( Communication_Signalling_Minor_Understanding_Behaviour() )
			{
				triggerNextState = State.Waiting_For_Response;
			}
		}

		protected abstract bool Communication_Signalling_Major_Understanding_Behaviour();

		/// <summary>
		/// On entry for a scripted answer, it fires the chosen answer's event before the signal
		/// plays; this needs a valid m_FinalDialogAnswerIndex from the matching step. After the
		/// signal, the linked dialogue becomes active and the answer's response plays as
		/// ForceSequence through Asking_Question. A player-driven match instead goes to
		/// Asking_Question to speak the matched dialogue.
		/// </summary>
		protected virtual void Communication_Signalling_Major_Understanding( ref State triggerNextState )
		{
			FireStateEvent( m_Signalling_Major_Understanding_Event );
			
			if ( StateChanged && m_PlayerDrivenQuestion == false )
			{
				if( ActiveDialogSequence.answers[m_FinalDialogAnswerIndex].m_event != null )
				{
					// If this is a scripted question, then active dialog sequence is the sequence with 0 answers in an array of 1
					EventManager.FireEvent( gameObject, ActiveDialogSequence.answers[m_FinalDialogAnswerIndex].m_event );
				}
			}

			// We engage with the player so they are hearing the command that results....
			if ( Communication_Signalling_Major_Understanding_Behaviour() )
			{
				if( m_PlayerDrivenQuestion == false )
				{

					if ( ActiveDialogSequence == null || m_FinalDialogAnswerIndex == -1 )
					{
					Debug.Log( "Major_Understanding - no more dialog" );
						triggerNextState = State.Idle;
					}
					else
                    	{
						// Fire off a follow up dialog - here is my question, followed by your response
						DialogueSequence newDialogSequence = ActiveDialogSequence.answers[m_FinalDialogAnswerIndex].questionLink;
						CommunicationSequence forceSequence = ActiveDialogSequence.answers[m_FinalDialogAnswerIndex].response;

						ActiveDialogSequence = newDialogSequence;
						ForceSequence = forceSequence;

						// If we have a question and a force sequence means we go ask/launch -> otherwise idle!
						if ( newDialogSequence == null && forceSequence == null )
						{
							triggerNextState = State.None; 
						}
						else
						{
							triggerNextState = State.Asking_Question;
						}

						m_FinalDialogAnswerIndex = -1;
					}
				}
				else
				{
					triggerNextState = State.Asking_Question;
				}
			}
		}


		protected abstract bool Communication_Signalling_Minor_Confusion_Behaviour();

		/// <summary>
		/// After the signal, it waits until at least one second past m_StateStartTimer and then
		/// asks again. Asking_Question keeps the guess counter because the previous state is this
		/// one.
		/// </summary>
		protected virtual void Communication_Signalling_Minor_Confusion( ref State triggerNextState )
		{
			FireStateEvent( m_Signalling_Minor_Confusion_Event );

			if ( Communication_Signalling_Minor_Confusion_Behaviour() )
			{
				// Wait for a dwell time to ensure minor confusion state is recognisable...

				if ( Time.time >= m_StateStartTimer + 1.0f )
				{
					triggerNextState = State.Asking_Question;
				}
			}
		}

		protected abstract bool Communication_Signalling_Major_Confusion_Behaviour();

		/// <summary>
		/// After the signal it asks again; coming from here, Asking_Question resets the guess
		/// counter.
		/// </summary>
		protected virtual void Communication_Signalling_Major_Confusion( ref State triggerNextState )
		{
			FireStateEvent( m_Signalling_Major_Confusion_Event );

			if ( Communication_Signalling_Major_Confusion_Behaviour() )
			{
				triggerNextState = State.Asking_Question;
			}
		}

		/// <summary>
		/// The panic and injured handlers fire their entry events but never request a move. Leaving
		/// these states needs a forced state or a subclass override.
		/// </summary>
		protected virtual void Communication_Signalling_Minor_Panic( ref State triggerNextState )
		{
			FireStateEvent( m_Signalling_Minor_Panic_Event );
		}

		protected virtual void Communication_Signalling_Major_Panic( ref State triggerNextState )
		{
			FireStateEvent( m_Signalling_Major_Panic_Event );

		}

		protected virtual void Communication_Signalling_Injured( ref State triggerNextState )
		{
			FireStateEvent( m_Signalling_Injured_Event );
		}

		/// <summary>
		/// Forces Idle unless already idle. startImmediately makes the next Idle poll begin at
		/// once: asking if a dialogue is active, waiting otherwise.
		/// </summary>
		public virtual void AwakeCommunicationSequence( bool startImmediately =  false )
		{
			if ( CurrentState != State.Idle )
			{
				ForceOverrideState = State.Idle;
			}

			if ( startImmediately )
			{
				m_BeginCommsImmediately = true;
			}
		}

		/// <summary>
		/// Idle reads this flag on every poll. It is cleared only on entry to Idle, so it stays set
		/// while idling until the state changes.
		/// </summary>
		public virtual void BeginCommunicationSequence()
		{
			m_BeginCommunicationSequenceTriggered = true;
		}

		/// <summary>
		/// Forces Idle from any state other than None and Idle and drops the active dialogue, so
		/// the next begin waits for player input.
		/// </summary>
		public virtual void StopCommunicationSequence()
		{
			if ( CurrentState != State.None && CurrentState != State.Idle )
			{
				ForceOverrideState = State.Idle;
			}

			if ( ActiveDialogSequence )
			{
				ActiveDialogSequence = null;
			}
		}
		/// <summary>
		/// Forces newState even when it is already current, which reruns that state's entry work,
		/// and clears both the dialogue and the sequence being spoken.
		/// </summary>
		public virtual void ResetCommunicationSequence( State newState = State.Idle )
		{
			ForceOverrideState = newState;
			ActiveDialogSequence = null;
			ActiveSequence = null;
		}

		private void OnCommunicationStart()
		{
			if ( CurrentState == State.Waiting_For_Response )
			{
				m_CommunicationResponseTriggered = true;
			}
		}

		/// <summary>
		/// Raised for each word and acted on only by Listening_To_Response.
		/// </summary>
		private void OnCommunicationWordReceived()
		{
			wordHeard = true;
		}


		// Communication response 
		private void OnValidCommunicationSequenceReceived( List<CommunicationSequence> sequences, bool sentenceComplete )
        {

			// Only the first complete sentence in a listening period is kept;
			// m_CommunicationSequenceComplete blocks later ones until Listening is re-entered. The
			// last word is stored on its own because the player-driven triggers compare against
			// it.
			if ( sentenceComplete && ( CurrentState == State.Listening_To_Response ) && !m_CommunicationSequenceComplete )
			{
				int sequenceCount = sequences.Count;

				if ( sequenceCount > 0 )
				{

					var lastSequence = sequences[ sequenceCount - 1 ];
					
					m_CommunicationSequenceComplete = true;
					m_ReceivedCommunicationSequence = lastSequence;
					m_ResponseReceivedTime = Time.time;
					sentenceHeardValid = true;
					sentenceHeard = sequences;
				}
			}
		}

		private void OnInvalidCommunicationSequenceReceived()
        {
			// An invalid sentence also ends the listening period, with a null received sequence
			// that registers as a failed guess.
			if( ( CurrentState == State.Listening_To_Response ) && !m_CommunicationSequenceComplete )
			{
				m_CommunicationSequenceComplete = true;
				m_ReceivedCommunicationSequence = null;
				m_ResponseReceivedTime = Time.time;
				sentenceHeardInvalid = true;
			}
		}
		/// <summary>
		/// Handlers call this on every poll, but it fires only on the first poll in a state.
		/// </summary>
		private void FireStateEvent( EventData eventData )
		{
			if ( eventData && StateChanged )
			{
				EventManager.FireEvent( gameObject, eventData );
			}
		}

		/// <summary>
		/// Both destroy and disable unsubscribe. Update registers again when the component next
		/// runs.
		/// </summary>
		protected virtual void OnDestroy()
		{
			EnsureRegisteredWithPlayer( false );
		}

		protected virtual void OnDisable()
		{
			EnsureRegisteredWithPlayer( false );
		}

		public bool IsIdle()
		{
			return ( CurrentState == State.None || CurrentState == State.Idle );
		}

		public bool IsConversationInProgress()
		{
			// True in any active state other than waiting, or whenever a dialogue is active, even
			// while waiting or idle.
			bool isIdle = ( CurrentState != State.None && CurrentState != State.Idle && CurrentState != State.Waiting_For_Response );
			return isIdle || ActiveDialogSequence;
		}

		/// <summary>
		/// Hooks for repeating the heard sentence word by word. The defaults are ready at once and
		/// finish each word in one call. The repeat ends once every word of sentenceHeard has been
		/// shown.
		/// </summary>
		protected virtual bool IsReadyToRepeatResponse() { return true; }
		protected virtual bool HasRepeatSequenceVisualsEnded() { return startedRepeating && currentRepeatingWordIndex >= sentenceHeard.Count; }
		protected virtual bool UpdateRepeatSequenceVisuals( float elapsed ) { return true; }

		protected int currentRepeatingWordIndex = -1;
		// Default is to show one word at a time.....
		protected bool UpdateMultiWordRepeating( float elapsed )
		{
			// Returns true once the repeat has ended, and requires sentenceHeard to be set. It
			// waits for IsReadyToRepeatResponse, then calls UpdateRepeatSequenceVisuals each poll
			// for the current word. triggerNextWordToRepeat is true only during the first such
			// call, so overrides can start a word's visuals. Example with defaults and three
			// words: word 0 shows on the first call, words 1 and 2 each follow about 1 s later,
			// and the result is true once the index reaches 3.
			if ( !startedRepeating )
			{
				if( IsReadyToRepeatResponse() )
				{
					startedRepeating = true;
					currentRepeatingWordIndex = 0;
					triggerNextWordToRepeat = true;
					delayNextWord = 0;
				}
				else
				{
					return false;
				}
			}

			if ( HasRepeatSequenceVisualsEnded() )
			{
				return true;
			}

			if ( delayNextWord > 0 )
			{
				delayNextWord -= elapsed;
			}
			if ( delayNextWord <= 0 )
			{
				bool complete = UpdateRepeatSequenceVisuals( elapsed );
				if ( triggerNextWordToRepeat )
				{
					triggerNextWordToRepeat = false;
				}
				if ( complete )
				{
					currentRepeatingWordIndex ++;
					if( currentRepeatingWordIndex < sentenceHeard.Count )
					{
						delayNextWord = RepeatingDelayNextWordPeriod;
						triggerNextWordToRepeat = true;
					}
				}
			}
			return false;
        }

		/// <summary>
		/// Seconds between finishing one repeated word and starting the next.
		/// </summary>
		protected const float RepeatingDelayNextWordPeriod = 1f;


		protected bool startedRepeating = false;
		protected bool triggerNextWordToRepeat = false;

		protected float delayNextWord = 0;

	}
}
