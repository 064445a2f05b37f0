/*
 * Drives an end-of-game credits sequence on a Unity canvas. At Start it reads a text resource and
 * clones header and name templates into a column under the credits group. It also works out how
 * high that column must scroll and how long the scroll takes. Three subscribed events start,
 * cancel and finish the sequence. Update runs a state machine that fades the group's alpha,
 * scrolls the group while it is visible, and fades the text out when it reaches the end height.
 * Alongside this, the screen fade manager darkens and restores the background, and a coroutine
 * plays a final screen before ending the game.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using TMPro;

namespace brivatia
{
	public class CreditSystem : MonoBehaviour {

		[Header("Control Events")]
		public EventData m_StartCreditsEvent;
		public EventData m_StopCreditsEvent;
		public EventData m_TriggerPostFinalSceneEndOfGame;

		[Header("Outgoing Events")]
		public EventData m_TextScrollCompletedEvent;
		public EventData m_BackgroundIsFadingBackToGameEvent;

		[Header("Credits Text Spacing")]
		public float m_SectionSpacing = 50.0f;
		public float m_NamesToHeaderSpacing = 20.0f;
		public float m_NamesToNameSpacing = 15.0f;

		[Header("Credits Objects")]
		public GameObject m_CreditsGroupObj;
		public GameObject m_HeaderTemplate;
		public GameObject m_NameTemplate;
		public GameObject m_FinalScreenCanvasGroup;

		[Header("Scroll Speed")]
		public float m_ScrollSpeed = 1.0f;

		[Header("Text Fade")]
		public float m_TextFadeAppearDuration = 12.0f;
		public float m_TextFadeDisappearDuration = 3.5f;

		[Header("Background Fade")]
		public bool m_BackgroundShouldFadeDuringCredits = true;
		public float m_BackgroundFadeToBlackDuration = 7.0f;
		/// <summary>
		/// Seconds relative to m_CreditsDuration at which Update starts fading the background back;
		/// a negative value means before the scroll ends, so a 535 s scroll with -5 starts the fade
		/// 530 s after StartCredits.
		/// </summary>
		public float m_BackgroundReturnsToGameAtTimeAfterScroll = -5.0f;
		public float m_BackgroundFadeToGameDuration = 3.0f;

		[Header("Final Screen")]
		public float m_FinalScreenFadeToBlackDuration = 5.0f;
		public float m_FinalTextFadeAppearDuration = 1.5f;
		public float m_FinalTextDuration = 5.0f;
		public float m_FinalTextFadeDisappearDuration = 3.0f;
		public float m_DelayBeforeReturningToFrontEnd = 2.0f;

		[Header("Blocking Input")]
		public bool m_ShouldDisableInput = true;
		/// <summary>
		/// With the default -1, the check Time.time &gt; start - 1 already holds on the first
		/// appearing frame, so input is blocked at once.
		/// </summary>
		[ConditionalHide("m_ShouldDisableInput")]
		public float m_DelayBeforeDisablingInput = -1.0f;
		[ConditionalHide("m_ShouldDisableInput")]
		public bool m_EnableInputAfterTextScroll = true;


		public enum e_Credits_State
		{
			WAITING_FOR_START_TRIGGER,
			TEXT_APPEARING,
			TEXT_OPAQUE,
			TEXT_DISAPPEARING,
			WAITING_FOR_END_SCREEN_TRIGGER,
			END_SCREEN
		}

		private e_Credits_State m_CreditsState = e_Credits_State.WAITING_FOR_START_TRIGGER;

		private bool m_DisabledPlayerInput = false;
		private float m_CreditStartedAtTime = 0.0f;
		private float m_FinalCreditHeight = 0.0f;
		private float m_CreditsDuration = 0.0f;

		private CanvasGroup m_CreditsGroup = null;
		private RectTransform m_CreditsGroupRect = null;

		/// <summary>
		/// Shared by the appear and disappear fades, so reversing direction mid-fade continues from
		/// the current alpha instead of jumping.
		/// </summary>
		private float m_CreditsFadeValue = 0.0f;

		private const string m_CreditFilePath = "Credits";
		
		// the track is a little bit off, so fade the text away when the scrolling's almost done - hiding a problem by making the player not notice it!
		private bool m_TextScrolledFarEnoughToStartFadingAway = false;

		/// <summary>
		/// The credits group object must carry a CanvasGroup and a RectTransform. Both are fetched
		/// before AddCreditTextFromFile, because that method parents clones under the group and
		/// reads its anchored position.
		/// </summary>
		private void Start()
		{			
			EventManager.AddEventListener( m_StartCreditsEvent, StartCredits );
			EventManager.AddEventListener( m_StopCreditsEvent, CancelCredits );
			EventManager.AddEventListener( m_TriggerPostFinalSceneEndOfGame, TriggerEndScreen );
		
			m_CreditsGroup = m_CreditsGroupObj.GetComponent<CanvasGroup>();
			m_CreditsGroupRect = m_CreditsGroupObj.GetComponent<RectTransform>();

			AddCreditTextFromFile();
		}

		private void Update()
		{
			switch( m_CreditsState )
			{
				case e_Credits_State.TEXT_APPEARING:
					TickFade( ref m_CreditsFadeValue, 1.0f, m_TextFadeAppearDuration );
					m_CreditsGroup.alpha = m_CreditsFadeValue;
					if( m_CreditsFadeValue == 1.0f )
					{
						SetState( e_Credits_State.TEXT_OPAQUE );
					}

					DisableInputIfEnoughTimePassed();
					break;
				case e_Credits_State.TEXT_OPAQUE:					
					DisableInputIfEnoughTimePassed();
					break;
				case e_Credits_State.TEXT_DISAPPEARING:					
					TickFade( ref m_CreditsFadeValue, 0.0f, m_TextFadeDisappearDuration );
					m_CreditsGroup.alpha = m_CreditsFadeValue;
					
					// After fading out, the scroll flag picks the next state: a finished scroll
					// waits for the end-screen event, while a cancel mid-scroll goes back to
					// waiting for a new start.
					if( m_CreditsFadeValue == 0.0f )
					{
						if( m_TextScrolledFarEnoughToStartFadingAway )
						{
							SetState( e_Credits_State.WAITING_FOR_END_SCREEN_TRIGGER );
						}
						else
						{
							SetState( e_Credits_State.WAITING_FOR_START_TRIGGER );
						}
						
					}
					break;
			}

			// Scrolling follows visibility rather than state, so the text keeps moving while it
			// fades out and stops once alpha reaches zero.
			if( m_CreditsGroup.alpha > 0.0f) 
			{ 
				ScrollCredits(); 
			}

			// Fires once elapsed time since StartCredits passes the duration plus the offset, only
			// while credits are active and the fade manager is not already fading in; e.g. start
			// at 10 s, duration 535 and offset -5 trigger on the first frame after 540 s.
			if( m_BackgroundShouldFadeDuringCredits && 
				m_CreditsState != e_Credits_State.WAITING_FOR_START_TRIGGER && 
				m_CreditsState != e_Credits_State.END_SCREEN && 
				!AppManagerSomerville.singleton.screenFadeManager.IsFadedInOrAlreadyFadingIn() && 
				(Time.time - m_CreditStartedAtTime) > (m_CreditsDuration + m_BackgroundReturnsToGameAtTimeAfterScroll) )
			{				
				Debug.Log( "Credits System '" + gameObject.name + "' is starting to fade back to game at time " + Time.time.ToString() );
				TriggerBackgroundFadeToGame();
				EventManager.FireEvent( gameObject, m_BackgroundIsFadingBackToGameEvent );
			}
		}

		public void StartCredits()
		{
			m_CreditStartedAtTime = Time.time;
			
			TriggerTextAppears();
			
			if( m_BackgroundShouldFadeDuringCredits ) 
			{ 
				TriggerBackgroundFadeToBlack(); 
			}
		}

		public void CancelCredits()
		{
			// either we've got them skipping through the text beyond end of credit scroll, or bailing
			TriggerBackgroundFadeToGame();
			TriggerTextDisappears();
			
			// will need to know not to return player to game until fade-in
			if( m_DisabledPlayerInput )
			{
				SetPlayerInputEnabled( true );
			}
		}

		private void SetState( e_Credits_State newState )
		{
			m_CreditsState = newState;
		}

		/// <summary>
		/// Leaves TEXT_OPAQUE as it is, so a repeated start does not restart the fade; from any
		/// other state, including mid-disappear, it fades in from the current value.
		/// </summary>
		private void TriggerTextAppears()
		{
			// trying to appear from mid-fade, allowed - e.g. when I trigger a "skip"..
			if( m_CreditsState != e_Credits_State.TEXT_OPAQUE )
			{
				SetState( e_Credits_State.TEXT_APPEARING );
			}
		}

		/// <summary>
		/// Does nothing while waiting for a start; every other state, END_SCREEN included, switches
		/// to fading out.
		/// </summary>
		private void TriggerTextDisappears()
		{
			// trying to disappear from mid-fade, allowed - e.g. when I trigger a "skip"..
			if( m_CreditsState != e_Credits_State.WAITING_FOR_START_TRIGGER )
			{
				SetState( e_Credits_State.TEXT_DISAPPEARING );
			}
		}

		/// <summary>
		/// A true fade argument darkens the screen and false returns to the game, as the two
		/// background triggers use it; requests are dropped while the game is not ready, is paused
		/// or is shutting down.
		/// </summary>
		private void RequestFadeOnlyWhenGameInProgress( bool fade, float duration )
		{
			Debug.Log( "CreditSystem.RequestFadeOnlyWhenGameInProgress(" + fade.ToString() + ", " + duration.ToString() );
			if( !AppManagerSomerville.IsGameReadyAndNotPausedOrShuttingDown )
			{
				DebugManager.PostMessage( "Ignoring fade request from Credits - as game shutting down " + fade.ToString() );
				return;
			}

			AppManagerSomerville.singleton.screenFadeManager.RequestFade( fade, duration );
		}

		private void TriggerBackgroundFadeToBlack()
		{
			Debug.Log( "TriggerBackgroundFadeToBlack" );
			if( m_BackgroundShouldFadeDuringCredits )
			{
				RequestFadeOnlyWhenGameInProgress( true, m_BackgroundFadeToBlackDuration );
			}
		}

		private void TriggerBackgroundFadeToGame()
		{
			Debug.Log( "TriggerBackgroundFadeToGame" );
			if( m_BackgroundShouldFadeDuringCredits )
			{
				RequestFadeOnlyWhenGameInProgress( false, m_BackgroundFadeToGameDuration );
			}
		}

		/// <summary>
		/// The state guard stops a repeated event from starting a second coroutine while the end
		/// screen is showing.
		/// </summary>
		public void TriggerEndScreen()
		{
			if( m_CreditsState != e_Credits_State.END_SCREEN )
			{
				Debug.Log( "Triggered final screen" );
				SetState( e_Credits_State.END_SCREEN );
				RequestFadeOnlyWhenGameInProgress( true, m_FinalScreenFadeToBlackDuration );
				StartCoroutine( EndOfGameRoutine() ); 
			}
		}

		/// <summary>
		/// Example: a start at 10 s with a 3 s delay blocks input on the first appearing or opaque
		/// frame after 13 s; m_DisabledPlayerInput keeps it from being applied again each frame.
		/// </summary>
		private void DisableInputIfEnoughTimePassed()
		{
			if( m_ShouldDisableInput && 
				!m_DisabledPlayerInput &&
				( Time.time > m_CreditStartedAtTime + m_DelayBeforeDisablingInput ) )
			{
				if(	m_CreditsState == e_Credits_State.TEXT_APPEARING || m_CreditsState == e_Credits_State.TEXT_OPAQUE )
				{
					SetPlayerInputEnabled( false );					
				}
			}
		}

		private void SetPlayerInputEnabled( bool enabled )
		{
			Debug.Log( "Input enabled: " + enabled.ToString() + " at " + Time.time.ToString() );
			AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed( PlayerStatus.ePlayerAction.MoveAround, enabled );
			AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed( PlayerStatus.ePlayerAction.PlayerInput, enabled );
			
			m_DisabledPlayerInput = !enabled;
		}

		/// <summary>
		/// Uses scaled delta time, so a zero time scale stalls the scroll but not the fades, which
		/// use unscaled time. The end block runs once per finish, because the TEXT_DISAPPEARING
		/// state it sets fails the guard on later frames.
		/// </summary>
		private void ScrollCredits()
		{
			Vector2 anchorPos = m_CreditsGroupRect.anchoredPosition;
			
			anchorPos.y += ( Time.deltaTime * m_ScrollSpeed );

			m_CreditsGroupRect.anchoredPosition = anchorPos;

			if( (anchorPos.y >= m_FinalCreditHeight) &&
				(m_CreditsState != e_Credits_State.TEXT_DISAPPEARING) )
			{
				m_TextScrolledFarEnoughToStartFadingAway = true;
				TriggerTextDisappears();

				EventManager.FireEvent( this.gameObject, m_TextScrollCompletedEvent );
				
				if( m_ShouldDisableInput && m_EnableInputAfterTextScroll)
				{
					SetPlayerInputEnabled( true );
				}
			}
		}

		/// <summary>
		/// Gives ApproachPerFrame a step of deltaTime / period, e.g. about 0.0014 per frame at 60
		/// frames per second for the default 12 s appear; a zero or negative period snaps straight
		/// to the target.
		/// </summary>
		private void TickFade( ref float currValue, float targetValue, float period )
		{
			float deltaTime = Time.unscaledDeltaTime;
			if( period <= 0.0f ) { currValue = targetValue; return; }
			currValue = Utils.ApproachPerFrame( currValue, targetValue, deltaTime / period );
		}

		/// <summary>
		/// heightAdjust starts one section gap above the header template, so the first header lands
		/// exactly at the template's y. Any line containing "Header" becomes a header with its tags
		/// removed, any other non-empty line becomes a name, and empty lines add no spacing.
		/// </summary>
		private void AddCreditTextFromFile()
		{
			float heightAdjust = m_HeaderTemplate.GetComponent<RectTransform>().anchoredPosition.y + m_SectionSpacing;
			bool addingName = false;

			TextAsset creditsFile = (TextAsset)Resources.Load( m_CreditFilePath, typeof( TextAsset ) );
			if( creditsFile != null )
			{
				// Split on any common line ending, so files saved with CR+LF, LF or CR all work.
				List<string> creditsLines = new List<string>( creditsFile.text.Split( new string[] { "\r\n", "\n", "\r" }, System.StringSplitOptions.None ) );

				for( int i = 0; i < creditsLines.Count; i++)
				{
					string line = creditsLines[ i ];
					if( line.Contains( "Header" ) )
					{
						GameObject newHeader = Instantiate( m_HeaderTemplate );
						newHeader.transform.SetParent( m_CreditsGroup.transform );
						newHeader.transform.position = Vector3.zero;
						newHeader.SetActive(true);

						RectTransform headerRect = newHeader.GetComponent<RectTransform>();
						headerRect.localScale = Vector3.one;
						heightAdjust -= m_SectionSpacing;
						headerRect.anchoredPosition = new Vector2( 0, heightAdjust );

						TMP_Text headerTextComponent = newHeader.GetComponent<TMP_Text>();
						string header = line.Replace( "<Header>", string.Empty);
						header = header.Replace( "</Header>", string.Empty);
						headerTextComponent.text = header;
						addingName = true;
					}
					else if( line.Length > 0 )
					{
						GameObject newName = Instantiate( m_NameTemplate );
						newName.transform.SetParent( m_CreditsGroup.transform );
						newName.transform.position = Vector3.zero;
						newName.SetActive(true);

						RectTransform nameRect = newName.GetComponent<RectTransform>();
						nameRect.localScale = Vector3.one;
						// With template y 0 and spacings 50, 20 and 15, a header sits at 0, its
						// first name at -20, the next name at -35 and the following header at -85.
						heightAdjust -= ( addingName ? m_NamesToHeaderSpacing : m_NamesToNameSpacing );
						nameRect.anchoredPosition = new Vector2( 0, heightAdjust );

						TMP_Text nameTextComponent = newName.GetComponent<TMP_Text>();
						nameTextComponent.text = line;
						addingName = false;
					}
				}
			}

			// The end height is the laid-out depth plus a fixed margin, and the duration is the
			// distance over the speed: group y 0 and a final heightAdjust of -85 give 535 units,
			// or 535 s at speed 1. If no resource is found, both values come from the starting
			// heightAdjust.
			m_FinalCreditHeight = m_CreditsGroupRect.anchoredPosition.y + ( -heightAdjust ) + 450.0f;
			m_CreditsDuration = ( m_FinalCreditHeight - m_CreditsGroupRect.anchoredPosition.y ) / m_ScrollSpeed;
		}

		/// <summary>
		/// Waits in scaled time for the fade requested by TriggerEndScreen, then fades the final
		/// screen in, holds it and fades it out. After one more wait it sets player input to this
		/// component's enabled flag and asks the app manager to end the game.
		/// </summary>
		private IEnumerator EndOfGameRoutine()
		{
			Debug.Log( "Starting EndOfGame routine" );
			
			// wait until we're under the black screen
			yield return new WaitForSeconds( m_FinalScreenFadeToBlackDuration );

			// show the final screen over it (expecting it to at least start black)
			m_FinalScreenCanvasGroup.SetActive( true );
			CanvasGroup finalScreenCanvasGroup = m_FinalScreenCanvasGroup.GetComponent<CanvasGroup>();
			float fadeValue = 0.0f;				
			while( fadeValue < 1.0f )
			{
				TickFade( ref fadeValue, 1.0f, m_FinalTextFadeAppearDuration );
				finalScreenCanvasGroup.alpha = fadeValue;
				yield return null;
			}
			finalScreenCanvasGroup.alpha = 1.0f;				
			
			// wait for a moment on the end screen..
			yield return new WaitForSeconds( m_FinalTextDuration );

			fadeValue = 1.0f;				
			while( fadeValue > 0.0f )
			{
				TickFade( ref fadeValue, 0.0f, m_FinalTextFadeDisappearDuration );
				finalScreenCanvasGroup.alpha = fadeValue;
				yield return null;
			}

			yield return new WaitForSeconds( m_DelayBeforeReturningToFrontEnd );
			
			AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed( PlayerStatus.ePlayerAction.PlayerInput, this.enabled );
			AppManagerSomerville.singleton.RequestEndGame(true);
			yield break;
		}

		private void OnDestroy()
		{
			if( m_StartCreditsEvent )
			{
				EventManager.RemoveEventListener( m_StartCreditsEvent );
			}
			if( m_StopCreditsEvent )
			{
				EventManager.RemoveEventListener( m_StopCreditsEvent );
			}
			if( m_TriggerPostFinalSceneEndOfGame )
			{
				EventManager.RemoveEventListener( m_TriggerPostFinalSceneEndOfGame );
			}
		}
	}
}
